/*
 * Sends a Stop after the latest scheduled duration, keeping one cancellable coroutine so each new
 * vibration pushes the stop back instead of stacking stops.
 */
using System.Collections;
using UnityEngine;

namespace VibingBattleGolf.Lovense;

internal sealed class VibeActivationTimer : MonoBehaviour
{
    private const float MinimumDurationSeconds = 0.1f;
    private LovenseClient _client;
    private Coroutine _stopCoroutine;

    public void Initialize(LovenseClient client)
    {
        _client = client;
    }

    public void ScheduleStop(float durationSeconds)
    {
        if (_stopCoroutine != null)
        {
            StopCoroutine(_stopCoroutine);
            _stopCoroutine = null;
        }

        // Durations below 0.1 s are raised, so 0 waits 0.1 s; realtime waiting ignores
        // Time.timeScale.
        float seconds = Mathf.Max(MinimumDurationSeconds, durationSeconds);
        _stopCoroutine = StartCoroutine(StopAfter(seconds));
    }

    private IEnumerator StopAfter(float seconds)
    {
        yield return new WaitForSecondsRealtime(seconds);
        _client.SendStop();
        _stopCoroutine = null;
    }
}
