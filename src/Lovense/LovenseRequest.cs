/*
 * Models one Lovense command, serialises it to the local API's JSON body, and sends queued bodies
 * one at a time from a Unity component. VibeRequest.ToJson chooses a Stop, Preset or Function
 * command. LovenseRequestQueue starts at most one request per frame while idle and posts it to the
 * base URL's /command path in a coroutine. It turns the HTTP outcome and the body parsed by
 * LovenseResponseParser into a LovenseResult for the caller's callback. The queue needs its client
 * set through Initialize before any send, because BuildRequest reads the client's platform name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.Networking;

namespace VibingBattleGolf.Lovense;

internal readonly struct VibeRequest
{
    /// <summary>
    /// Floor for timed commands: durations of zero or less become 1 second, and serialised
    /// durations below 1 second are raised to 1.
    /// </summary>
    private const float LovenseMinimumTimedSeconds = 1f;

    public readonly string Action;
    public readonly float DurationSeconds;
    public readonly string PresetName;

    public bool IsStop => string.Equals(Action, "Stop", StringComparison.Ordinal);

    /// <summary>
    /// Carries duration 0, which NormalizeDuration turns into 1; ToJson ignores the duration for
    /// Stop anyway.
    /// </summary>
    public static VibeRequest Stop => new("Stop", 0f);

    public VibeRequest(string action, float durationSeconds, string presetName = null)
    {
        Action = action;
        // Only non-positive values are changed here. A 0 becomes 1, but 0.5 stays 0.5, while
        // FormatApiDuration later sends 1. So DurationSeconds, which drives the local stop timer,
        // can be shorter than the timeSec sent.
        DurationSeconds = NormalizeDuration(durationSeconds);
        PresetName = presetName;
    }

    public string ToJson()
    {
        if (IsStop)
        {
            // Stop always sends timeSec 0, whatever DurationSeconds holds.
            return "{\"command\":\"Function\",\"action\":\"Stop\",\"timeSec\":0,\"apiVer\":1}";
        }

        string duration = FormatApiDuration(DurationSeconds);
        if (!string.IsNullOrEmpty(PresetName))
        {
            // With a preset set, Action is not sent and no stopPrevious flag is included.
            return "{\"command\":\"Preset\",\"name\":\"" + PresetName + "\",\"timeSec\":" + duration + ",\"apiVer\":1}";
        }

        // Example: action "X" with duration 2.25 gives timeSec 2.25 and stopPrevious 1.
        return "{\"command\":\"Function\",\"action\":\"" + Action + "\",\"timeSec\":" + duration +
               ",\"stopPrevious\":1,\"apiVer\":1}";
    }

    public static float NormalizeDuration(float seconds)
    {
        if (seconds <= 0f)
        {
            return LovenseMinimumTimedSeconds;
        }

        return seconds;
    }

    private static string FormatApiDuration(float seconds)
    {
        // Invariant culture keeps a dot as decimal separator under any system locale; "0.###"
        // keeps at most three decimals, so 1.23456 becomes 1.235 and 2 becomes 2.
        return Mathf.Max(LovenseMinimumTimedSeconds, seconds).ToString("0.###", CultureInfo.InvariantCulture);
    }
}

internal readonly struct LovenseResult
{
    public readonly bool Success;
    public readonly string Error;
    public readonly string ToySummary;

    private LovenseResult(bool success, string error, string toySummary)
    {
        Success = success;
        Error = error;
        ToySummary = toySummary;
    }

    public static LovenseResult Fail(string error)
    {
        return new LovenseResult(false, error, null);
    }

    public static LovenseResult Ok(string toySummary = null)
    {
        return new LovenseResult(true, null, toySummary);
    }
}

internal static class LovenseResponseParser
{
    public static LovenseResult Parse(string body)
    {
        if (string.IsNullOrWhiteSpace(body))
        {
            return LovenseResult.Fail("Empty response body.");
        }

        // Only the first "code": occurrence in the body is read, whatever object it sits in.
        int? code = ExtractIntField(body, "code");
        // Checked before the general non-200 test so this code gets its own message.
        if (code == 502)
        {
            return LovenseResult.Fail("Game Mode is off. Enable it in Lovense Remote.");
        }

        // A body with no code field, or one that cannot be parsed, counts as success.
        if (code.HasValue && code.Value != 200)
        {
            return LovenseResult.Fail($"Lovense API code {code.Value}: {body}");
        }

        string toySummary = ExtractToyNames(body);
        return LovenseResult.Ok(toySummary);
    }

    private static int? ExtractIntField(string json, string field)
    {
        string needle = "\"" + field + "\":";
        int idx = json.IndexOf(needle, StringComparison.Ordinal);
        if (idx < 0)
        {
            return null;
        }

        idx += needle.Length;
        int end = idx;
        // Reads only digits and minus signs straight after the colon, so a space after the colon
        // yields an empty string and a null result.
        while (end < json.Length && (char.IsDigit(json[end]) || json[end] == '-'))
        {
            end++;
        }

        string raw = json.Substring(idx, end - idx);
        return int.TryParse(raw, out int value) ? value : null;
    }

    private static string ExtractToyNames(string json)
    {
        if (!json.Contains("\"name\"", StringComparison.Ordinal))
        {
            return null;
        }

        var names = new List<string>();
        int searchFrom = 0;
        while (true)
        {
            // Matches only "name":" with no whitespace before the quote; each search resumes after
            // the closing quote, so every such name in the body is collected, whatever object it
            // belongs to.
            int nameIdx = json.IndexOf("\"name\":\"", searchFrom, StringComparison.Ordinal);
            if (nameIdx < 0)
            {
                break;
            }

            nameIdx += "\"name\":\"".Length;
            int end = json.IndexOf('"', nameIdx);
            if (end < 0)
            {
                break;
            }

            names.Add(json.Substring(nameIdx, end - nameIdx));
            searchFrom = end + 1;
        }

        // Names are joined with commas; a body that mentions "name" in another form still returns
        // null here.
        return names.Count > 0 ? string.Join(", ", names) : null;
    }
}

/// <summary>
/// Queues Lovense POST requests so burst triggers (Knockout+Eliminated, multi-item hits)
/// are sent one at a time.
/// </summary>
internal sealed class LovenseRequestQueue : MonoBehaviour
{
    private readonly struct PendingRequest
    {
        public readonly string BaseUrl;
        public readonly string Json;
        public readonly ManualLogSource Log;
        public readonly Action<LovenseResult> OnComplete;

        public PendingRequest(string baseUrl, string json, ManualLogSource log, Action<LovenseResult> onComplete)
        {
            BaseUrl = baseUrl;
            Json = json;
            Log = log;
            OnComplete = onComplete;
        }
    }

    /// <summary>
    /// Requests leave in arrival order, and _busy allows only one UnityWebRequest in flight.
    /// </summary>
    private readonly Queue<PendingRequest> _queue = new Queue<PendingRequest>();
    private LovenseClient _client;
    private bool _busy;

    public void Initialize(LovenseClient client)
    {
        _client = client;
    }

    public void Enqueue(
        string baseUrl,
        string json,
        ManualLogSource log,
        Action<LovenseResult> onComplete = null)
    {
        _queue.Enqueue(new PendingRequest(baseUrl, json, log, onComplete));
    }

    /// <summary>
    /// Polled every frame. StartCoroutine runs SendCoroutine up to its first yield at once, so
    /// _busy is already true before the next Update.
    /// </summary>
    private void Update()
    {
        if (_busy || _queue.Count == 0)
        {
            return;
        }

        PendingRequest pending = _queue.Dequeue();
        StartCoroutine(SendCoroutine(pending));
    }

    private IEnumerator SendCoroutine(PendingRequest pending)
    {
        _busy = true;
        LovenseResult result = default;

        using (UnityWebRequest webRequest = BuildRequest(pending.BaseUrl, pending.Json))
        {
            // The coroutine resumes when the request finishes or reaches its 5-second timeout.
            yield return webRequest.SendWebRequest();

            // Transport and HTTP errors become failures carrying the error text and status code; a
            // successful HTTP response can still fail through the parsed API code.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                result = LovenseResult.Fail($"{webRequest.error} ({webRequest.responseCode})");
            }
            else
            {
                result = LovenseResponseParser.Parse(webRequest.downloadHandler.text);
            }
        }

        // The callback runs after the request is disposed and before _busy clears, so anything it
        // enqueues, such as the next discovery probe, starts on a later frame.
        pending.OnComplete?.Invoke(result);
        _busy = false;
    }

    private UnityWebRequest BuildRequest(string baseUrl, string json)
    {
        string normalized = baseUrl.TrimEnd('/');
        string url = $"{normalized}/command";
        byte[] bodyRaw = Encoding.UTF8.GetBytes(json);
        var webRequest = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST)
        {
            uploadHandler = new UploadHandlerRaw(bodyRaw),
            downloadHandler = new DownloadHandlerBuffer()
        };
        // Uri.IsLoopback looks at the host text and does not resolve names, so only loopback hosts
        // such as localhost or loopback IPs get this handler, and a named host is not given it.
        if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsLoopback)
        {
            webRequest.certificateHandler = new LovenseCertificateHandler();
        }
        webRequest.uploadHandler.contentType = "application/json";
        // Throws if Initialize has not set _client.
        webRequest.SetRequestHeader("X-platform", _client.PlatformName);
        webRequest.timeout = 5;
        return webRequest;
    }
}

/// <summary>
/// Returns true for any certificate data, so any server certificate is accepted on requests that
/// use this handler.
/// </summary>
internal sealed class LovenseCertificateHandler : CertificateHandler
{
    protected override bool ValidateCertificate(byte[] certificateData)
    {
        return true;
    }
}
