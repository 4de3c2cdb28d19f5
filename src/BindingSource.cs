/*
 * A flags enum, so one value can name keyboard-and-mouse and controller together (3).
 */
using System;

namespace InventoryControls;

[Flags]
internal enum BindingSource
{
    None = 0,
    KeyboardMouse = 1,
    Controller = 2
}
