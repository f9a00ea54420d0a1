/*
 * Entry point that builds the mod's services once on load and removes them on destroy. Awake reads
 * config and creates one persistent GameObject that hosts the request queue and the activation
 * timer. It wires both to the LovenseClient, and the client back to the timer, then publishes the
 * client and a VibeController through static properties. After that it applies every Harmony patch
 * and adds the tracker, hotkey and settings components. Endpoint discovery starts last and is not
 * awaited.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using VibingBattleGolf.Config;
using VibingBattleGolf.Lovense;
using VibingBattleGolf.Services;
using VibingBattleGolf.UI;

namespace VibingBattleGolf;

[BepInPlugin("com.midavex.vibingbattlegolf", "Vibing Battle Golf", "0.3.3")]
public sealed class Plugin : BaseUnityPlugin
{
    private Harmony _harmony;
    private LovenseClient _client;

    internal static ManualLogSource Log { get; private set; }
    internal static VibeController Vibes { get; private set; }
    internal static LovenseClient Lovense { get; private set; }

    private void Awake()
    {
        Log = Logger;
        ModConfig config = ModConfig.Load(Config);

        // DontDestroyOnLoad keeps this host and every component added to it alive across scene
        // loads.
        GameObject host = new GameObject("VibingBattleGolfTracker");
        Object.DontDestroyOnLoad(host);
        LovenseRequestQueue queue = host.AddComponent<LovenseRequestQueue>();
        VibeActivationTimer timer = host.AddComponent<VibeActivationTimer>();
        _client = new LovenseClient(Log, config.LovenseBaseUrl.Value, config.LovensePlatformName.Value, config.LovenseAutoDiscover.Value, queue);
        // The client takes the queue in its constructor, so the queue and timer can only be given
        // the client afterwards, and SetTimer completes the two-way link.
        queue.Initialize(_client);
        timer.Initialize(_client);
        _client.SetTimer(timer);
        Lovense = _client;

        // Vibes must be set before PatchAll and before the components that call Plugin.Vibes are
        // added.
        Vibes = new VibeController(Log, _client);
        _harmony = new Harmony("com.midavex.vibingbattlegolf");
        _harmony.PatchAll();
        host.AddComponent<LocalPlayerTracker>();
        host.AddComponent<TestHotkeyComponent>();
        host.AddComponent<SettingsGuiComponent>();

        // The returned task is not awaited, so Awake logs and returns while discovery is still
        // running.
        _client.DiscoverAsync();
        Log.LogInfo("Vibing Battle Golf v0.3.3 loaded.");
    }

    private void OnDestroy()
    {
        _harmony?.UnpatchSelf();
        _client?.Dispose();
    }
}
