// Does the host's part: BepInEx loads the plug-in, and the game runs about 60 frames a second with a local player
// whose events are raised by the commands read from standard input between frames (see README.md).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using VibingBattleGolf;

// A background reader queues input lines so the frame loop never blocks on Console.ReadLine.
// IsBackground lets the process exit while the reader is still waiting.
var commands = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        commands.Add(line);
    }

    commands.CompleteAdding();
}) { IsBackground = true }.Start();

// The game: a network client with a keyboard and the local player.
NetworkClient.active = true;
Keyboard.current = new Keyboard();
var player = new GameObject("LocalPlayer");
PlayerMovement movement = player.AddComponent<PlayerMovement>();
PlayerInventory inventory = player.AddComponent<PlayerInventory>();
PlayerGolfer golfer = player.AddComponent<PlayerGolfer>();
movement.isLocalPlayer = inventory.isLocalPlayer = golfer.isLocalPlayer = true;
golfer.OwnBall = new GolfBall();
HoleProgressBarUi progressBar = new GameObject("HoleProgressBar").AddComponent<HoleProgressBarUi>();

// BepInEx's part.
var bepInEx = new GameObject("BepInEx_Manager");
bepInEx.AddComponent<Plugin>();

// Unscaled game time before which no command is taken; the "wait" command moves it forward.
float waitUntil = 0f;
while (true)
{
    // A frame runs on every pass, whether or not a command is ready, and the 16 ms sleep gives
    // roughly 60 passes a second.
    MonoBehaviour.RunFrame();
    Thread.Sleep(16);
    // Frames run without a command while a wait is pending, or while the queue is empty but input
    // may still arrive. Once input has ended with nothing queued, control falls through to
    // TryTake.
    if (Time.unscaledTime < waitUntil || (commands.Count == 0 && !commands.IsAddingCompleted))
    {
        continue;
    }

    // TryTake fails only when input has ended and nothing is queued; that, or a quit line, ends
    // the loop.
    if (!commands.TryTake(out string command) || command.Trim() == "quit")
    {
        break;
    }

    // Echoes piped commands so the output shows which command produced each reply.
    if (Console.IsInputRedirected)
    {
        Console.WriteLine("> " + command);
    }

    // Runs of spaces give no empty words, and a blank line gives no words at all, which the ""
    // case ignores.
    string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Number, Speed and Item parse their word only when a case calls them, so a missing or
    // malformed word throws an exception that the catch below reports.
    string Rest(int skip) => string.Join(" ", words[skip..]);
    float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
    // Puts the number into x only, e.g. "divehit 4" passes (4, 0, 0).
    Vector3 Speed(int i) => new Vector3(Number(i), 0f, 0f);
    ItemType Item(int i) => Enum.Parse<ItemType>(words[i], true);
    try
    {
        switch (words.Length == 0 ? "" : words[0])
        {
            case "": break;
            case "key": Keyboard.current.Press(Enum.Parse<Key>(words[1], true)); break;
            case "itemhit": movement.OnLocalPlayerWillApplyItemHitPhysics(Item(1), Number(2), Speed(3)); break;
            case "swinghit": movement.OnLocalPlayerWillApplyGolfSwingHitPhysics(Number(1), Speed(2)); break;
            case "projectilehit": movement.OnLocalPlayerWillApplySwingProjectileHitPhysics(Speed(1)); break;
            case "divehit": movement.OnLocalPlayerWillApplyDiveHitPhysics(Speed(1)); break;
            case "knockout": movement.TryKnockOut(Number(1), out _); break;
            case "kill": movement.RpcInformKnockedOutOtherPlayer(); break;
            case "equip": inventory.EquippedItem = Item(1); break;
            case "use": inventory.TryUseItem(); break;
            case "stroke": progressBar.Strokes++; break;
            case "sink": golfer.OwnBall.isInHole = true; break;
            case "eliminate": golfer.MatchResolution = PlayerMatchResolution.Eliminated; break;
            case "nexthole":
                CourseManager.CurrentHoleCourseIndex++;
                golfer.OwnBall.isInHole = false;
                progressBar.Strokes = 0;
                movement.IsKnockedOut = false;
                break;
            case "gui": Console.Write(GUI.screen.Length > 0 ? GUI.screen : "(the settings panel is closed: key F10)\n"); break;
            case "click": GUI.Click(Rest(1)); break;
            case "type": GUI.Type(int.Parse(words[1], CultureInfo.InvariantCulture), Rest(2)); break;
            // E.g. "wait 1.5" at unscaled time 10 holds every later command until 11.5 while
            // frames keep running.
            case "wait": waitUntil = Time.unscaledTime + Number(1); break;
            default: Console.WriteLine($"unknown command: {command}"); break;
        }
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
    {
        // Only parse and lookup errors are caught, so the loop goes on to the next command; any
        // other exception ends the program.
        Console.WriteLine($"bad command: {command} ({e.Message})");
    }
}

UnityEngine.Object.Destroy(bepInEx);
return 0;
