/*
 * Builds one plug-in session per test and tears it down again. The constructor sends Console
 * output into a searchable buffer, writes the config, sets the static game state and creates the
 * player objects, and only then adds Plugin. Tests act by calling patched game methods or changing
 * stub state, then pump frames with RunUntil or RunFor while the plug-in reacts. Because this
 * state is static and shared, tests run one at a time, and Dispose destroys every behaviour,
 * restores the console and deletes the temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BepInEx;
using LovenseRemote;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VibingBattleGolf.Tests;

/// <summary>
/// The plug-in loaded as BepInEx loads it, in a game with a local player, talking to the Lovense Remote stand-in.
/// The config file is written first: Base URL at the stand-in, Auto Discover off, then the test's own lines.
/// </summary>
internal sealed class Game : IDisposable
{
    private readonly StringWriter _log = new StringWriter();
    private readonly TextWriter _console = Console.Out;
    private readonly TextWriter _writer;
    private readonly string _folder = Directory.CreateTempSubdirectory("vibinggolf").FullName;

    internal Game(string config = "", bool startLovense = true, int lovensePort = 0)
    {
        // Every console line, whether from the plug-in or from the listener's background thread,
        // reaches _log through this writer. Log reads the buffer under a lock on this same writer,
        // the object the synchronized wrapper locks while writing.
        _writer = TextWriter.Synchronized(_log);
        Console.SetOut(_writer);
        Lovense = new LovenseRemoteListener(lovensePort == 0 ? FreePort() : lovensePort, "Lush");
        Paths.ConfigPath = _folder;
        ConfigFile = Path.Combine(_folder, "com.midavex.vibingbattlegolf.cfg");
        // The file exists before Plugin is added below, so the plug-in finds these values when it
        // loads. The test's own lines are appended after the Lovense ones.
        File.WriteAllText(
            ConfigFile,
            $"[Lovense]\nBase URL = http://127.0.0.1:{Lovense.Port}\nAuto Discover = false\n{config}\n");
        if (startLovense)
        {
            Lovense.Start();
        }

        NetworkClient.active = true;
        Keyboard.current = Keyboard = new Keyboard();
        CourseManager.CurrentHoleCourseIndex = 0;
        var player = new GameObject("LocalPlayer");
        Movement = player.AddComponent<PlayerMovement>();
        Inventory = player.AddComponent<PlayerInventory>();
        Golfer = player.AddComponent<PlayerGolfer>();
        Movement.isLocalPlayer = Inventory.isLocalPlayer = Golfer.isLocalPlayer = true;
        Golfer.OwnBall = new GolfBall();
        ProgressBar = new GameObject("HoleProgressBar").AddComponent<HoleProgressBarUi>();

        // Added last: AddComponent runs Awake at once, so the plug-in loads with the config path,
        // local player and progress bar already in place.
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        if (startLovense)
        {
            Assert.True(RunUntil(() => Logged("Lovense connected via")), Log);
        }
    }

    internal LovenseRemoteListener Lovense { get; }

    internal string ConfigFile { get; }

    internal Keyboard Keyboard { get; }

    internal PlayerMovement Movement { get; }

    internal PlayerInventory Inventory { get; }

    internal PlayerGolfer Golfer { get; }

    internal HoleProgressBarUi ProgressBar { get; }

    internal string Log
    {
        get
        {
            lock (_writer)
            {
                return _log.ToString();
            }
        }
    }

    /// <summary>The Lovense stand-in's lines after the discovery's GetToys.</summary>
    internal string[] Commands => Lovense.Lines.Where(line => !line.StartsWith("GetToys")).ToArray();

    /// <summary>
    /// Binding port 0 lets the OS pick a free loopback port, which is read and then released for
    /// the caller to bind.
    /// </summary>
    internal static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    internal bool Logged(string text) => Log.Contains(text);

    /// <summary>
    /// This counts matching lines, so a text that appears twice on one line counts once.
    /// </summary>
    internal int Count(string text) => Log.Split('\n').Count(line => line.Contains(text));

    /// <summary>Runs frames until done, or false after the given seconds.</summary>
    internal bool RunUntil(Func<bool> done, double seconds = 5)
    {
        Stopwatch clock = Stopwatch.StartNew();
        // done is checked before each frame, so a condition that is already true returns without
        // running any frame. The 5 ms sleep caps RunFor(0.1) at about 20 frames and lets the
        // listener and real-time waits advance.
        while (!done())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
            {
                return false;
            }

            MonoBehaviour.RunFrame();
            Thread.Sleep(5);
        }

        return true;
    }

    internal void RunFor(double seconds) => RunUntil(() => false, seconds);

    public void Dispose()
    {
        // Destroying each behaviour's game object calls OnDestroy on all of that object's
        // components, the plug-in's included, so the next Game starts with no live behaviours.
        // When a player object comes up again, it has nothing left to destroy.
        foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
        {
            UnityEngine.Object.Destroy(behaviour.gameObject);
        }

        Console.SetOut(_console);
        Lovense.Dispose();
        Directory.Delete(_folder, true);
    }
}
