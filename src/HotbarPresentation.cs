/*
 * Rearranges a game inventory bar around its main slot: Apply shifts each spot by the gap between
 * its rank's slot position and its own, moves InventoryBattery children with their nearest spot,
 * narrows padding to fit, and places a HotbarHighlight over the main slot. Private game fields and
 * methods are reached through Harmony AccessTools delegates. Each Apply first undoes the offsets
 * it added last time, so shifts do not stack; Dispose undoes offsets, restores the native padding
 * and destroys the highlight.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace InventoryControls;

internal sealed class HotbarPresentation : IDisposable
{
    private readonly AccessTools.FieldRef<InventorySpot, float> _offset =
        AccessTools.FieldRefAccess<InventorySpot, float>("layoutOffsetX");
    private readonly Action<InventorySpot, float> _setOffset =
        AccessTools.MethodDelegate<Action<InventorySpot, float>>(
            AccessTools.DeclaredMethod(typeof(InventorySpot), "LayoutOffsetSet", new[] { typeof(float) }));
    private readonly AccessTools.FieldRef<InventoryUI, InventorySpot[]> _uiSpots =
        AccessTools.FieldRefAccess<InventoryUI, InventorySpot[]>("inventorySpots");
    private readonly AccessTools.FieldRef<InventoryUI, float[]> _slotX =
        AccessTools.FieldRefAccess<InventoryUI, float[]>("slotPositionsX");
    private readonly AccessTools.FieldRef<InventoryUI, float> _center =
        AccessTools.FieldRefAccess<InventoryUI, float>("slotCenterX");
    private readonly AccessTools.FieldRef<InventoryUI, float> _padding =
        AccessTools.FieldRefAccess<InventoryUI, float>("buttonPadding");
    private readonly AccessTools.FieldRef<InventoryUI, string[]> _previous =
        AccessTools.FieldRefAccess<InventoryUI, string[]>("previousBindings");
    private readonly Action<InventoryUI> _setup =
        AccessTools.MethodDelegate<Action<InventoryUI>>(
            AccessTools.DeclaredMethod(typeof(InventoryUI), "LayoutSetup", Type.EmptyTypes));
    /// <summary>
    /// Per-slot scratch state for up to nine spots: the offset found before shifting, the shift
    /// this class added, the spot's local x, and its rank.
    /// </summary>
    private readonly InventorySpot[] _spots = new InventorySpot[9];
    private readonly float[] _baseOffsets = new float[9];
    private readonly float[] _ownOffsets = new float[9];
    private readonly float[] _positions = new float[9];
    private readonly int[] _indices = new int[9];
    private readonly Vector3[] _corners = new Vector3[4];
    private InventoryUI _ui;
    private HotbarHighlight _highlight;
    private RectTransform _highlightRect;
    private InventoryBattery[] _batteries = Array.Empty<InventoryBattery>();
    private Vector3[] _batteryOffsets = Array.Empty<Vector3>();
    private float _nativePadding;
    /// <summary>
    /// The -1 counts force the first Apply on a UI to compute the fitted padding and scan for
    /// batteries.
    /// </summary>
    private int _childCount = -1;
    private int _slotCount = -1;
    private float _fittedPadding = float.MaxValue;

    private void SetPadding(InventoryUI ui, float value)
    {
        if (Mathf.Approximately(_padding(ui), value))
        {
            return;
        }

        _padding(ui) = value;
        string[] previous = _previous(ui);
        if (previous != null)
        {
            Array.Clear(previous, 0, previous.Length);
        }
    }

    internal void RestoreOffsets()
    {
        for (int i = 0; i < _spots.Length; i++)
        {
            InventorySpot spot = _spots[i];
            // A spot is reset only if its offset still equals what this class set, within 0.01; if
            // it was moved since, its current offset is kept. Own offsets are zeroed either way,
            // so unranked spots carry zero shift in the next Apply.
            if (spot != null && _ownOffsets[i] != 0f &&
                Mathf.Abs(_offset(spot) - (_baseOffsets[i] + _ownOffsets[i])) < 0.01f)
            {
                _setOffset(spot, _baseOffsets[i]);
            }
            _ownOffsets[i] = 0f;
        }
        for (int i = 0; i < _batteries.Length; i++)
        {
            if (_batteries[i] != null && _batteryOffsets[i] != Vector3.zero)
            {
                _batteries[i].transform.localPosition -= _batteryOffsets[i];
            }
            _batteryOffsets[i] = Vector3.zero;
        }
    }

    internal void Apply(InventoryUI ui, int mainSlot, int count)
    {
        // Runs before any UI switch, so the previous UI's spots are restored while _spots still
        // holds them.
        RestoreOffsets();
        if (_ui != ui)
        {
            // Dispose runs while _ui is still the old UI, so that UI gets its native padding back
            // before the new one's is recorded.
            Dispose();
            _ui = ui;
            _nativePadding = _padding(ui);
            _slotCount = _childCount = -1;
        }

        InventorySpot[] spots = _uiSpots(ui);
        count = Math.Min(count, Math.Min(spots.Length, _spots.Length));
        if (count != _slotCount)
        {
            _slotCount = count;
            // The total counts padding on both sides of each inner gap; e.g. 6 slots 100 wide with
            // padding 10 total 700, so padding drops to 6 to fit 660. Only the first spot's width
            // is used.
            float width = ((RectTransform)spots[0].transform).rect.width;
            _fittedPadding = HotbarLayout.FitPadding(_nativePadding,
                count * width + 2f * (count - 1) * _nativePadding, count);
        }
        if (!Mathf.Approximately(_padding(ui), _fittedPadding))
        {
            SetPadding(ui, _fittedPadding);
            _setup(ui);
        }

        if (_highlight == null)
        {
            _highlight = new GameObject("InventoryControls Highlight").AddComponent<HotbarHighlight>();
            _highlight.transform.SetParent(ui.transform);
            _highlightRect = _highlight.rectTransform;
        }
        // Batteries are looked up again only when the UI's direct child count changes; otherwise
        // the cached array is reused.
        if (ui.transform.childCount != _childCount)
        {
            _childCount = ui.transform.childCount;
            _batteries = ui.GetComponentsInChildren<InventoryBattery>();
            _batteryOffsets = new Vector3[_batteries.Length];
        }

        float[] slots = _slotX(ui);
        for (int i = 0; i < _spots.Length; i++)
        {
            _spots[i] = i < spots.Length ? spots[i] : null;
            _indices[i] = HotbarLayout.Rank(i, mainSlot, count);
            if (_spots[i] == null)
            {
                continue;
            }
            _positions[i] = _spots[i].transform.localPosition.x;
            if (_indices[i] >= 0)
            {
                _baseOffsets[i] = _offset(_spots[i]);
                // Moves spot i to where its rank's slot sits; with count 5 and main 3, spot 3 gets
                // slots[2] - slots[3] and lands in the middle. Spots with rank -1 are not shifted.
                _ownOffsets[i] = slots[_indices[i]] - slots[i];
                _setOffset(_spots[i], _baseOffsets[i] + _ownOffsets[i]);
            }
        }

        for (int b = 0; b < _batteries.Length; b++)
        {
            float x = _batteries[b].transform.localPosition.x;
            int nearest = 0;
            // Scanning stops at the first empty spot entry; each battery follows the spot whose
            // pre-shift x is nearest, and moves 0 if that spot was unranked.
            for (int i = 1; i < _spots.Length && _spots[i] != null; i++)
            {
                if (Mathf.Abs(x - _positions[i]) < Mathf.Abs(x - _positions[nearest]))
                {
                    nearest = i;
                }
            }
            _batteryOffsets[b] = new Vector3(_ownOffsets[nearest], 0f);
            _batteries[b].transform.localPosition += _batteryOffsets[b];
        }

        _highlight.enabled = mainSlot >= 0 && mainSlot < count;
        if (_highlight.enabled)
        {
            ((RectTransform)_spots[mainSlot].transform).GetWorldCorners(_corners);
            // World corners 0 and 2 are bottom-left and top-right, so the highlight is centred on
            // the main spot and sized to its world extent.
            _highlightRect.position = new Vector3((_corners[0].x + _corners[2].x) / 2f,
                (_corners[0].y + _corners[2].y) / 2f);
            _highlightRect.sizeDelta = new Vector2(_corners[2].x - _corners[0].x, _corners[2].y - _corners[0].y);
        }
    }

    public void Dispose()
    {
        RestoreOffsets();
        if (_ui != null)
        {
            SetPadding(_ui, _nativePadding);
        }
        if (_highlight != null)
        {
            UnityEngine.Object.Destroy(_highlight.gameObject);
        }
        _highlight = null;
        _highlightRect = null;
    }
}
