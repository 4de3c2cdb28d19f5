/*
 * Lists the controller buttons a binding may use. None is the default and means no button.
 */
namespace InventoryControls;

internal enum ControllerButton
{
    None,
    DpadLeft,
    DpadRight,
    DpadUp,
    DpadDown,
    LeftShoulder,
    RightShoulder,
    LeftTrigger,
    RightTrigger,
    LeftStick,
    RightStick,
    South,
    East,
    West,
    North,
    Start,
    Select
}
