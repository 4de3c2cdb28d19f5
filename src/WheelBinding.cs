/*
 * Which wheel direction a binding answers to, or none.
 */
namespace InventoryControls;

internal enum WheelBinding
{
    None,
    Up,
    Down
}
