// Stand-in for Unity's Input System: the current keyboard, mouse and gamepad, whose
// button and wheel state the host sets once a frame.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Q, G, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Enter,
        NumpadPeriod, NumpadDivide, NumpadMultiply, NumpadMinus, NumpadPlus,
        LeftShift, LeftCtrl, RightCtrl, LeftAlt, RightAlt, LeftMeta, RightMeta
    }

    public sealed class Keyboard
    {
        public static Keyboard current;
        private readonly Dictionary<Key, ButtonControl> _keys = new Dictionary<Key, ButtonControl>();

        public ButtonControl this[Key key] =>
            _keys.TryGetValue(key, out ButtonControl control) ? control : _keys[key] = new ButtonControl();
    }

    public sealed class Mouse
    {
        public static Mouse current;
        public readonly ButtonControl leftButton = new(), rightButton = new(), middleButton = new(),
            backButton = new(), forwardButton = new();
        public readonly Vector2Control scroll = new();
    }

    public sealed class Gamepad
    {
        public static Gamepad current;
        public readonly DpadControl dpad = new();
        public readonly ButtonControl leftShoulder = new(), rightShoulder = new(), leftTrigger = new(),
            rightTrigger = new(), leftStickButton = new(), rightStickButton = new(), buttonSouth = new(),
            buttonEast = new(), buttonWest = new(), buttonNorth = new(), startButton = new(), selectButton = new();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }

        // The host's call once a frame: whether the button is down during it.
        public void Press(bool down)
        {
            // Here "this frame" means since the previous Press call, not since the engine's last
            // input update.
            wasPressedThisFrame = down && !isPressed;
            isPressed = down;
        }
    }

    public sealed class DpadControl
    {
        public readonly ButtonControl up = new(), down = new(), left = new(), right = new();
    }

    public sealed class Vector2Control
    {
        public Vector2 value;

        public Vector2 ReadValue() => value;
    }
}
