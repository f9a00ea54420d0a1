/*
 * Checks the rules that the jobs rest on. The request JSON and the response parser are called
 * directly; everything else runs through a Game whose config lines switch one setting. The
 * strengths show the ball hit growing with power: Vibrate:8 at power 0, 13 at 0.5 and 17 at 1.
 */
using System.Globalization;
using System.Linq;
using Mirror;
using UnityEngine;
using VibingBattleGolf.Config;
using VibingBattleGolf.Lovense;
using Xunit;

namespace VibingBattleGolf.Tests;

/// <summary>The rules and branches that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void VibeRequest_ToJson_WritesFunctionPresetAndStop_InInvariantCulture_NeverBelowOneSecond()
    {
        // Under a comma-separator culture, 2.5 would become 2,5 if the JSON were
        // culture-sensitive. The finally restores the thread's culture for later tests.
        CultureInfo saved = CultureInfo.CurrentCulture;
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        CultureInfo.CurrentCulture = comma;
        try
        {
            // A Function carries stopPrevious, and a preset request has a name but no action. A
            // 0.4-second preset is raised to timeSec 1, while Stop keeps timeSec 0.
            Assert.Equal(
                "{\"command\":\"Function\",\"action\":\"Vibrate:7\",\"timeSec\":2.5,\"stopPrevious\":1,\"apiVer\":1}",
                new VibeRequest("Vibrate:7", 2.5f).ToJson());
            Assert.Equal(
                "{\"command\":\"Preset\",\"name\":\"pulse\",\"timeSec\":1,\"apiVer\":1}",
                new VibeRequest(null, 0.4f, "pulse").ToJson());
            Assert.Equal("{\"command\":\"Function\",\"action\":\"Stop\",\"timeSec\":0,\"apiVer\":1}", VibeRequest.Stop.ToJson());
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }

    [Fact]
    public void LovenseResponseParser_FailsEmptyGameModeOffAndOtherCodes_AndListsToyNames()
    {
        // A blank body, code 502 and any other non-200 code each fail with their own message, the
        // last quoting the raw body. Toy names are joined with a comma and a space.
        Assert.Equal("Empty response body.", LovenseResponseParser.Parse(" ").Error);
        Assert.Equal("Game Mode is off. Enable it in Lovense Remote.", LovenseResponseParser.Parse("{\"code\":502}").Error);
        Assert.Equal("Lovense API code 400: {\"code\":400}", LovenseResponseParser.Parse("{\"code\":400}").Error);

        LovenseResult toys = LovenseResponseParser.Parse("{\"code\":200,\"data\":{\"toys\":[{\"name\":\"Lush\"},{\"name\":\"Edge\"}]}}");
        Assert.True(toys.Success);
        Assert.Equal("Lush, Edge", toys.ToySummary);
    }

    [Fact]
    public void Discovery_WarnsWhenNoEndpointAnswers()
    {
        using var game = new Game(startLovense: false);

        Assert.True(game.RunUntil(() => game.Logged("Lovense not reachable.")), game.Log);
    }

    [Fact]
    public void Scaling_ByDistanceAndPower_KeepsStrengthWithin0To20()
    {
        // Clearing Knockout Preset makes a knockout send a scaled Function instead of a preset.
        // Resetting IsKnockedOut makes the second TryKnockOut new again: distance 0 gives the top
        // strength, 20, and distance 50 gives 11.
        using var game = new Game("[Events]\nKnockout Preset = ");

        game.Movement.TryKnockOut(0f, out _);
        game.Movement.IsKnockedOut = false;
        game.Movement.TryKnockOut(50f, out _);
        // Power 0.5 gives 13, between the 8 at power 0 and the 17 at power 1 in the job tests.
        game.Movement.OnLocalPlayerWillApplyGolfSwingHitPhysics(0.5f, default);

        Assert.True(game.RunUntil(() => game.Commands.Length >= 3), game.Log);
        Assert.Equal(
            new[] { "Vibrate:20", "Vibrate:11", "Vibrate:13" },
            game.Commands.Take(3).Select(command => command.Split(' ')[1]));
    }

    [Fact]
    public void ItemProfile_SwitchedOff_FallsBackToTheGenericEventWithItsDistanceScaling()
    {
        using var game = new Game("[Items]\nBomb Hit Enabled = false");

        // With the Bomb profile off, the log names plain ItemHit. The command takes the generic
        // event's 1.5 seconds and its distance-scaled strength, 7 at distance 10.
        game.Movement.OnLocalPlayerWillApplyItemHitPhysics(ItemType.Bomb, 10f, default);

        Assert.True(game.RunUntil(() => game.Commands.Length >= 1), game.Log);
        Assert.True(game.Logged("Vibe trigger: ItemHit (1.5s)"));
        Assert.Equal("Function Vibrate:7 timeSec=1.5 X-platform=VibingBattleGolf", game.Commands[0]);
    }

    [Fact]
    public void NothingIsSent_ForAnotherPlayersHits_AFailedItemUse_OrWithTheMasterSwitchOff()
    {
        using var game = new Game();
        // AddComponent leaves isLocalPlayer false, so this player's hits and knockout must be
        // ignored.
        PlayerMovement other = new GameObject("OtherPlayer").AddComponent<PlayerMovement>();

        other.OnLocalPlayerWillApplyItemHitPhysics(ItemType.Banana, 1f, default);
        other.OnLocalPlayerWillApplyGolfSwingHitPhysics(1f, default);
        other.TryKnockOut(1f, out _);
        // Nothing is equipped, so the use fails and no ItemUsed follows.
        Assert.False(game.Inventory.TryUseItem());
        // The master switch is changed live through its config entry, and the local dive hit after
        // it must also send nothing. The run gives any queued command time to arrive.
        ModConfig.Instance.MasterEnabled.Value = false;
        game.Movement.OnLocalPlayerWillApplyDiveHitPhysics(new Vector3(10f, 0f, 0f));
        game.RunFor(0.3);

        Assert.False(game.Logged("Vibe trigger"));
        Assert.Empty(game.Commands);
    }

    [Fact]
    public void HoleInOne_WithoutReplacingScored_SendsBoth()
    {
        // With replacement off, a one-stroke hole logs both Scored and HoleInOne.
        using var game = new Game("[Events]\nHole In One Replaces Scored = false");

        game.ProgressBar.Strokes = 1;
        game.Golfer.OwnBall.isInHole = true;

        Assert.True(game.RunUntil(() => game.Logged("Vibe trigger: Scored")), game.Log);
        Assert.True(game.Logged("Vibe trigger: HoleInOne"));
    }

    [Fact]
    public void Scored_OncePerHole_AgainOnTheNextHoleAndAfterTheClientStops()
    {
        using var game = new Game();

        // Three strokes is no hole in one. The ball stays in the hole through every run, so each
        // rise in the count comes from a new hole or from the client stopping and starting.
        game.ProgressBar.Strokes = 3;
        game.Golfer.OwnBall.isInHole = true;
        game.RunFor(0.2);
        Assert.Equal(1, game.Count("Vibe trigger: Scored"));

        CourseManager.CurrentHoleCourseIndex = 1;
        game.RunFor(0.1);
        Assert.Equal(2, game.Count("Vibe trigger: Scored"));

        // After the client stops and starts again, Scored counts once more on the same hole index.
        NetworkClient.active = false;
        game.RunFor(0.1);
        NetworkClient.active = true;
        game.RunFor(0.1);
        Assert.Equal(3, game.Count("Vibe trigger: Scored"));
        Assert.False(game.Logged("Vibe trigger: HoleInOne"));
    }
}
