/*
 * Binds five entries for one event into a caller's config section: a switch, a near and a far
 * distance, and the scale used at each. Every key starts with the caller's label, so several
 * events can share one section without their keys clashing. The constructor is private, so
 * instances come only from Bind, which returns the entries it has just bound.
 */
using BepInEx.Configuration;

namespace VibingBattleGolf.Config;

/// <summary>Scales an event's strength by distance: MaxScale at the nearer distance, MinScale at the farther one.</summary>
internal sealed class DistanceScalingConfig
{
    internal ConfigEntry<bool> Enabled { get; }

    internal ConfigEntry<float> MinDistance { get; }

    internal ConfigEntry<float> MaxDistance { get; }

    internal ConfigEntry<float> MinScale { get; }

    internal ConfigEntry<float> MaxScale { get; }

    private DistanceScalingConfig(
        ConfigEntry<bool> enabled,
        ConfigEntry<float> minDistance,
        ConfigEntry<float> maxDistance,
        ConfigEntry<float> minScale,
        ConfigEntry<float> maxScale)
    {
        Enabled = enabled;
        MinDistance = minDistance;
        MaxDistance = maxDistance;
        MinScale = minScale;
        MaxScale = maxScale;
    }

    internal static DistanceScalingConfig Bind(ConfigFile config, string section, string label)
    {
        // Enabled defaults to true, so scaling is on for every event until the file turns it off.
        ConfigEntry<bool> enabled = config.Bind(
            section,
            label + " Distance Scaling",
            true,
            "Scale " + label + " intensity by distance: stronger when near.");

        // With the defaults and the descriptions below, an event at 1 unit or nearer uses scale
        // 1.2, and one at 10 units or farther uses 0.6.
        ConfigEntry<float> minDistance = config.Bind(
            section,
            label + " Min Distance",
            1f,
            new ConfigDescription(
                "Distance at or below which " + label + " uses the max scale.",
                new AcceptableValueRange<float>(0f, 100f)));

        ConfigEntry<float> maxDistance = config.Bind(
            section,
            label + " Max Distance",
            10f,
            new ConfigDescription(
                "Distance at or beyond which " + label + " uses the min scale.",
                new AcceptableValueRange<float>(0f, 100f)));

        // Each scale is clamped to 0.1–3, so a file value of 0 is read as 0.1.
        ConfigEntry<float> minScale = config.Bind(
            section,
            label + " Min Scale",
            0.6f,
            new ConfigDescription(
                "Multiplier for " + label + " at the max distance.",
                new AcceptableValueRange<float>(0.1f, 3f)));

        ConfigEntry<float> maxScale = config.Bind(
            section,
            label + " Max Scale",
            1.2f,
            new ConfigDescription(
                "Multiplier for " + label + " at the min distance.",
                new AcceptableValueRange<float>(0.1f, 3f)));

        return new DistanceScalingConfig(enabled, minDistance, maxDistance, minScale, maxScale);
    }
}
