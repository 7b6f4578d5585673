using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>The host's commands: clicks, typing, input actions, time, and what is on screen.</summary>
public static partial class Game
{
    public static readonly InputActionAsset Controls = new InputActionAsset("Throttle", "Brake", "Horizontal", "Vertical", "Yaw",
        "Handbrake", "Jump", "Boost", "Shoot", "ChatToggle", "Pause", "LookActivate", "LookX", "LookY", "LookScroll");
    public static readonly Material CarMaterial = new Material("car");
    public static readonly string[] Maps = { "Forest", "Canyon" };

    public static void Boot()
    {
        Host.Reset();
        Host.RegisterScene("Menu", BuildMenu);
        foreach (var map in Maps)
        {
            Host.RegisterScene("single_" + map, () => BuildRound(false));
            Host.RegisterScene("multi_" + map, () => BuildRound(true));
        }
        Host.Load("Menu");
    }

    static GameObject Named(string name) => GameObject.Find(name) ?? throw new ArgumentException("No active object named " + name);

    public static void Execute(string line)
    {
        var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        float Number(int i) => float.Parse(parts[i], CultureInfo.InvariantCulture);
        try
        {
            switch (parts[0])
            {
                case "click":
                    var button = Named(parts[1]).GetComponent<Button>();
                    if (button.enabled && button.interactable) button.onClick.Invoke();
                    Host.Frame();
                    break;
                case "type":
                    var go = Named(parts[1]);
                    string text = parts.Length > 2 ? parts[2] : "";
                    if (go.GetComponent<TMP_InputField>() is TMP_InputField field) field.text = text;
                    else go.GetComponent<Text>().text = text;
                    Host.Frame();
                    break;
                case "set":
                    go = Named(parts[1]);
                    if (go.GetComponent<Slider>() is Slider slider) slider.value = Number(2);
                    else go.GetComponent<TMP_Dropdown>().value = int.Parse(parts[2]);
                    Host.Frame();
                    break;
                case "hold":
                    // hold ACTION VALUE [ACTION VALUE ...] SECONDS
                    var held = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 1; i + 1 < held.Length; i += 2) Controls.Set(held[i], float.Parse(held[i + 1], CultureInfo.InvariantCulture));
                    Host.Run(float.Parse(held[^1], CultureInfo.InvariantCulture));
                    for (int i = 1; i + 1 < held.Length; i += 2) Controls.Set(held[i], 0);
                    break;
                case "press":
                    Controls.Set(parts[1], 1, true);
                    Host.Frame();
                    break;
                case "key":
                    Host.PressKey(Enum.Parse<KeyCode>(parts[1], true));
                    Host.Frame();
                    break;
                case "wait":
                    Host.Run(Number(1));
                    break;
                case "show":
                    Console.WriteLine(Show());
                    break;
                case "inspect":
                    Console.WriteLine(Inspect(Named(parts[1])));
                    break;
                case "gizmos":
                    Host.DrawGizmos();
                    break;
                case "quit":
                    Host.quit = true;
                    break;
                default:
                    Console.WriteLine("Commands: click NAME, type NAME TEXT, set NAME VALUE, hold ACTION VALUE [ACTION VALUE ...] SECONDS, press ACTION, key KEY, wait SECONDS, show, inspect NAME, gizmos, quit");
                    break;
            }
        }
        catch (Exception e) when (!(e is TargetInvocationException))
        {
            Console.WriteLine("[host] " + e.Message);
        }
    }

    /// <summary>The screen: every active text and image.</summary>
    public static string Show()
    {
        var lines = GameObject.FindObjectsOfType<GameObject>().SelectMany(g => new[] {
            g.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI t && t.enabled ? $"{g.name}: {t.text}" : null,
            g.GetComponent<Text>() is Text u && u.enabled ? $"{g.name}: {u.text}" : null,
            g.GetComponent<TMP_InputField>() is TMP_InputField f && f.enabled ? $"{g.name}: [{f.text}]" : null,
            g.GetComponent<RawImage>() is RawImage r && r.enabled ? $"{g.name}: image {(r.texture ? $"{r.texture.width}x{r.texture.height} {r.texture.name}" : "blank")}" : null,
        }).Where(l => l != null);
        return $"scene {Host.ActiveScene}\n" + string.Join("\n", lines);
    }

    /// <summary>An object's state and its components' public values.</summary>
    public static string Inspect(GameObject go)
    {
        var text = $"{go.name} active={go.activeSelf} tag={go.tag} position={go.transform.position} rotation={go.transform.eulerAngles} children={Value(go.transform.Cast<Transform>().Select(t => t.name))}";
        foreach (var c in go.GetComponents<Component>())
        {
            text += "\n  " + c.GetType().Name;
            for (Type t = c.GetType(); t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    text += $" {f.Name}={Value(f.GetValue(c))}";
                foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(p => p.GetIndexParameters().Length == 0 && p.PropertyType != typeof(Material[])))
                    text += $" {p.Name}={Value(p.GetValue(c))}";
            }
        }
        return text;
    }

    static string Value(object v) => v switch
    {
        null => "null",
        string s => s,
        UnityEngine.Object o => o.ToString(),
        IEnumerable list => "[" + string.Join(", ", list.Cast<object>().Select(Value)) + "]",
        _ when v.GetType().Name.StartsWith("NetworkVariable") => Value(v.GetType().GetProperty("Value").GetValue(v)),
        _ => v.ToString(),
    };
}
