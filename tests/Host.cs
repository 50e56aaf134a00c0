/*
 * Gives each test Unity's Application folders inside a new temporary folder and captures console
 * output as the log. A test derives from Host, builds a unit with NewUnit, joins a Collector,
 * fires the unit's control inputs with Fire, then checks Log, the collector's values or the files
 * under DefaultSave. Dispose puts the console back and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bolt;
using Ludiq;
using UnityEngine;
using Xunit;
using ZENRERIX;

// Unity's Application is shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// Plays Unity's part for a test: Application's folders in a folder of the test's own, and the log kept.
    public abstract class Host : IDisposable
    {
        /// <summary>
        /// Each Host gets a new folder, so files saved by one test are not seen by the next.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory("landedor-test").FullName;
        private readonly TextWriter console = Console.Out;
        private readonly StringWriter log = new StringWriter();

        protected Host()
        {
            Application.dataPath = Path.Combine(root, "Assets");
            Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(root, "persistent")).FullName;
            // Application's properties are static and outlive a test, so a cloud id set earlier is
            // cleared here.
            Application.cloudProjectId = string.Empty;
            Directory.CreateDirectory(DefaultSave);
            // Redirected last, so whatever is written from here on, Debug.Log included, lands in
            // Log.
            Console.SetOut(log);
        }

        /// <summary>
        /// Read from Application.dataPath on each use, so it follows the folder set in the
        /// constructor.
        /// </summary>
        protected static string DefaultSave => Path.Combine(Application.dataPath, "Belrerel/LandeDor/DefaultSave");

        protected string Log => log.ToString();

        /// A LandeDor unit as a graph holds it: defined, with a field for each name and value given inline.
        protected static LandeDorV103 NewUnit(string path, string nodeName, params (string name, object value)[] fields)
        {
            // For fields ("a", 1) and ("b", 2): fieldCount 2, Name0 "a", Value0 1, Name1 "b",
            // Value1 2.
            var unit = new LandeDorV103 { fieldCount = fields.Length };
            unit.Define();
            unit.defaultValues["path"] = path;
            unit.defaultValues["Node Name"] = nodeName;
            for (int i = 0; i < fields.Length; i++)
            {
                unit.defaultValues["Name" + i] = fields[i].name;
                unit.defaultValues["Value" + i] = fields[i].value;
            }
            return unit;
        }

        protected static void Fire(ControlInput input)
        {
            // A new Flow on each firing, so output values set by one firing are not seen by the
            // next.
            Flow.New(new GraphReference()).Run(input);
        }

        public virtual void Dispose()
        {
            Console.SetOut(console);
            Directory.Delete(root, true);
        }
    }

    /// A unit joined to LandeDor's Loaded, Value0..N and ishacked, that keeps what arrives.
    public class Collector : Unit
    {
        private readonly List<ValueInput> inputs = new List<ValueInput>();
        private ControlInput collect;
        private ValueInput hacked;

        public Collector(LandeDorV103 source)
        {
            // Define must come first: it creates collect and hacked, which are null until then.
            Define();
            for (int i = 0; i < source.argumentsOut.Count; i++)
            {
                inputs.Add(ValueInput<object>("Value" + i));
                // Value i reads LandeDor's i-th output in the running flow; GetValue throws if
                // that flow never set it.
                inputs[i].ConnectTo(source.argumentsOut[i]);
            }
            hacked.ConnectTo(source.hacked);
            // Flow.Run goes on into collect whenever LandeDor's action returns exit.
            source.exit.ConnectTo(collect);
        }

        public List<object> values { get; private set; }
        public bool ishacked { get; private set; }

        protected override void Definition()
        {
            collect = ControlInput("Collect", flow =>
            {
                // Replaced on each collect; values stays null until the first.
                values = inputs.Select(input => flow.GetValue<object>(input)).ToList();
                ishacked = flow.GetValue<bool>(hacked);
                return null;
            });
            hacked = ValueInput<bool>("ishacked");
        }
    }
}
