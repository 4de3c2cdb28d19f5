// Stand-in for the game: its hotbar (InventoryUI with its spots and batteries), the local
// player's hand and the items. A plain model: storing, taking out and dropping happen when
// asked; an item's transition flag (the game's animation) is left for the host to set.
using UnityEngine;

public sealed class Item : Object
{
    public bool Equippable = true;
    public bool InTransition;
    public InventorySpot Origin;
}

public sealed class PlayerAvatar : Object
{
    public static PlayerAvatar instance;
    public bool CanAct = true;
    public Item Held;

    public bool Store(InventorySpot spot)
    {
        if (Held == null || !Held.Equippable || spot.CurrentItem != null)
        {
            return false;
        }
        spot.CurrentItem = Held;
        Held = null;
        return true;
    }

    // An item still in its transition cannot be taken out.
    public bool Take(InventorySpot spot)
    {
        Item item = spot.CurrentItem;
        if (Held != null || item == null || item.InTransition)
        {
            return false;
        }
        spot.CurrentItem = null;
        item.Origin = spot;
        Held = item;
        return true;
    }

    public bool Drop()
    {
        if (Held == null)
        {
            return false;
        }
        Held = null;
        return true;
    }
}

public sealed class InventorySpot : MonoBehaviour
{
    public Item CurrentItem;
    internal InventoryBattery Battery;
    private float _slotX;
    private float layoutOffsetX;

    private void LayoutOffsetSet(float offset)
    {
        layoutOffsetX = offset;
        transform.localPosition = new Vector3(_slotX + offset, 0f);
    }

    internal void Place(float slotX)
    {
        _slotX = slotX;
        LayoutOffsetSet(layoutOffsetX);
        Battery.transform.localPosition = new Vector3(slotX, 40f);
    }
}

public sealed class InventoryBattery : MonoBehaviour
{
}

// Spots are 60 wide, one spot width plus twice the padding apart, centred on slotCenterX.
public sealed class InventoryUI : MonoBehaviour
{
    public static InventoryUI instance;
    private InventorySpot[] inventorySpots;
    private float[] slotPositionsX;
    private float slotCenterX = 0f;
    private float buttonPadding = 15f;
    private string[] previousBindings;

    private void Awake()
    {
        instance = this;
        inventorySpots = GetComponentsInChildren<InventorySpot>();
        previousBindings = new string[inventorySpots.Length];
        foreach (InventorySpot spot in inventorySpots)
        {
            ((RectTransform)spot.transform).sizeDelta = new Vector2(60f, 60f);
            spot.Battery = new GameObject("Battery").AddComponent<InventoryBattery>();
            spot.Battery.transform.SetParent(transform);
        }
        LayoutSetup();
    }

    private void LayoutSetup()
    {
        slotPositionsX = new float[inventorySpots.Length];
        for (int i = 0; i < inventorySpots.Length; i++)
        {
            slotPositionsX[i] = slotCenterX + (i - (inventorySpots.Length - 1) / 2f) * (60f + 2f * buttonPadding);
            inventorySpots[i].Place(slotPositionsX[i]);
        }
    }
}

// Stand-in for the SLR plug-in: only the inventory upgrade that InventoryControls reads.
[BepInEx.BepInPlugin("SLR", "SLR", "1.0.0")]
public sealed class SlrPlugin : BepInEx.BaseUnityPlugin
{
    public bool InventoryUpgradeEnabled;
    public int InventoryUpgradeLevel;
}
