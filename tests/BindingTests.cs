/*
 * Checks bindings read from config text, and the pure capacity and hotbar layout helpers. Tests
 * run one at a time because they replace static state such as the current keyboard, mouse and
 * gamepad.
 */
using System.IO;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InventoryControls;

public class BindingTests
{
    /// <summary>
    /// Fresh devices on each call keep earlier presses out, and the settings land under the section
    /// "Bindings - Test".
    /// </summary>
    private static ActionBinding Binding(string settings)
    {
        Keyboard.current = new Keyboard();
        Mouse.current = new Mouse();
        Gamepad.current = new Gamepad();
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "[Bindings - Test]\n" + settings);
        return new ActionBinding(new ConfigFile(path), "Test", KeyCode.None, ControllerButton.None);
    }

    [Fact]
    public void LegacyShortcutSeedsKeyAndModifiersAndAMissingModifierBlocksTheKey()
    {
        // One legacy string gives the key (Alpha2, read as Digit2) and two modifiers, so Shift
        // alone must not fire.
        ActionBinding binding = Binding("Keyboard or mouse = Alpha2 + LeftShift + LeftControl");
        Keyboard.current[Key.LeftShift].Press(true);
        Keyboard.current[Key.Digit2].Press(true);
        Assert.False(binding.Pressed());

        // The key is released and pressed again so it goes down with both modifiers held.
        Keyboard.current[Key.Digit2].Press(false);
        Keyboard.current[Key.LeftCtrl].Press(true);
        Keyboard.current[Key.Digit2].Press(true);
        Assert.True(binding.Pressed());
    }

    [Fact]
    public void ControllerButtonNeedsItsModifier()
    {
        // The button alone must not fire; with LeftShoulder held, Sample names the controller as
        // the source.
        ActionBinding binding = Binding("Controller button = South\nController modifier = LeftShoulder");
        Gamepad.current.buttonSouth.Press(true);
        Assert.False(binding.Pressed());

        Gamepad.current.buttonSouth.Press(false);
        Gamepad.current.leftShoulder.Press(true);
        Gamepad.current.buttonSouth.Press(true);
        Assert.Equal(BindingSource.Controller, binding.Sample().Pressed);
    }

    [Fact]
    public void WheelPulsesOnlyInItsDirection()
    {
        ActionBinding binding = Binding("Mouse wheel = Down");
        // A Down binding ignores y = 1 and pulses on y = -1.
        Mouse.current.scroll.value = new Vector2(0f, 1f);
        Assert.False(binding.Pressed());
        Mouse.current.scroll.value = new Vector2(0f, -1f);
        Assert.True(binding.Sample().WheelPulse);
    }

    /// <summary>
    /// No SLR, upgrade off or level -1 give 3; level 2 gives 5 and level 8 is capped at 9.
    /// </summary>
    [Theory]
    [InlineData(false, true, 6, 3)]
    [InlineData(true, false, 6, 3)]
    [InlineData(true, true, -1, 3)]
    [InlineData(true, true, 2, 5)]
    [InlineData(true, true, 8, 9)]
    public void CapacityGrowsWithTheSlrUpgradeUpToNine(bool slr, bool enabled, int level, int expected)
    {
        Assert.Equal(expected, InventoryCapacity.Limit(slr, enabled, level));
    }

    [Fact]
    public void LayoutFitsPaddingAndCentresTheMainSlot()
    {
        Assert.Equal(7.5f, HotbarLayout.FitPadding(15f, 780f, 9));
        Assert.Equal(15f, HotbarLayout.FitPadding(15f, 600f, 9));
        Assert.Equal(0f, HotbarLayout.FitPadding(15f, 2000f, 3));
        // With main 0 of 5, slot 0 ranks 2, the middle; main -1 keeps slot 1 at 1, and slot 3 of 3
        // slots gives -1.
        Assert.Equal(2, HotbarLayout.Rank(0, 0, 5));
        Assert.Equal(0, HotbarLayout.Rank(3, 0, 5));
        Assert.Equal(1, HotbarLayout.Rank(1, -1, 3));
        Assert.Equal(-1, HotbarLayout.Rank(3, 0, 3));
    }
}
