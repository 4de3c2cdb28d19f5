/*
 * Reads one named action's keyboard/mouse, controller and mouse-wheel bindings from a BepInEx
 * config file and samples them through Unity's Input System. The constructor binds every setting,
 * using an older single KeyboardShortcut entry only as the default for the newer key and modifier
 * entries, and then caches the main key and modifier array. Changes to the three keyboard settings
 * rebuild that cache. Sample builds a BindingSample of connected, pressed and held sources plus a
 * wheel pulse, and Pressed reduces it to AnyPressed. KeyButton and PadButton turn configured
 * values into controls on the current devices, or null when none applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace InventoryControls;

internal sealed class ActionBinding
{
    private readonly ConfigEntry<KeyCode> _keyboard;
    private readonly ConfigEntry<KeyCode> _keyModifier;
    private readonly ConfigEntry<KeyCode> _keyModifier2;
    private readonly ConfigEntry<ControllerButton> _controller;
    private readonly ConfigEntry<ControllerButton> _controllerModifier;
    private readonly ConfigEntry<WheelBinding> _wheel;
    /// <summary>
    /// Written only by CacheShortcut and read by Sample. Controller and wheel settings are read
    /// live on every Sample, so they need no cache or change handlers.
    /// </summary>
    private KeyCode _mainKey;
    private KeyCode[] _modifiers = Array.Empty<KeyCode>();

    internal ActionBinding(ConfigFile config, string name, KeyCode keyboard, ControllerButton controller)
    {
        string section = "Bindings - " + name;
        // The legacy shortcut only supplies defaults, and BepInEx uses a default only when the
        // entry is missing from the file. It therefore shapes new entries once and has no effect
        // afterwards.
        KeyboardShortcut shortcut = config.Bind(section, "Keyboard or mouse",
            new KeyboardShortcut(keyboard),
            "Legacy shortcut retained for migration. Use Keyboard / Mouse Key and modifier settings instead.").Value;
        // Only the first two legacy modifiers carry over; any further ones are dropped.
        KeyCode[] legacyModifiers = shortcut.Modifiers.ToArray();
        _keyboard = config.Bind(section, "Keyboard / Mouse Key", shortcut.MainKey,
            "Choose a keyboard key or Mouse0 through Mouse4. None disables the keyboard/mouse binding.");
        _keyModifier = config.Bind(section, "Keyboard Modifier",
            legacyModifiers.Length > 0 ? legacyModifiers[0] : KeyCode.None,
            "Optional key that must also be held, for example LeftShift or LeftControl. None means no modifier.");
        _keyModifier2 = config.Bind(section, "Keyboard Modifier 2",
            legacyModifiers.Length > 1 ? legacyModifiers[1] : KeyCode.None,
            "Optional second modifier key for a three-key shortcut.");
        _controller = config.Bind(section, "Controller button", controller,
            "Choose a controller button. South = Xbox A / PlayStation Cross; East = B / Circle; West = X / Square; North = Y / Triangle. None disables it.");
        _controllerModifier = config.Bind(section, "Controller modifier", ControllerButton.None,
            "Optional controller button that must also be held.");
        _wheel = config.Bind(section, "Mouse wheel", WheelBinding.None,
            "Optional mouse-wheel direction. Does not require a keyboard shortcut.");
        // Filled before the handlers are attached so Sample works straight after construction.
        CacheShortcut();
        _keyboard.SettingChanged += delegate { CacheShortcut(); };
        _keyModifier.SettingChanged += delegate { CacheShortcut(); };
        _keyModifier2.SettingChanged += delegate { CacheShortcut(); };
    }

    /// <summary>
    /// Packs the non-None modifiers in order. For example, None plus LeftShift gives [LeftShift],
    /// and LeftControl plus LeftShift gives [LeftControl, LeftShift].
    /// </summary>
    private void CacheShortcut()
    {
        _mainKey = _keyboard.Value;
        if (_keyModifier.Value == KeyCode.None)
        {
            _modifiers = _keyModifier2.Value == KeyCode.None
                ? Array.Empty<KeyCode>()
                : new[] { _keyModifier2.Value };
            return;
        }

        _modifiers = _keyModifier2.Value == KeyCode.None
            ? new[] { _keyModifier.Value }
            : new[] { _keyModifier.Value, _keyModifier2.Value };
    }

    internal bool Pressed()
    {
        return Sample().AnyPressed;
    }

    /// <summary>
    /// Each source is checked on its own and ORed into BindingSource flags. A source counts as
    /// Connected once its control resolves, even when nothing is pressed, so a disabled or unmapped
    /// binding sets no flag.
    /// </summary>
    internal BindingSample Sample()
    {
        var result = new BindingSample();
        ButtonControl keyboard = KeyButton(_mainKey);
        if (keyboard != null)
        {
            result.Connected |= BindingSource.KeyboardMouse;
            // Every modifier must be held, so an empty array leaves this true. A modifier that
            // resolves to no control counts as not held.
            bool modifierHeld = true;
            for (int i = 0; i < _modifiers.Length; i++)
            {
                if (KeyButton(_modifiers[i])?.isPressed != true)
                {
                    modifierHeld = false;
                    break;
                }
            }

            // Pressed needs the main key to go down this frame while the modifiers are already
            // held. Pressing a modifier after the main key gives Held but never Pressed.
            if (modifierHeld && keyboard.wasPressedThisFrame)
            {
                result.Pressed |= BindingSource.KeyboardMouse;
            }
            if (modifierHeld && keyboard.isPressed)
            {
                result.Held |= BindingSource.KeyboardMouse;
            }
        }

        ButtonControl controller = PadButton(_controller.Value);
        if (controller != null)
        {
            result.Connected |= BindingSource.Controller;
            // With no modifier configured this is true. A configured modifier that resolves to no
            // control makes it false.
            bool modifierHeld = _controllerModifier.Value == ControllerButton.None ||
                                (PadButton(_controllerModifier.Value)?.isPressed ?? false);
            if (modifierHeld && controller.wasPressedThisFrame)
            {
                result.Pressed |= BindingSource.Controller;
            }
            if (modifierHeld && controller.isPressed)
            {
                result.Held |= BindingSource.Controller;
            }
        }

        Mouse mouse = Mouse.current;
        if (_wheel.Value != WheelBinding.None && mouse != null)
        {
            float scroll = mouse.scroll.ReadValue().y;
            // Only the vertical scroll is used. Up needs a positive value and Down a negative one,
            // so zero scroll never pulses.
            if (_wheel.Value == WheelBinding.Up ? scroll > 0f : scroll < 0f)
            {
                result.WheelPulse = true;
            }
        }

        return result;
    }

    /// <summary>
    /// Shared by all bindings. Failed lookups are stored as Key.None too, so each KeyCode is
    /// converted from its name at most once.
    /// </summary>
    private static readonly Dictionary<KeyCode, Key> KeyCache = new Dictionary<KeyCode, Key>();

    private static ButtonControl KeyButton(KeyCode code)
    {
        if (code == KeyCode.None)
        {
            return null;
        }

        // Mouse0 to Mouse4 form one range; anything reaching the default case is Mouse4, which
        // maps to the forward button.
        if (code >= KeyCode.Mouse0 && code <= KeyCode.Mouse4)
        {
            Mouse mouse = Mouse.current;
            if (mouse == null)
            {
                return null;
            }

            switch (code)
            {
                case KeyCode.Mouse0: return mouse.leftButton;
                case KeyCode.Mouse1: return mouse.rightButton;
                case KeyCode.Mouse2: return mouse.middleButton;
                case KeyCode.Mouse3: return mouse.backButton;
                default: return mouse.forwardButton;
            }
        }

        Keyboard keyboard = Keyboard.current;
        if (keyboard == null)
        {
            return null;
        }

        // A cached Key.None means an earlier conversion failed, so null is returned without
        // parsing again.
        if (KeyCache.TryGetValue(code, out Key cachedKey))
        {
            return cachedKey == Key.None ? null : keyboard[cachedKey];
        }

        // Converts the KeyCode name into the Input System Key name. For example, Alpha1 becomes
        // Digit1 and Keypad5 becomes Numpad5, and the switch below then replaces names that differ
        // more.
        string text = code.ToString();
        if (text.StartsWith("Alpha", StringComparison.Ordinal))
        {
            text = "Digit" + text.Substring(5);
        }
        else if (text.StartsWith("Keypad", StringComparison.Ordinal))
        {
            text = "Numpad" + text.Substring(6);
        }

        switch (code)
        {
            case KeyCode.Return: text = "Enter"; break;
            case KeyCode.LeftControl: text = "LeftCtrl"; break;
            case KeyCode.RightControl: text = "RightCtrl"; break;
            case KeyCode.LeftCommand:
            case KeyCode.LeftWindows: text = "LeftMeta"; break;
            case KeyCode.RightCommand:
            case KeyCode.RightWindows: text = "RightMeta"; break;
            case KeyCode.KeypadPeriod: text = "NumpadPeriod"; break;
            case KeyCode.KeypadDivide: text = "NumpadDivide"; break;
            case KeyCode.KeypadMultiply: text = "NumpadMultiply"; break;
            case KeyCode.KeypadMinus: text = "NumpadMinus"; break;
            case KeyCode.KeypadPlus: text = "NumpadPlus"; break;
            // The Alt keys keep their own names, which parse unchanged.
            case KeyCode.LeftAlt:
            case KeyCode.RightAlt:
                break;
        }

        // The parse ignores case. A failure is stored as Key.None, so that key yields null and its
        // binding never reports as connected.
        if (!Enum.TryParse(text, true, out Key key))
        {
            key = Key.None;
        }

        KeyCache[code] = key;
        return key == Key.None ? null : keyboard[key];
    }

    /// <summary>
    /// Triggers are returned as button controls, so they count as pressed once they pass the Input
    /// System's press threshold. ControllerButton.None and any value without a case fall to the
    /// default and disable the binding.
    /// </summary>
    private static ButtonControl PadButton(ControllerButton binding)
    {
        Gamepad pad = Gamepad.current;
        if (pad == null)
        {
            return null;
        }

        switch (binding)
        {
            case ControllerButton.DpadLeft: return pad.dpad.left;
            case ControllerButton.DpadRight: return pad.dpad.right;
            case ControllerButton.DpadUp: return pad.dpad.up;
            case ControllerButton.DpadDown: return pad.dpad.down;
            case ControllerButton.LeftShoulder: return pad.leftShoulder;
            case ControllerButton.RightShoulder: return pad.rightShoulder;
            case ControllerButton.LeftTrigger: return pad.leftTrigger;
            case ControllerButton.RightTrigger: return pad.rightTrigger;
            case ControllerButton.LeftStick: return pad.leftStickButton;
            case ControllerButton.RightStick: return pad.rightStickButton;
            case ControllerButton.South: return pad.buttonSouth;
            case ControllerButton.East: return pad.buttonEast;
            case ControllerButton.West: return pad.buttonWest;
            case ControllerButton.North: return pad.buttonNorth;
            case ControllerButton.Start: return pad.startButton;
            case ControllerButton.Select: return pad.selectButton;
            default: return null;
        }
    }
}
