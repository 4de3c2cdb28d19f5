/*
 * Adapts the running game to IInventoryView. Slots are the hotbar's spots, read through the
 * private inventorySpots field of InventoryUI.instance, and items are reported by engine instance
 * id, with 0 meaning none. Members read the static UI and player instances again on every call, so
 * nothing carries over between frames. With no UI there are no spots. Count caps the spot count at
 * InventoryCapacity.Limit, which is told whether the SLR plug-in is registered and what its
 * upgrade settings are.
 */
using System;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace InventoryControls;

// IInventoryView over the game: the hotbar's spots, the local player's hand and the SLR upgrade.
internal sealed class GameInventoryView : IInventoryView
{
    internal const string SlrGuid = "SLR";

    /// <summary>
    /// Built once: a delegate that reads the private field without repeating the reflection on each
    /// access.
    /// </summary>
    private static readonly AccessTools.FieldRef<InventoryUI, InventorySpot[]> UiSpots =
        AccessTools.FieldRefAccess<InventoryUI, InventorySpot[]>("inventorySpots");

    private static InventorySpot[] Spots =>
        InventoryUI.instance != null ? UiSpots(InventoryUI.instance) : Array.Empty<InventorySpot>();

    private static Item HeldItem => PlayerAvatar.instance?.Held;

    public object Identity => PlayerAvatar.instance;
    public bool CanAct => PlayerAvatar.instance != null && PlayerAvatar.instance.CanAct;
    public int Held => Id(HeldItem);
    public bool HeldBusy => HeldItem != null && HeldItem.InTransition;
    /// <summary>
    /// Gives -1 when the hand is empty or when the item's origin spot is not among the hotbar's
    /// spots.
    /// </summary>
    public int HeldOrigin => HeldItem == null ? -1 : Array.IndexOf(Spots, HeldItem.Origin);
    public bool CanStoreHeld => HeldItem != null && HeldItem.Equippable;

    public int Count
    {
        get
        {
            // A registered entry that is not a SlrPlugin still counts as detected, but with the
            // upgrade off and level 0.
            bool slrDetected = Chainloader.PluginInfos.TryGetValue(SlrGuid, out PluginInfo slr);
            var upgrade = slr?.Instance as SlrPlugin;
            return Math.Min(Spots.Length, InventoryCapacity.Limit(slrDetected,
                upgrade != null && upgrade.InventoryUpgradeEnabled, upgrade?.InventoryUpgradeLevel ?? 0));
        }
    }

    public bool Available(int slot)
    {
        return slot >= 0 && slot < Count;
    }

    public int ItemAt(int slot)
    {
        // Slots at or beyond Count read as empty even when their spot holds an item.
        return Available(slot) ? Id(Spots[slot].CurrentItem) : 0;
    }

    public bool StoredAndSettled(int item)
    {
        // The first matching stored item decides the result. If it is still in transition the
        // answer is false, and an item that is not stored also gives false.
        for (int i = 0; i < Count; i++)
        {
            Item stored = Spots[i].CurrentItem;
            if (stored != null && Id(stored) == item)
            {
                return !stored.InTransition;
            }
        }
        return false;
    }

    public bool Store(int slot)
    {
        return Available(slot) && PlayerAvatar.instance.Store(Spots[slot]);
    }

    public bool Draw(int slot)
    {
        return Available(slot) && PlayerAvatar.instance.Take(Spots[slot]);
    }

    public bool DropHeld(int item)
    {
        // Drops only while the given id is still the held item, and an id of 0 never drops. A
        // request made against an earlier hand therefore does nothing.
        return item != 0 && item == Held && PlayerAvatar.instance.Drop();
    }

    private static int Id(Item item)
    {
        return item == null ? 0 : item.GetInstanceID();
    }
}
