/*
 * A per-frame state machine that moves items between hand and inventory slots through
 * IInventoryView: Tick takes new input (step direction, put-away, drop, or a slot set by
 * SelectSlot), waits in Storing or Drawing until the view shows the game finished, and starts at
 * most one store or draw per call. Item ids are ints, with 0 meaning none. MainSlot reports the
 * slot treated as selected. Pending input expires after its window, and an unfinished phase after
 * Timeout seconds.
 */
using System.Collections.Generic;

namespace InventoryControls;

internal sealed class InventoryCommands
{
    /// <summary>
    /// Seconds a store or draw may take; queued steps and direct selections stay valid for twice
    /// this, drops and put-aways for once.
    /// </summary>
    public float Timeout = 2f;
    public string LastResult { get; private set; }
    public int MainSlot { get; private set; } = -1;

    public void Cancel()
    {
        _steps.Clear();
        _putAway = false;
        _phase = Phase.Idle;
        _source = _target = _dropItem = _putAwayItem = 0;
        _targetSlot = _directSlot = -1;
    }

    public void SelectSlot(int slot, float now)
    {
        StopCycling();
        _directSlot = slot;
        // The selection stays pending for 2×Timeout, during which Direct may keep waiting for the
        // slot's item.
        _queuedUntil = now + Timeout * 2f;
    }

    public void StopCycling()
    {
        _steps.Clear();
        _putAway = false;
        _dropItem = 0;
        _putAwayItem = 0;
        _directSlot = -1;
        // Clearing _target during a store cancels the draw that would have followed it.
        if (_phase == Phase.Storing)
        {
            _target = 0;
        }
    }

    public void Tick(IInventoryView view, float now, int direction, bool putAway,
        int dropItem = 0, int putAwayItem = 0)
    {
        // A changed view identity discards all progress along with the remembered cursor and item.
        if (_identity != view.Identity)
        {
            Cancel();
            _cursor = MainSlot = -1;
            _lastItem = 0;
            _identity = view.Identity;
        }

        if (!view.CanAct)
        {
            Cancel();
            return;
        }

        // Selection is read before new input, so steps start from the current cursor.
        ObserveSelection(view);
        EnsureReadySelection(view);

        if (dropItem != 0)
        {
            _steps.Clear();
            _putAway = false;
            _putAwayItem = 0;
            _dropItem = dropItem;
            _directSlot = -1;
            if (_phase == Phase.Storing)
            {
                _target = 0;
            }
            _queuedUntil = now + Timeout;
        }
        else if (putAway)
        {
            _steps.Clear();
            _putAway = true;
            _putAwayItem = putAwayItem != 0 ? putAwayItem : view.Held;
            _dropItem = 0;
            _directSlot = -1;
            if (_phase == Phase.Storing)
            {
                _target = 0;
            }
            _queuedUntil = now + Timeout;
        }
        else if (direction != 0 && _steps.Count < 16)
        {
            // Only the sign is queued, so each input moves one slot; at most 16 steps are held.
            _steps.Enqueue(System.Math.Sign(direction));
            _queuedUntil = now + Timeout * 2f;
            _directSlot = -1;
        }

        // A store or draw not finished by its deadline aborts everything, including input accepted
        // earlier in this tick.
        if (_phase != Phase.Idle && now > _deadline)
        {
            LastResult = "Timed out waiting for the game's inventory animation";
            Cancel();
            return;
        }

        if (_phase == Phase.Storing)
        {
            // Keeps waiting while view.StoredAndSettled is false for the source item or the source
            // is still in hand.
            if (!view.StoredAndSettled(_source) || view.Held == _source)
            {
                return;
            }
            if (view.Held != 0)
            {
                LastResult = "Manual item change interrupted cycling";
                Cancel();
                return;
            }
            _phase = Phase.Idle;
            // A follow-up draw runs only if no put-away or drop arrived meanwhile and the target
            // slot still holds the same item; either way the tick ends here.
            if (_target != 0 && !_putAway && _dropItem == 0)
            {
                if (view.Available(_targetSlot) && view.ItemAt(_targetSlot) == _target)
                {
                    StartDraw(view, now, _targetSlot);
                }
                else
                {
                    LastResult = "Target item changed while storing";
                }
                return;
            }
        }

        if (_phase == Phase.Drawing)
        {
            if (view.Held != _target || view.HeldBusy)
            {
                return;
            }
            _phase = Phase.Idle;
        }

        // Input is discarded once its window passes; e.g. steps queued at t=10 with Timeout 2 are
        // dropped after t=14.
        if (now > _queuedUntil)
        {
            _steps.Clear();
            _putAway = false;
            _dropItem = 0;
            _directSlot = -1;
        }

        if (view.HeldBusy)
        {
            return;
        }

        // Called again because a phase may have just returned to Idle in this tick.
        EnsureReadySelection(view);

        if (_dropItem != 0)
        {
            int item = _dropItem;
            _dropItem = 0;
            if (view.Held != item)
            {
                LastResult = "Held item changed; drop cancelled";
                return;
            }
            LastResult = view.DropHeld(item)
                ? "Dropped held item; removed from hotbar"
                : "Game rejected drop request";
            return;
        }

        if (_putAway)
        {
            _putAway = false;
            if (_putAwayItem != 0 && view.Held != _putAwayItem)
            {
                LastResult = "Held item changed; storage cancelled";
                return;
            }
            if (view.Held == 0)
            {
                int ready = SlotPolicy.Ready(view, _lastItem, _cursor);
                if (ready >= 0)
                {
                    StartDraw(view, now, ready);
                    return;
                }
                LastResult = "No inventory item is ready yet";
                return;
            }
            if (!view.CanStoreHeld)
            {
                LastResult = "Held object cannot go in inventory";
                return;
            }
            int origin = view.HeldOrigin;
            // Prefers the slot the held item came from if it is still empty, otherwise the first
            // free slot.
            int empty = origin >= 0 && view.Available(origin) && view.ItemAt(origin) == 0
                ? origin
                : SlotPolicy.FirstFree(view);
            if (empty < 0)
            {
                LastResult = "Inventory full; held item kept in hand";
                return;
            }
            StartStore(view, now, empty, -1);
            return;
        }

        if (_directSlot >= 0)
        {
            Direct(view, now);
            return;
        }

        if (_steps.Count == 0)
        {
            return;
        }

        int step = _steps.Dequeue();
        if (view.Held != 0)
        {
            if (!view.CanStoreHeld)
            {
                LastResult = "Held object cannot go in inventory";
                _steps.Clear();
                return;
            }
            int origin = view.HeldOrigin;
            int empty = origin >= 0 && view.Available(origin) && view.ItemAt(origin) == 0
                ? origin
                : SlotPolicy.FirstFree(view);
            if (empty < 0)
            {
                LastResult = "Inventory full; held item kept in hand";
                _steps.Clear();
                return;
            }
            int next = SlotPolicy.Next(view, empty, step, empty);
            // A result of -1 or the storage slot itself means nothing else can be drawn after
            // storing.
            if (next < 0 || next == empty)
            {
                LastResult = "No other occupied slot";
                return;
            }
            StartStore(view, now, empty, next);
        }
        else
        {
            int next = SlotPolicy.Next(view, _cursor, step);
            if (next >= 0)
            {
                StartDraw(view, now, next);
            }
            else
            {
                LastResult = "No occupied slots";
            }
        }
    }

    private void Direct(IInventoryView view, float now)
    {
        int slot = _directSlot;
        int item = view.ItemAt(slot);
        // While the slot's item fails StoredAndSettled, _directSlot stays set, so Direct retries
        // each tick until the input window expires.
        if (item != 0 && !view.StoredAndSettled(item))
        {
            return;
        }

        _directSlot = -1;
        if (!view.Available(slot))
        {
            LastResult = "Slot is no longer available";
            return;
        }
        if (view.Held == 0)
        {
            if (item != 0)
            {
                StartDraw(view, now, slot);
            }
            return;
        }
        if (!view.CanStoreHeld)
        {
            LastResult = "Held object cannot go in inventory; kept in hand";
            return;
        }
        if (item == 0)
        {
            StartStore(view, now, slot, -1);
            return;
        }

        // Swap: store the held item in its origin or a free slot, then draw the chosen slot once
        // storing completes.
        int origin = view.HeldOrigin;
        int empty = origin >= 0 && view.Available(origin) && view.ItemAt(origin) == 0
            ? origin
            : SlotPolicy.FirstFree(view);
        if (empty < 0)
        {
            LastResult = "Inventory full; held item kept in hand";
            return;
        }
        StartStore(view, now, empty, slot);
    }

    private int RememberedSlot(IInventoryView view)
    {
        // Finds the first available slot still holding the last used item; -1 if none is found or
        // nothing is remembered.
        if (_lastItem != 0)
        {
            for (int i = 0; i < view.Count; i++)
            {
                if (view.Available(i) && view.ItemAt(i) == _lastItem)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    private void ObserveSelection(IInventoryView view)
    {
        if (view.Held != 0 && view.CanStoreHeld)
        {
            // A newly held item resets the cursor, which then follows the held item's origin slot
            // when that is available; a slot still holding the remembered item takes precedence
            // below.
            if (_lastItem != view.Held)
            {
                _lastItem = view.Held;
                _cursor = -1;
            }
            if (view.Available(view.HeldOrigin))
            {
                _cursor = view.HeldOrigin;
            }
        }

        int rememberedSlot = RememberedSlot(view);
        if (rememberedSlot >= 0)
        {
            _cursor = rememberedSlot;
        }

        // MainSlot shows the cursor only if it is available and the remembered item is either in a
        // slot or is the storable item in hand; otherwise -1.
        MainSlot = view.Available(_cursor) &&
            (rememberedSlot >= 0 || view.Held == _lastItem && view.CanStoreHeld) ? _cursor : -1;
    }

    private void EnsureReadySelection(IInventoryView view)
    {
        // Only when idle and empty-handed does MainSlot fall back to the ready slot, which may be
        // -1.
        if (_phase != Phase.Idle || view.Held != 0 || view.HeldBusy)
        {
            return;
        }

        int ready = SlotPolicy.Ready(view, _lastItem, _cursor);
        if (ready >= 0)
        {
            _lastItem = view.ItemAt(ready);
            _cursor = ready;
        }
        MainSlot = ready;
    }

    private void StartStore(IInventoryView view, float now, int slot, int next)
    {
        // Source and target items are captured before Store, since hand and slot contents change
        // once the game acts; state is committed only if Store succeeds. A next of -1 leaves
        // _target at 0, so no draw follows.
        int source = view.Held;
        int target = next >= 0 ? view.ItemAt(next) : 0;
        if (!view.Store(slot))
        {
            LastResult = "Game rejected storage request";
            return;
        }
        _source = source;
        _targetSlot = next;
        _target = target;
        _cursor = slot;
        _phase = Phase.Storing;
        _deadline = now + Timeout;
        LastResult = "Putting held item away";
    }

    private void StartDraw(IInventoryView view, float now, int slot)
    {
        int item = view.ItemAt(slot);
        // Drawing tracks this item id, not the slot, so the phase ends when that item is in hand
        // and no longer busy.
        if (item == 0 || !view.Draw(slot))
        {
            LastResult = "Game rejected selection request";
            return;
        }
        _target = item;
        _targetSlot = slot;
        _phase = Phase.Drawing;
        _deadline = now + Timeout;
        LastResult = "Selecting occupied slot " + (slot + 1);
    }

    private readonly Queue<int> _steps = new Queue<int>();
    private Phase _phase;
    private int _targetSlot = -1;
    private int _cursor = -1;
    private int _directSlot = -1;
    private object _identity;
    private bool _putAway;
    private int _dropItem;
    private int _putAwayItem;
    private int _source;
    private int _target;
    private int _lastItem;
    private float _deadline;
    private float _queuedUntil;

    private enum Phase { Idle, Storing, Drawing }
}
