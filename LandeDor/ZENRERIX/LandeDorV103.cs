/*
 * A Bolt visual-scripting unit that saves named values of several types to a text file or a remote
 * service, and reads them back onto its outputs. Save (Enter) resolves a file path, turns each
 * Value input into a tagged record with BuildJson or SerializeListObject, and patches the file
 * with regex replacements inside a per-node block. Load (Loading) splits the text on '#' and
 * rebuilds each value from a numeric type code. With isCloud set, both operations start coroutines
 * that post the ids to the service and pass the returned text to ProcessJsonToSave or
 * ProcessJsonToLoad, which fire Saved or Loaded later. With isEncrypted set, a SHA-256 digest tag
 * is appended on save and checked on load, and the result feeds the ishacked output.
 */
using Bolt;
using Ludiq;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using System.Text.RegularExpressions;
using UnityEngine.Networking;
using System.Collections;
namespace ZENRERIX
{
    /// Custom Unit that Saves and Loads Data as Persistent Data
    [TypeIcon(typeof(Bolt.GetSavedVariable))]
    [Bolt.UnitSurtitle("Save/Load")]
    [UnitTitle("LandeDor v1.0.3")]
    [UnitCategory("Belrerel")]
    public class LandeDorV103 : Unit
    {
        /// <summary>
        /// Version text returned by GetLandeDorVersions and, statically, by GetLandeDorVersion.
        /// </summary>
        private string _vers = "1.0.3";
        private static string _ver = "1.0.3";
        /// The cloud save service's address, that its URLs are built from.
        public static string cloudUrl = "http://cloud.example/Unity/Cloud/";
        /// <summary>
        /// Graph reference captured when a cloud Save or Load starts. The coroutines call Flow.New
        /// on it to read the ports and fire outputs after the triggering flow has already returned.
        /// </summary>
        [Serialize]
        public GraphReference reference;
        [Serialize]
        public GraphReference reference2;
        [Serialize]
        public string mText;
        /// <summary>
        /// runner hosts the request coroutines started from Enter and Loading. runner2 is set only
        /// during cloud saves, and it hosts the uploads.
        /// </summary>
        CoroutineRunner runner;
        CoroutineRunner runner2;

        Coroutine uCoroutine;
        Coroutine uCoroutine2;

        /// <summary>
        /// Whether a non-empty Node Name was given for the current save. When false, the block name
        /// becomes "Default".
        /// </summary>
        private bool isNodeName;
        /// <summary>
        /// Text for a node block that is not yet in the file: the opening tag, each record built
        /// during the save, then the closing tag.
        /// </summary>
        private StringBuilder nodeStringBuild;

        /// <summary>
        /// Number of field rows shown on the unit, never below 1. The setter clamps to
        /// 1..ArgumentLimit(), so setting 0 gives 1 and setting 500 gives 100.
        /// </summary>
        [DoNotSerialize]
        [Inspectable, UnitHeaderInspectable("Fields")]
        public int fieldCount
        {
            get
            {
                return Mathf.Max(1, _argumentCount);
            }
            set
            {
                _argumentCount = Mathf.Clamp(value, 1, ArgumentLimit());
            }
        }

        [DoNotSerialize]
        public List<ValueInput> arguments { get; protected set; }
        /// <summary>
        /// Backing store saved under the key "fieldCount", so the chosen field count persists with
        /// the graph.
        /// </summary>
        [Serialize, SerializeAs("fieldCount")]
        int _argumentCount = 1;

        /// <summary>
        /// File path. A rooted value is used as given, or reduced to its file name when persistent.
        /// An empty value falls back to LandeDor.json.
        /// </summary>
        [DoNotSerialize]
        public ValueInput path { get; set; }
        [DoNotSerialize]
        public ValueInput fileRename { get; set; }

        [DoNotSerialize]
        public ValueInput isPersistent { get; set; }

        [DoNotSerialize]
        public ValueInput isEncrypted { get; set; }
        [DoNotSerialize]
        public ValueInput isCloud { get; set; }
        [DoNotSerialize]
        public ValueInput devID { get; set; }
        [DoNotSerialize]
        public ValueInput userID { get; set; }
        /// <summary>
        /// Set on Load. It is true when isEncrypted is on and the digest check fails or finds no
        /// digest, and false otherwise.
        /// </summary>
        [DoNotSerialize]
        public ValueOutput hacked { get; protected set; }

        /// <summary>
        /// Name inputs. Each one names the record for the Value input and Value output at the same
        /// index.
        /// </summary>
        [DoNotSerialize]
        public List<ValueInput> theNames { get; protected set; }

        [DoNotSerialize]
        public ValueInput nodeName { get; set; }

        [DoNotSerialize]
        public List<ValueOutput> argumentsOut { get; protected set; }

        [DoNotSerialize]
        public ControlInput enter { get; private set; }


        [DoNotSerialize]
        public ControlOutput saved { get; private set; }

        [DoNotSerialize]
        public ControlInput load { get; private set; }

        [DoNotSerialize]
        public ControlInput renameControl { get; private set; }

        [DoNotSerialize]
        public ControlInput deleteFile { get; private set; }

        [DoNotSerialize]
        public ControlOutput exit { get; private set; }
        /// <summary>
        /// Ports are rebuilt from fieldCount. Index i of theNames, arguments and argumentsOut
        /// belongs to the same field, and Save and Load rely on that pairing through their running
        /// count.
        /// </summary>
        protected override void Definition()
        {
            isPersistent = ValueInput("isPersistent", false);
            isEncrypted = ValueInput("isEncrypted", false);
            isCloud = ValueInput("isCloud", false);
            enter = ControlInput("Save", Enter);
            load = ControlInput("Load", Loading);
            hacked = ValueOutput<bool>("ishacked");
            renameControl = ControlInput("rename file", RenameCtrl);
            deleteFile = ControlInput("Delete File", DelFile);
            saved = ControlOutput("Saved");
            exit = ControlOutput("Loaded");
            devID = ValueInput<string>("DevID", null);
            userID = ValueInput<string>("UserID", null);
            fileRename = ValueInput<string>("File Rename", null);
            path = ValueInput<string>("path", string.Empty);
            nodeName = ValueInput<string>("Node Name", null);

            arguments = new List<ValueInput>();
            theNames = new List<ValueInput>();
            argumentsOut = new List<ValueOutput>();
            // Math.Min repeats the clamp the setter already applies, so at most 100 fields are
            // made. Each field gets a name input, a value input and a value output; the last two
            // are both keyed "Value" plus the index.
            for (int i = 0; i < Math.Min(fieldCount, ArgumentLimit()); i++)
            {
                var nameInput = ValueInput<string>("Name" + i, "");
                theNames.Add(nameInput);
                var argument = ValueInput<object>("Value" + i);
                arguments.Add(argument);
                var argOut = ValueOutput<object>("Value" + i);
                argumentsOut.Add(argOut);
            }

            // Succession tells the graph that Load can lead to Loaded and Save to Saved. The cloud
            // paths return null at first and fire those outputs later from a coroutine.
            Succession(load, exit);
            Succession(enter, saved);
        }
        /// <summary>
        /// Renames the local save file inside its own directory; in cloud mode it does nothing. No
        /// output port fires, because it always returns null.
        /// </summary>
        public ControlOutput RenameCtrl(Flow flow)
        {
            if (flow.GetValue<bool>(isCloud))
            {
                return null;
            }
            string path2 = SavedPath(flow);
            string fileRename2 = flow.GetValue<string>(fileRename);

            // FileInfo is used only to get the folder of the current save file.
            FileInfo fi = new FileInfo(path2);

            // fileRename2 is taken as a bare name joined to the current folder. ".json" is added
            // when missing, compared case-insensitively, so "Slot2" becomes Slot2.json in the same
            // folder.
            string renamePath = Path.Combine(fi.DirectoryName, fileRename2);
            if (Path.GetExtension(renamePath).ToLower() != ".json")
            {
                renamePath = renamePath + ".json";
            }
            // The move runs only if the current file exists. File.Move throws if a file with the
            // new name is already there.
            if (File.Exists(path2))
            {
            File.Move(path2, renamePath);

            }

            return null;
        }
        /// <summary>
        /// Deletes the save file that SavedPath resolves, if it exists. Cloud mode and a missing
        /// file both return without doing anything.
        /// </summary>
        public ControlOutput DelFile(Flow flow)
        {
            if (flow.GetValue<bool>(isCloud))
            {
                return null;
            }
            string path2 = SavedPath(flow);
            if (File.Exists(path2))
            {
                File.Delete(path2);
            }

            return null;
        }
        /// The file that Save writes for a path given relative, as Save resolves it.
        private string SavedPath(Flow flow)
        {
            // Rooted paths come back untouched, with no ".json" added and no persistent
            // relocation. Otherwise an empty path becomes "LandeDor.json", the extension is
            // appended, and the name is placed under persistentDataPath or the DefaultSave folder
            // of dataPath. Example: "slot1" with isPersistent false gives dataPath +
            // "/Belrerel/LandeDor/DefaultSave/slot1.json".
            string path2 = flow.GetValue<string>(path);
            if (Path.IsPathRooted(path2))
            {
                return path2;
            }
            if (string.IsNullOrEmpty(path2))
            {
                path2 = "LandeDor.json";
            }
            if (Path.GetExtension(path2).ToLower() != ".json")
            {
                path2 = path2 + ".json";
            }
            if (flow.GetValue<bool>(isPersistent))
            {
                return Application.persistentDataPath + "/" + path2;
            }
            return Application.dataPath + "/Belrerel/LandeDor/DefaultSave/" + path2;
        }
        /// <summary>
        /// Load handler. Local mode resolves the file, reads it, writes each found value to the
        /// output paired with its name, then returns Loaded. Cloud mode only starts the download
        /// coroutine and returns null, so Loaded fires later from ProcessJsonToLoad.
        /// </summary>
        public ControlOutput Loading(Flow flow)
        {

            string path2 = flow.GetValue<string>(path);
            bool isPersistent2 = flow.GetValue<bool>(isPersistent);
            string nodeName2 = flow.GetValue<string>(nodeName);
            bool isEncrypted2 = flow.GetValue<bool>(isEncrypted);
            bool isCloud2 = flow.GetValue<bool>(isCloud);
            string devID2 = flow.GetValue<string>(devID);
            string userID2 = flow.GetValue<string>(userID);

            // Cloud requests send the project id as gameid, so without one the load stops here and
            // no output fires.
            if (string.IsNullOrEmpty(Application.cloudProjectId) && isCloud2)
            {

                Debug.Log("Missing Cloud Project Id. Click on the cloud button in the toolbar to create a Unity Project ID.");
                return null;

            }




            string jsonString = string.Empty;



            if (isCloud2)
            {




               
                // The coroutine outlives this flow, so the graph reference is stored to build a
                // fresh Flow and read the same ports later. A second cloud call made before the
                // first one finishes overwrites it.
                this.reference = flow.stack.AsReference();


                this.runner = CoroutineRunner.instance;

                this.uCoroutine = this.runner.StartCoroutine(GetJsonFileToLoad());

                return null;
            }
            else
            {

                bool file2 = File.Exists(Application.dataPath + "/Belrerel/CustomUnits/LandeDor.dll");
                // Records are keyed as node name plus "_" plus field name. An empty Node Name
                // therefore reads the "Default" block, which Save writes under the same rule.
                if (string.IsNullOrEmpty(nodeName2) && !isCloud2)
                {
                    nodeName2 = "Default";
                }
                if (!string.IsNullOrEmpty(path2) && !isCloud2)
                {
                    if (Path.GetExtension(path2).ToLower() != ".json")
                    {
                        path2 = path2 + ".json";
                    }
                }
                // Path resolution matches Enter. A relative name goes under DefaultSave when not
                // persistent, and an empty one becomes DefaultSave/LandeDor.json. The ".json"
                // suffix was added just above.
                if (!Path.IsPathRooted(path2) && isPersistent2 == false && !string.IsNullOrEmpty(path2) && !isCloud2)
                {
                    path2 = Application.dataPath + "/Belrerel/LandeDor/DefaultSave/" + path2;
                }
                if (string.IsNullOrEmpty(path2) && isPersistent2 == false && !isCloud2)
                {
                    path2 = Application.dataPath + "/Belrerel/LandeDor/DefaultSave/LandeDor.json";
                }
                // With isPersistent set, only the file name is kept. "C:/saves/a.json" becomes
                // persistentDataPath + "/a.json", and an empty path becomes persistentDataPath +
                // "/LandeDor.json".
                if (isPersistent2 == true && !isCloud2)
                {
                    if (Path.IsPathRooted(path2))
                    {
                        Debug.Log("Persistent is checked and custom path is discarded");
                        path2 = Path.GetFileName(path2);
                        path2 = Application.persistentDataPath + "/" + path2;
                    }
                    if (!Path.IsPathRooted(path2) && !string.IsNullOrEmpty(path2) && !isCloud2)
                    {
                        path2 = Application.persistentDataPath + "/" + path2;
                    }
                    if (string.IsNullOrEmpty(path2) && !isCloud2)
                    {
                        path2 = Application.persistentDataPath + "/LandeDor.json";
                    }
                }

                // A missing file leaves jsonString empty. Then the field loop sets no outputs, and
                // with isEncrypted the ishacked output is true because no digest tag is found.
                if (File.Exists(path2) && !isCloud2)
                {
                    jsonString = File.ReadAllText(path2);
                }



                // The digest check runs on the whole text but does not stop loading. Values are
                // still read, and ishacked only reports the result.
                if (isEncrypted2)
                {
                    flow.SetValue(this.hacked, LoadEncryption(jsonString));

                }
                else
                {
                    flow.SetValue(this.hacked, false);

                }



                // count walks argumentsOut in step with theNames, so the name of field i fills
                // output i.
                int count = 0;
                foreach (var input in theNames)
                {



                    object value = flow.GetValue<object>(input);

                    if (jsonString.Length > 0)
                    {

                        // Every key, type code and value is written between a pair of '#'. After
                        // splitting, these land at odd indices and the text around them at even
                        // ones, which is why Save refuses strings containing '#'. Example:
                        // <Default_name>{"name":#Default_name#","type":#0#,"value":#"Ann"#}}</Default_name>
                        // puts the name at i, 0 at i+2 and "Ann" with quotes at i+4.
                        string[] spitsJson = jsonString.Split('#');

                        // Only odd tokens are compared with the key. The name token is the first
                        // odd token of each record, so a match fixes the offsets used below.
                        for (int i = 1; i < spitsJson.Length; i += 2)
                        {
                            string nameString = nodeName2 + "_" + value.ToString();


                            if (spitsJson[i] == nameString)
                            {
                                // The token two places after the key is the type code. The codes
                                // are 0 string, 1 int, 2 Vector2, 3 Vector3, 4 float, 5 double, 6
                                // bool, 8 list and 10 prefab, and they decide how the value tokens
                                // are parsed. A code or number that does not parse makes int.Parse
                                // or float.Parse throw.
                                if (int.Parse(spitsJson[i + 2]) == 0)
                                {
                                    // String values are stored wrapped in quotes inside the '#'
                                    // pair, so the quotes are stripped. Any quote inside the saved
                                    // text is removed as well.
                                    flow.SetValue(this.argumentsOut[count], spitsJson[i + 4].Replace("\"", ""));
                                }
                                if (int.Parse(spitsJson[i + 2]) == 1)
                                {
                                    flow.SetValue(this.argumentsOut[count], int.Parse(spitsJson[i + 4]));
                                }
                                if (int.Parse(spitsJson[i + 2]) == 2)
                                {
                                    // Vector components sit two tokens apart, because the ,"y":
                                    // and ,"z": text separates them: x is at i+4, y at i+6 and z
                                    // at i+8.
                                    flow.SetValue(this.argumentsOut[count], new Vector2(float.Parse(spitsJson[i + 4]),
                                                                                        float.Parse(spitsJson[i + 6])));
                                }
                                if (int.Parse(spitsJson[i + 2]) == 3)
                                {
                                    flow.SetValue(this.argumentsOut[count], new Vector3(float.Parse(spitsJson[i + 4]),
                                                                                        float.Parse(spitsJson[i + 6]),
                                                                                        float.Parse(spitsJson[i + 8])));
                                }
                                if (int.Parse(spitsJson[i + 2]) == 4)
                                {
                                    flow.SetValue(this.argumentsOut[count], float.Parse(spitsJson[i + 4]));
                                }
                                if (int.Parse(spitsJson[i + 2]) == 5)
                                {
                                    flow.SetValue(this.argumentsOut[count], double.Parse(spitsJson[i + 4]));
                                }
                                if (int.Parse(spitsJson[i + 2]) == 6)
                                {
                                    flow.SetValue(this.argumentsOut[count], bool.Parse(spitsJson[i + 4]));
                                }
                                if (int.Parse(spitsJson[i + 2]) == 10)
                                {
                                    // A prefab is stored by its GameObject name and reloaded from
                                    // a Resources folder under that name. If there is no match
                                    // there, the output is null.
                                    flow.SetValue(this.argumentsOut[count], Resources.Load(spitsJson[i + 4].Replace("\"", ""), typeof(GameObject)));
                                }
                                // A list record stores its item count at i+4, followed by each
                                // item's own type code and value. These are collected into an
                                // ArrayList for the output.
                                if (int.Parse(spitsJson[i + 2]) == 8)
                                {
                                    ArrayList theValues = new ArrayList();
                                    int arrayCount = int.Parse(spitsJson[i + 4]);
                                    // Each scalar item takes four tokens (type, text, value,
                                    // text), so item x starts at i+6+x*4. extra adds the two
                                    // additional tokens of each Vector2 and the four of each
                                    // Vector3 seen so far. Example: for [Vector2, int] the int's
                                    // type is read at i+6+4+2 = i+12.
                                    for (int x = 0, extra = 0; x < arrayCount; x++)
                                    {
                                        string lType = spitsJson[i + 6 + (x * 4 + extra)];


                                        string valueHolder = spitsJson[i + 8 + (x * 4 + extra)];

                                        if (int.Parse(lType) == 0)
                                        {


                                            theValues.Add(valueHolder.Replace("\"", ""));
                                        }
                                        if (int.Parse(lType) == 1)
                                        {


                                            theValues.Add(int.Parse(valueHolder));
                                        }

                                        if (int.Parse(lType) == 2)
                                        {


                                            string valueHolder2 = spitsJson[i + 10 + (x * 4 + extra)];
                                            theValues.Add(new Vector2(float.Parse(valueHolder),
                                                                      float.Parse(valueHolder2)));
                                            extra += 2;
                                        }
                                        if (int.Parse(lType) == 3)
                                        {


                                            string valueHolder2 = spitsJson[i + 10 + (x * 4 + extra)];

                                            string valueHolder3 = spitsJson[i + 12 + (x * 4 + extra)];
                                            theValues.Add(new Vector3(float.Parse(valueHolder),
                                                                      float.Parse(valueHolder2),
                                                                      float.Parse(valueHolder3)));
                                            extra += 4;
                                        }
                                        if (int.Parse(lType) == 4)
                                        {




                                            theValues.Add(float.Parse(valueHolder));
                                        }
                                        if (int.Parse(lType) == 5)
                                        {




                                            theValues.Add(double.Parse(valueHolder));
                                        }
                                        if (int.Parse(lType) == 6)
                                        {




                                            theValues.Add(bool.Parse(valueHolder));
                                        }

                                        if (int.Parse(lType) == 10)
                                        {
                                            string valueHolder2 = valueHolder.Replace("\"", "");

                                            // A list prefab missing from Resources is skipped with
                                            // a log message, so the list can end up shorter than
                                            // its stored count.
                                            if (Resources.Load(valueHolder2, typeof(GameObject)))
                                            {
                                                theValues.Add(Resources.Load(valueHolder2, typeof(GameObject)));
                                            }
                                            else
                                            {
                                                Debug.Log("Missing Prefab in Resources Folder");
                                            }


                                        }
                                    }
                                    flow.SetValue(this.argumentsOut[count], theValues);
                                }
                                // The first matching key ends the search for this field.
                                break;
                            }
                            else
                            {
                                // Each non-matching odd token sets the output to false first. A
                                // field whose key is absent therefore ends with false, while one
                                // found later is overwritten with its value.
                                flow.SetValue(this.argumentsOut[count], false);
                            }




                        }



                    }
                    count++;
                }








                return exit;
            }


        }

        /// <summary>
        /// Coroutine started by Loading in cloud mode. It posts devid, gameid and userid to
        /// users.php and passes the response body to ProcessJsonToLoad. A body of exactly "false",
        /// or a failed request, is only logged, so Loaded never fires.
        /// </summary>
        public IEnumerator GetJsonFileToLoad()
        {
            // Flow.New over the stored reference reads the unit's inputs again, so wired values
            // are taken as they are when the coroutine runs.
            Flow flow = Flow.New(this.reference);
            string path2 = flow.GetValue<string>(path);
            bool isPersistent2 = flow.GetValue<bool>(isPersistent);
            string nodeName2 = flow.GetValue<string>(nodeName);
            bool isEncrypted2 = flow.GetValue<bool>(isEncrypted);
            bool isCloud2 = flow.GetValue<bool>(isCloud);
            string devID2 = flow.GetValue<string>(devID);
            string userID2 = flow.GetValue<string>(userID);
            string unityid = Application.cloudProjectId;

            string url = cloudUrl + "users.php";


            // The ids go as multipart form fields. gameid is the project id, which Loading and
            // Enter have already checked is non-empty.
            List<IMultipartFormSection> postParam = new List<IMultipartFormSection>
            {
                new MultipartFormDataSection("devid", devID2),
                new MultipartFormDataSection("gameid", unityid),
                new MultipartFormDataSection("userid", userID2),


            };


            UnityWebRequest www = UnityWebRequest.Post(url, postParam);

            // chunkedTransfer is turned off so the form is sent as one body with a known length.
            www.chunkedTransfer = false;
            yield return www.SendWebRequest();

            if (!www.isNetworkError && !www.isHttpError)
            {
                // The service answers with the literal text "false" when the ids are not found.
                // Any other body, even an empty one, is taken as the stored save text.
                if (www.downloadHandler.text != "false")
                {
                    ProcessJsonToLoad(www.downloadHandler.text);
                }
                else
                {
                    Debug.Log("Not in Database");
                }
            }
            else
            {
                Debug.Log(www.error);
            }
            www.Dispose();

        }
        /// <summary>
        /// Parses text downloaded for a Load the same way Loading parses a file, then fires Loaded
        /// on a fresh flow. In cloud mode the downloaded text takes the place of the file, and the
        /// node name is forced to userID + "." + project id, so records are found whatever Node
        /// Name says.
        /// </summary>
        private void ProcessJsonToLoad(string txt)
        {




            Flow flow = Flow.New(this.reference);
            string path2 = flow.GetValue<string>(path);
            bool isPersistent2 = flow.GetValue<bool>(isPersistent);
            string nodeName2 = flow.GetValue<string>(nodeName);
            bool isEncrypted2 = flow.GetValue<bool>(isEncrypted);
            bool isCloud2 = flow.GetValue<bool>(isCloud);
            string devID2 = flow.GetValue<string>(devID);
            string userID2 = flow.GetValue<string>(userID);
            string unityid = Application.cloudProjectId;

            string jsonString = string.Empty;

            if (isCloud2)
            {
                // Example: userID "u42" in project "abc" gives keys such as "u42.abc_score".
                nodeName2 = userID2 +"." +unityid;

                jsonString = txt;


            }
            bool file2 = File.Exists(Application.dataPath + "/Belrerel/CustomUnits/LandeDor.dll");

                // These local-path steps are all guarded by !isCloud2. On the cloud path they
                // leave path2 as given, and no file is read.
                if (string.IsNullOrEmpty(nodeName2) && !isCloud2)
                {
                    nodeName2 = "Default";
                }
                if (!string.IsNullOrEmpty(path2) && !isCloud2)
                {
                    if (Path.GetExtension(path2).ToLower() != ".json")
                    {
                        path2 = path2 + ".json";
                    }
                }
                if (!Path.IsPathRooted(path2) && isPersistent2 == false && !string.IsNullOrEmpty(path2) && !isCloud2)
                {
                    path2 = Application.dataPath + "/Belrerel/LandeDor/DefaultSave/" + path2;
                }
                if (string.IsNullOrEmpty(path2) && isPersistent2 == false && !isCloud2)
                {
                    path2 = Application.dataPath + "/Belrerel/LandeDor/DefaultSave/LandeDor.json";
                }
                if (isPersistent2 == true && !isCloud2)
                {
                    if (Path.IsPathRooted(path2))
                    {
                        Debug.Log("Persistent is checked and custom path is discarded");
                        path2 = Path.GetFileName(path2);
                        path2 = Application.persistentDataPath + "/" + path2;
                    }
                    if (!Path.IsPathRooted(path2) && !string.IsNullOrEmpty(path2) && !isCloud2)
                    {
                        path2 = Application.persistentDataPath + "/" + path2;
                    }
                    if (string.IsNullOrEmpty(path2) && !isCloud2)
                    {
                        path2 = Application.persistentDataPath + "/LandeDor.json";
                    }
                }

                if (File.Exists(path2) && !isCloud2)
                {
                    jsonString = File.ReadAllText(path2);
                }
            





            if (isEncrypted2 )
            {
                flow.SetValue(this.hacked, LoadEncryption(jsonString));

            }
            else
            {
                flow.SetValue(this.hacked, false);

            }
            int count = 0;
            // Same lookup as in Loading: the text is split on '#', the key sits at an odd index,
            // the type at +2 and the value from +4, with list items stepped by four tokens plus
            // the vector extras.
            foreach (var input in theNames)
            {



                object value = flow.GetValue<object>(input);

                if (jsonString.Length > 0)
                {

                    string[] spitsJson = jsonString.Split('#');

                    for (int i = 1; i < spitsJson.Length; i += 2)
                    {
                        string nameString = nodeName2 + "_" + value.ToString();


                        if (spitsJson[i] == nameString)
                        {
                            if (int.Parse(spitsJson[i + 2]) == 0)
                            {
                                flow.SetValue(this.argumentsOut[count], spitsJson[i + 4].Replace("\"", ""));
                            }
                            if (int.Parse(spitsJson[i + 2]) == 1)
                            {
                                flow.SetValue(this.argumentsOut[count], int.Parse(spitsJson[i + 4]));
                            }
                            if (int.Parse(spitsJson[i + 2]) == 2)
                            {
                                flow.SetValue(this.argumentsOut[count], new Vector2(float.Parse(spitsJson[i + 4]),
                                                                                    float.Parse(spitsJson[i + 6])));
                            }
                            if (int.Parse(spitsJson[i + 2]) == 3)
                            {
                                flow.SetValue(this.argumentsOut[count], new Vector3(float.Parse(spitsJson[i + 4]),
                                                                                    float.Parse(spitsJson[i + 6]),
                                                                                    float.Parse(spitsJson[i + 8])));
                            }
                            if (int.Parse(spitsJson[i + 2]) == 4)
                            {
                                flow.SetValue(this.argumentsOut[count], float.Parse(spitsJson[i + 4]));
                            }
                            if (int.Parse(spitsJson[i + 2]) == 5)
                            {
                                flow.SetValue(this.argumentsOut[count], double.Parse(spitsJson[i + 4]));
                            }
                            if (int.Parse(spitsJson[i + 2]) == 6)
                            {
                                flow.SetValue(this.argumentsOut[count], bool.Parse(spitsJson[i + 4]));
                            }
                            if (int.Parse(spitsJson[i + 2]) == 10)
                            {
                                flow.SetValue(this.argumentsOut[count], Resources.Load(spitsJson[i + 4].Replace("\"", ""), typeof(GameObject)));
                            }
                            if (int.Parse(spitsJson[i + 2]) == 8)
                            {
                                ArrayList theValues = new ArrayList();
                                int arrayCount = int.Parse(spitsJson[i + 4]);
                                for (int x = 0, extra = 0; x < arrayCount; x++)
                                {
                                    string lType = spitsJson[i + 6 + (x * 4 + extra)];


                                    string valueHolder = spitsJson[i + 8 + (x * 4 + extra)];

                                    if (int.Parse(lType) == 0)
                                    {


                                        theValues.Add(valueHolder.Replace("\"", ""));
                                    }
                                    if (int.Parse(lType) == 1)
                                    {


                                        theValues.Add(int.Parse(valueHolder));
                                    }

                                    if (int.Parse(lType) == 2)
                                    {


                                        string valueHolder2 = spitsJson[i + 10 + (x * 4 + extra)];
                                        theValues.Add(new Vector2(float.Parse(valueHolder),
                                                                  float.Parse(valueHolder2)));
                                        extra += 2;
                                    }
                                    if (int.Parse(lType) == 3)
                                    {


                                        string valueHolder2 = spitsJson[i + 10 + (x * 4 + extra)];

                                        string valueHolder3 = spitsJson[i + 12 + (x * 4 + extra)];
                                        theValues.Add(new Vector3(float.Parse(valueHolder),
                                                                  float.Parse(valueHolder2),
                                                                  float.Parse(valueHolder3)));
                                        extra += 4;
                                    }
                                    if (int.Parse(lType) == 4)
                                    {




                                        theValues.Add(float.Parse(valueHolder));
                                    }
                                    if (int.Parse(lType) == 5)
                                    {




                                        theValues.Add(double.Parse(valueHolder));
                                    }
                                    if (int.Parse(lType) == 6)
                                    {




                                        theValues.Add(bool.Parse(valueHolder));
                                    }

                                    if (int.Parse(lType) == 10)
                                    {
                                        string valueHolder2 = valueHolder.Replace("\"", "");

                                        if (Resources.Load(valueHolder2, typeof(GameObject)))
                                        {
                                           
                                            theValues.Add(Resources.Load(valueHolder2, typeof(GameObject)));
                                        }
                                        else
                                        {
                                            Debug.Log("Missing Prefab in Resources Folder");
                                        }


                                    }
                                }
                                flow.SetValue(this.argumentsOut[count], theValues);
                            }
                            break;
                        }
                        else
                        {
                            flow.SetValue(this.argumentsOut[count], false);
                        }




                    }



                }
                count++;
            }
            // The outputs were set on this fresh flow, so Loaded is started on it and the
            // connected nodes read the values from there.
            flow.StartCoroutine(this.exit, null);



        }
    

    

        
        /// <summary>
        /// Maps a type code to a value parsed from i+8, stepped by two tokens per x. Code 0 returns
        /// the raw token at i+8 with its quotes and without the x step, and unknown codes return
        /// null.
        /// </summary>
        private object GetLoadType(int type, string[] str, int i, int x)
        {

            if (type == 0)
            {

                return str[i + 8];
            }
            if (type == 1)
            {
                return int.Parse(str[i + 8 + (x * 2)]);
            }
            if (type == 2)
            {
                return new Vector2(float.Parse(str[i + 8 + (x * 2)]), float.Parse(str[i + 10 + (x * 2)]));
            }
            if (type == 3)
            {
                return new Vector3(float.Parse(str[i + 8 + (x * 2)]), float.Parse(str[i + 10 + (x * 2)]),
                                   float.Parse(str[i + 12 + (x * 2)]));
            }
            if (type == 4)
            {
                return float.Parse(str[i + 8 + (x * 2)]);
            }
            if (type == 5)
            {
                return double.Parse(str[i + 8 + (x * 2)]);
            }
            if (type == 6)
            {
                return bool.Parse(str[i + 8 + (x * 2)]);
            }
            return null;
        }

        /// <summary>
        /// Save-side counterpart of GetJsonFileToLoad. It fetches the user's stored text with the
        /// same three form fields and hands it to ProcessJsonToSave, which merges the new values
        /// and posts them back. A "false" body or a failed request is only logged, so Saved never
        /// fires.
        /// </summary>
        public IEnumerator GetJsonFile()
        {
            Flow flow = Flow.New(this.reference);
            string path2 = flow.GetValue<string>(path);
            bool isPersistent2 = flow.GetValue<bool>(isPersistent);
            string nodeName2 = flow.GetValue<string>(nodeName);
            bool isEncrypted2 = flow.GetValue<bool>(isEncrypted);
            bool isCloud2 = flow.GetValue<bool>(isCloud);
            string devID2 = flow.GetValue<string>(devID);
            string userID2 = flow.GetValue<string>(userID);
            string unityid = Application.cloudProjectId;



            string url = cloudUrl + "users.php";


            List<IMultipartFormSection> postParam = new List<IMultipartFormSection>
            {
                new MultipartFormDataSection("devid", devID2),
                new MultipartFormDataSection("gameid", unityid),
                new MultipartFormDataSection("userid", userID2),


            };


            UnityWebRequest www = UnityWebRequest.Post(url, postParam);

            www.chunkedTransfer = false;


            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {

                if (www.downloadHandler.text != "false")
                {

                    ProcessJsonToSave(www.downloadHandler.text);
                }
                else
                {
                    Debug.Log("Not in Database");
                }

            }
            www.Dispose();




        }

        /// <summary>
        /// Cloud version of Enter. It merges the current Value inputs into the downloaded text in
        /// memory and uploads the result instead of writing a file. Existing records are replaced
        /// and new ones added to their node block. The whole text is posted once if anything
        /// changed, and a node block missing from the text is posted as well.
        /// </summary>
        private void ProcessJsonToSave(string txt)
        {
            Flow flow = Flow.New(this.reference);
            // nodeStringBuild gathers the opening tag and every record that BuildJson or
            // SerializeListObject makes. It is sent only when the node block is missing from the
            // text.
            nodeStringBuild = new StringBuilder();



            string path2 = flow.GetValue<string>(path);
            bool isPersistent2 = flow.GetValue<bool>(isPersistent);
            string nodeName2 = flow.GetValue<string>(nodeName);
            bool isEncrypted2 = flow.GetValue<bool>(isEncrypted);
            bool isCloud2 = flow.GetValue<bool>(isCloud);
            string devID2 = flow.GetValue<string>(devID);
            string userID2 = flow.GetValue<string>(userID);
            string unityid = Application.cloudProjectId;
            if (!string.IsNullOrEmpty(nodeName2) && !isCloud2)
            {
                isNodeName = true;
            }
            if (!string.IsNullOrEmpty(path2) && !isCloud2)
            {
                if (Path.GetExtension(path2).ToLower() != ".json")
                {
                    path2 = path2 + ".json";
                }
            }
            if (!Path.IsPathRooted(path2) && isPersistent2 == false && !string.IsNullOrEmpty(path2) && !isCloud2)
            {
                path2 = Application.dataPath + "/Belrerel/LandeDor/DefaultSave/" + path2;
            }
            if (string.IsNullOrEmpty(path2) && isPersistent2 == false && !isCloud2)
            {
                path2 = Application.dataPath + "/Belrerel/LandeDor/DefaultSave/LandeDor.json";
            }
            if (isPersistent2 == true && !isCloud2)
            {
                if (Path.IsPathRooted(path2))
                {
                    Debug.Log("Persistent is checked and custom path is discarded");
                    path2 = Path.GetFileName(path2);
                    path2 = Application.persistentDataPath + "/" + path2;
                }
                if (!Path.IsPathRooted(path2) && !string.IsNullOrEmpty(path2) && !isCloud2)
                {
                    path2 = Application.persistentDataPath + "/" + path2;
                }
                if (string.IsNullOrEmpty(path2) && !isCloud2)
                {
                    path2 = Application.persistentDataPath + "/LandeDor.json";
                }
            }



            string jsonString = string.Empty;

            // In cloud mode the downloaded text stands in for the file, and the node name becomes
            // userID + "." + project id, matching ProcessJsonToLoad.
            if (isCloud2)
            {
                runner2 = CoroutineRunner.instance;

                jsonString = txt;
                nodeName2 = userID2 + "." + unityid;



            }

            if (File.Exists(path2) && !isCloud2)
            {
                jsonString = File.ReadAllText(path2);
            }
            if (!isNodeName && !isCloud2)
            {
                nodeName2 = "Default";
            }




            // An opening tag is queued only when the text has no block for this node yet. The
            // closing tag is added after the records, at the end.
            if (!Regex.IsMatch(jsonString, "<" + nodeName2 + ">"))
            {
                nodeStringBuild.Append("<" + nodeName2 + ">");
            }
            string dataBuild = string.Empty;
            bool changed = false;
            int count = 0;


            // All string inputs are checked before anything is built. One value containing '#'
            // cancels the whole save and Saved does not fire, because a '#' would shift the
            // odd/even token layout that Load depends on.
            foreach (var input in arguments)
            {
                object result = flow.GetValue<object>(input);
                if (result is string)
                {
                    string str = (string)result;
                    if (str.Contains("#"))
                    {
                        UnityEngine.Debug.Log("Cannot Save \"#\"");
                        return;
                    }
                }
            }






            // Each field's record is built from its value's runtime type, using the code that type
            // maps to. A value that matches none of the tests leaves dataBuild empty.
            foreach (var input in arguments)
            {

                dataBuild = string.Empty;
                object value = flow.GetValue<object>(input);
                string name = flow.GetValue<string>(theNames[count]);
                string nameString = nodeName2 + "_" + name;

                if (value is Vector2)
                {
                    dataBuild = BuildJson(value, path2, 2, nameString, nodeName2);

                }

                if (value is Vector3)
                {

                    dataBuild = BuildJson(value, path2, 3, nameString, nodeName2);

                }

                if (value is string)
                {
                    dataBuild = BuildJson(value, path2, 0, nameString, nodeName2);

                }

                if (value.GetType().IsPrimitive)
                {

                }
                // Arrays, lists, AotList and ArrayList are all read through IList for their count,
                // then serialized as code 8 together with their items.
                if (value is Array || value is IList || value is AotList || value is ArrayList)
                {
                    IList arrayValues = (IList)value;
                    dataBuild = SerializeListObject(value as IEnumerable, arrayValues.Count, path2, 8, nameString,
                                                  nodeName2);


                }
                if (value is GameObject)
                {

                    dataBuild = BuildJson(value, path2, 10, nameString, nodeName2);

                }

                if (value is bool)
                {
                    
                    dataBuild = BuildJson(value, path2, 6, nameString, nodeName2);

                }
                if (value is float)
                {

                    dataBuild = BuildJson(value, path2, 4, nameString, nodeName2);

                }
                if (value is double)
                {

                    dataBuild = BuildJson(value, path2, 5, nameString, nodeName2);

                }
                if (value is int)
                {


                    dataBuild = BuildJson(value, path2, 1, nameString, nodeName2);

                }


                // When the text already holds this key, its record is swapped for the new one.
                // Otherwise, if the node block exists, the record is appended inside it. A
                // brand-new node is left to the block built in nodeStringBuild.
                if (Regex.IsMatch(jsonString, "<" + nameString + ">"))
                {

                    string Pattern = "<" + nameString + ">(.*?)</" + nameString + ">";
                    // Regex.Replace treats "$" in the replacement as a substitution, so each "$"
                    // is doubled to keep the stored text literal.
                    string replacement3 = dataBuild.Replace("$", "$$");

                  


                    string Pattern2 = "<hashOfContents>(.*?)</hashOfContents>";
                    string textBefore = jsonString;

                   

                    // With isEncrypted, the old digest tag is removed before the edit and a digest
                    // of the edited text is appended. Exactly one tag then remains, and it covers
                    // the current contents.
                    if (isEncrypted2)
                    {
                        if (Regex.IsMatch(jsonString, "<hashOfContents>"))
                        {
                            jsonString = Regex.Replace(jsonString, Pattern2, string.Empty, RegexOptions.Singleline);
                        }
                       
                        jsonString = Regex.Replace(jsonString, Pattern, replacement3, RegexOptions.Singleline);
                        jsonString = jsonString + SaveEncryption(jsonString);
                    }
                    else
                    {


                        jsonString = Regex.Replace(jsonString, Pattern, replacement3, RegexOptions.Singleline);
                    }
                    // changed is set only when the new record did not already appear word for
                    // word, so re-saving identical values posts nothing from this branch.
                    if (!textBefore.Contains(dataBuild))
                    {
                        changed = true;
                    }

                }
                else if (Regex.IsMatch(jsonString, "<" + nodeName2 + ">"))
                {
                    // The block's current contents are captured, and the block is rewritten as
                    // those contents plus the new record. The pattern has no Singleline option, so
                    // it matches only a block written on one line, as this code writes them.
                    Regex reg = new Regex("<" + nodeName2 + ">(.*?)</" + nodeName2 + ">");

                    string textContents = reg.Match(jsonString).Groups[1].ToString();
                    string Pattern = "<" + nodeName2 + ">(.*?)</" + nodeName2 + ">";
                    string replacement3 = ("<" + nodeName2 + ">" + textContents + dataBuild + "</" + nodeName2 + ">").Replace("$", "$$");

                    string Pattern2 = "<hashOfContents>(.*?)</hashOfContents>";

                    if (isEncrypted2)
                    {
                        if (Regex.IsMatch(jsonString, "<hashOfContents>"))
                        {
                            jsonString = Regex.Replace(jsonString, Pattern2, string.Empty, RegexOptions.Singleline);
                        }
                        jsonString = Regex.Replace(jsonString, Pattern, replacement3, RegexOptions.Singleline);
                        jsonString = jsonString + SaveEncryption(jsonString);
                    }
                    else
                    {
                        jsonString = Regex.Replace(jsonString, Pattern, replacement3, RegexOptions.Singleline);
                    }
                    changed = true;

                }
                count++;
            }

            // One upload of the full merged text covers every replaced and appended record.
            if (changed)
            {
                uCoroutine2 = runner2.StartCoroutine(PostDataWrite(jsonString));
            }

            Debug.Log("Saved to Cloud");

            // A text without this node's block gets the queued block. Encrypted saves upload the
            // whole text plus the block with a fresh digest. Plain saves append only the block, or
            // write it alone when the text is blank.
            if (!Regex.IsMatch(jsonString, "<" + nodeName2 + ">"))
            {
                nodeStringBuild.Append("</" + nodeName2 + ">");
                string contentCutter = string.Empty;
                string Pattern2 = "<hashOfContents>(.*?)</hashOfContents>";
                if (isEncrypted2)
                {
                    if (!string.IsNullOrWhiteSpace(jsonString))
                    {
                        if (Regex.IsMatch(jsonString, "<hashOfContents>"))
                        {
                            jsonString = Regex.Replace(jsonString, Pattern2, string.Empty, RegexOptions.Singleline);
                        
                        }

                        // contentCutter starts trimmed and ends with the closing tag, so the Trim
                        // inside SaveEncryption leaves it unchanged and the digest covers exactly
                        // the uploaded text.
                        contentCutter = jsonString.Trim() + Environment.NewLine + nodeStringBuild.ToString();
                        uCoroutine = runner2.StartCoroutine(PostDataWrite(contentCutter + SaveEncryption(contentCutter)));
                    }
                    else
                    {
                        uCoroutine2 = runner2.StartCoroutine(PostDataWrite(nodeStringBuild.ToString() + SaveEncryption(nodeStringBuild.ToString())));
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(jsonString))
                    {
                        uCoroutine2 = runner2.StartCoroutine(PostDataAppend(Environment.NewLine + nodeStringBuild.ToString()));

                    }
                    else
                    {
                        uCoroutine2 = runner2.StartCoroutine(PostDataWrite(nodeStringBuild.ToString()));
                    }
                }
            }

            // Saved fires once the uploads have started, not when they finish. The post coroutines
            // report their results only in the log.
            flow.StartCoroutine(this.saved, null);

        }

        /// <summary>
        /// Uploads the given text to usersWrite.php together with the three ids; ProcessJsonToSave
        /// sends the full merged text here. The flow is rebuilt only to read devID and userID.
        /// </summary>
        public IEnumerator PostDataWrite(string action)
        {
            Flow flow = Flow.New(this.reference);

            string path2 = flow.GetValue<string>(path);
            bool isPersistent2 = flow.GetValue<bool>(isPersistent);
            string nodeName2 = flow.GetValue<string>(nodeName);
            bool isEncrypted2 = flow.GetValue<bool>(isEncrypted);
            bool isCloud2 = flow.GetValue<bool>(isCloud);
            string devID2 = flow.GetValue<string>(devID);
            string userID2 = flow.GetValue<string>(userID);
            string unityid = Application.cloudProjectId;
            // The text is UTF-8 encoded and sent as a file part named "action", with a fixed file
            // name and the text/plain type.
            byte[] result = System.Text.Encoding.UTF8.GetBytes(action);
            string url = cloudUrl + "usersWrite.php";


            List<IMultipartFormSection> postParam = new List<IMultipartFormSection>
            {

                new MultipartFormFileSection("action",result, "test.txt","text/plain"),
              new MultipartFormDataSection("devid", devID2),
                new MultipartFormDataSection("gameid", unityid),
                new MultipartFormDataSection("userid", userID2),


            };

            
            UnityWebRequest www = UnityWebRequest.Post(url,postParam);
            
            www.chunkedTransfer = false;
            yield return www.SendWebRequest();
            Debug.Log("Test1");
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                // A "false" body is logged as not in the database; any other body is not
                // inspected.
                if (www.downloadHandler.text == "false")
                {
                    Debug.Log("Not in Database ");
                }
            }
            www.Dispose();
        }
        /// <summary>
        /// Logs a request's progress every 0.1 seconds until the request is done. du 0 reports
        /// uploadProgress, du 1 reports downloadProgress, and any other value ends at once.
        /// Example: a downloadProgress of 0.256 logs about 25.6 percent, as the P1 format prints
        /// it.
        /// </summary>
        public IEnumerator ShowDownloadProgress(UnityWebRequest www,int du)
        {
            if (du == 0)
            {
                while (!www.isDone)
                {
                    Debug.Log(string.Format("Uploaded {0:P1}", www.uploadProgress));
                    yield return new WaitForSeconds(0.1f);
                }
            }
            else if (du == 1)
            {
                while (!www.isDone)
                {
                    Debug.Log(string.Format("Downloaded {0:P1}", www.downloadProgress));
                    yield return new WaitForSeconds(0.1f);
                }
            }
            
            
        }
        /// <summary>
        /// Same form as PostDataWrite, but sent to usersAppend.php. ProcessJsonToSave uses it for
        /// unencrypted text, to send only a new node block preceded by a newline. Success is logged
        /// as updated.
        /// </summary>
        public IEnumerator PostDataAppend(string action)
        {
            Flow flow = Flow.New(this.reference);

            string path2 = flow.GetValue<string>(path);
            bool isPersistent2 = flow.GetValue<bool>(isPersistent);
            string nodeName2 = flow.GetValue<string>(nodeName);
            bool isEncrypted2 = flow.GetValue<bool>(isEncrypted);
            bool isCloud2 = flow.GetValue<bool>(isCloud);
            string devID2 = flow.GetValue<string>(devID);
            string userID2 = flow.GetValue<string>(userID);
            string unityid = Application.cloudProjectId;
            byte[] result = System.Text.Encoding.UTF8.GetBytes(action);
            string url = cloudUrl + "usersAppend.php";


            List<IMultipartFormSection> postParam = new List<IMultipartFormSection>
            {

                new MultipartFormFileSection("action",result, "test.txt","text/plain"),
              new MultipartFormDataSection("devid", devID2),
                new MultipartFormDataSection("gameid", unityid),
                new MultipartFormDataSection("userid", userID2),


            };

            
            UnityWebRequest www = UnityWebRequest.Post(url,postParam);
            
            www.chunkedTransfer = false;
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                if (www.downloadHandler.text == "false")
                {
                    Debug.Log("Not in Database");
                }
                else
                {
                    Debug.Log("Updated in Cloud");
                }

            }
            www.Dispose();
        }

        /// <summary>
        /// Save handler. Local mode resolves the path, builds a record per field, rewrites the file
        /// after each replaced or appended record, then returns Saved. Cloud mode captures the
        /// graph reference, starts GetJsonFile and returns null, leaving ProcessJsonToSave to fire
        /// Saved.
        /// </summary>
        public ControlOutput Enter(Flow flow)
        {







            bool file2 = File.Exists(Application.dataPath + "/Belrerel/CustomUnits/LandeDor.dll");


            // Reset on every save, so a node block from an earlier call is not written again.
            nodeStringBuild = new StringBuilder();

            string path2 = flow.GetValue<string>(path);
            bool isPersistent2 = flow.GetValue<bool>(isPersistent);
            string nodeName2 = flow.GetValue<string>(nodeName);
            bool isEncrypted2 = flow.GetValue<bool>(isEncrypted);
            bool isCloud2 = flow.GetValue<bool>(isCloud);
            string devID2 = flow.GetValue<string>(devID);
            string userID2 = flow.GetValue<string>(userID);
            // Same project id check as in Loading, needed because the cloud requests send it as
            // gameid.
            if (string.IsNullOrEmpty(Application.cloudProjectId) && isCloud2)
            {

                Debug.Log("Missing Cloud Project Id. Click on the cloud button in the toolbar to create a Unity Project ID.");
                return null;

            }

          


            string jsonString = string.Empty;

            // A cloud save runs asynchronously. The graph reference is kept and GetJsonFile is
            // started, so Saved fires from ProcessJsonToSave instead of here.
            if (isCloud2)
            {
               

                this.reference = flow.stack.AsReference();


                this.runner = CoroutineRunner.instance;

                this.uCoroutine = this.runner.StartCoroutine(GetJsonFile());

                return null;
            }
            
            // isNodeName is cleared here and set only for a non-empty Node Name. An empty one
            // falls back to "Default" further down.
            isNodeName = false;
            if (!string.IsNullOrEmpty(nodeName2) && !isCloud2)
            {
                isNodeName = true;
            }
            if (!string.IsNullOrEmpty(path2) && !isCloud2)
            {
                if (Path.GetExtension(path2).ToLower() != ".json")
                {
                    path2 = path2 + ".json";
                }
            }
            // Example: path "slot1", not persistent, gives dataPath +
            // "/Belrerel/LandeDor/DefaultSave/slot1.json". An empty path gives LandeDor.json in
            // the same folder.
            if (!Path.IsPathRooted(path2) && isPersistent2 == false && !string.IsNullOrEmpty(path2) && !isCloud2)
            {
                path2 = Application.dataPath + "/Belrerel/LandeDor/DefaultSave/" + path2;
            }
            if (string.IsNullOrEmpty(path2) && isPersistent2 == false && !isCloud2)
            {
                path2 = Application.dataPath + "/Belrerel/LandeDor/DefaultSave/LandeDor.json";
            }
            if (isPersistent2 == true && !isCloud2)
            {
                // Persistent mode keeps only the file name of a rooted path and logs that the rest
                // was dropped.
                if (Path.IsPathRooted(path2))
                {
                    Debug.Log("Persistent is checked and custom path is discarded");
                    path2 = Path.GetFileName(path2);
                    path2 = Application.persistentDataPath + "/" + path2;
                }
                if (!Path.IsPathRooted(path2) && !string.IsNullOrEmpty(path2) && !isCloud2)
                {
                    path2 = Application.persistentDataPath + "/" + path2;
                }
                if (string.IsNullOrEmpty(path2) && !isCloud2)
                {
                    path2 = Application.persistentDataPath + "/LandeDor.json";
                }
            }







            // A missing file leaves jsonString empty, so every record goes into the new node block
            // written at the end.
            if (File.Exists(path2) && !isCloud2)
            {
                jsonString = File.ReadAllText(path2);
            }
            if (!isNodeName  && !isCloud2)
            {
                nodeName2 = "Default";
            }




            if (!Regex.IsMatch(jsonString, "<" + nodeName2 + ">"))
            {
                nodeStringBuild.Append("<" + nodeName2 + ">");
            }
            string dataBuild = string.Empty;
            int count = 0;


            // Checked before any write, so a string containing '#' leaves the file untouched and
            // Saved does not fire.
            foreach (var input in arguments)
            {
                object result = flow.GetValue<object>(input);
                if (result is string)
                {
                    string str = (string)result;
                    if (str.Contains("#"))
                    {
                        UnityEngine.Debug.Log("Cannot Save \"#\"");
                        return null;
                    }
                }
            }






            foreach (var input in arguments)
            {

                dataBuild = string.Empty;
                object value = flow.GetValue<object>(input);
                string name = flow.GetValue<string>(theNames[count]);
                string nameString = nodeName2 + "_" + name;

                // Same type dispatch as in ProcessJsonToSave. Each matching test calls BuildJson
                // with its code, and lists go to SerializeListObject.
                if (value is Vector2)
                {
                    dataBuild = BuildJson(value, path2, 2, nameString, nodeName2);

                }

                if (value is Vector3)
                {

                    dataBuild = BuildJson(value, path2, 3, nameString, nodeName2);

                }

                if (value is string)
                {
                    dataBuild = BuildJson(value, path2, 0, nameString, nodeName2);

                }

                if (value.GetType().IsPrimitive)
                {

                }
                if (value is Array || value is IList || value is AotList || value is ArrayList)
                {
                    IList arrayValues = (IList)value;
                    dataBuild = SerializeListObject(value as IEnumerable, arrayValues.Count, path2,
                                                  8, nameString, nodeName2);


                }
                if (value is GameObject)
                {

                    dataBuild = BuildJson(value, path2, 10, nameString, nodeName2);

                }

                if (value is bool)
                {

                    dataBuild = BuildJson(value, path2, 6, nameString, nodeName2);

                }
                if (value is float)
                {

                    dataBuild = BuildJson(value, path2, 4, nameString, nodeName2);

                }
                if (value is double)
                {

                    dataBuild = BuildJson(value, path2, 5, nameString, nodeName2);

                }
                if (value is int)
                {


                    dataBuild = BuildJson(value, path2, 1, nameString, nodeName2);

                }

                // Existing key: only that record is replaced. The file is re-read first, because
                // an earlier field in this loop may already have rewritten it, and the regex edit
                // and write must start from the latest text.
                if (Regex.IsMatch(jsonString, "<" + nameString + ">"))
                {

                    string Pattern = "<" + nameString + ">(.*?)</" + nameString + ">";
                    string replacement3 = dataBuild.Replace("$", "$$");
                  


                    string Pattern2 = "<hashOfContents>(.*?)</hashOfContents>";


                    using (StreamReader streamReader2 = new StreamReader(path2, Encoding.UTF8))
                    {
                        jsonString = streamReader2.ReadToEnd();

                    }
                    if (isEncrypted2)
                    {
                        if (Regex.IsMatch(jsonString, "<hashOfContents>"))
                        {
                            jsonString = Regex.Replace(jsonString, Pattern2, string.Empty, RegexOptions.Singleline);
                        }
                        
                        jsonString = Regex.Replace(jsonString, Pattern, replacement3, RegexOptions.Singleline);
                        jsonString = jsonString + SaveEncryption(jsonString);
                    }
                    else
                    {

                        jsonString = Regex.Replace(jsonString, Pattern, replacement3, RegexOptions.Singleline);
                    }


                    // The file is written once per replaced field, so a save with three existing
                    // fields writes it three times.
                    File.WriteAllText(path2, jsonString);
                }
                else if (Regex.IsMatch(jsonString, "<" + nodeName2 + ">"))
                {
                    // New key inside an existing node. jsonString already holds the last written
                    // text here, so the captured contents include records appended earlier in this
                    // loop.
                    Regex reg = new Regex("<" + nodeName2 + ">(.*?)</" + nodeName2 + ">");

                    string textContents = reg.Match(jsonString).Groups[1].ToString();
                    string Pattern = "<" + nodeName2 + ">(.*?)</" + nodeName2 + ">";
                    string replacement3 = ("<" + nodeName2 + ">" + textContents + dataBuild + "</" + nodeName2 + ">").Replace("$", "$$");

                    string Pattern2 = "<hashOfContents>(.*?)</hashOfContents>";

                    using (StreamReader streamReader2 = new StreamReader(path2, Encoding.UTF8))
                    {
                        jsonString = streamReader2.ReadToEnd();

                    }
                    if (isEncrypted2)
                    {
                        if (Regex.IsMatch(jsonString, "<hashOfContents>"))
                        {
                            jsonString = Regex.Replace(jsonString, Pattern2, string.Empty, RegexOptions.Singleline);
                        }
                        jsonString = Regex.Replace(jsonString, Pattern, replacement3, RegexOptions.Singleline);
                        jsonString = jsonString + SaveEncryption(jsonString);
                    }
                    else
                    {

                        jsonString = Regex.Replace(jsonString, Pattern, replacement3, RegexOptions.Singleline);
                    }
                    File.WriteAllText(path2, jsonString);


                }
                count++;
            }
           
            // Runs when the file had no block for this node: the queued tag, records and closing
            // tag are added.
            if (!Regex.IsMatch(jsonString, "<" + nodeName2 + ">"))
            {
                nodeStringBuild.Append("</" + nodeName2 + ">");
                string contentCutter = string.Empty;
                string Pattern2 = "<hashOfContents>(.*?)</hashOfContents>";
                if (isEncrypted2)
                {
                    // Existing encrypted text is trimmed, stripped of its digest, joined with the
                    // new block and re-hashed. An empty file gets the block and its digest alone.
                    if (jsonString.Length > 0)
                    {
                        if (Regex.IsMatch(jsonString, "<hashOfContents>"))
                        {
                            jsonString = Regex.Replace(jsonString, Pattern2, string.Empty, RegexOptions.Singleline);
                        }

                        contentCutter = jsonString.Trim() + Environment.NewLine + nodeStringBuild.ToString();
                        File.WriteAllText(path2, contentCutter + SaveEncryption(contentCutter));
                    }
                    else
                    {
                        File.WriteAllText(path2, nodeStringBuild.ToString() + SaveEncryption(nodeStringBuild.ToString()));
                    }
                }
                else
                {
                    if (jsonString.Length > 0)
                    {
                        // AppendAllText leaves the existing records untouched and adds the block
                        // after a newline.
                        File.AppendAllText(path2, Environment.NewLine + nodeStringBuild.ToString());

                    }
                    else
                    {
                        File.WriteAllText(path2, nodeStringBuild.ToString());
                    }
                }
            }

            // For local saves, Saved fires synchronously.
            return saved;


        }
        /// <summary>
        /// Returns true, which is reported as ishacked, when the text has no digest tag or when the
        /// SHA-256 of the text with the tag removed differs from the stored hex digest. It returns
        /// false only when the two match.
        /// </summary>
        private bool LoadEncryption(string jsonString)
        {
            string modifiedJson = string.Empty;
            // When the DefaultSave folder exists, the text before and after the tag removal is
            // written there, to BelrerelHackTestBefore.json and BelrerelHackTest.json.
            if (Directory.Exists(Application.dataPath + "/Belrerel/LandeDor/DefaultSave"))
            {
                File.WriteAllText(Application.dataPath + "/Belrerel/LandeDor/DefaultSave/BelrerelHackTestBefore.json"
                                  , jsonString);
            }

            string hash, savedHash;
            bool ishacked;
            if (Regex.IsMatch(jsonString, "<hashOfContents>"))
            {
                string Pattern = "<hashOfContents>(.*?)</hashOfContents>";
                string replacement = string.Empty;
                modifiedJson = Regex.Replace(jsonString, Pattern, replacement, RegexOptions.Singleline);


            }
            else
            {
                return true;
            }
            Regex reg2 = new Regex("<hashOfContents>(.*?)</hashOfContents>");

            // The stored digest is read with a pattern that lacks Singleline. This works because
            // SaveEncryption builds the tag without line breaks.
            savedHash = reg2.Match(jsonString).Groups[1].ToString();



            if (Directory.Exists(Application.dataPath + "/Belrerel/LandeDor/DefaultSave"))
            {
                File.WriteAllText(Application.dataPath +
                                  "/Belrerel/LandeDor/DefaultSave/BelrerelHackTest.json", modifiedJson);
            }
            SHA256Managed crypt = new SHA256Managed();
            hash = string.Empty;
            // Each digest byte becomes two lowercase hex digits, giving a 64-character string in
            // the same form SaveEncryption writes. The comparison is case-sensitive.
            byte[] crypto = crypt.ComputeHash(Encoding.UTF8.GetBytes(modifiedJson), 0,
                                              Encoding.UTF8.GetByteCount(modifiedJson));
            foreach (byte theByte in crypto)
            {
                hash += theByte.ToString("x2");
            }

            if (savedHash == hash)
            {
                ishacked = false;
            }
            else
            {
                ishacked = true;
            }

            return ishacked;
        }
    
        /// <summary>
        /// Returns a hashOfContents tag holding the lowercase hex SHA-256 of the trimmed text.
        /// Callers append it directly after the text they hashed.
        /// </summary>
        private string SaveEncryption(string jsonString)
        {

            SHA256Managed crypt = new SHA256Managed();
            string hash = string.Empty;
            byte[] crypto = crypt.ComputeHash(Encoding.UTF8.GetBytes(
                                                  jsonString.Trim()), 0, Encoding.UTF8.GetByteCount(jsonString.Trim()));
            foreach (byte theByte in crypto)
            {
                hash += theByte.ToString("x2");
            }
            hash = "<hashOfContents>" + hash + "</hashOfContents>";

            return hash;
        }


        /// <summary>
        /// Builds a code-8 record: "[" first, then the tag, name, type and "count":#n#, then one
        /// snippet per element each ending in ",/", closed by "]" and the closing tag. The record
        /// is also appended to nodeStringBuild.
        /// </summary>
        private string SerializeListObject(IEnumerable obj, int count, string path, int type,
                                         string name, string nodeNames)
        {
            string jsonString = string.Empty;
            if (File.Exists(path))
            {
                jsonString = File.ReadAllText(path);
            }
            // The name goes between '#' marks so that it becomes the odd token Load matches. The
            // count follows with no separating text, which is why the first item's type sits at
            // i+6.
            string header = "<" + name + ">" + "{" + string.Format("\"name\":#{0}#" + "\",", name);
            string header2 = string.Format("\"type\":#{0}#" + ",", type);
            string body = string.Format("\"count\":#{0}#", (count));
            StringBuilder str1 = new StringBuilder();

            str1.Append("[");


            str1.Append(header + header2 + body);




            foreach (var i in obj)
            {
                if (i is string)
                {



                    str1.Append(string.Format("{0}" + ",/", (TypeBuildText(i, 0))));



                }
                if (i is int)
                {


                    str1.Append(string.Format("{0}" + ",/", (TypeBuildValue(i, 1))));



                }
                if (i is float)
                {



                    str1.Append(string.Format("{0}" + ",/", (TypeBuildValue(i, 4))));



                }
                if (i is double)
                {



                    str1.Append(string.Format("{0}" + ",/", (TypeBuildValue(i, 5))));



                }
                if (i is bool)
                {



                    str1.Append(string.Format("{0}" + ",/", (TypeBuildValue(i, 6))));



                }
                if (i is Vector2)
                {



                    str1.Append(string.Format("{0}" + ",/", (TypeBuildVector2(i, 2))));






                }
                if (i is Vector3)
                {



                    str1.Append(string.Format("{0}" + ",/", (TypeBuildVector3(i, 3))));


                }
                // Nested arrays or lists are written by SerializeInnerList, whose items use a
                // plain comma instead of ",/".
                if (i is Array || i is IList)
                {
                    str1.Append(string.Format("{0}" + ",/", (SerializeInnerList(i as IEnumerable, type))));
                }

                if (i is GameObject)
                {
                    GameObject obj2 = (GameObject)i;
                    str1.Append(string.Format("{0}" + ",/", (TypeBuildText(obj2.name, 10))));

                }
            }
            // Trims the last item's ",/" together with one of its two closing braces. Example with
            // one int 5: ...#5#}},/ becomes ...#5#} before "]" is added.
            if (count > 0)
            {
                str1.Remove(str1.Length - 1, 1);
                str1.Remove(str1.Length - 2, 2);
            }


            str1.Append("]");
            str1.Append("</" + name + ">");

            string fbuilder = str1.ToString();
            // Both branches add the same record to nodeStringBuild and return it.
            if (jsonString.Length > 0)
            {
                nodeStringBuild.Append(str1.ToString());
                return fbuilder;

            }


            else
            {




                nodeStringBuild.Append(str1.ToString());
                return fbuilder;
            }






        }
        /// <summary>
        /// Writes a bracketed, comma-separated list of items, recursing for nested lists. Strings,
        /// numbers, bools and vectors use the same type/value snippets as the outer list.
        /// </summary>
        private string SerializeInnerList(IEnumerable obj, int type)
        {
            StringBuilder str1 = new StringBuilder();

            str1.Append("[");




            foreach (var i in obj)
            {
                if (i is string)
                {



                    str1.Append(string.Format("{0}" + ",", (TypeBuildText(i, 0))));



                }
                if (i is int)
                {


                    str1.Append(string.Format("{0}" + ",", (TypeBuildValue(i, 1))));



                }
                if (i is float)
                {



                    str1.Append(string.Format("{0}" + ",", (TypeBuildValue(i, 4))));



                }
                if (i is double)
                {



                    str1.Append(string.Format("{0}" + ",", (TypeBuildValue(i, 5))));



                }
                if (i is bool)
                {



                    str1.Append(string.Format("{0}" + ",", (TypeBuildValue(i, 6))));



                }

                if (i is Vector2)
                {



                    str1.Append(string.Format("{0}" + ",", (TypeBuildVector2(i, 2))));






                }
                if (i is Vector3)
                {



                    str1.Append(string.Format("{0}" + ",", (TypeBuildVector3(i, 3))));


                }
                if (i is Array || i is IList)
                {
                    str1.Append(string.Format("{0}" + ",", (SerializeInnerList(i as IEnumerable, type))));

                }
            }
            // Drops the comma after the last item before the closing bracket is added.
            str1.Remove(str1.Length - 1, 1);


            str1.Append("]");

            return str1.ToString();




        }
        /// <summary>
        /// Returns a new, empty AotList on each call.
        /// </summary>
        public IList Create(Flow flow)
        {
            return new AotList();
        }
        /// <summary>
        /// Upper bound for fieldCount. A subclass can override it to raise or lower the limit.
        /// </summary>
        protected virtual int ArgumentLimit()
        {
            return 100;
        }
        
        /// <summary>
        /// Item snippet for text: the type code, then the string wrapped in quotes and '#'. It is
        /// used for strings with code 0 and, with code 10, for GameObject names.
        /// </summary>
        string TypeBuildText(object obj, int type = 0)
        {
            string theVal = (string)obj;

            return string.Format("\"type\":#{0}#" + ",", (type)) +
                   "\"value\":" + string.Format("#\"{0}\"#", (theVal)) + "}" + "}";

        }
        /// <summary>
        /// Item snippet for int, float, double and bool: the value's ToString between '#' inside
        /// braces, so Load can parse it with the matching Parse method. Example: true with code 6
        /// gives "type":#6#,"value":{#True#}}.
        /// </summary>
        string TypeBuildValue(object obj, int type)
        {




            return string.Format("\"type\":#{0}#" + ",", (type)) +
                   "\"value\":" + "{" + string.Format("#{0}#", (obj.ToString())) + "}" + "}";

        }
        /// <summary>
        /// Vector2 snippet: x and y are each between '#', so on load they are two tokens apart.
        /// </summary>
        string TypeBuildVector2(object obj, int type = 2)
        {
            Vector2 vector = (Vector2)obj;

            return string.Format("\"type\":#{0}#" + ",", (type)) +
                   "\"value\":" + "{" + "\"x\":" +
                   string.Format("#{0}#,\"y\":#{1}#", (vector.x), (vector.y)) + "}" + "}";

        }
        /// <summary>
        /// Vector3 snippet: x, y and z are each between '#', read on load at offsets two tokens
        /// apart.
        /// </summary>
        string TypeBuildVector3(object obj, int type = 3)
        {
            Vector3 vector = (Vector3)obj;

            return string.Format("\"type\":#{0}#" + ",", (type)) +
                   "\"value\":" + "{" + "\"x\":" +
                   string.Format("#{0}#,\"y\":#{1}#,\"z\":#{2}#", (vector.x), (vector.y), (vector.z)) + "}" + "}";

        }
        /// <summary>
        /// The static version string can be read without a unit instance.
        /// </summary>
        public static string GetLandeDorVersion()
        {
            return _ver;
        }
        public string GetLandeDorVersions()
        {
            return _vers;
        }

        /// <summary>
        /// Builds one full record for a single value: opening tag, the key between '#', the type
        /// code, the value, and the closing tag. The record is returned for replacing or inserting
        /// into existing text, and also appended to nodeStringBuild for a new node block. Example:
        /// key "Default_hp" with int 5 gives
        /// &lt;Default_hp&gt;{"name":#Default_hp#","type":#1#,"value":{#5#}}&lt;/Default_hp&gt;.
        /// </summary>
        string BuildJson(object obj, string path, int type, string name, string nodeNames)
        {
            string arrayCreator = string.Empty;
           
            string jsonString = string.Empty;
            if (File.Exists(path))
            {
                jsonString = File.ReadAllText(path);
            }
            // Prefab record: only the GameObject's name is stored, quoted like a string, under
            // code 10.
            if (type == 10)
            {
                GameObject obj2 = (GameObject)obj;
                string header = "<" + name + ">" + "{" + string.Format("\"name\":#{0}#" + "\",", (name));

                string header2 = string.Format("\"type\":#{0}#" + ",", (type));

                string body = "\"value\":" + string.Format("#\"{0}\"#", (obj2.name)) + "}" + "}" + "</" + name + ">";

                arrayCreator = header + header2 + body;
                if (jsonString.Length > 0)
                {
                    nodeStringBuild.Append(header + header2 + body);
                }
                else
                {
                    nodeStringBuild.Append(header + header2 + body);
                }
            }
            // String record: the text is quoted inside its '#' pair. This is why Load strips
            // quotes, and why a '#' inside the text is refused before this point.
            if (type == 0)
            {
                string theVal = (string)obj;
                string header = "<" + name + ">" + "{" + string.Format("\"name\":#{0}#" + "\",", (name));

                string header2 = string.Format("\"type\":#{0}#" + ",", (type));

                string body = "\"value\":" + string.Format("#\"{0}\"#", (theVal)) + "}" + "}" + "</" + name + ">";

                arrayCreator = header + header2 + body;
                
                if (jsonString.Length > 0)
                {
                    
                    nodeStringBuild.Append(header + header2 + body);
                }
                else
                {
                    nodeStringBuild.Append(header + header2 + body);
                }



            }
            // The four primitive codes share one format: the value's ToString between '#' inside
            // braces.
            if (type == 1 || type == 4 || type == 5 || type == 6)
            {

                string header = "<" + name + ">" + "{" + string.Format("\"name\":#{0}#" + "\",", (name));

                string header2 = string.Format("\"type\":#{0}#" + ",", (type));

                string body = "\"value\":{" + string.Format("#{0}#", (obj.ToString())) + "}" + "}" + "</" + name + ">";

                arrayCreator = header + header2 + body;
                if (jsonString.Length > 0)
                {
                    nodeStringBuild.Append(header + header2 + body);
                }
                else
                {
                    nodeStringBuild.Append(header + header2 + body);
                }
            }
            // Vector2 record: x and y are stored as separate '#' tokens under a "value" object.
            if (type == 2)
            {
                Vector2 x = (Vector2)obj;
                string header = "<" + name + ">" + "{" + string.Format("\"name\":#{0}#" + "\",", (name));

                string header2 = string.Format("\"type\":#{0}#" + ",", (type));
                string body = "\"value\":" + "{" + "\"x\":" + string.Format("#{0}#,\"y\":#{1}#", (x.x), (x.y)) + "}" +
                              "}" + "</" + name + ">";

                arrayCreator = header + header2 + body;
                if (jsonString.Length > 0)
                {




                    nodeStringBuild.Append(header + header2 + body);
                }

                else
                {




                    nodeStringBuild.Append(header + header2 + body);
                }
            }

            // Vector3 record: x, y and z are stored as separate '#' tokens, so Load reads them at
            // i+4, i+6 and i+8.
            if (type == 3)
            {
                Vector3 x = (Vector3)obj;
                string header = "<" + name + ">" + "{" + string.Format("\"name\":#{0}#" + "\",", (name));

                string header2 = string.Format("\"type\":#{0}#" + ",", (type));

                string body = "\"value\":" + "{" + "\"x\":" +
                              string.Format("#{0}#,\"y\":#{1}#,\"z\":#{2}#", (x.x), (x.y), (x.z)) + "}" + "}" + "</" + name +
                              ">";

                arrayCreator = header + header2 + body;
                if (jsonString.Length > 0)
                {
                    nodeStringBuild.Append(header + header2 + body);
                }

                else
                {

                    nodeStringBuild.Append(header + header2 + body);

                }
            }

            // A code not handled above returns an empty string and adds nothing to
            // nodeStringBuild.
            return arrayCreator;
        }
    }
}
