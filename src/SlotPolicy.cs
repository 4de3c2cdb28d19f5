/*
 * Rules for choosing a slot over an IInventoryView. Each returns a slot index, or -1 when no slot
 * qualifies.
 */
namespace InventoryControls;

internal static class SlotPolicy
{
    internal static int FirstFree(IInventoryView view)
    {
        for (int i = 0; i < view.Count; i++)
        {
            if (view.Available(i) && view.ItemAt(i) == 0)
            {
                return i;
            }
        }
        return -1;
    }

    internal static int Next(IInventoryView view, int from, int step, int occupied = -1)
    {
        int count = view.Count;
        // A negative from starts just outside the range so the first step lands on an end. For
        // example, with a count of 5, step +1 starts at 4 and wraps to 0, while step -1 starts at
        // 0 and lands on 4.
        int slot = from >= 0 ? from : step > 0 ? count - 1 : 0;
        for (int i = 0; i < count; i++)
        {
            // The double modulo keeps the index non-negative: (0 - 1) % 5 is -1, plus 5 is 4, and
            // 4 % 5 is 4. With a count of 0 the loop never runs, so no modulo by zero occurs.
            slot = ((slot + step) % count + count) % count;
            // Passing occupied lets that one slot count as a stop even when it is empty.
            if (view.Available(slot) && (view.ItemAt(slot) != 0 || slot == occupied))
            {
                return slot;
            }
        }
        return -1;
    }

    /// <summary>
    /// The order of preference is the slot holding lastItem, then the cursor, then the first slot.
    /// Each choice must hold a stored item that is settled.
    /// </summary>
    internal static int Ready(IInventoryView view, int lastItem, int cursor)
    {
        for (int i = 0; lastItem != 0 && i < view.Count; i++)
        {
            if (view.ItemAt(i) == lastItem && Settled(view, i))
            {
                return i;
            }
        }
        if (Settled(view, cursor))
        {
            return cursor;
        }
        for (int i = 0; i < view.Count; i++)
        {
            if (Settled(view, i))
            {
                return i;
            }
        }
        return -1;
    }

    private static bool Settled(IInventoryView view, int slot)
    {
        return view.Available(slot) && view.ItemAt(slot) != 0 && view.StoredAndSettled(view.ItemAt(slot));
    }
}
