/*
 * Loads the plug-in through Host and drives it frame by frame as the example program does. Each
 * Frame takes one line of input names or actions and returns hand, slots, x positions and the
 * one-based main slot, plus a log message only on the frame it is new. Load runs the empty first
 * frame, and Last plays a script and keeps its final line.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace InventoryControls;

// The plug-in loaded and driven as example/ does it.
public class PluginTests
{
    /// <summary>
    /// A null config and SLR level -1 leave the base three slots.
    /// </summary>
    private static Host Load(params string[] slots) => Load(null, -1, slots);

    private static Host Load(string config, int slr, params string[] slots)
    {
        var host = new Host(config, slr, slots);
        host.Frame("");
        return host;
    }

    /// <summary>
    /// ToList runs every frame in order before ^1 picks the last line.
    /// </summary>
    private static string Last(Host host, params string[] frames) => frames.Select(host.Frame).ToList()[^1];

    private static Item At(Host host, int slot) => host.Hotbar.GetComponentsInChildren<InventorySpot>()[slot].CurrentItem;

    [Fact]
    public void StartTicksAndLogsEachNewResult()
    {
        Host host = Load("a", "b", "c");
        // main=1 is slot index 0, so x is centred on it: 0, then +90 and -90, one 60-wide spot
        // plus twice the 15 padding apart; x follows main=2 a frame later.
        Assert.Equal("hand=b slots=[a - c] x=[0 90 -90] main=1 [Info   :Inventory Controls] Selecting occupied slot 2",
            host.Frame("Mouse4"));
        Assert.Equal("hand=b slots=[a - c] x=[-90 0 90] main=2", host.Frame(""));
    }

    [Fact]
    public void BindingsComeFromTheConfigFileAndChangeWhileRunning()
    {
        string config = Path.GetTempFileName();
        File.WriteAllText(config, "[Bindings - Put away]\nKeyboard or mouse = Q + LeftShift\n");
        Host host = Load(config, -1, "a", "b");
        Assert.StartsWith("hand=a", Last(host, "Q", "", "LeftShift Q", ""));

        // Bind returns the existing entry, so clearing its modifier applies while running and bare
        // Q now puts a away.
        host.Plugin.Config.Bind("Bindings - Put away", "Keyboard Modifier", KeyCode.None, "").Value = KeyCode.None;
        Assert.StartsWith("hand=- slots=[a b]", Last(host, "Q"));
    }

    [Fact]
    public void CycleWrapsBothWays()
    {
        Host host = Load("a", "-", "c");
        // Mouse4 and DpadRight step forward and Mouse3 backward, each wrapping at the ends and
        // storing the held item back in its origin slot.
        Assert.StartsWith("hand=c slots=[a - -]", Last(host, "Mouse4"));
        Assert.StartsWith("hand=a slots=[- - c]", Last(host, "DpadRight", ""));
        Assert.StartsWith("hand=c slots=[a - -]", Last(host, "Mouse3", ""));
    }

    [Theory]
    [InlineData(1, "c")]
    [InlineData(45, "x")]
    public void QueuedPressWaitsForTheHandAndExpires(int frames, string hand)
    {
        Host host = Load("a", "-", "c");
        host.Frame("pick x");
        // x is held mid-transition, so DpadRight has to wait; after 1 idle frame it still runs
        // once x settles, after 45 it no longer does.
        host.Player.Held.InTransition = true;
        Last(host, Enumerable.Repeat("", frames).Prepend("DpadRight").ToArray());
        host.Player.Held.InTransition = false;
        Assert.StartsWith("hand=" + hand, Last(host, "", ""));
    }

    [Fact]
    public void PutAwayReturnsToTheOriginSlotAndTakesTheReadyItemOut()
    {
        Host host = Load("a", "-", "c");
        // Q returns c to its origin, index 2, not to the first free slot; DpadDown then takes the
        // ready c out.
        Assert.StartsWith("hand=- slots=[a - c]", Last(host, "Alpha3", "", "Q"));
        Assert.StartsWith("hand=c slots=[a - -]", Last(host, "", "DpadDown"));
    }

    [Fact]
    public void DropLeavesTheHotbar()
    {
        string line = Last(Load("a", "b", "-"), "Alpha2", "", "G");
        Assert.StartsWith("hand=- slots=[a - -]", line);
        Assert.EndsWith("Dropped held item; removed from hotbar", line);
    }

    [Fact]
    public void SlotKeyPutsTheHeldItemAwayFirst()
    {
        // Alpha3 first stores the held a back, then draws c.
        Assert.StartsWith("hand=c slots=[a b -]", Last(Load("a", "b", "c"), "Alpha1", "", "Alpha3", ""));
    }

    [Fact]
    public void GuardsCancelWithTheirMessage()
    {
        // A grabbed box cannot be stored; with all slots full, x stays in hand.
        Assert.EndsWith("Held object cannot go in inventory", Last(Load("a", "-", "-"), "grab box", "Mouse4"));
        Assert.EndsWith("Inventory full; held item kept in hand", Last(Load("a", "b", "c"), "pick x", "Q"));

        Host host = Load("a", "-", "-");
        // PlayerAvatar.Take refuses an item in transition, so the game rejects the draw.
        At(host, 0).InTransition = true;
        Assert.EndsWith("Game rejected selection request", host.Frame("Mouse4"));

        host = Load("a", "b", "-");
        host.Frame("Alpha2");
        host.Player.Held.InTransition = true;
        // The timeout message appears only on the frame it is logged, so all 25 frames are
        // searched.
        Assert.Contains(Enumerable.Range(0, 25).Select(_ => host.Frame("")),
            line => line.EndsWith("Timed out waiting for the game's inventory animation"));

        Assert.EndsWith("Manual item change interrupted cycling", Last(Load("a", "b", "-"), "Alpha1", "", "Mouse4", "pick x"));
    }

    [Fact]
    public void NewPlayerOrNoActingCancelsWhatIsUnderway()
    {
        Host host = Load("a", "b", "-");
        Last(host, "Alpha1", "", "Mouse4");
        // A new player instance mid-cycle cancels the cycle, and the new player never receives an
        // item.
        PlayerAvatar.instance = new PlayerAvatar();
        Last(host, "", "");
        Assert.Null(PlayerAvatar.instance.Held);

        host = Load("a", "b", "-");
        // The press made while the player cannot act is not replayed once acting resumes.
        host.Player.CanAct = false;
        host.Frame("Alpha2");
        host.Player.CanAct = true;
        Assert.StartsWith("hand=-", host.Frame(""));
    }

    [Fact]
    public void SlrUpgradeOpensMoreSlots()
    {
        // Level 2 gives five slots, so Alpha6 is refused; without SLR, Alpha4 is.
        Host host = Load(null, 2, "a", "b", "c", "d", "e", "f");
        Assert.StartsWith("hand=e", host.Frame("Alpha5"));
        Assert.EndsWith("Slot is no longer available", host.Frame("Alpha6"));
        Assert.EndsWith("Slot is no longer available", Load("a", "b", "c", "d").Frame("Alpha4"));
    }

    [Fact]
    public void SlotPolicyWrapsStartsAndCountsTheOccupiedSlot()
    {
        Host host = Load(null, 2, "a", "-", "c", "-", "e");
        var view = new GameInventoryView();
        // With slots a - c - e, Next wraps both ways and from -1 starts at either end; with a in
        // transition, Ready from slot 1 gives c's slot 2.
        Assert.Equal(0, SlotPolicy.Next(view, 4, 1));
        Assert.Equal(4, SlotPolicy.Next(view, 0, -1));
        Assert.Equal(0, SlotPolicy.Next(view, -1, 1));
        Assert.Equal(4, SlotPolicy.Next(view, -1, -1));
        Assert.Equal(1, SlotPolicy.Next(view, 0, 1, 1));
        Assert.Equal(1, SlotPolicy.FirstFree(view));
        Assert.Equal(2, SlotPolicy.Ready(view, view.ItemAt(2), 4));
        Assert.Equal(4, SlotPolicy.Ready(view, 0, 4));
        At(host, 0).InTransition = true;
        Assert.Equal(2, SlotPolicy.Ready(view, 0, 1));
    }

    [Fact]
    public void HotbarCentresHighlightsAndFitsTheMainSlotAndRestoresOnUnload()
    {
        Host host = Load(null, 6, "a", "b", "c", "d", "e", "f", "g", "h", "i");
        host.Frame("Alpha3");
        Assert.EndsWith("main=3", host.Frame(""));
        InventorySpot[] spots = host.Hotbar.GetComponentsInChildren<InventorySpot>();
        float[] x = spots.Select(s => s.transform.localPosition.x).ToArray();
        // Main slot 3 is index 2, centred at x 0; nine spots spanning 660 means eight gaps of 75,
        // so padding fell from 15 to 7.5, as FitPadding(15, 780, 9) gives.
        Assert.Equal(0f, x[2]);
        Assert.Equal(660f, x.Max() - x.Min() + 60f, 2);
        InventoryBattery[] batteries = host.Hotbar.GetComponentsInChildren<InventoryBattery>();
        Assert.Equal(x, batteries.Select(b => b.transform.localPosition.x));

        host.Unload();
        Assert.Empty(host.Hotbar.GetComponentsInChildren<HotbarHighlight>());
        // The padding and layoutOffsetX fields are private, so reflection checks that unload
        // restored 15 and 0.
        Assert.Equal(15f, typeof(InventoryUI).GetField("buttonPadding", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Hotbar));
        Assert.All(spots, s => Assert.Equal(0f, (float)typeof(InventorySpot)
            .GetField("layoutOffsetX", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s)));
    }

    [Theory]
    [InlineData(60f, 48, 32f)]
    [InlineData(6f, 16, 5f)]
    public void HighlightDrawsGlowBorderAndInnerLineClippedToItsRect(float size, int vertices, float extent)
    {
        var highlight = new GameObject("Highlight").AddComponent<HotbarHighlight>();
        highlight.rectTransform.sizeDelta = new Vector2(size, size);
        var mesh = new VertexHelper();
        // OnPopulateMesh is not public, so reflection calls it.
        typeof(HotbarHighlight).GetMethod("OnPopulateMesh", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(highlight, new object[] { mesh });
        Assert.Equal(vertices, mesh.Vertices.Count);
        Assert.Equal(vertices * 3 / 2, mesh.Triangles.Count);
        // Both sizes reach 2 past the half-width (30 to 32, 3 to 5), and the 6-unit rect yields 16
        // vertices rather than 48.
        Assert.Equal(extent, mesh.Vertices.Max(v => v.x));
    }
}
