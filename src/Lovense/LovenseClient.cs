/*
 * Sends vibration commands to a Lovense endpoint through a shared LovenseRequestQueue, finding the
 * endpoint on demand. Send starts discovery when no active URL is known. Dispatch then serialises
 * the request, queues it, and asks the VibeActivationTimer to send a Stop once the request's
 * duration has passed. Discovery probes candidate URLs one at a time with GetToys, starting each
 * probe from the previous probe's callback, and the first success becomes _activeBaseUrl. Any
 * failed command clears _activeBaseUrl, so the next Send runs discovery again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.Networking;

namespace VibingBattleGolf.Lovense;

/// <summary>
/// Queues POST requests through LovenseRequestQueue.
/// </summary>
internal sealed class LovenseClient : IDisposable
{
    /// <summary>
    /// Tried in this order after the configured URL; an entry equal to the configured URL is
    /// skipped.
    /// </summary>
    private static readonly string[] DefaultEndpoints =
    {
        "http://127.0.0.1:20010",
        "https://127-0-0-1.lovense.club:30010",
        "http://127.0.0.1:30010",
        "http://127.0.0.1:34567",
        "https://127-0-0-1.lovense.club:34568"
    };

    private readonly ManualLogSource _log;
    private readonly string _configuredBaseUrl;
    private readonly bool _autoDiscover;
    private readonly LovenseRequestQueue _queue;
    /// <summary>
    /// Optional and set after construction through SetTimer, because the timer itself needs this
    /// client; while it is null, Dispatch sends commands but schedules no Stop.
    /// </summary>
    private VibeActivationTimer _timer;
    /// <summary>
    /// Null means no working endpoint is known. A successful probe sets it, and any failed command
    /// clears it.
    /// </summary>
    private string _activeBaseUrl;
    private bool _discoveryInProgress;

    public string PlatformName { get; }

    public LovenseClient(
        ManualLogSource log,
        string baseUrl,
        string platformName,
        bool autoDiscover,
        LovenseRequestQueue queue)
    {
        _log = log;
        // Surrounding spaces and trailing slashes are removed; a blank or whitespace-only value
        // becomes null.
        _configuredBaseUrl = string.IsNullOrWhiteSpace(baseUrl) ? null : baseUrl.Trim().TrimEnd('/');
        PlatformName = platformName;
        _autoDiscover = autoDiscover;
        _queue = queue;
        // With auto discovery on, the configured URL is not used until a probe succeeds; with it
        // off and a URL configured, commands go straight to that URL with no GetToys probe.
        _activeBaseUrl = _autoDiscover || string.IsNullOrWhiteSpace(_configuredBaseUrl)
            ? null
            : _configuredBaseUrl;
    }

    public void SetTimer(VibeActivationTimer timer)
    {
        _timer = timer;
    }

    public void Send(VibeRequest request)
    {
        if (string.IsNullOrWhiteSpace(_activeBaseUrl))
        {
            // Discovery finishes inside a queue callback, and ExecuteSynchronously runs this
            // continuation on that same thread. If discovery fails, or another discovery is
            // already running, the request is dropped and not retried.
            DiscoverAsync().ContinueWith(discovered =>
            {
                if (discovered.Result)
                {
                    Dispatch(request);
                }
            }, System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
            return;
        }

        Dispatch(request);
    }

    public void SendStop()
    {
        // Goes through Dispatch, so it is skipped when no endpoint is active, and being a Stop it
        // never schedules another stop.
        Dispatch(VibeRequest.Stop);
    }

    private void Dispatch(VibeRequest request)
    {
        QueueCommand(request.ToJson());

        // Each timed request replaces the pending stop, so the stop time follows the most recent
        // request.
        if (request.IsStop || _timer == null)
        {
            return;
        }

        _timer.ScheduleStop(request.DurationSeconds);
    }

    /// <summary>
    /// Probes known Lovense desktop endpoints until one responds to GetToys.
    /// </summary>
    public System.Threading.Tasks.Task<bool> DiscoverAsync()
    {
        var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
        // A second call during a probe round does not wait for it. It returns true only if an
        // endpoint is already active, and otherwise returns false at once.
        if (_discoveryInProgress)
        {
            if (!string.IsNullOrWhiteSpace(_activeBaseUrl))
            {
                tcs.SetResult(true);
                return tcs.Task;
            }

            tcs.SetResult(false);
            return tcs.Task;
        }

        _discoveryInProgress = true;
        // The enumerator is lazy, so candidates are produced one at a time as each probe finishes.
        TryNextEndpoint(GetCandidateEndpoints().GetEnumerator(), tcs);
        return tcs.Task;
    }

    private void TryNextEndpoint(
        IEnumerator<string> endpoints,
        System.Threading.Tasks.TaskCompletionSource<bool> tcs)
    {
        if (!endpoints.MoveNext())
        {
            // Clearing the flag lets a later Send start a fresh probe round.
            _discoveryInProgress = false;
            _log.LogWarning(
                "Lovense not reachable. Open Lovense Remote, pair your toy, keep it running, then press F9 to retry.");
            tcs.SetResult(false);
            return;
        }

        string endpoint = endpoints.Current;
        // Probes go through the same queue as commands, so they wait behind pending commands, and
        // the next probe is only queued from this callback.
        _queue.Enqueue(endpoint, "{\"command\":\"GetToys\"}", _log, result =>
        {
            if (result.Success)
            {
                _activeBaseUrl = endpoint;
                _discoveryInProgress = false;
                _log.LogInfo($"Lovense connected via {endpoint}.");
                if (!string.IsNullOrWhiteSpace(result.ToySummary))
                {
                    _log.LogInfo($"Lovense toys: {result.ToySummary}");
                }

                tcs.TrySetResult(true);
                return;
            }

            _log.LogDebug($"Lovense probe failed for {endpoint}: {result.Error}");
            TryNextEndpoint(endpoints, tcs);
        });
    }

    private void QueueCommand(string json)
    {
        if (string.IsNullOrWhiteSpace(_activeBaseUrl))
        {
            _log.LogWarning("Lovense command skipped because no endpoint is connected.");
            return;
        }

        // Any failure, including a non-200 API code reported by the parser, clears the endpoint,
        // so the next Send rediscovers.
        _queue.Enqueue(_activeBaseUrl, json, _log, result =>
        {
            if (result.Success)
            {
                return;
            }

            _log.LogWarning($"Lovense command failed on {_activeBaseUrl}: {result.Error}");
            _activeBaseUrl = null;
        });
    }

    private IEnumerable<string> GetCandidateEndpoints()
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // The configured URL is tried first and is the only candidate when auto discovery is off;
        // the case-insensitive set drops a default entry equal to it.
        if (!string.IsNullOrWhiteSpace(_configuredBaseUrl) && seen.Add(_configuredBaseUrl))
        {
            yield return _configuredBaseUrl;
        }

        if (!_autoDiscover)
        {
            yield break;
        }

        foreach (string endpoint in DefaultEndpoints)
        {
            if (seen.Add(endpoint))
            {
                yield return endpoint;
            }
        }
    }

    public void Dispose()
    {
    }
}
