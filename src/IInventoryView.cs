namespace InventoryControls;

// The game as InventoryCommands sees it. Items are ids; 0 means nothing.
internal interface IInventoryView
{
    object Identity { get; }
    bool CanAct { get; }
    int Held { get; }
    bool HeldBusy { get; }
    int HeldOrigin { get; }
    bool CanStoreHeld { get; }
    int Count { get; }

    bool Available(int slot);
    int ItemAt(int slot);
    bool StoredAndSettled(int item);
    bool Store(int slot);
    bool Draw(int slot);
    bool DropHeld(int item);
}
