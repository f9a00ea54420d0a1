/*
 * Maps game events to vibration requests. Trigger is the entry point: it checks the master switch,
 * then lets a per-item profile handle ItemHit or ItemUsed when the context names a configured
 * item. Otherwise it looks up the event's EventConfig and sends with a scale derived from distance
 * and power. Every send reaches SendValues, which clamps strength and duration, chooses a plain
 * vibrate action or a named preset, logs the request and hands it to the client.
 */
using BepInEx.Logging;
using UnityEngine;
using VibingBattleGolf.Config;
using VibingBattleGolf.Lovense;

namespace VibingBattleGolf.Services;

/// <summary>
/// Optional data for one trigger; a null field means the caller had no value, and the step that
/// would use it is skipped.
/// </summary>
internal readonly struct VibeTriggerContext
{
    public readonly ItemType? ItemType;
    public readonly float? Distance;
    public readonly float? Power;

    public VibeTriggerContext(ItemType? itemType = null, float? distance = null, float? power = null)
    {
        ItemType = itemType;
        Distance = distance;
        Power = power;
    }
}

/// <summary>
/// Central vibe dispatcher for game events.
/// </summary>
internal sealed class VibeController
{
    private readonly ManualLogSource _log;
    private readonly LovenseClient _client;

    public VibeController(ManualLogSource log, LovenseClient client)
    {
        _log = log;
        _client = client;
    }

    public void Trigger(VibeEvent vibeEvent, VibeTriggerContext context = default)
    {
        if (!ModConfig.Instance.MasterEnabled.Value)
        {
            return;
        }

        // A handled item profile returns here, so the generic ItemHit or ItemUsed config,
        // including its Enabled flag, is not consulted for that item.
        if (TryTriggerItemSpecific(vibeEvent, context))
        {
            return;
        }

        EventConfig eventConfig = GetEventConfig(vibeEvent);
        if (eventConfig is null || !eventConfig.Enabled.Value)
        {
            return;
        }

        float scale = ComputeScale(vibeEvent, eventConfig, context);
        Send(eventConfig, scale, vibeEvent.ToString());
    }

    private bool TryTriggerItemSpecific(VibeEvent vibeEvent, VibeTriggerContext context)
    {
        if (!context.ItemType.HasValue || context.ItemType.Value == ItemType.None)
        {
            return false;
        }

        ItemType key = context.ItemType.Value;
        if (!ModConfig.Instance.Items.TryGetValue(key, out ItemVibeConfig itemConfig))
        {
            return false;
        }

        switch (vibeEvent)
        {
            // The when guards make a disabled hit or use fall through to false, so the generic
            // event config is used instead.
            case VibeEvent.ItemHit when itemConfig.HitEnabled.Value:
                SendItemProfile(
                    itemConfig.HitStrength.Value,
                    itemConfig.HitDuration.Value,
                    itemConfig.HitPreset.Value,
                    ComputeDistanceScale(ModConfig.Instance.ItemHitScaling, context.Distance),
                    $"ItemHit:{context.ItemType}");
                return true;
            case VibeEvent.ItemUsed when itemConfig.UseEnabled.Value:
                // Item use is sent at scale 1; only item hits scale with distance.
                SendItemProfile(
                    itemConfig.UseStrength.Value,
                    itemConfig.UseDuration.Value,
                    itemConfig.UsePreset.Value,
                    1f,
                    $"ItemUsed:{context.ItemType}");
                return true;
        }

        return false;
    }

    private EventConfig GetEventConfig(VibeEvent vibeEvent)
    {
        ModConfig cfg = ModConfig.Instance;
        // Events with no mapping yield null, which Trigger treats as disabled.
        return vibeEvent switch
        {
            VibeEvent.ItemHit => cfg.ItemHit,
            VibeEvent.BallHit => cfg.BallHit,
            VibeEvent.SwingProjectileHit => cfg.SwingProjectileHit,
            VibeEvent.DiveHit => cfg.DiveHit,
            VibeEvent.Knockout => cfg.Knockout,
            VibeEvent.Scored => cfg.Scored,
            VibeEvent.HoleInOne => cfg.HoleInOne,
            VibeEvent.ItemUsed => cfg.ItemUsed,
            VibeEvent.Eliminated => cfg.Eliminated,
            VibeEvent.EnemyKill => cfg.EnemyKill,
            VibeEvent.TestPing => cfg.TestPing,
            _ => null,
        };
    }

    private float ComputeScale(VibeEvent vibeEvent, EventConfig eventConfig, VibeTriggerContext context)
    {
        // The factors multiply: a Knockout distance factor of 0.5 and a power factor of 1.5 give a
        // scale of 0.75.
        float scale = 1f;
        if (vibeEvent == VibeEvent.ItemHit && context.Distance.HasValue)
        {
            scale *= ComputeDistanceScale(ModConfig.Instance.ItemHitScaling, context.Distance);
        }

        if (vibeEvent == VibeEvent.Knockout && context.Distance.HasValue)
        {
            scale *= ComputeDistanceScale(ModConfig.Instance.KnockoutScaling, context.Distance);
        }

        if (eventConfig.ScaleWithPower.Value && context.Power.HasValue)
        {
            // Power is clamped to 0..1 first, so a power of 2 uses MaxPowerScale and 0.25 lands a
            // quarter of the way from MinPowerScale.
            float t = Mathf.Clamp01(context.Power.Value);
            scale *= Mathf.Lerp(eventConfig.MinPowerScale.Value, eventConfig.MaxPowerScale.Value, t);
        }

        return scale;
    }

    private static float ComputeDistanceScale(DistanceScalingConfig scaling, float? distance)
    {
        if (!distance.HasValue || !scaling.Enabled.Value)
        {
            return 1f;
        }

        // The larger distance setting becomes near and the smaller one far, so swapped settings
        // give the same result; InverseLerp clamps t. With distances 2 and 10, scales 0.5 and 1.5,
        // and a distance of 6, t is (6-10)/(2-10) = 0.5, giving 1.0; anything beyond 10 gives 0.5.
        float near = Mathf.Max(scaling.MinDistance.Value, scaling.MaxDistance.Value);
        float far = Mathf.Min(scaling.MinDistance.Value, scaling.MaxDistance.Value);
        float t = Mathf.InverseLerp(near, far, distance.Value);
        return Mathf.Lerp(scaling.MinScale.Value, scaling.MaxScale.Value, t);
    }

    private void SendItemProfile(int strength, float duration, string preset, float scale, string label)
    {
        SendValues(strength, duration, preset, scale, label);
    }

    private void Send(EventConfig eventConfig, float scale, string label)
    {
        SendValues(eventConfig.Strength.Value, eventConfig.Duration.Value, eventConfig.Preset.Value, scale, label);
    }

    private void SendValues(int strength, float duration, string preset, float scale, string label)
    {
        float clampedDuration = VibeRequest.NormalizeDuration(duration);
        // Scale is applied before rounding and clamping: strength 12 at scale 1.3 is 15.6, which
        // rounds to 16, while 12 at scale 2 is 24, which is capped at 20.
        int clampedStrength = ClampStrength(strength * scale);

        // A non-blank preset takes over and drops the strength, so scaling has no effect on preset
        // requests; a blank preset sends a "Vibrate:n" action.
        VibeRequest request = string.IsNullOrWhiteSpace(preset)
            ? new VibeRequest($"Vibrate:{clampedStrength}", clampedDuration, null)
            : new VibeRequest(null, clampedDuration, preset.Trim());

        _log.LogInfo($"Vibe trigger: {label} ({clampedDuration:0.###}s) -> {request.ToJson()}");
        _client.Send(request);
    }

    private static int ClampStrength(float value)
    {
        return Mathf.Clamp(Mathf.RoundToInt(value), 0, 20);
    }
}
