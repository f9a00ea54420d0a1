/*
 * Builds the mod's whole settings surface on one BepInEx ConfigFile. That covers master, hotkey
 * and Lovense connection entries, one EventConfig per game event, two distance-scaling groups and
 * a table of per-item profiles. Load constructs the object and publishes it through the static
 * Instance, so Instance is null until Load runs and is replaced if Load runs again. The
 * constructor also fills EventEntries in a fixed order. The settings panel lists events from it,
 * and SetAllEventsEnabled walks the same array, so an event left out of EventEntries would be
 * skipped by the bulk toggle. Save writes through the ConfigFile kept at construction.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine.InputSystem;

namespace VibingBattleGolf.Config;

/// <summary>
/// Pairs a display label with its EventConfig for listing in the settings panel; the labels given
/// here repeat the ones used when each event was bound, but nothing ties the two together.
/// </summary>
internal readonly struct EventGuiEntry
{
    public readonly string Label;
    public readonly EventConfig Config;

    public EventGuiEntry(string label, EventConfig config)
    {
        Label = label;
        Config = config;
    }
}

internal sealed class ModConfig
{
    /// <summary>
    /// Assigned only by Load; code that reads it earlier gets null.
    /// </summary>
    internal static ModConfig Instance { get; private set; }

    internal ConfigEntry<bool> MasterEnabled { get; }

    internal ConfigEntry<Key> SettingsGuiKey { get; }

    internal ConfigEntry<string> LovenseBaseUrl { get; }

    internal ConfigEntry<bool> LovenseAutoDiscover { get; }

    internal ConfigEntry<string> LovensePlatformName { get; }

    internal ConfigEntry<Key> TestVibeKey { get; }

    internal ConfigEntry<bool> HoleInOneReplacesScored { get; }

    internal EventConfig ItemHit { get; }

    internal EventConfig BallHit { get; }

    internal EventConfig SwingProjectileHit { get; }

    internal EventConfig DiveHit { get; }

    internal EventConfig Knockout { get; }

    internal EventConfig Scored { get; }

    internal EventConfig HoleInOne { get; }

    internal EventConfig ItemUsed { get; }

    internal EventConfig Eliminated { get; }

    internal EventConfig EnemyKill { get; }

    internal EventConfig TestPing { get; }

    internal DistanceScalingConfig ItemHitScaling { get; }

    internal DistanceScalingConfig KnockoutScaling { get; }

    /// <summary>
    /// Filled once by BindItemProfiles during construction; outside code sees it only through the
    /// read-only Items view.
    /// </summary>
    private readonly Dictionary<ItemType, ItemVibeConfig> _items = new Dictionary<ItemType, ItemVibeConfig>();

    internal IReadOnlyDictionary<ItemType, ItemVibeConfig> Items => _items;

    /// <summary>
    /// Fixed-order array covering all eleven EventConfig properties, used both for GUI rows and for
    /// the bulk enable toggle.
    /// </summary>
    internal IReadOnlyList<EventGuiEntry> EventEntries { get; }

    private ModConfig(ConfigFile config)
    {
        // Kept so Save and SetAllEventsEnabled can persist later edits to the same file the
        // entries were bound on.
        _configFile = config;

        MasterEnabled = config.Bind(
            "General",
            "Enabled",
            true,
            "Master switch for all Lovense triggers.");

        SettingsGuiKey = config.Bind(
            "Hotkeys",
            "Settings GUI Key",
            Key.F10,
            "Toggle the in-game Vibing Battle Golf settings panel.");

        // The client trims this value and strips trailing slashes, and treats a blank value as no
        // configured URL.
        LovenseBaseUrl = config.Bind(
            "Lovense",
            "Base URL",
            "http://127.0.0.1:20010",
            "Preferred Lovense API URL. Leave as http://127.0.0.1:20010 for PC. HTTPS fallback is https://127-0-0-1.lovense.club:30010");

        // When on, the client probes candidate endpoints before trusting even the configured URL.
        LovenseAutoDiscover = config.Bind(
            "Lovense",
            "Auto Discover",
            true,
            "Try common Lovense endpoints until one works. Recommended.");

        LovensePlatformName = config.Bind(
            "Lovense",
            "Platform Name",
            "VibingBattleGolf",
            "Name shown on Lovense Remote.");

        TestVibeKey = config.Bind(
            "Hotkeys",
            "Test Vibe Key",
            Key.F9,
            "Press to send a test vibration.");

        HoleInOneReplacesScored = config.Bind(
            "Events",
            "Hole In One Replaces Scored",
            true,
            "When true, scoring in one stroke triggers Hole In One instead of the regular Scored event.");

        // Only Ball Hit, Swing Projectile Hit and Dive Hit default to power scaling; Item Hit and
        // Knockout pass false, and the remaining events fall back to the optional default of
        // false.
        ItemHit = EventConfig.Bind(
            config,
            "Events",
            "Item Hit",
            defaultEnabled: true,
            defaultStrength: 12,
            defaultDuration: 1.5f,
            defaultPreset: "",
            scaleWithPower: false);

        BallHit = EventConfig.Bind(
            config,
            "Events",
            "Ball Hit",
            defaultEnabled: true,
            defaultStrength: 14,
            defaultDuration: 1.2f,
            defaultPreset: "",
            scaleWithPower: true);

        SwingProjectileHit = EventConfig.Bind(
            config,
            "Events",
            "Swing Projectile Hit",
            defaultEnabled: true,
            defaultStrength: 10,
            defaultDuration: 1.0f,
            defaultPreset: "",
            scaleWithPower: true);

        DiveHit = EventConfig.Bind(
            config,
            "Events",
            "Dive Hit",
            defaultEnabled: true,
            defaultStrength: 9,
            defaultDuration: 0.8f,
            defaultPreset: "",
            scaleWithPower: true);

        // Knockout is the first event here with a non-blank default preset; a VibeRequest carrying
        // a non-empty preset name is serialised as a Preset command rather than a Function
        // command.
        Knockout = EventConfig.Bind(
            config,
            "Events",
            "Knockout",
            defaultEnabled: true,
            defaultStrength: 18,
            defaultDuration: 2.5f,
            defaultPreset: "earthquake",
            scaleWithPower: false);

        Scored = EventConfig.Bind(
            config,
            "Events",
            "Scored",
            defaultEnabled: true,
            defaultStrength: 10,
            defaultDuration: 2.0f,
            defaultPreset: "pulse");

        HoleInOne = EventConfig.Bind(
            config,
            "Events",
            "Hole In One",
            defaultEnabled: true,
            defaultStrength: 20,
            defaultDuration: 4.0f,
            defaultPreset: "fireworks");

        ItemUsed = EventConfig.Bind(
            config,
            "Events",
            "Item Used",
            defaultEnabled: true,
            defaultStrength: 8,
            defaultDuration: 0.8f,
            defaultPreset: "");

        Eliminated = EventConfig.Bind(
            config,
            "Events",
            "Eliminated",
            defaultEnabled: true,
            defaultStrength: 20,
            defaultDuration: 3.0f,
            defaultPreset: "fireworks");

        EnemyKill = EventConfig.Bind(
            config,
            "Events",
            "Enemy Kill",
            defaultEnabled: true,
            defaultStrength: 16,
            defaultDuration: 2.0f,
            defaultPreset: "wave");

        TestPing = EventConfig.Bind(
            config,
            "Events",
            "Test Ping",
            defaultEnabled: true,
            defaultStrength: 12,
            defaultDuration: 1.0f,
            defaultPreset: "pulse");

        // Both scaling groups share the Scaling section and are told apart only by their labels,
        // so the labels must stay distinct.
        ItemHitScaling = DistanceScalingConfig.Bind(config, "Scaling", "Item Hit");
        KnockoutScaling = DistanceScalingConfig.Bind(config, "Scaling", "Knockout");

        // Item profiles are bound here during construction, so Items is complete as soon as Load
        // returns.
        BindItemProfiles(config);

        // The order of this array is the order events appear in the panel; add new events here as
        // well as binding them, or they get no row and are missed by the bulk toggle.
        EventEntries = new[]
        {
            new EventGuiEntry("Item Hit", ItemHit),
            new EventGuiEntry("Ball Hit", BallHit),
            new EventGuiEntry("Swing Projectile Hit", SwingProjectileHit),
            new EventGuiEntry("Dive Hit", DiveHit),
            new EventGuiEntry("Knockout", Knockout),
            new EventGuiEntry("Scored", Scored),
            new EventGuiEntry("Hole In One", HoleInOne),
            new EventGuiEntry("Item Used", ItemUsed),
            new EventGuiEntry("Eliminated", Eliminated),
            new EventGuiEntry("Enemy Kill", EnemyKill),
            new EventGuiEntry("Test Ping", TestPing)
        };
    }

    /// <summary>
    /// Each call builds a new object and overwrites Instance; code holding the previous reference
    /// keeps using the old object.
    /// </summary>
    public static ModConfig Load(ConfigFile config)
    {
        Instance = new ModConfig(config);
        return Instance;
    }

    internal void Save()
    {
        _configFile.Save();
    }

    /// <summary>
    /// Sets every entry in EventEntries, Test Ping included, to the same value, then calls Save
    /// once after the loop.
    /// </summary>
    internal void SetAllEventsEnabled(bool enabled)
    {
        foreach (EventGuiEntry entry in EventEntries)
        {
            entry.Config.Enabled.Value = enabled;
        }

        Save();
    }

    /// <summary>
    /// Each call passes two tuples, the use profile first and the hit profile second, in the order
    /// BindItemProfile takes them. For example, Bomb gets strength 10 for 0.7 s on use and 16 for
    /// 1.4 s on hit. Only Burger, GiantBurger and GoldenCorn have a default preset, and only on
    /// their hit profile.
    /// </summary>
    private void BindItemProfiles(ConfigFile config)
    {
        BindItemProfile(
            config,
            ItemType.Orange,
            (4, 0.4f, ""),
            (6, 0.6f, ""));
        BindItemProfile(
            config,
            ItemType.Banana,
            (8, 0.5f, ""),
            (12, 1.0f, ""));
        BindItemProfile(
            config,
            ItemType.Bomb,
            (10, 0.7f, ""),
            (16, 1.4f, ""));
        BindItemProfile(
            config,
            ItemType.Gun,
            (6, 0.3f, ""),
            (10, 0.8f, ""));
        BindItemProfile(
            config,
            ItemType.Milk,
            (5, 0.4f, ""),
            (8, 0.7f, ""));
        BindItemProfile(
            config,
            ItemType.Taco,
            (7, 0.6f, ""),
            (11, 1.0f, ""));
        BindItemProfile(
            config,
            ItemType.Burger,
            (14, 1.0f, ""),
            (20, 2.5f, "earthquake"));
        BindItemProfile(
            config,
            ItemType.GiantBurger,
            (12, 0.8f, ""),
            (18, 2.0f, "earthquake"));
        BindItemProfile(
            config,
            ItemType.Corn,
            (9, 0.7f, ""),
            (13, 1.2f, ""));
        BindItemProfile(
            config,
            ItemType.GoldenCorn,
            (16, 1.2f, ""),
            (20, 3.0f, "fireworks"));
    }

    private void BindItemProfile(
        ConfigFile config,
        ItemType itemType,
        (int Strength, float Duration, string Preset) use,
        (int Strength, float Duration, string Preset) hit)
    {
        // Indexer assignment means binding the same ItemType twice replaces the earlier profile
        // instead of throwing.
        _items[itemType] = ItemVibeConfig.Bind(config, itemType, use, hit);
    }

    private readonly ConfigFile _configFile;
}
