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
