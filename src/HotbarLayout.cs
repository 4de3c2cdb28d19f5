/*
 * Layout math: shrinks slot padding so a hotbar fits 660 units, and rotates slot order so the main
 * slot lands in the middle position.
 */
namespace InventoryControls;

internal static class HotbarLayout
{
    internal const float Available = 660f;

    internal static float FitPadding(float padding, float width, int count)
    {
        if (count < 2 || width <= Available)
        {
            return padding;
        }
        float fitted = padding - (width - Available) / (2f * (count - 1));
        return fitted > 0f ? fitted : 0f;
    }

    internal static int Rank(int ordinal, int mainOrdinal, int count)
    {
        if (count <= 0 || ordinal < 0 || ordinal >= count)
        {
            return -1;
        }

        if (mainOrdinal < 0 || mainOrdinal >= count)
        {
            return ordinal;
        }

        // Example: count 5, main 3 gives ranks 4, 0, 1, 2, 3 for ordinals 0 to 4, so slot 3 takes
        // the centre position 2; adding count keeps the dividend non-negative.
        return (ordinal - mainOrdinal + count + (count - 1) / 2) % count;
    }
}
