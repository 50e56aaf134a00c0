/*
 * Drives the LandeDorV103 unit through its ports with Fire and checks two things: the files it
 * writes under DefaultSave or the persistent data path, and the values a Collector receives from a
 * load. Saving tests build a unit with values through NewUnit and fire enter. Loading tests build
 * a second unit through Loader, with the same path, node name and field names but null values, and
 * fire load. The tests pin the text written for each kind of value, how names and nodes merge into
 * one file, the '#' refusal, the hash check behind ishacked, renaming and deleting, and prefabs
 * from Resources.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using ZENRERIX;

namespace Tests
{
    public class LandeDorV103Tests : Host
    {
        /// <summary>
        /// One field per kind of value the unit stores. The save test checks the type number
        /// written for each: 0 string, 1 int, 2 Vector2, 3 Vector3, 4 float, 5 double, 6 bool, 8
        /// list.
        /// </summary>
        private static readonly (string, object)[] EachKind =
        {
            ("s", "text"), ("i", 7), ("f", 1.5f), ("d", 2.25), ("b", true),
            ("v2", new Vector2(1, 2)), ("v3", new Vector3(1, 2, 3)), ("l", new List<object> { "a", 1 }),
        };

        /// <summary>
        /// Builds a unit meant only for loading: each name gets a null value, and the Collector
        /// receives the values in the order the names are given here.
        /// </summary>
        private static LandeDorV103 Loader(string path, string nodeName, params string[] names)
        {
            var fields = new (string, object)[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                fields[i] = (names[i], null);
            }
            return NewUnit(path, nodeName, fields);
        }

        [Fact]
        public void SaveWritesEachKindUnderTheNode()
        {
            Fire(NewUnit("slot", "Player", EachKind).enter);

            string text = File.ReadAllText(Path.Combine(DefaultSave, "slot.json"));
            // The whole file is one element named after the node, with one child element per field
            // named node_field.
            Assert.StartsWith("<Player>", text);
            Assert.EndsWith("</Player>", text);
            // Exact text for each kind, including its type number and, for the list, its count
            // followed by one entry per item.
            Assert.Contains("<Player_s>{\"name\":#Player_s#\",\"type\":#0#,\"value\":#\"text\"#}}</Player_s>", text);
            Assert.Contains("<Player_i>{\"name\":#Player_i#\",\"type\":#1#,\"value\":{#7#}}</Player_i>", text);
            Assert.Contains("<Player_f>{\"name\":#Player_f#\",\"type\":#4#,\"value\":{#1.5#}}</Player_f>", text);
            Assert.Contains("<Player_d>{\"name\":#Player_d#\",\"type\":#5#,\"value\":{#2.25#}}</Player_d>", text);
            Assert.Contains("<Player_b>{\"name\":#Player_b#\",\"type\":#6#,\"value\":{#True#}}</Player_b>", text);
            Assert.Contains("\"type\":#2#,\"value\":{\"x\":#1#,\"y\":#2#}}</Player_v2>", text);
            Assert.Contains("\"type\":#3#,\"value\":{\"x\":#1#,\"y\":#2#,\"z\":#3#}}</Player_v3>", text);
            Assert.Contains("\"type\":#8#,\"count\":#2#\"type\":#0#,\"value\":#\"a\"#}},/\"type\":#1#,\"value\":{#1#}]</Player_l>", text);
        }

        [Fact]
        public void SaveWithoutPathOrNodeWritesLandeDorJsonUnderDefault()
        {
            // An empty path writes LandeDor.json and an empty node name uses the node Default. A
            // path already ending in .json is not given a second extension.
            Fire(NewUnit("", "", ("a", 1)).enter);
            Fire(NewUnit("named.json", "", ("a", 1)).enter);

            Assert.StartsWith("<Default><Default_a>", File.ReadAllText(Path.Combine(DefaultSave, "LandeDor.json")));
            Assert.True(File.Exists(Path.Combine(DefaultSave, "named.json")));
            Assert.False(File.Exists(Path.Combine(DefaultSave, "named.json.json")));

            // Clearing the node name on a unit that already saved makes its next save use Default
            // in the same reused.json.
            var unit = NewUnit("reused", "Player", ("a", 1));
            Fire(unit.enter);
            unit.defaultValues["Node Name"] = "";
            Fire(unit.enter);
            Assert.Contains("<Default><Default_a>", File.ReadAllText(Path.Combine(DefaultSave, "reused.json")));
        }

        [Fact]
        public void ASecondSaveReplacesANameAndANewNameJoinsItsNode()
        {
            Fire(NewUnit("slot", "Player", ("a", 1)).enter);
            // Rewrites a under Player and adds b to the same node, where "$1" must be stored as
            // written. The next save adds a separate Other node to the same file.
            Fire(NewUnit("slot", "Player", ("a", 2), ("b", "new $1")).enter);
            Fire(NewUnit("slot", "Other", ("a", 3)).enter);

            string text = File.ReadAllText(Path.Combine(DefaultSave, "slot.json"));
            // Only one Player_a node remains, and it holds the newer value 2.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(text, "<Player_a>"));
            var player = Loader("slot", "Player", "a", "b");
            var collector = new Collector(player);
            Fire(player.load);
            Assert.Equal(new object[] { 2, "new $1" }, collector.values);
            var other = Loader("slot", "Other", "a");
            collector = new Collector(other);
            Fire(other.load);
            Assert.Equal(new object[] { 3 }, collector.values);
        }

        [Fact]
        public void AStringWithAHashIsRefusedAndNothingIsWritten()
        {
            // One refused string stops the whole save, so even a, which has no '#', is not written
            // and the file is never created.
            Fire(NewUnit("slot", "Player", ("a", 1), ("b", "x#y")).enter);

            Assert.Contains("Cannot Save \"#\"", Log);
            Assert.False(File.Exists(Path.Combine(DefaultSave, "slot.json")));
        }

        [Fact]
        public void LoadGivesTheValuesByNameAndFalseForANameNotSaved()
        {
            Fire(NewUnit("slot", "Player", EachKind).enter);
            // The names come in a different order from the save, plus one that was never saved.
            // Values come back in this order, and the missing name gives false.
            var unit = Loader("slot", "Player", "l", "v3", "v2", "b", "d", "f", "i", "s", "missing");
            var collector = new Collector(unit);

            Fire(unit.load);

            Assert.Equal(new object[]
            {
                new ArrayList { "a", 1 }, new Vector3(1, 2, 3), new Vector2(1, 2), true, 2.25, 1.5f, 7, "text", false,
            }, collector.values);
            // Without isEncrypted the file has no hash, and ishacked stays false.
            Assert.False(collector.ishacked);
        }

        [Fact]
        public void IsEncryptedTellsWhetherTheFileWasAltered()
        {
            var unit = NewUnit("slot", "Player", ("a", 1));
            unit.defaultValues["isEncrypted"] = true;
            var collector = new Collector(unit);
            string file = Path.Combine(DefaultSave, "slot.json");

            Fire(unit.enter);
            Fire(unit.load);
            Assert.False(collector.ishacked);

            // Value0 is the first field, a. Saving again must refresh the hash, so the next load
            // still finds the file unaltered.
            unit.defaultValues["Value0"] = 5;
            Fire(unit.enter);
            Fire(unit.load);
            Assert.False(collector.ishacked);
            Assert.Equal(new object[] { 5 }, collector.values);

            // Editing the stored value without updating the hash makes the next load report
            // ishacked.
            File.WriteAllText(file, File.ReadAllText(file).Replace("#5#", "#6#"));
            Fire(unit.load);
            Assert.True(collector.ishacked);

            // A file with valid content but no hash node also counts as altered when isEncrypted
            // is set.
            File.WriteAllText(file, "<Player><Player_a>{\"name\":#Player_a#\",\"type\":#1#,\"value\":{#1#}}</Player_a></Player>");
            Fire(unit.load);
            Assert.True(collector.ishacked);
        }

        [Fact]
        public void IsPersistentWritesToAndReadsFromPersistentDataPath()
        {
            // The path points into DefaultSave, yet with isPersistent only its file name is used,
            // and slot.json is written under the persistent data path.
            var unit = NewUnit(Path.Combine(DefaultSave, "slot"), "Player", ("a", "kept"));
            unit.defaultValues["isPersistent"] = true;
            var collector = new Collector(unit);

            Fire(unit.enter);
            Fire(unit.load);

            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "slot.json")));
            Assert.False(File.Exists(Path.Combine(DefaultSave, "slot.json")));
            Assert.Equal(new object[] { "kept" }, collector.values);

            // As in a built player, where the project's Assets folders are not there.
            Directory.Delete(DefaultSave);
            unit.defaultValues["isEncrypted"] = true;
            Fire(unit.enter);
            Fire(unit.load);
            Assert.Equal(new object[] { "kept" }, collector.values);
            Assert.False(collector.ishacked);
        }

        [Fact]
        public void RenameFileThenDeleteFile()
        {
            string saved = Path.Combine(DefaultSave, "slot.json");
            string renamed = Path.Combine(DefaultSave, "renamed.json");
            var unit = NewUnit(saved, "Player", ("a", 1));
            // The new name is given without .json and without a folder. The file stays in its
            // folder and gets .json added.
            unit.defaultValues["File Rename"] = "renamed";
            Fire(unit.enter);

            Fire(unit.renameControl);
            Assert.False(File.Exists(saved));
            Assert.True(File.Exists(renamed));

            unit.defaultValues["path"] = renamed;
            Fire(unit.deleteFile);
            Assert.False(File.Exists(renamed));

            // A bare name with no folder or extension also works for save, rename and delete. It
            // resolves to DefaultSave with .json added.
            unit.defaultValues["path"] = "slot";
            Fire(unit.enter);
            Fire(unit.renameControl);
            Assert.True(File.Exists(renamed));
            unit.defaultValues["path"] = "renamed";
            Fire(unit.deleteFile);
            Assert.False(File.Exists(renamed));
        }

        [Fact]
        public void ListsOfVectorsAndNumbersComeBackAsSaved()
        {
            var list = new List<object> { new Vector2(1, 2), new Vector2(3, 4), new Vector3(5, 6, 7), 8, 9.5f };
            // An empty list and a mixed list of Vector2, Vector3, int and float are saved
            // together, and both must come back as ArrayLists in order.
            Fire(NewUnit("slot", "Player", ("e", new List<object>()), ("l", list)).enter);
            var unit = Loader("slot", "Player", "l", "e");
            var collector = new Collector(unit);

            Fire(unit.load);

            Assert.Equal(new object[] { new ArrayList(list), new ArrayList() }, collector.values);
        }

        [Fact]
        public void APrefabComesBackFromResources()
        {
            // An empty hero.prefab under Resources is enough for the load to return a GameObject
            // named hero.
            Directory.CreateDirectory(Path.Combine(Application.dataPath, "Resources"));
            File.WriteAllText(Path.Combine(Application.dataPath, "Resources/hero.prefab"), "");
            Fire(NewUnit("slot", "Player", ("p", new GameObject("hero"))).enter);
            var unit = Loader("slot", "Player", "p");
            var collector = new Collector(unit);

            Fire(unit.load);

            Assert.Equal("hero", Assert.IsType<GameObject>(collector.values[0]).name);
        }
    }
}
