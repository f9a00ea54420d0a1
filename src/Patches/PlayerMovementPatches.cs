/*
 * Harmony postfixes on PlayerMovement turn local-player hit, knockout and kill callbacks into
 * vibration triggers. Each postfix returns early unless the instance is the local player. It then
 * converts the incoming velocity or power into a power value and passes a VibeTriggerContext to
 * Plugin.Vibes.
 */
using HarmonyLib;
using UnityEngine;
using VibingBattleGolf.Services;

namespace VibingBattleGolf.Patches;

[HarmonyPatch(typeof(PlayerMovement))]
internal static class PlayerMovementPatches
{
    [HarmonyPatch(nameof(PlayerMovement.OnLocalPlayerWillApplyItemHitPhysics))]
    [HarmonyPostfix]
    private static void OnLocalPlayerWillApplyItemHitPhysics_Postfix(
        PlayerMovement __instance,
        ItemType itemType,
        float distance,
        Vector3 incomingVelocityChange)
    {
        if (__instance == null || !__instance.isLocalPlayer)
        {
            return;
        }

        // Not clamped, unlike the other hit patches, so a velocity change of magnitude 30 gives
        // power 1.5.
        float power = incomingVelocityChange.magnitude / 20f;
        Plugin.Vibes.Trigger(VibeEvent.ItemHit, new VibeTriggerContext(itemType, distance, power));
    }

    [HarmonyPatch(nameof(PlayerMovement.OnLocalPlayerWillApplyGolfSwingHitPhysics))]
    [HarmonyPostfix]
    private static void OnLocalPlayerWillApplyGolfSwingHitPhysics_Postfix(
        PlayerMovement __instance,
        float power,
        Vector3 incomingVelocityChange)
    {
        if (__instance == null || !__instance.isLocalPlayer)
        {
            return;
        }

        float velocityPower = incomingVelocityChange.magnitude / 25f;
        // The larger of the game's power and velocity/25 is used, clamped to 0–1. For example,
        // power 0.4 with a velocity change of magnitude 15 gives max(0.4, 0.6) = 0.6.
        float normalized = Mathf.Clamp01(Mathf.Max(power, velocityPower));
        Plugin.Vibes.Trigger(VibeEvent.BallHit, new VibeTriggerContext(null, null, normalized));
    }

    [HarmonyPatch(nameof(PlayerMovement.OnLocalPlayerWillApplySwingProjectileHitPhysics))]
    [HarmonyPostfix]
    private static void OnLocalPlayerWillApplySwingProjectileHitPhysics_Postfix(
        PlayerMovement __instance,
        Vector3 incomingVelocityChange)
    {
        if (__instance == null || !__instance.isLocalPlayer)
        {
            return;
        }

        // Reaches full power 1 at a velocity change of magnitude 20 or more.
        float power = Mathf.Clamp01(incomingVelocityChange.magnitude / 20f);
        Plugin.Vibes.Trigger(VibeEvent.SwingProjectileHit, new VibeTriggerContext(null, null, power));
    }

    [HarmonyPatch(nameof(PlayerMovement.OnLocalPlayerWillApplyDiveHitPhysics))]
    [HarmonyPostfix]
    private static void OnLocalPlayerWillApplyDiveHitPhysics_Postfix(
        PlayerMovement __instance,
        Vector3 appliedVelocity)
    {
        if (__instance == null || !__instance.isLocalPlayer)
        {
            return;
        }

        // Dive hits use the applied velocity over 15, so magnitude 15 or more gives full power.
        float power = Mathf.Clamp01(appliedVelocity.magnitude / 15f);
        Plugin.Vibes.Trigger(VibeEvent.DiveHit, new VibeTriggerContext(null, null, power));
    }

    [HarmonyPatch(nameof(PlayerMovement.TryKnockOut))]
    [HarmonyPostfix]
    private static void TryKnockOut_Postfix(PlayerMovement __instance, ref bool isNewKnockout, float distance)
    {
        // isNewKnockout is read after the original method has run, so only new knockouts vibrate
        // and repeat calls for an already knocked-out player do not.
        if (!isNewKnockout || __instance == null || !__instance.isLocalPlayer)
        {
            return;
        }

        Plugin.Vibes.Trigger(VibeEvent.Knockout, new VibeTriggerContext(null, distance, null));
    }

    [HarmonyPatch(nameof(PlayerMovement.RpcInformKnockedOutOtherPlayer))]
    [HarmonyPostfix]
    private static void RpcInformKnockedOutOtherPlayer_Postfix(PlayerMovement __instance)
    {
        if (__instance == null || !__instance.isLocalPlayer)
        {
            return;
        }

        // Kills pass an empty context, with no item, distance or power.
        Plugin.Vibes.Trigger(VibeEvent.EnemyKill, default(VibeTriggerContext));
    }
}
