using System.Diagnostics;
using System.IO;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace VibingBattleGolf.Tests;

/// <summary>One test for each job that the plug-in does, from load to delivery.</summary>
public class JobTests
{
    /// <summary>
    /// Game wrote only the Lovense lines, so the other sections come from the plug-in binding its
    /// defaults into the file. Auto Discover, written as false, reads back as False because the
    /// file was rewritten.
    /// </summary>
    [Fact]
    public void Load_BindsEverySectionOfTheConfigFile_PatchesTheGame_AndLogs()
    {
        using var game = new Game();

        string file = File.ReadAllText(game.ConfigFile);
        // The leading newline ties Enabled to the start of a line, so a key that merely ends in
        // Enabled cannot match.
        foreach (string line in new[]
                 {
                     "[General]", "\nEnabled = True", "[Hotkeys]", "Settings GUI Key = F10", "Test Vibe Key = F9",
                     $"[Lovense]", $"Base URL = http://127.0.0.1:{game.Lovense.Port}", "Auto Discover = False",
                     "[Events]", "Hole In One Preset = fireworks", "Test Ping Max Power Scale = 1.2",
                     "[Scaling]", "Knockout Max Distance = 10", "[Items]", "GoldenCorn Hit Preset = fireworks"
                 })
        {
            Assert.Contains(line, file);
        }

        // A postfix on TryKnockOut owned by the plug-in's Harmony id shows that the patches were
        // applied.
        HarmonyLib.Patches patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(PlayerMovement), nameof(PlayerMovement.TryKnockOut)));
        Assert.Contains(patches.Postfixes, patch => patch.owner == "com.midavex.vibingbattlegolf");
        Assert.True(game.Logged("Vibing Battle Golf v0.3.3 loaded."));
    }

    [Fact]
    public void Connect_FallsThroughARefusingUrlToTheDefaultEndpoint_AndListsItsToys()
    {
        using var game = new Game(
            $"[Lovense]\nBase URL = http://127.0.0.1:{Game.FreePort()}\nAuto Discover = true",
            lovensePort: 20010);

        Assert.True(game.Logged("Lovense connected via http://127.0.0.1:20010."));
        Assert.True(game.Logged("Lovense toys: Lush"));
    }

    [Fact]
    public void Hits_OnTheLocalPlayer_SendTheItemProfileAndEachHitsOwnVibe()
    {
        using var game = new Game();

        // Each of the local player's four hit methods gives one command, received in call order
        // and each with its own strength. The Banana log line shows the item's profile was chosen
        // over the generic ItemHit.
        game.Movement.OnLocalPlayerWillApplyItemHitPhysics(ItemType.Banana, 1f, new Vector3(10f, 0f, 0f));
        game.Movement.OnLocalPlayerWillApplyGolfSwingHitPhysics(1f, default);
        game.Movement.OnLocalPlayerWillApplySwingProjectileHitPhysics(new Vector3(20f, 0f, 0f));
        game.Movement.OnLocalPlayerWillApplyDiveHitPhysics(new Vector3(0f, 15f, 0f));

        Assert.True(game.RunUntil(() => game.Commands.Length >= 4), game.Log);
        Assert.True(game.Logged("Vibe trigger: ItemHit:Banana (1s)"));
        Assert.Equal(
            new[]
            {
                "Function Vibrate:14 timeSec=1 X-platform=VibingBattleGolf",
                "Function Vibrate:17 timeSec=1.2 X-platform=VibingBattleGolf",
                "Function Vibrate:12 timeSec=1 X-platform=VibingBattleGolf",
                "Function Vibrate:11 timeSec=1 X-platform=VibingBattleGolf"
            },
            game.Commands[..4]);
    }

    [Fact]
    public void Knockouts_OnlyANewKnockoutOfTheLocalPlayer_AndKnockingOutAnother()
    {
        using var game = new Game();

        // The second call finds IsKnockedOut already set, so it is not a new knockout and Knockout
        // is logged once. Knocking out another player sends the second preset.
        game.Movement.TryKnockOut(1f, out _);
        game.Movement.TryKnockOut(1f, out _);
        game.Movement.RpcInformKnockedOutOtherPlayer();

        Assert.True(game.RunUntil(() => game.Commands.Length >= 2), game.Log);
        Assert.Equal(
            new[] { "Preset earthquake timeSec=2.5 X-platform=VibingBattleGolf", "Preset wave timeSec=2 X-platform=VibingBattleGolf" },
            game.Commands[..2]);
        Assert.Equal(1, game.Count("Vibe trigger: Knockout"));
    }

    [Fact]
    public void ItemUsed_SendsTheUsedItemsProfile()
    {
        using var game = new Game();

        // Bomb is equipped, so TryUseItem succeeds and empties the slot. The log's 0.7s still goes
        // out as timeSec=1.
        game.Inventory.EquippedItem = ItemType.Bomb;
        Assert.True(game.Inventory.TryUseItem());

        Assert.True(game.RunUntil(() => game.Commands.Length >= 1), game.Log);
        Assert.True(game.Logged("Vibe trigger: ItemUsed:Bomb (0.7s)"));
        Assert.Equal("Function Vibrate:10 timeSec=1 X-platform=VibingBattleGolf", game.Commands[0]);
    }

    [Fact]
    public void MatchProgress_HoleInOneReplacesScored_ThenEliminated()
    {
        using var game = new Game();

        // One stroke with the ball in the hole is a hole in one. The short run lets it be seen
        // before the elimination, and with replacement on, Scored never appears.
        game.ProgressBar.Strokes = 1;
        game.Golfer.OwnBall.isInHole = true;
        game.RunFor(0.1);
        game.Golfer.MatchResolution = PlayerMatchResolution.Eliminated;

        Assert.True(game.RunUntil(() => game.Logged("Vibe trigger: Eliminated")), game.Log);
        Assert.True(game.Logged("Vibe trigger: HoleInOne (4s)"));
        Assert.False(game.Logged("Vibe trigger: Scored"));
        Assert.True(game.RunUntil(() => game.Commands.Length >= 2), game.Log);
        Assert.Equal(
            new[] { "Preset fireworks timeSec=4 X-platform=VibingBattleGolf", "Preset fireworks timeSec=3 X-platform=VibingBattleGolf" },
            game.Commands[..2]);

        // A new local golfer, as after a scene change, is tracked in place of the destroyed one.
        Object.Destroy(game.Golfer.gameObject);
        var golfer = new GameObject("LocalPlayer").AddComponent<PlayerGolfer>();
        golfer.isLocalPlayer = true;
        golfer.OwnBall = new GolfBall { isInHole = true };
        game.ProgressBar.Strokes = 2;
        // A new hole index lets Scored, already used on hole 0, fire again. This time there are
        // two strokes, so it is not a hole in one.
        CourseManager.CurrentHoleCourseIndex = 1;
        Assert.True(game.RunUntil(() => game.Logged("Vibe trigger: Scored")), game.Log);
    }

    [Fact]
    public void TestHotkey_SendsTestPing_AndDiscoversAgainAfterAFailedCommand()
    {
        using var game = new Game();

        game.Lovense.Stop();
        // A press counts only in the next frame, which RunUntil runs.
        game.Keyboard.Press(Key.F9);
        Assert.True(game.RunUntil(() => game.Logged("Lovense command failed on")), game.Log);
        game.Lovense.Start();
        game.Keyboard.Press(Key.F9);

        Assert.True(game.RunUntil(() => game.Commands.Length >= 2), game.Log);
        Assert.Equal(
            new[] { "Preset pulse timeSec=1 X-platform=VibingBattleGolf", "Function Stop timeSec=0 X-platform=VibingBattleGolf" },
            game.Commands);
        Assert.Equal(2, game.Count("Test vibe hotkey pressed (F9)"));
        Assert.Equal(2, game.Count("Lovense connected via"));
    }

    [Fact]
    public void SettingsPanel_ChangesAreSavedAndCountFromTheNextVibe()
    {
        using var game = new Game();

        // F10 opens the panel, which can be read from GUI.screen once a frame has drawn it.
        game.Keyboard.Press(Key.F10);
        game.RunFor(0.05);
        Assert.Contains("[x] Master Enable   [Test Vibe]", GUI.screen);
        // The field typed into is the one saved as Item Hit Strength, as the file check below
        // shows.
        GUI.Type(1, "5");
        game.RunFor(0.05);
        GUI.Click("Test Vibe");
        Assert.True(game.RunUntil(() => game.Commands.Length >= 1), game.Log);
        // With Master Enable switched off, the second Test Vibe logs no TestPing, so the count
        // stays at one.
        GUI.Click("Master Enable");
        game.RunFor(0.05);
        GUI.Click("Test Vibe");
        game.RunFor(0.05);
        GUI.Click("Settings");
        game.RunFor(0.05);
        GUI.Click("Reconnect Lovense");

        Assert.True(game.RunUntil(() => GUI.screen.Contains("Lovense connected.")), GUI.screen);
        Assert.Contains("Events | Items | Settings*", GUI.screen);
        Assert.Equal(1, game.Count("Vibe trigger: TestPing"));
        // Enabled = False and the typed strength in the file show that each change is written
        // back.
        string file = File.ReadAllText(game.ConfigFile);
        Assert.Contains("\nEnabled = False", file);
        Assert.Contains("Item Hit Strength = 5", file);

        // The reconnect's status clears after three seconds, as every status does.
        Assert.True(game.RunUntil(() => !GUI.screen.Contains("Lovense connected."), 5), GUI.screen);
        // A second reconnect shows the status again and then clears it again.
        GUI.Click("Reconnect Lovense");
        Assert.True(game.RunUntil(() => GUI.screen.Contains("Lovense connected.")), GUI.screen);
        Assert.True(game.RunUntil(() => !GUI.screen.Contains("Lovense connected."), 5), GUI.screen);
    }

    [Fact]
    public void Delivery_SendsTheFunction_ThenAStopAfterTheDuration()
    {
        // Power 0 gives Vibrate:8. The command says timeSec=1, yet the Stop comes no earlier than
        // the configured 0.3 seconds after the call.
        using var game = new Game("[Events]\nBall Hit Duration = 0.3");

        Stopwatch clock = Stopwatch.StartNew();
        game.Movement.OnLocalPlayerWillApplyGolfSwingHitPhysics(0f, default);

        Assert.True(game.RunUntil(() => game.Commands.Length >= 2), game.Log);
        Assert.True(clock.Elapsed.TotalSeconds >= 0.3);
        Assert.Equal(
            new[] { "Function Vibrate:8 timeSec=1 X-platform=VibingBattleGolf", "Function Stop timeSec=0 X-platform=VibingBattleGolf" },
            game.Commands);
    }
}
