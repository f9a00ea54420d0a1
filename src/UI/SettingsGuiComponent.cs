/*
 * Immediate-mode overlay for editing ModConfig values in game. Update toggles visibility on the
 * configured key and clears status messages once they expire. OnGUI draws a fixed-size, draggable
 * window containing a master row, a three-tab toolbar and the selected tab. Every control is drawn
 * from the current config value each frame, and the value is written back and saved only when the
 * control returns something different, so idle frames cause no saves. Button actions post a status
 * line that lasts three unscaled seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using VibingBattleGolf.Config;
using VibingBattleGolf.Services;

namespace VibingBattleGolf.UI;

/// <summary>
/// OnGUI overlay for vibe strengths and toggles without editing BepInEx config files.
/// </summary>
internal sealed class SettingsGuiComponent : MonoBehaviour
{
    private const int WindowWidth = 420;
    private const int WindowHeight = 520;
    /// <summary>
    /// The order matches the _tab cases in DrawWindow: 0 is Events, 1 is Items, and any other value
    /// is Settings.
    /// </summary>
    private static readonly string[] TabLabels = { "Events", "Items", "Settings" };

    private bool _visible;
    private int _tab;
    private Vector2 _eventsScroll;
    private Vector2 _itemsScroll;
    private Rect _windowRect;
    private string _statusMessage = "";
    /// <summary>
    /// Zero means no message is pending; otherwise this holds the unscaledTime after which the
    /// message is cleared.
    /// </summary>
    private float _statusExpires;
    private GUIStyle _headerStyle;
    private GUIStyle _toggleStyle;
    /// <summary>
    /// GUI.skin may only be used inside OnGUI, so the styles are built there on first draw rather
    /// than in Awake.
    /// </summary>
    private bool _stylesReady;

    private void Awake()
    {
        // Only width and height are reset later, so a position the player drags to is kept while
        // the window is hidden and shown again.
        _windowRect = new Rect(20f, 80f, WindowWidth, WindowHeight);
    }

    private void Update()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard == null)
        {
            return;
        }

        Key key = ModConfig.Instance.SettingsGuiKey.Value;
        if (keyboard[key].wasPressedThisFrame)
        {
            _visible = !_visible;
            if (_visible)
            {
                ResetWindowSize();
            }
        }

        // Unscaled time lets messages expire even while the game's timeScale is zero.
        if (_statusExpires > 0f && Time.unscaledTime > _statusExpires)
        {
            _statusMessage = "";
            _statusExpires = 0f;
        }
    }

    private void OnGUI()
    {
        if (!_visible)
        {
            return;
        }

        EnsureStyles();
        // GUI.Window returns the rect after any drag, and the fixed id keeps the window's identity
        // stable between frames.
        _windowRect = GUI.Window(78257, _windowRect, DrawWindow, "Vibing Battle Golf");
        // Forcing the size back after each draw stops the layout content from resizing the window;
        // only its position persists.
        ResetWindowSize();
    }

    private void DrawWindow(int id)
    {
        GUILayout.BeginVertical();

        DrawMasterRow();
        DrawTabBar();
        GUILayout.Space(4f);

        switch (_tab)
        {
            case 0:
                DrawEventsTab();
                break;
            case 1:
                DrawItemsTab();
                break;
            default:
                DrawSettingsTab();
                break;
        }

        if (!string.IsNullOrEmpty(_statusMessage))
        {
            GUILayout.Label(_statusMessage);
        }

        GUILayout.Space(8f);
        GUILayout.Label($"Press {ModConfig.Instance.SettingsGuiKey.Value} to close", GUI.skin.label);
        GUILayout.EndVertical();
        // Only the top 24 pixels act as a drag handle, so dragging does not interfere with the
        // controls below.
        GUI.DragWindow(new Rect(0f, 0f, _windowRect.width, 24f));
    }

    private void ResetWindowSize()
    {
        _windowRect.width = WindowWidth;
        _windowRect.height = WindowHeight;
    }

    private void DrawMasterRow()
    {
        GUILayout.BeginHorizontal();
        ModConfig cfg = ModConfig.Instance;
        bool master = GUILayout.Toggle(cfg.MasterEnabled.Value, " Master Enable", _toggleStyle);
        // Comparing before writing keeps repaints from saving the config every frame.
        if (master != cfg.MasterEnabled.Value)
        {
            cfg.MasterEnabled.Value = master;
            cfg.Save();
        }

        GUILayout.FlexibleSpace();
        if (GUILayout.Button("Test Vibe", GUILayout.Width(90f)))
        {
            // This goes through Trigger, so nothing is sent when Master Enable is off or the
            // TestPing event is disabled, even though the status still reports a send.
            Plugin.Vibes.Trigger(VibeEvent.TestPing);
            SetStatus("Test vibe sent.");
        }

        GUILayout.EndHorizontal();
    }

    private void DrawTabBar()
    {
        _tab = GUILayout.Toolbar(_tab, TabLabels);
    }

    private void DrawEventsTab()
    {
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Enable All"))
        {
            ModConfig.Instance.SetAllEventsEnabled(true);
            SetStatus("All events enabled.");
        }

        if (GUILayout.Button("Disable All"))
        {
            ModConfig.Instance.SetAllEventsEnabled(false);
            SetStatus("All events disabled.");
        }

        GUILayout.EndHorizontal();
        GUILayout.Space(4f);

        _eventsScroll = GUILayout.BeginScrollView(_eventsScroll, GUILayout.Height(360f));
        foreach (EventGuiEntry entry in ModConfig.Instance.EventEntries)
        {
            DrawEventRow(entry);
        }

        GUILayout.EndScrollView();
    }

    private void DrawEventRow(EventGuiEntry entry)
    {
        EventConfig config = entry.Config;
        GUILayout.BeginVertical("box");
        GUILayout.BeginHorizontal();
        bool enabled = GUILayout.Toggle(config.Enabled.Value, " " + entry.Label, _toggleStyle);
        if (enabled != config.Enabled.Value)
        {
            config.Enabled.Value = enabled;
            ModConfig.Instance.Save();
        }

        GUILayout.FlexibleSpace();
        GUILayout.Label("Str", GUILayout.Width(24f));
        // The text is rebuilt from the stored value each frame, so text that cannot be parsed,
        // such as an empty box, is dropped and the old number reappears; a typed 35 is stored as
        // 20.
        if (int.TryParse(GUILayout.TextField(config.Strength.Value.ToString(), GUILayout.Width(36f)), out int strength))
        {
            strength = Mathf.Clamp(strength, 0, 20);
            if (strength != config.Strength.Value)
            {
                config.Strength.Value = strength;
                ModConfig.Instance.Save();
            }
        }

        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Duration", GUILayout.Width(58f));
        // Durations are clamped to 0.1..30 seconds. A stored 1.234 displays as "1.23", which
        // parses to 1.23, is not Approximately equal, and is saved once; after that the text and
        // the value agree.
        if (float.TryParse(GUILayout.TextField(config.Duration.Value.ToString("0.##"), GUILayout.Width(48f)), out float duration))
        {
            duration = Mathf.Clamp(duration, 0.1f, 30f);
            if (!Mathf.Approximately(duration, config.Duration.Value))
            {
                config.Duration.Value = duration;
                ModConfig.Instance.Save();
            }
        }

        GUILayout.Label("Preset", GUILayout.Width(44f));
        // A null preset is shown as empty, and the empty string then differs from null, so it is
        // saved on the first draw; SendValues treats both as no preset.
        string preset = GUILayout.TextField(config.Preset.Value ?? "", GUILayout.Width(100f));
        if (!string.Equals(preset, config.Preset.Value, System.StringComparison.Ordinal))
        {
            config.Preset.Value = preset;
            ModConfig.Instance.Save();
        }

        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
        GUILayout.Space(2f);
    }

    private void DrawItemsTab()
    {
        _itemsScroll = GUILayout.BeginScrollView(_itemsScroll, GUILayout.Height(390f));
        // One box is drawn per configured item, in the dictionary's enumeration order.
        foreach (KeyValuePair<ItemType, ItemVibeConfig> pair in ModConfig.Instance.Items)
        {
            DrawItemRow(pair.Value);
        }

        GUILayout.EndScrollView();
    }

    private void DrawItemRow(ItemVibeConfig item)
    {
        GUILayout.BeginVertical("box");
        GUILayout.Label(item.ItemType.ToString(), _headerStyle);

        GUILayout.BeginHorizontal();
        bool use = GUILayout.Toggle(item.UseEnabled.Value, " Use", _toggleStyle);
        if (use != item.UseEnabled.Value)
        {
            item.UseEnabled.Value = use;
            ModConfig.Instance.Save();
        }

        GUILayout.Label("str", GUILayout.Width(24f));
        // Item strengths follow the same parse, clamp and save-on-change steps as event rows,
        // within 0..20 to match ClampStrength.
        if (int.TryParse(GUILayout.TextField(item.UseStrength.Value.ToString(), GUILayout.Width(32f)), out int useStr))
        {
            useStr = Mathf.Clamp(useStr, 0, 20);
            if (useStr != item.UseStrength.Value)
            {
                item.UseStrength.Value = useStr;
                ModConfig.Instance.Save();
            }
        }

        bool hit = GUILayout.Toggle(item.HitEnabled.Value, " Hit", _toggleStyle);
        if (hit != item.HitEnabled.Value)
        {
            item.HitEnabled.Value = hit;
            ModConfig.Instance.Save();
        }

        GUILayout.Label("str", GUILayout.Width(24f));
        if (int.TryParse(GUILayout.TextField(item.HitStrength.Value.ToString(), GUILayout.Width(32f)), out int hitStr))
        {
            hitStr = Mathf.Clamp(hitStr, 0, 20);
            if (hitStr != item.HitStrength.Value)
            {
                item.HitStrength.Value = hitStr;
                ModConfig.Instance.Save();
            }
        }

        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Use dur", GUILayout.Width(48f));
        // Item durations use the same 0.1..30 clamp and Approximately check as event durations.
        if (float.TryParse(GUILayout.TextField(item.UseDuration.Value.ToString("0.##"), GUILayout.Width(40f)), out float useDur))
        {
            useDur = Mathf.Clamp(useDur, 0.1f, 30f);
            if (!Mathf.Approximately(useDur, item.UseDuration.Value))
            {
                item.UseDuration.Value = useDur;
                ModConfig.Instance.Save();
            }
        }

        GUILayout.Label("Hit dur", GUILayout.Width(44f));
        if (float.TryParse(GUILayout.TextField(item.HitDuration.Value.ToString("0.##"), GUILayout.Width(40f)), out float hitDur))
        {
            hitDur = Mathf.Clamp(hitDur, 0.1f, 30f);
            if (!Mathf.Approximately(hitDur, item.HitDuration.Value))
            {
                item.HitDuration.Value = hitDur;
                ModConfig.Instance.Save();
            }
        }

        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
        GUILayout.Space(2f);
    }

    private void DrawSettingsTab()
    {
        ModConfig cfg = ModConfig.Instance;

        GUILayout.Label("Lovense", _headerStyle);
        GUILayout.BeginHorizontal();
        GUILayout.Label("URL", GUILayout.Width(30f));
        // Any change to the text, including each keystroke, is saved at once.
        string url = GUILayout.TextField(cfg.LovenseBaseUrl.Value);
        if (!string.Equals(url, cfg.LovenseBaseUrl.Value, System.StringComparison.Ordinal))
        {
            cfg.LovenseBaseUrl.Value = url;
            cfg.Save();
        }

        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        bool autoDiscover = GUILayout.Toggle(cfg.LovenseAutoDiscover.Value, " Auto-discover endpoints", _toggleStyle);
        if (autoDiscover != cfg.LovenseAutoDiscover.Value)
        {
            cfg.LovenseAutoDiscover.Value = autoDiscover;
            cfg.Save();
        }

        GUILayout.EndHorizontal();

        if (GUILayout.Button("Reconnect Lovense"))
        {
            // Discovery runs without blocking the GUI, and the status line shows its boolean
            // result once the task completes.
            Plugin.Lovense.DiscoverAsync().ContinueWith(task =>
                SetStatus(task.Result ? "Lovense connected." : "Lovense not reachable."),
                System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
        }

        GUILayout.Space(8f);
        GUILayout.Label("Hotkeys", _headerStyle);
        GUILayout.Label($"Settings panel: {cfg.SettingsGuiKey.Value}");
        GUILayout.Label($"Test vibe: {cfg.TestVibeKey.Value}");
        GUILayout.Space(8f);
        // LocalPlayerTracker reads this flag to decide whether a hole-in-one suppresses the Scored
        // vibe.
        bool holeInOnePriority = GUILayout.Toggle(cfg.HoleInOneReplacesScored.Value, " Hole-in-one replaces scored event", _toggleStyle);
        if (holeInOnePriority != cfg.HoleInOneReplacesScored.Value)
        {
            cfg.HoleInOneReplacesScored.Value = holeInOnePriority;
            cfg.Save();
        }
    }

    private void SetStatus(string message)
    {
        _statusMessage = message;
        _statusExpires = Time.unscaledTime + 3f;
    }

    private void EnsureStyles()
    {
        if (_stylesReady)
        {
            return;
        }

        // A bold copy of the skin's label style, used for section headers and item names.
        _headerStyle = new GUIStyle(GUI.skin.label)
        {
            fontStyle = FontStyle.Bold,
        };

        _toggleStyle = new GUIStyle(GUI.skin.toggle)
        {
            fontSize = 12,
        };

        _stylesReady = true;
    }
}
