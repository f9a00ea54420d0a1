/*
 * Binds two profiles of four entries for one item type in the Items section: one for using the
 * item and one for being hit by it. Bind passes each profile's defaults to BindProfile.
 * BindProfile builds the keys from the item's enum name plus "Use" or "Hit". The private
 * constructor unpacks the two returned tuples into the eight properties.
 */
using BepInEx.Configuration;

namespace VibingBattleGolf.Config;

/// <summary>Per-item vibe profiles: one for using the item, one for being hit by it.</summary>
internal sealed class ItemVibeConfig
{
    private const string Section = "Items";

    internal ItemType ItemType { get; }

    internal ConfigEntry<bool> UseEnabled { get; }

    internal ConfigEntry<int> UseStrength { get; }

    internal ConfigEntry<float> UseDuration { get; }

    internal ConfigEntry<string> UsePreset { get; }

    internal ConfigEntry<bool> HitEnabled { get; }

    internal ConfigEntry<int> HitStrength { get; }

    internal ConfigEntry<float> HitDuration { get; }

    internal ConfigEntry<string> HitPreset { get; }

    private ItemVibeConfig(
        ItemType itemType,
        (ConfigEntry<bool> Enabled, ConfigEntry<int> Strength, ConfigEntry<float> Duration, ConfigEntry<string> Preset) use,
        (ConfigEntry<bool> Enabled, ConfigEntry<int> Strength, ConfigEntry<float> Duration, ConfigEntry<string> Preset) hit)
    {
        ItemType = itemType;
        (UseEnabled, UseStrength, UseDuration, UsePreset) = use;
        (HitEnabled, HitStrength, HitDuration, HitPreset) = hit;
    }

    internal static ItemVibeConfig Bind(
        ConfigFile config,
        ItemType itemType,
        (int Strength, float Duration, string Preset) use,
        (int Strength, float Duration, string Preset) hit)
    {
        // The labels use the enum member's name, so keys read like "<name> Use Strength". Renaming
        // a member leaves the values saved under the old key unread.
        return new ItemVibeConfig(
            itemType,
            BindProfile(config, itemType + " Use", use),
            BindProfile(config, itemType + " Hit", hit));
    }

    private static (ConfigEntry<bool>, ConfigEntry<int>, ConfigEntry<float>, ConfigEntry<string>) BindProfile(
        ConfigFile config,
        string label,
        (int Strength, float Duration, string Preset) defaults)
    {
        // Enabled defaults to true for every item; only the strength, duration and preset defaults
        // come from the caller.
        ConfigEntry<bool> enabled = config.Bind(
            Section,
            label + " Enabled",
            true,
            "Turn " + label + " vibes on or off. Off falls back to the generic event.");

        // A file value outside 0–20 is clamped, e.g. 25 reads as 20.
        ConfigEntry<int> strength = config.Bind(
            Section,
            label + " Strength",
            defaults.Strength,
            new ConfigDescription(
                label + " strength (0-20).",
                new AcceptableValueRange<int>(0, 20)));

        ConfigEntry<float> duration = config.Bind(
            Section,
            label + " Duration",
            defaults.Duration,
            new ConfigDescription(
                label + " duration in seconds.",
                new AcceptableValueRange<float>(0.1f, 30f)));

        // This entry has no acceptable range, so any text is kept as given, blank included.
        ConfigEntry<string> preset = config.Bind(
            Section,
            label + " Preset",
            defaults.Preset,
            label + " Lovense preset (pulse, wave, fireworks, earthquake). Blank uses strength/duration.");

        return (enabled, strength, duration, preset);
    }
}
