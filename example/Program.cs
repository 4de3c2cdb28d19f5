// Usage: dotnet run --project example -- [--config FILE] [--slr LEVEL] SLOT...
// Each SLOT is an item name or - for an empty spot. Each stdin line is one frame.
using System;
using System.Collections.Generic;
using InventoryControls;

string config = null;
int slr = -1;
var slots = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--config")
    {
        config = args[++i];
    }
    else if (args[i] == "--slr")
    {
        slr = int.Parse(args[++i]);
    }
    else
    {
        slots.Add(args[i]);
    }
}

var host = new Host(config, slr, slots);
Console.WriteLine("start  " + host.Frame(""));
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine($"{line,-14} {host.Frame(line)}");
}
Console.WriteLine("unload " + host.Unload());
