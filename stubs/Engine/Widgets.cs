// Stand-in for Unity's UI, TextMeshPro, Input System, rendering, audio and post-processing: value holders, nothing drawn or heard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 sizeDelta { get; set; }

        /// <summary>
        /// sizeDelta is set straight to the size here, whereas Unity sizes relative to the anchors,
        /// so the two agree only when the anchors coincide.
        /// </summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size) =>
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        internal Color fill;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>
        /// The source rectangle and destination are ignored, and the texture just takes the active
        /// render texture's single colour.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) => fill = RenderTexture.active.fill;

        // The renderer's image is blank: one colour all over, stored as an 8-bit RGB PNG.
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            // Alpha is dropped because the PNG is RGB only, whereas Unity's default Texture2D
            // format carries alpha and its PNG keeps it.
            byte[] pixel = { (byte)(fill.r * 255), (byte)(fill.g * 255), (byte)(fill.b * 255) };
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++) raw.Write(pixel);
            }
            var packed = new MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(packed, System.IO.Compression.CompressionLevel.Optimal, true)) raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, width);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var head = new byte[8];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            png.Write(head);
            png.Write(data);
            var crc = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(crc, Crc(head.Skip(4).Concat(data)));
            png.Write(crc);
        }

        static uint Crc(IEnumerable<byte> bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }

    public class RenderTexture : Texture
    {
        internal Color fill;
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor = new Color(0.19f, 0.30f, 0.47f, 0);
        public RenderTexture targetTexture { get; set; }
        public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();
        public void Render() { if (targetTexture != null) targetTexture.fill = backgroundColor; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Color color { get; set; } = Color.white;
        public int renderQueue { get; set; } = 2000;
        public Material(string name = "Material") { this.name = name; }
        /// <summary>
        /// Only name, colour and render queue are copied, not the ints or keywords, whereas Unity's
        /// copy takes every property.
        /// </summary>
        public Material(Material source) { name = source.name; color = source.color; renderQueue = source.renderQueue; }
        public void SetInt(string name, int value) => ints[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public override string ToString() => $"{name} {color}";
    }

    public class Renderer : Component
    {
        Material[] own;
        public Material[] sharedMaterials = new Material[0];
        // The renderer's own copies, made on first use, as Unity does.
        public Material[] materials => own ??= sharedMaterials.Select(m => new Material(m)).ToArray();
    }

    public class TrailRenderer : Renderer
    {
        public bool emitting = true;
    }

    public class ParticleSystem : Component
    {
        Color color = Color.white;
        public int plays;
        public MainModule main => new MainModule(this);
        public void Play() => plays++;

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxGradient startColor { get => system.color; set => system.color = value.color; }
            public override string ToString() => "startColor " + system.color;
        }

        public struct MinMaxGradient
        {
            public Color color;
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public static readonly List<string> played = new List<string>();
        /// <summary>
        /// Only a line is recorded in played, whereas Unity creates a temporary object with an
        /// AudioSource to play the clip.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) =>
            played.Add($"{clip?.name} at {position} volume {volume}");
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour { public string text = ""; }
    public class RawImage : Behaviour { public Texture texture; }

    /// <summary>
    /// This is a plain field, whereas Unity's Slider clamps value to its min and max and raises
    /// onValueChanged.
    /// </summary>
    public class Slider : Behaviour { public float value; }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : Behaviour
    {
        public string text = "";
        public void SetText(string sourceText, bool syncTextInputBox = true) => text = sourceText;
    }

    public class TMP_InputField : Behaviour
    {
        public string text = "";
        public bool isFocused;
        public void ActivateInputField() => isFocused = true;
    }

    public class TMP_Dropdown : Behaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public List<OptionData> options = new List<OptionData>();
        public int value;
    }
}

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        internal float value;
        internal bool pressedThisFrame, releaseAtEnd;
        /// <summary>
        /// The stored value is a float, so only ReadValue&lt;float&gt; works, and any other type,
        /// such as Vector2, throws InvalidCastException.
        /// </summary>
        public T ReadValue<T>() where T : struct => (T)(object)value;
        public bool WasPressedThisFrame() => pressedThisFrame;
        /// <summary>
        /// Any nonzero value counts as pressed here, whereas Unity compares against a press point,
        /// 0.5 by default.
        /// </summary>
        public bool IsPressed() => value != 0;
    }

    /// <summary>One asset of named actions whose values the host sets from typed commands.</summary>
    public class InputActionAsset : ScriptableObject
    {
        static readonly List<InputActionAsset> all = new List<InputActionAsset>();
        readonly Dictionary<string, InputAction> actions = new Dictionary<string, InputAction>();

        public InputActionAsset(params string[] names)
        {
            foreach (var n in names) actions[n] = new InputAction();
            all.Add(this);
        }

        public InputAction FindAction(string actionNameOrId) => actions.GetValueOrDefault(actionNameOrId);

        /// <summary>Host side: sets an action's value; a press lasts this frame only.</summary>
        public void Set(string action, float value, bool press = false)
        {
            var a = actions[action];
            a.pressedThisFrame = press && a.value == 0 && value != 0;
            a.releaseAtEnd = press;
            a.value = value;
        }

        internal static void EndFrame()
        {
            foreach (var a in all.SelectMany(x => x.actions.Values))
            {
                a.pressedThisFrame = false;
                if (a.releaseAtEnd) { a.value = 0; a.releaseAtEnd = false; }
            }
        }
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class FloatParameter { public float value; }
    public class PostProcessEffectSettings : ScriptableObject { }
    public class Vignette : PostProcessEffectSettings { public FloatParameter intensity = new FloatParameter(); }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.OfType<T>().FirstOrDefault();
            return outSetting != null;
        }
    }

    public class PostProcessVolume : MonoBehaviour { public PostProcessProfile profile; }
}
