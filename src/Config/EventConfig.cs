/*
 * Binds the settings for one game event under a shared section. There are seven: an enabled flag,
 * strength, duration, a preset name, a power-scaling switch, and that switch's minimum and maximum
 * multipliers. Each key is the event label plus a fixed suffix. The constructor is private, so
 * Bind is the only way to get an instance: it registers every entry on the ConfigFile and wraps
 * the returned ConfigEntry handles. Callers then read and write Value on those handles, so GUI
 * edits and file values go through the same entries.
 */
using BepInEx.Configuration;

namespace VibingBattleGolf.Config;

/// <summary>
/// Stores the ConfigEntry handles rather than copies of their values, so reading a property's Value
/// gives the current setting, not the one seen at bind time.
/// </summary>
internal sealed class EventConfig
{
    internal ConfigEntry<bool> Enabled { get; }

    internal ConfigEntry<int> Strength { get; }

    internal ConfigEntry<float> Duration { get; }

    internal ConfigEntry<string> Preset { get; }

    /// <summary>When enabled, strength can scale by hit/knockback power.</summary>
    internal ConfigEntry<bool> ScaleWithPower { get; }

    /// <summary>
    /// Lower bound of the power multiplier, accepted in 0.1–3 and defaulting to 0.6 for every
    /// event; callers cannot pick a different default.
    /// </summary>
    internal ConfigEntry<float> MinPowerScale { get; }

    /// <summary>
    /// Upper bound of the power multiplier, accepted in 0.1–3 and defaulting to 1.2 for every
    /// event.
    /// </summary>
    internal ConfigEntry<float> MaxPowerScale { get; }

    private EventConfig(
        ConfigEntry<bool> enabled,
        ConfigEntry<int> strength,
        ConfigEntry<float> duration,
        ConfigEntry<string> preset,
        ConfigEntry<bool> scaleWithPower,
        ConfigEntry<float> minPowerScale,
        ConfigEntry<float> maxPowerScale)
    {
        Enabled = enabled;
        Strength = strength;
        Duration = duration;
        Preset = preset;
        ScaleWithPower = scaleWithPower;
        MinPowerScale = minPowerScale;
        MaxPowerScale = maxPowerScale;
    }

    /// <summary>
    /// Keys are built as label plus suffix, so label "Ball Hit" gives "Ball Hit Enabled", "Ball Hit
    /// Strength" and so on. Two events bound in the same section must therefore use different
    /// labels, or their keys collide. Only the enabled, strength, duration, preset and scale-switch
    /// defaults come from the caller.
    /// </summary>
    internal static EventConfig Bind(
        ConfigFile config,
        string section,
        string label,
        bool defaultEnabled,
        int defaultStrength,
        float defaultDuration,
        string defaultPreset,
        bool scaleWithPower = false)
    {
        ConfigEntry<bool> enabled = config.Bind(
            section,
            label + " Enabled",
            defaultEnabled,
            "Turn " + label + " vibes on or off.");

        // AcceptableValueRange makes BepInEx hold strength inside 0–20, so out-of-range values
        // from the file are not passed on unchanged.
        ConfigEntry<int> strength = config.Bind(
            section,
            label + " Strength",
            defaultStrength,
            new ConfigDescription(
                label + " strength (0-20).",
                new AcceptableValueRange<int>(0, 20)));

        // Duration is held to 0.1–30 seconds, which keeps a configured zero from reaching request
        // code.
        ConfigEntry<float> duration = config.Bind(
            section,
            label + " Duration",
            defaultDuration,
            new ConfigDescription(
                label + " duration in seconds.",
                new AcceptableValueRange<float>(0.1f, 30f)));

        // Preset has no acceptable-value list, so any text the user types is kept as is, including
        // names outside the four listed.
        ConfigEntry<string> preset = config.Bind(
            section,
            label + " Preset",
            defaultPreset,
            label + " Lovense preset (pulse, wave, fireworks, earthquake). Blank uses strength/duration.");

        // The default for the scale switch comes from the optional scaleWithPower argument, which
        // is false unless the caller passes true.
        ConfigEntry<bool> scale = config.Bind(
            section,
            label + " Scale With Power",
            scaleWithPower,
            "Scale " + label + " intensity from hit power when available.");

        ConfigEntry<float> minScale = config.Bind(
            section,
            label + " Min Power Scale",
            0.6f,
            new ConfigDescription(
                "Minimum multiplier when " + label + " power scaling is enabled.",
                new AcceptableValueRange<float>(0.1f, 3f)));

        ConfigEntry<float> maxScale = config.Bind(
            section,
            label + " Max Power Scale",
            1.2f,
            new ConfigDescription(
                "Maximum multiplier when " + label + " power scaling is enabled.",
                new AcceptableValueRange<float>(0.1f, 3f)));

        return new EventConfig(enabled, strength, duration, preset, scale, minScale, maxScale);
    }
}
