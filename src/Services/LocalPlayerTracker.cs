/*
 * Per-frame poller that turns the local golfer's match state into one-shot Scored, HoleInOne and
 * Eliminated vibes. While no network client is active, Update resets all state. Otherwise it
 * clears the scored latch when the course hole index changes, finds the local PlayerGolfer once,
 * and runs edge detection so each event fires on its false-to-true transition. Hole-in-one is
 * judged from the stroke count shown on the hole progress bar, which is read through a Harmony
 * field accessor.
 */
using HarmonyLib;
using UnityEngine;
using VibingBattleGolf.Config;

namespace VibingBattleGolf.Services;

/// <summary>
/// Tracks the local PlayerGolfer for scored / eliminated state transitions.
/// </summary>
internal sealed class LocalPlayerTracker : MonoBehaviour
{
    private PlayerGolfer _localGolfer;
    private int _lastHoleIndex = -1;
    private bool _wasScored;
    private bool _wasEliminated;

    private void Update()
    {
        if (!Mirror.NetworkClient.active)
        {
            ResetState();
            return;
        }

        TrackHoleChanges();

        if (_localGolfer == null)
        {
            _localGolfer = FindLocalGolfer();
        }

        if (_localGolfer == null)
        {
            return;
        }

        TrackScored();
        TrackEliminated();
    }

    private void TrackHoleChanges()
    {
        int holeIndex = CourseManager.CurrentHoleCourseIndex;
        // A stored -1 means no hole has been seen yet, so the first reading only records the
        // index; a change such as hole 2 to hole 3 clears the latch so scoring on the new hole
        // counts as a fresh transition.
        if (_lastHoleIndex != -1 && holeIndex != _lastHoleIndex)
        {
            _wasScored = false;
        }

        _lastHoleIndex = holeIndex;
    }

    private void TrackScored()
    {
        // Either the Completed match resolution or the player's own ball reporting isInHole counts
        // as scored.
        bool scored = _localGolfer.MatchResolution == PlayerMatchResolution.Completed ||
                      (_localGolfer.OwnBall != null && _localGolfer.OwnBall.isInHole);
        if (scored && !_wasScored)
        {
            if (TryTriggerHoleInOne())
            {
                // Hole-in-one latched as the _wasScored edge, so this transition
                // does NOT also deliver the generic Scored vibe.
                _wasScored = true;
                return;
            }

            Plugin.Vibes.Trigger(VibeEvent.Scored);
        }

        // Copying the current value lets the latch drop back to false once neither condition
        // holds, which re-arms the edge.
        _wasScored = scored;
    }

    private bool TryTriggerHoleInOne()
    {
        if (!ModConfig.Instance.HoleInOne.Enabled.Value)
        {
            return false;
        }

        // A missing progress bar yields -1, so it never counts as a hole-in-one.
        int displayedStrokes = GetDisplayedStrokes();
        if (displayedStrokes != 1)
        {
            return false;
        }

        Plugin.Vibes.Trigger(VibeEvent.HoleInOne);
        // The HoleInOne vibe is sent whenever the displayed strokes equal 1; the return value only
        // decides whether the caller skips Scored, so with the option off both vibes fire in the
        // same frame.
        return ModConfig.Instance.HoleInOneReplacesScored.Value;
    }

    /// <summary>
    /// Delegate for reading the private displayedStrokes int field of HoleProgressBarUi.
    /// </summary>
    private static readonly AccessTools.FieldRef<HoleProgressBarUi, int> DisplayedStrokes =
        AccessTools.FieldRefAccess<HoleProgressBarUi, int>("displayedStrokes");

    private static int GetDisplayedStrokes()
    {
        HoleProgressBarUi ui = HoleProgressBarUi.Instance;
        if (ui == null)
        {
            return -1;
        }

        return DisplayedStrokes(ui);
    }

    private void TrackEliminated()
    {
        bool eliminated = _localGolfer.MatchResolution == PlayerMatchResolution.Eliminated;
        if (eliminated && !_wasEliminated)
        {
            Plugin.Vibes.Trigger(VibeEvent.Eliminated);
        }

        _wasEliminated = eliminated;
    }

    private static PlayerGolfer FindLocalGolfer()
    {
        // Searches every PlayerGolfer in the scene; it runs only while nothing is cached, that is
        // until the local golfer appears or the cached one is destroyed, because Unity's == null
        // is true for destroyed objects.
        PlayerGolfer[] golfers = Object.FindObjectsByType<PlayerGolfer>(FindObjectsSortMode.None);
        foreach (PlayerGolfer golfer in golfers)
        {
            if (golfer != null && golfer.isLocalPlayer)
            {
                return golfer;
            }
        }

        return null;
    }

    private void ResetState()
    {
        // Dropping the cached golfer forces a fresh search once a client is active again.
        _localGolfer = null;
        _wasScored = false;
        _wasEliminated = false;
        _lastHoleIndex = -1;
    }
}
