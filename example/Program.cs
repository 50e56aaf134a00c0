// Plays the host's part, as Unity and Bolt would: a Bolt graph that runs the LandeDor unit, a game script that
// calls GalleVex, and the Bolt editor that asks the node's icon. Start it from the repository's root.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Bolt;
using Ludiq;
using UnityEngine;
using ZENRERIX;

// As a Bolt graph would: a LandeDor unit with three fields, given its values inline.
var unit = new LandeDorV103 { fieldCount = 3 };
unit.Define();
unit.defaultValues["path"] = "example";
unit.defaultValues["Node Name"] = "Player";
object[] values = { "Ada", 42, new List<object> { new Vector2(1.5f, 2f), 3, "key" } };
for (int i = 0; i < values.Length; i++)
{
    unit.defaultValues["Name" + i] = "field" + i;
    unit.defaultValues["Value" + i] = values[i];
}
var printer = new Printer(unit);
unit.exit.ConnectTo(printer.print);

foreach (string option in new[] { "plain", "isEncrypted", "isPersistent" })
{
    Console.WriteLine("Save and Load, " + option);
    if (option != "plain")
    {
        unit.defaultValues[option] = true;
    }
    Flow.New(new GraphReference()).Run(unit.enter);
    Flow.New(new GraphReference()).Run(unit.load);
}

string saved = Path.Combine(Application.dataPath, "Belrerel/LandeDor/DefaultSave/example.json");
unit.defaultValues["path"] = saved;
unit.defaultValues["File Rename"] = "example-renamed";
Flow.New(new GraphReference()).Run(unit.renameControl);
string renamed = Path.Combine(Path.GetDirectoryName(saved), "example-renamed.json");
Console.WriteLine("rename file: " + File.Exists(renamed));
unit.defaultValues["path"] = renamed;
Flow.New(new GraphReference()).Run(unit.deleteFile);
Console.WriteLine("Delete File: " + !File.Exists(renamed));

// As a game script would.
var script = new MonoBehaviour();
var vex = new GalleVex();
vex.SaveLandeDor("Script", "inventory", new List<object> { "sword", 3, 1.5f }, "example-script", script);
vex.SaveLandeDor("Script", "lives", 3, "example-script", script);
Console.WriteLine("GalleVex inventory: " + Printer.Show(vex.LoadLandeDor("Script", "inventory", "example-script")));
Console.WriteLine("GalleVex lives: " + vex.LoadLandeDor("Script", "lives", "example-script"));

// With the address of the cloud save service's stand-in given, as the README starts it: the same through the cloud.
if (args.Length > 0)
{
    Application.cloudProjectId = "example-game";
    LandeDorV103.cloudUrl = GalleVex.cloudUrl = args[0];
    unit.defaultValues["isCloud"] = true;
    unit.defaultValues["isEncrypted"] = false;
    unit.defaultValues["DevID"] = "dev";
    unit.defaultValues["UserID"] = "player";
    Console.WriteLine("Save and Load, isCloud");
    Flow.New(new GraphReference()).Run(unit.enter);
    Flow.New(new GraphReference()).Run(unit.load);
    vex.SaveLandeDorCloud("lives", 3, "dev", "player", script);
    script.StartCoroutine(vex.LoadLandeDorCloud("lives", "dev", "player", script,
                                                value => Console.WriteLine("GalleVex cloud lives: " + value)));
}

// As the Bolt editor would: the descriptor marked for the unit's type, and the icon that it gives.
Type descriptorType = typeof(LandeDorDescriptor).Assembly.GetTypes()
    .First(type => type.GetCustomAttribute<DescriptorAttribute>()?.type == typeof(LandeDorV103));
var descriptor = (UnitDescriptor<LandeDorV103>)Activator.CreateInstance(descriptorType, unit);
Console.WriteLine("Icon: " + descriptor.Icon().texture?.name);

/// A unit of the graph's that prints what arrives from LandeDor's Loaded.
class Printer : Unit
{
    private readonly List<ValueInput> values = new List<ValueInput>();
    private ValueInput hacked;

    public Printer(LandeDorV103 source)
    {
        Define();
        for (int i = 0; i < source.argumentsOut.Count; i++)
        {
            values.Add(ValueInput<object>("Value" + i));
            values[i].ConnectTo(source.argumentsOut[i]);
        }
        hacked.ConnectTo(source.hacked);
    }

    public ControlInput print { get; private set; }

    protected override void Definition()
    {
        print = ControlInput("Print", Print);
        hacked = ValueInput<bool>("ishacked");
    }

    private ControlOutput Print(Flow flow)
    {
        Console.WriteLine("  Loaded: " + string.Join("; ", values.Select(value => Show(flow.GetValue<object>(value))))
                          + "; ishacked " + flow.GetValue<bool>(hacked));
        return null;
    }

    public static string Show(object value)
    {
        return value is IList list ? "[" + string.Join(", ", list.Cast<object>()) + "]" : value.ToString();
    }
}
