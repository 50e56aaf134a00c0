/*
 * Exercises GalleVex's local save and load. SaveLandeDor takes a node, a name, a value and a file
 * path, and LoadLandeDor reads the value back by the same node, name and path. DefaultSave and the
 * captured Log come from Host, and each test uses its own GalleVex and MonoBehaviour. The tests
 * cover the kinds of value kept, the hash node added by isEncrypt, replacement of a saved name,
 * refusal of '#', the persistent data path, and prefabs found through Resources.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using ZENRERIX;

namespace Tests
{
    public class GalleVexTests : Host
    {
        private readonly GalleVex vex = new GalleVex();
        private readonly MonoBehaviour script = new MonoBehaviour();

        [Fact]
        public void SaveLandeDorThenLoadLandeDor()
        {
            vex.SaveLandeDor("Player", "name", "Ada", "slot", script);
            vex.SaveLandeDor("Player", "score", 42, "slot", script);
            vex.SaveLandeDor("Player", "items", new List<object> { "sword", 3, true }, "slot", script);

            Assert.Equal("Ada", vex.LoadLandeDor("Player", "name", "slot"));
            Assert.Equal(42, vex.LoadLandeDor("Player", "score", "slot"));
            // A List<object> comes back as an ArrayList with the same items.
            Assert.Equal(new ArrayList { "sword", 3, true }, vex.LoadLandeDor("Player", "items", "slot"));
            // A name that was not saved, or a file that was never written, loads as false rather
            // than null.
            Assert.Equal(false, vex.LoadLandeDor("Player", "missing", "slot"));
            Assert.Equal(false, vex.LoadLandeDor("Player", "name", "unsaved"));

            // Creates an empty hero.prefab under Resources so that a GameObject named hero can be
            // found there on load.
            Directory.CreateDirectory(Path.Combine(Application.dataPath, "Resources"));
            File.WriteAllText(Path.Combine(Application.dataPath, "Resources/hero.prefab"), "");
            vex.SaveLandeDor("Player", "hero", new GameObject("hero"), "slot", script);
            Assert.Equal("hero", Assert.IsType<GameObject>(vex.LoadLandeDor("Player", "hero", "slot")).name);
        }

        [Fact]
        public void IsEncryptAddsANodeToAFileWithoutAHash()
        {
            vex.SaveLandeDor("Player", "name", "Ada", "slot", script);
            // Goes to the same slot.json with isEncrypt set, so one file holds an unencrypted node
            // and an encrypted one, and both must still load.
            vex.SaveLandeDor("Other", "name", "Cy", "slot", script, isEncrypt: true);

            Assert.Equal("Ada", vex.LoadLandeDor("Player", "name", "slot"));
            Assert.Equal("Cy", vex.LoadLandeDor("Other", "name", "slot"));
            Assert.Contains("<hashOfContents>", File.ReadAllText(Path.Combine(DefaultSave, "slot.json")));
        }

        [Fact]
        public void ASecondSaveReplacesTheValueAndAHashIsRefused()
        {
            vex.SaveLandeDor("Player", "name", "Ada", "slot", script);
            // The "$1" text must be stored as written, not read as a substitution. The next save
            // is refused because of its '#', so this value stays.
            vex.SaveLandeDor("Player", "name", "Bea $1", "slot", script);
            vex.SaveLandeDor("Player", "name", "C#", "slot", script);
            vex.SaveLandeDor("Other", "name", "Cy", "slot", script);

            Assert.Contains("Cannot Save \"#\"", Log);
            Assert.Equal("Bea $1", vex.LoadLandeDor("Player", "name", "slot"));
            Assert.Equal("Cy", vex.LoadLandeDor("Other", "name", "slot"));
            // Three saves of Player/name leave a single node for it, so a save replaces rather
            // than appends.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(
                File.ReadAllText(Path.Combine(DefaultSave, "slot.json")), "<Player_name>"));
        }

        [Fact]
        public void IsPersistentUsesPersistentDataPath()
        {
            // An empty node and path write LandeDor.json under the persistent data path. Loading
            // without isPersistent then looks elsewhere and gives false.
            vex.SaveLandeDor("", "v", new Vector3(1, 2, 3), "", script, isPersistent: true);

            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "LandeDor.json")));
            Assert.Equal(new Vector3(1, 2, 3), vex.LoadLandeDor("", "v", "", isPersistent: true));
            Assert.Equal(false, vex.LoadLandeDor("", "v", ""));
        }

        [Fact]
        public void ListsOfVectorsAndNumbersComeBackAsSaved()
        {
            var list = new List<object> { new Vector2(1, 2), new Vector2(3, 4), new Vector3(5, 6, 7), 8, 9.5f };
            // The empty list comes back as an empty ArrayList. The mixed list keeps each Vector2,
            // Vector3, int and float in order.
            vex.SaveLandeDor("Player", "e", new List<object>(), "slot", script);
            vex.SaveLandeDor("Player", "l", list, "slot", script);

            Assert.Equal(new ArrayList(list), vex.LoadLandeDor("Player", "l", "slot"));
            Assert.Equal(new ArrayList(), vex.LoadLandeDor("Player", "e", "slot"));
        }
    }
}
