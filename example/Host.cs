/*
 * Builds a small game scene from slot names, loads the plug-in into it, and then drives it one
 * frame at a time from text lines. The constructor has to run first. It sets the static state the
 * plug-in reads: the player instance, the clock, the config directory, the registry of loaded
 * plug-ins and the current input devices. Frame turns a line's words into button and wheel states,
 * moves the clock forward and sends Update. Run then captures whatever the plug-in printed and
 * renders the hotbar as one line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace InventoryControls;

// The host's part: the game's hotbar and player, BepInEx loading the plug-in, and the engine's
// frames with the input held down during each.
internal sealed class Host
{
    internal readonly PlayerAvatar Player = new PlayerAvatar();
    internal readonly InventoryUI Hotbar;
    internal readonly InventoryControlsPlugin Plugin;
    /// <summary>
    /// Holds every loaded plug-in as a component. Frame sends Update to it, and Unload destroys it.
    /// </summary>
    private readonly GameObject _manager = new GameObject("BepInEx_Manager");
    /// <summary>
    /// Maps each word a frame line may contain to the control that word presses.
    /// </summary>
    private readonly Dictionary<string, ButtonControl> _buttons = new Dictionary<string, ButtonControl>();

    internal Host(string config, int slrLevel, IEnumerable<string> slots)
    {
        Time.time = 0f;
        PlayerAvatar.instance = Player;
        var hotbar = new GameObject("Inventory");
        foreach (string slot in slots)
        {
            var spot = new GameObject("Spot").AddComponent<InventorySpot>();
            spot.transform.SetParent(hotbar.transform);
            // A slot written as "-" becomes an empty spot. Any other word becomes a new Item
            // carrying that name.
            spot.CurrentItem = slot == "-" ? null : new Item { name = slot };
        }
        Hotbar = hotbar.AddComponent<InventoryUI>();

        // This must be set before Load, because the plug-in base class opens its .cfg under this
        // path while it is being constructed. Each run gets a fresh temporary directory, so
        // without --config no file exists and the bindings take their defaults.
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        if (config != null)
        {
            File.Copy(config, Path.Combine(Paths.ConfigPath, InventoryControlsPlugin.Guid + ".cfg"));
        }
        // The registry is static, so it is emptied here. Otherwise entries left by an earlier host
        // would stay visible.
        Chainloader.PluginInfos.Clear();
        // A negative level leaves the SLR plug-in unregistered. The view's slot count then treats
        // SLR as absent.
        if (slrLevel >= 0)
        {
            SlrPlugin slr = Load<SlrPlugin>();
            slr.InventoryUpgradeEnabled = true;
            slr.InventoryUpgradeLevel = slrLevel;
        }
        Plugin = Load<InventoryControlsPlugin>();

        Keyboard.current = new Keyboard();
        Mouse.current = new Mouse();
        Gamepad.current = new Gamepad();
        foreach (Key key in Enum.GetValues<Key>())
        {
            // Keys are stored under KeyCode spellings, so a frame line writes "Alpha3" for Digit3
            // and "LeftControl" for LeftCtrl.
            _buttons[key.ToString().Replace("Digit", "Alpha").Replace("Ctrl", "Control")] = Keyboard.current[key];
        }
        Mouse mouse = Mouse.current;
        Gamepad pad = Gamepad.current;
        ButtonControl[] buttons =
        {
            mouse.leftButton, mouse.rightButton, mouse.middleButton, mouse.backButton, mouse.forwardButton,
            pad.dpad.left, pad.dpad.right, pad.dpad.up, pad.dpad.down, pad.leftShoulder, pad.rightShoulder,
            pad.leftTrigger, pad.rightTrigger, pad.leftStickButton, pad.rightStickButton, pad.buttonSouth,
            pad.buttonEast, pad.buttonWest, pad.buttonNorth, pad.startButton, pad.selectButton
        };
        // The names pair with the buttons array by index: 21 of each, in the same order. Adding to
        // only one side breaks the pairing, and extra names index past the array.
        string[] names = ("Mouse0 Mouse1 Mouse2 Mouse3 Mouse4 DpadLeft DpadRight DpadUp DpadDown LeftShoulder " +
            "RightShoulder LeftTrigger RightTrigger LeftStick RightStick South East West North Start Select").Split(' ');
        for (int i = 0; i < names.Length; i++)
        {
            _buttons[names[i]] = buttons[i];
        }
    }

    // One frame: what is held down (and pick NAME / grab NAME), then the plug-in's Update.
    // Returns the hotbar as it stands and what the plug-in logged.
    internal string Frame(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // "pick X" puts a new storable item named X in the hand; "grab X" puts a new item that
        // cannot be stored. Each item is new, so it never shares an id with an earlier item of the
        // same name.
        if (words.Length == 2 && (words[0] == "pick" || words[0] == "grab"))
        {
            Player.Held = new Item { name = words[1], Equippable = words[0] == "pick" };
        }
        foreach (KeyValuePair<string, ButtonControl> button in _buttons)
        {
            // Every control is set on every frame. A word repeated on two lines therefore reads as
            // pressed on the first frame and only held on the second.
            button.Value.Press(words.Contains(button.Key));
        }
        // WheelUp wins if both wheel words appear. The value is rewritten each frame, so it falls
        // back to 0.
        Mouse.current.scroll.value = new Vector2(0f, words.Contains("WheelUp") ? 1f : words.Contains("WheelDown") ? -1f : 0f);
        // The clock moves before Update, so the first frame, run with an empty line, sees a time
        // of 0.1.
        Time.time += 0.1f;
        return Run(() => _manager.SendMessage("Update"));
    }

    internal string Unload()
    {
        // Destroying the manager sends OnDestroy to each plug-in. The returned line shows the
        // hotbar after that and anything logged during it.
        return Run(() => UnityEngine.Object.Destroy(_manager));
    }

    private string Run(Action step)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        // The plug-in's log goes to the console. Redirecting the console here puts each frame's
        // log at the end of that frame's output line.
        Console.SetOut(log);
        step();
        Console.SetOut(console);

        InventorySpot[] spots = Hotbar.GetComponentsInChildren<InventorySpot>();
        HotbarHighlight highlight = Hotbar.GetComponentsInChildren<HotbarHighlight>().FirstOrDefault();
        // The main slot is the spot whose world x lies within 0.5 of an enabled highlight. With no
        // highlight, or a disabled one, it is -1 and prints as "-".
        int main = Array.FindIndex(spots, spot => highlight != null && highlight.enabled &&
            Mathf.Abs(spot.transform.position.x - highlight.transform.position.x) < 0.5f);
        // Slot x values print with at most one decimal: 12 prints as "12", 12.5 as "12.5". Main is
        // shown 1-based. TrimEnd drops the trailing space when nothing was logged.
        return $"hand={Player.Held?.name ?? "-"} slots=[{string.Join(" ", spots.Select(s => s.CurrentItem?.name ?? "-"))}]" +
            $" x=[{string.Join(" ", spots.Select(s => s.transform.localPosition.x.ToString("0.#")))}]" +
            $" main={(main < 0 ? "-" : (main + 1).ToString())} {log.ToString().Trim()}".TrimEnd();
    }

    private T Load<T>() where T : BaseUnityPlugin, new()
    {
        // Adding the component constructs the plug-in and runs its Awake immediately. Registration
        // happens only afterwards, so during Awake the plug-in is not yet listed under its GUID.
        T plugin = _manager.AddComponent<T>();
        Chainloader.PluginInfos[typeof(T).GetCustomAttribute<BepInPlugin>().GUID] = new PluginInfo { Instance = plugin };
        return plugin;
    }
}
