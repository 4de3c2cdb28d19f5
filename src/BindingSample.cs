/*
 * Holds one binding's readings per input source. AnyPressed is true when either source pressed it
 * or the wheel pulsed.
 */
namespace InventoryControls;

internal sealed class BindingSample
{
    internal BindingSource Connected;
    internal BindingSource Pressed;
    internal BindingSource Held;
    internal bool WheelPulse;

    internal bool AnyPressed => Pressed != BindingSource.None || WheelPulse;
}
