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
    private static Host Load(params string[] slots) => Load(null, -1, slots);

    private static Host Load(string config, int slr, params string[] slots)
    {
        var host = new Host(config, slr, slots);
        host.Frame("");
        return host;
    }

    private static string Slots(Host host) =>
        string.Join(" ", host.Hotbar.GetComponentsInChildren<InventorySpot>().Select(s => s.CurrentItem?.name ?? "-"));

    private static string Hand(Host host) => host.Player.Held?.name ?? "-";

    private static Item At(Host host, int slot) => host.Hotbar.GetComponentsInChildren<InventorySpot>()[slot].CurrentItem;

    [Fact]
    public void StartTicksAndLogsEachNewResult()
    {
        Host host = Load("a", "b", "c");
        Assert.EndsWith("[Info   :Inventory Controls] Selecting occupied slot 2", host.Frame("Mouse4"));
        Assert.EndsWith("main=2", host.Frame(""));
        Assert.Equal("b", Hand(host));
    }

    [Fact]
    public void BindingsComeFromTheConfigFileAndChangeWhileRunning()
    {
        string config = Path.GetTempFileName();
        File.WriteAllText(config, "[Bindings - Put away]\nKeyboard or mouse = Q + LeftShift\n");
        Host host = Load(config, -1, "a", "b");
        host.Frame("Q");
        host.Frame("");
        host.Frame("LeftShift Q");
        Assert.Equal("a", Hand(host));

        host.Plugin.Config.Bind("Bindings - Put away", "Keyboard Modifier", KeyCode.None, "").Value = KeyCode.None;
        host.Frame("");
        host.Frame("Q");
        Assert.Equal("a b -", Slots(host) + " " + Hand(host));
    }

    [Theory]
    [InlineData(1, "c")]
    [InlineData(45, "x")]
    public void QueuedPressWaitsForTheHandAndExpires(int frames, string hand)
    {
        Host host = Load("a", "-", "c");
        host.Frame("pick x");
        host.Player.Held.InTransition = true;
        host.Frame("DpadRight");
        for (int i = 0; i < frames; i++)
        {
            host.Frame("");
        }
        host.Player.Held.InTransition = false;
        host.Frame("");
        host.Frame("");
        Assert.Equal(hand, Hand(host));
    }

    [Fact]
    public void PutAwayReturnsToTheOriginSlotAndTakesTheReadyItemOut()
    {
        Host host = Load("a", "-", "c");
        host.Frame("Alpha3");
        host.Frame("");
        host.Frame("Q");
        Assert.Equal("a - c", Slots(host));
        host.Frame("");
        host.Frame("DpadDown");
        Assert.Equal("c", Hand(host));
    }

    [Fact]
    public void DropLeavesTheHotbar()
    {
        Host host = Load("a", "b", "-");
        host.Frame("Alpha2");
        host.Frame("");
        Assert.Contains("Dropped held item; removed from hotbar", host.Frame("G"));
        Assert.Equal("a - - -", Slots(host) + " " + Hand(host));
    }

    [Fact]
    public void SlotKeyPutsTheHeldItemAwayFirst()
    {
        Host host = Load("a", "b", "c");
        host.Frame("Alpha1");
        host.Frame("");
        host.Frame("Alpha3");
        host.Frame("");
        Assert.Equal("a b - c", Slots(host) + " " + Hand(host));
    }

    [Fact]
    public void GuardsCancelWithTheirMessage()
    {
        Host host = Load("a", "-", "-");
        host.Frame("grab box");
        Assert.Contains("Held object cannot go in inventory", host.Frame("Mouse4"));

        host = Load("a", "b", "c");
        host.Frame("pick x");
        Assert.Contains("Inventory full; held item kept in hand", host.Frame("Q"));

        host = Load("a", "-", "-");
        At(host, 0).InTransition = true;
        Assert.Contains("Game rejected selection request", host.Frame("Mouse4"));

        host = Load("a", "b", "-");
        host.Frame("Alpha2");
        host.Player.Held.InTransition = true;
        string frames = string.Concat(Enumerable.Range(0, 25).Select(_ => host.Frame("")));
        Assert.Contains("Timed out waiting for the game's inventory animation", frames);

        host = Load("a", "b", "-");
        host.Frame("Alpha1");
        host.Frame("");
        host.Frame("Mouse4");
        Assert.Contains("Manual item change interrupted cycling", host.Frame("pick x"));
    }

    [Fact]
    public void NewPlayerOrNoActingCancelsWhatIsUnderway()
    {
        Host host = Load("a", "b", "-");
        host.Frame("Alpha1");
        host.Frame("");
        host.Frame("Mouse4");
        PlayerAvatar.instance = new PlayerAvatar();
        host.Frame("");
        host.Frame("");
        Assert.Null(PlayerAvatar.instance.Held);

        host = Load("a", "b", "-");
        host.Player.CanAct = false;
        host.Frame("Alpha2");
        host.Player.CanAct = true;
        host.Frame("");
        Assert.Equal("-", Hand(host));
    }

    [Fact]
    public void SlrUpgradeOpensMoreSlots()
    {
        Host host = Load(null, 2, "a", "b", "c", "d", "e", "f");
        host.Frame("Alpha5");
        Assert.Equal("e", Hand(host));
        Assert.Contains("Slot is no longer available", host.Frame("Alpha6"));
        Assert.Contains("Slot is no longer available", Load("a", "b", "c", "d").Frame("Alpha4"));
    }

    [Fact]
    public void SlotPolicyWrapsStartsAndCountsTheOccupiedSlot()
    {
        Host host = Load(null, 2, "a", "-", "c", "-", "e");
        var view = new GameInventoryView();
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
        Assert.Equal(0f, x[2]);
        Assert.Equal(660f, x.Max() - x.Min() + 60f, 2);
        InventoryBattery[] batteries = host.Hotbar.GetComponentsInChildren<InventoryBattery>();
        Assert.Equal(x, batteries.Select(b => b.transform.localPosition.x));

        host.Unload();
        Assert.Empty(host.Hotbar.GetComponentsInChildren<HotbarHighlight>());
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
        typeof(HotbarHighlight).GetMethod("OnPopulateMesh", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(highlight, new object[] { mesh });
        Assert.Equal(vertices, mesh.Vertices.Count);
        Assert.Equal(vertices * 3 / 2, mesh.Triangles.Count);
        Assert.Equal(extent, mesh.Vertices.Max(v => v.x));
    }
}
