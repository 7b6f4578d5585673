using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets its own data folder and working folder, the stand-in portal on a free port with
/// the sample account, and the host's log.
/// </summary>
public abstract class HostTest : IDisposable
{
    protected readonly string Folder = Directory.CreateTempSubdirectory("game").FullName;
    protected readonly string PortalData;
    protected readonly StringWriter Log = new StringWriter();
    readonly Portal portal;
    readonly TextWriter console = Console.Out;

    protected HostTest()
    {
        PortalData = Directory.CreateDirectory(Path.Combine(Folder, "portal")).FullName;
        File.WriteAllText(Path.Combine(PortalData, "accounts.txt"), "player:secret\n");
        File.WriteAllText(Path.Combine(PortalData, "ver.str"), "1.0");
        int port = FreePort();
        portal = new Portal(port, PortalData);
        Environment.SetEnvironmentVariable("PORTAL_URL", $"http://127.0.0.1:{port}");
        Host.DataPath = Path.Combine(Folder, "data");
        Directory.SetCurrentDirectory(Folder);
        Console.SetOut(Log);
    }

    protected static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    protected static void Run(params string[] commands)
    {
        foreach (var command in commands) Game.Execute(command);
    }

    protected static GameObject Find(string name) => GameObject.Find(name);
    protected static T Get<T>(string name) => GameObject.Find(name).GetComponent<T>();

    /// <summary>Boots the menu and signs in with the sample account.</summary>
    protected void SignIn()
    {
        Game.Boot();
        Run("type username player", "type password secret", "click loginButton", "wait 0.2");
    }

    /// <summary>Signs in and starts a single-player round on the first map, the car moved to the middle.</summary>
    protected void StartRound(int opponents = 0)
    {
        SignIn();
        Run($"set opponents {opponents}", "click singleStart", "wait 0.1");
        Find("car_own").transform.position = new Vector3(0, 0.45f, 0);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        portal.Stop();
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(Folder, true);
    }
}
