/*
 * Slot limit: 3, plus the upgrade level clamped to 0 to 6 when both flags are set, so 3 to 9.
 */
using System;

namespace InventoryControls;

internal static class InventoryCapacity
{
    internal static int Limit(bool slrDetected, bool inventoryUpgradeEnabled, int upgradeLevel)
    {
        return slrDetected && inventoryUpgradeEnabled
            ? 3 + Math.Min(6, Math.Max(0, upgradeLevel))
            : 3;
    }
}
