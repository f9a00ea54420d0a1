/*
 * Harmony prefix and postfix around PlayerInventory.TryUseItem that send an ItemUsed vibe when the
 * local player's call returns true. The prefix stores the item equipped before the call in a
 * static field. The postfix reads that field, so the vibe names the item as it was before the use
 * ran, and falls back to the currently equipped item when none was stored.
 */
using HarmonyLib;
using Mirror;
using UnityEngine;
using VibingBattleGolf.Services;

namespace VibingBattleGolf.Patches;

/// <summary>
/// Fires ItemUsed vibes when the local player successfully consumes an item.
/// </summary>
[HarmonyPatch(typeof(PlayerInventory))]
internal static class PlayerInventoryPatches
{
    private static ItemType _lastUsedItem;

    [HarmonyPatch("TryUseItem")]
    [HarmonyPrefix]
    private static void TryUseItem_Prefix(PlayerInventory __instance)
    {
        if (__instance == null || !__instance.isLocalPlayer)
        {
            // Clearing here stops an item stored by an earlier local call from reaching this
            // call's postfix.
            _lastUsedItem = ItemType.None;
            return;
        }

        _lastUsedItem = __instance.GetEffectivelyEquippedItem(false);
    }

    [HarmonyPatch("TryUseItem")]
    [HarmonyPostfix]
    private static void TryUseItem_Postfix(PlayerInventory __instance, bool __result)
    {
        if (!__result || __instance == null || !__instance.isLocalPlayer)
        {
            return;
        }

        // ItemType.None means nothing was recorded, so the current equipment is read instead.
        ItemType itemType = _lastUsedItem != ItemType.None
            ? _lastUsedItem
            : __instance.GetEffectivelyEquippedItem(false);

        Plugin.Vibes.Trigger(VibeEvent.ItemUsed, new VibeTriggerContext(itemType: itemType));
    }
}
