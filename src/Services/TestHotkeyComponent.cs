/*
 * Polls the keyboard every frame and, on the frame the configured test key goes down, logs it and
 * sends a TestPing vibe through the shared VibeController. When no keyboard is present it does
 * nothing.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using VibingBattleGolf.Config;

namespace VibingBattleGolf.Services;

internal sealed class TestHotkeyComponent : MonoBehaviour
{
    private void Update()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard == null)
        {
            return;
        }

        Key key = ModConfig.Instance.TestVibeKey.Value;
        if (!keyboard[key].wasPressedThisFrame)
        {
            return;
        }

        Plugin.Log.LogInfo($"Test vibe hotkey pressed ({key}). Retrying Lovense connection if needed.");
        Plugin.Vibes.Trigger(VibeEvent.TestPing);
    }
}
