/*
 * A BepInEx plug-in that turns configured inputs into inventory commands each frame and shows the
 * resulting main slot on the hotbar. Awake creates the bindings from the plug-in's config, plus
 * the command, view and presentation objects that Update and OnDestroy use afterwards. Each Update
 * first reports slot presses, then makes one Tick call carrying direction, put-away and drop. A
 * command result is logged only when it changes.
 */
using BepInEx;
using UnityEngine;

namespace InventoryControls;

[BepInPlugin(Guid, "Inventory Controls", "1.0.0")]
public sealed class InventoryControlsPlugin : BaseUnityPlugin
{
    public const string Guid = "InventoryControls";

    private readonly ActionBinding[] _slots = new ActionBinding[9];
    private ActionBinding _next;
    private ActionBinding _previous;
    private ActionBinding _putAway;
    private ActionBinding _drop;
    private InventoryCommands _commands;
    private GameInventoryView _view;
    private HotbarPresentation _presentation;
    private string _lastResult;

    private void Awake()
    {
        _next = new ActionBinding(Config, "Next item", KeyCode.Mouse4, ControllerButton.DpadRight);
        _previous = new ActionBinding(Config, "Previous item", KeyCode.Mouse3, ControllerButton.DpadLeft);
        _putAway = new ActionBinding(Config, "Put away", KeyCode.Q, ControllerButton.DpadDown);
        _drop = new ActionBinding(Config, "Drop item", KeyCode.G, ControllerButton.None);
        for (int i = 0; i < _slots.Length; i++)
        {
            // Defaults map slots 1 to 9 onto the digit keys. This relies on Alpha1 to Alpha9 being
            // consecutive in KeyCode; no controller button is assigned.
            _slots[i] = new ActionBinding(Config, "Slot " + (i + 1), KeyCode.Alpha1 + i, ControllerButton.None);
        }
        _commands = new InventoryCommands();
        _view = new GameInventoryView();
        _presentation = new HotbarPresentation();
    }

    private void Update()
    {
        float now = Time.time;
        for (int i = 0; i < _slots.Length; i++)
        {
            if (_slots[i].Pressed())
            {
                _commands.SelectSlot(i, now);
            }
        }
        // Next counts +1 and previous counts -1, so pressing both in the same frame gives 0.
        int direction = (_next.Pressed() ? 1 : 0) - (_previous.Pressed() ? 1 : 0);
        // Drop passes the id held at this moment, which lets the view refuse it if the hand no
        // longer holds that item.
        _commands.Tick(_view, now, direction, _putAway.Pressed(), _drop.Pressed() ? _view.Held : 0);
        if (_commands.LastResult != _lastResult)
        {
            _lastResult = _commands.LastResult;
            Logger.LogInfo(_lastResult);
        }
        // The presentation is applied only while a hotbar UI exists.
        if (InventoryUI.instance != null)
        {
            _presentation.Apply(InventoryUI.instance, _commands.MainSlot, _view.Count);
        }
    }

    private void OnDestroy()
    {
        _presentation.Dispose();
    }
}
