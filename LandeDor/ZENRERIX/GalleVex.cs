using Bolt;
using System;
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.Networking;
using Ludiq;

namespace ZENRERIX
{
    /// <summary>
    /// Holds everything about one save or load in instance fields. Each public method fills those
    /// fields and then calls private workers that read them instead of taking parameters, so the
    /// workers only make sense after a public entry point has run.
    /// </summary>
    public class GalleVex
    {
        //Args
        public List<object> arguments { get; protected set; }

        private object theObjects = null;
        /// <summary>
        /// True when the caller supplied a node name. SaveJson sets it before the path rules run
        /// and reads it afterwards, so a missing name falls back to the Default node instead of
        /// producing an empty tag.
        /// </summary>
        bool isNodeName;
        /// <summary>
        /// Collects the text of a node block as it is built: the opening tag when the node is new,
        /// then every entry that BuildJson or SerializeListObject produces. It is written out only
        /// when the node tag is not yet present in the file or cloud text.
        /// </summary>
        private StringBuilder nodeStringBuild;

        //path
        private string theNodeName;
        /// <summary>
        /// Starts as the caller's path and is rewritten in place by the path rules into a full
        /// .json path. RenameCtrl and DelFile act on whatever value the last operation left here.
        /// </summary>
        private string thePath;
        /// <summary>
        /// When true, the file always goes directly under Application.persistentDataPath, and a
        /// rooted caller path keeps only its file name.
        /// </summary>
        private bool isPersistentDataPath;
        /// <summary>
        /// When true, every write strips any old hashOfContents tag and appends a fresh SHA-256
        /// digest of the remaining text.
        /// </summary>
        private bool isEncrypted;








        //Cloud
        private bool isCloudActive;
        /// <summary>
        /// Sent as form fields with every cloud request; together with the cloud project id they
        /// also make up the node name used for cloud entries.
        /// </summary>
        private string devid;
        private string userid;



        /// <summary>
        /// Parallel to arguments: entry i here is the name under which arguments[i] is stored, so
        /// both lists must keep the same length and order.
        /// </summary>
        private List<string> theNames;

        
        /// <summary>
        /// Instance copy of the version string returned by GetLandeDorVersions; _ver below holds
        /// the same text for the static GetLandeDorVersion.
        /// </summary>
        private string _vers = "1.0.3";

        private static string _ver = "1.0.3";

        /// The cloud save service's address, that its URLs are built from.
        public static string cloudUrl = "https://cloud.example/Unity/Cloud/";

        /// <summary>
        /// Gives both lists fresh instances, so each public call starts with no names or values
        /// left over from an earlier call.
        /// </summary>
        private void CreateLists()
        {

            arguments = new List<object>();
            theNames = new List<string>();


        }

        

        /// <summary>
        /// Moves the file at thePath to fileRename.json in the same directory. For thePath
        /// C:/saves/a.json, the target is the directory name, a backslash and fileRename, and the
        /// extension check then appends .json. Nothing happens when the source file is missing, and
        /// File.Move throws if the target already exists. The flow argument is not read.
        /// </summary>
        private void RenameCtrl(Flow flow)
        {
            string fileName = "fileRename";
            FileInfo fi = new FileInfo(thePath);
            string renamePath = fi.DirectoryName + "\\" + fileName;


            if (Path.GetExtension(renamePath).ToLower() != ".json")
            {
                renamePath += ".json";
            }


            if (File.Exists(thePath))
            {
                File.Move(thePath, renamePath);
            }

        }

        /// <summary>
        /// Deletes the file at thePath if it exists. thePath is not resolved here, so it must
        /// already hold the full path left by an earlier operation. The flow argument is not read.
        /// </summary>
        private void DelFile(Flow flow)
        {
           

            if (File.Exists(thePath))
            {
                File.Delete(thePath);
            }

        }


        /// Saves the value under the node and the name in the .json file at path.
        public void SaveLandeDor(string nodeName, string names, object obj, string path, MonoBehaviour mb, bool isPersistent = false, bool isEncrypt = false)
        {
            // Clears the lists and then sets every field, so cloud ids or the cloud flag from an
            // earlier call cannot leak into this local save.
            CreateLists();

            theNodeName = nodeName;
            thePath = path;
            isPersistentDataPath = isPersistent;
            isEncrypted = isEncrypt;
            isCloudActive = false;
            devid = "";
            userid = "";

            // Exactly one name and value pair is stored; SaveJson walks both lists with the same
            // index.
            theNames.Add(names);
            arguments.Add(obj);





            // Runs synchronously: because isCloudActive is false, SaveJson resolves thePath,
            // merges the entry into the file and writes it before returning.
            SaveJson(mb);

        }

        /// <summary>
        /// Saves one value to the caller's cloud record and returns without doing anything when
        /// either id is empty. The upload runs later, on coroutines started on mb, so this method
        /// returns before any request completes and reports neither success nor failure.
        /// </summary>
        public void SaveLandeDorCloud(string names, object obj, string devID, string userID, MonoBehaviour mb)
        {
            if (devID == "" || userID == "")
            {

                return;
            }

            CreateLists();

            // Local path settings are cleared. Every path and file step in the workers is guarded
            // by !isCloudActive, so those steps are skipped in cloud mode.
            thePath = "";
            isPersistentDataPath = false;
            isEncrypted = false;
            isCloudActive = true;
            devid = devID;
            userid = userID;

            theNames.Add(names);
            arguments.Add(obj);


            SaveJson(mb);
        }


       /// <summary>
       /// Reads one value from the local file synchronously. The result is boxed: string, int,
       /// Vector2, Vector3, float, double, bool, a GameObject from Resources, or an ArrayList for
       /// lists. When the file, node or name is missing, it returns the boolean false rather than
       /// null, so callers must test for that.
       /// </summary>
       public object LoadLandeDor(string nodeName, string names, string path, bool isPersistent = false, bool isEncrypt = false)
        {
            CreateLists();

            theNodeName = nodeName;
            thePath = path;
            isPersistentDataPath = isPersistent;
            isEncrypted = isEncrypt;
            isCloudActive = false;
            devid = "";
            userid = "";

            theNames.Add(names);

            return Loading();
        }

        /// <summary>
        /// Coroutine that fetches one value from the caller's cloud record and passes it to action;
        /// it must be started with StartCoroutine. When an id is empty, it ends without ever
        /// calling action. When the project id is missing, the request fails or the reply is
        /// "false", action is still called, with null.
        /// </summary>
        public IEnumerator LoadLandeDorCloud(string names, string devID, string userID, MonoBehaviour mb, Action<object> action)
        {

            if (devID == "" || userID == "")
            {
                yield break;
            }

            CreateLists();

            thePath = "";
            isPersistentDataPath = false;
            isEncrypted = false;
            isCloudActive = true;
            devid = devID;
            userid = userID;

            theNames.Add(names);

            object target = null;
            // Waits for LoadingCloud to finish. Its callback stores the value in target, which
            // stays null if the callback never ran.
            yield return mb.StartCoroutine(LoadingCloud(mb, (object result) => target = result));

            action(target);
            yield return target;
        }



      /// <summary>
      /// Synchronous local loader used by LoadLandeDor. It resolves thePath with the same rules as
      /// SaveJson, reads the whole file and looks up the entry node_name. The parsing relies on the
      /// '#' layout written by BuildJson and SerializeListObject.
      /// </summary>
      private object Loading()
        {
            if (string.IsNullOrEmpty(Application.cloudProjectId) && isCloudActive)
            {
                Debug.Log("Missing Cloud Project Id. Click on the cloud button in the toolbar to create a Unity Project ID.");
                return null;
            }

            string txt = string.Empty;

            const string dllLocation = @"/Belrerel/CustomUnits/LandeDor.dll";
            string dllPath = Application.dataPath + dllLocation;
            bool doesFileExist = File.Exists(dllPath);

            // An empty node name falls back to Default, which is also the node SaveJson writes to
            // when no name is given.
            if (string.IsNullOrEmpty(theNodeName) && !isCloudActive)
            {
                theNodeName = "Default";
            }
            

            // These path rules are repeated in every worker and turn the caller's path into a full
            // .json path. Without persistence, save1 becomes save1.json and then
            // Application.dataPath plus /Belrerel/LandeDor/DefaultSave/save1.json; an empty path
            // becomes DefaultSave/LandeDor.json.
            if (!String.IsNullOrEmpty(thePath))
            {
                if (Path.GetExtension(thePath).ToLower() != ".json" && !isCloudActive)
                {
                    thePath += ".json";
                }
            }

            if (!Path.IsPathRooted(thePath) && !isPersistentDataPath && !string.IsNullOrEmpty(thePath) && !isCloudActive)
            {
                thePath = Application.dataPath + @"/Belrerel/LandeDor/DefaultSave/" + thePath;

            }

            if (string.IsNullOrEmpty(thePath) && !isPersistentDataPath && !isCloudActive)
            {
                thePath = Application.dataPath + @"/Belrerel/LandeDor/DefaultSave/" + "LandeDor.json";
            }

            // With persistence on, the file always sits directly in
            // Application.persistentDataPath. A rooted path such as C:/data/slot.json is cut to
            // slot.json and placed there, a relative path is prefixed, and an empty one becomes
            // LandeDor.json. After the rooted case the path is rooted again, so the relative
            // branch does not add the prefix a second time.
            if (isPersistentDataPath && !isCloudActive)
            {
                if (Path.IsPathRooted(thePath))
                {
                    Debug.Log("Persistent is checked and custom path is discarded");
                    thePath = Path.GetFileName(thePath);
                    thePath = Application.persistentDataPath + @"/" + thePath;
                }
                if (!Path.IsPathRooted(thePath) && !String.IsNullOrEmpty(thePath) && !isCloudActive)
                {
                    thePath = Application.persistentDataPath + @"/" + thePath;
                }
                if (String.IsNullOrEmpty(thePath) && !isCloudActive)
                {
                    thePath = Application.persistentDataPath + @"/" + "LandeDor.json";
                }

            }

            

            



            // A missing file leaves txt empty, so the lookup below is skipped and false is
            // returned.
            if (File.Exists(thePath) && !isCloudActive)
            {
                txt = File.ReadAllText(thePath);
            }






            foreach (string name in theNames)
            {

                

                // File exists so process
                if (txt.Length > 0)
                {
                   
                    // Every field is written between a pair of '#', so after splitting, field
                    // contents sit at odd indexes. For
                    // <Default_hp>{"name":#Default_hp#","type":#1#,"value":{#5#}}</Default_hp>,
                    // relative to the name at index i, the type code 1 is at i+2 and the value 5
                    // is at i+4.
                    string[] splitString = txt.Split('#');

                    // Only odd pieces can hold field contents, so the scan steps by two and
                    // compares each piece with node_name; the first match decides the result.
                    for (int i = 1; i < splitString.Length; i += 2)
                    {
                        string searchString = theNodeName + "_" + name.ToString();

                        if (splitString[i] == searchString)
                        {
                            // The type codes are the ones the writers use: 0 string, 1 int, 2
                            // Vector2, 3 Vector3, 4 float, 5 double, 6 bool, 8 list, 10
                            // GameObject. Scalars read their value at i+4. Vectors read x, y and z
                            // at i+4, i+6 and i+8, because each component has its own '#' pair.
                            if (int.Parse(splitString[i + 2]) == 0)
                            {
                                // Strings were written in quotes inside the '#' pair, so the
                                // quotes are removed when reading.
                                return splitString[i + 4].Replace("\"", "");
                            }
                            
                            if (int.Parse(splitString[i + 2]) == 1)
                            {
                                return int.Parse(splitString[i + 4]);
                            }

                            if (int.Parse(splitString[i + 2]) == 2)
                            {
                                return new Vector2(float.Parse(splitString[i + 4]), float.Parse(splitString[i + 6]));
                            }

                            if (int.Parse(splitString[i + 2]) == 3)
                            {
                                return new Vector3(float.Parse(splitString[i + 4]), float.Parse(splitString[i + 6]), float.Parse(splitString[i + 8]));
                            }
                            if (int.Parse(splitString[i + 2]) == 4)
                            {
                                return float.Parse(splitString[i + 4]);
                            }
                            if (int.Parse(splitString[i + 2]) == 5)
                            {
                                return double.Parse(splitString[i + 4]);
                            }
                            if (int.Parse(splitString[i + 2]) == 6)
                            {
                                return bool.Parse(splitString[i + 4]);
                            }
                            

                            if (int.Parse(splitString[i + 2]) == 10)
                            {
                                // A GameObject is stored only by its name, so loading looks for a
                                // prefab of that name in a Resources folder; Resources.Load
                                // returns null when none exists.
                                return Resources.Load(splitString[i + 4].Replace("\"", ""), typeof(GameObject));
                            }

                            // Any other type code ends up here and returns this list, so an
                            // unknown code gives an empty ArrayList.
                            ArrayList alist = new ArrayList();
                            if (int.Parse(splitString[i + 2]) == 8)
                            {

                                // A list block holds its count at i+4, followed by its elements,
                                // each with its own type and value pairs. A scalar element spans
                                // four pieces, so element x starts at i+6+4x, and extra adds the
                                // pieces used by the y and z of earlier vectors. For [Vector2,
                                // int], the Vector2 type is at i+6, x at i+8 and y at i+10; extra
                                // then becomes 2, so the int type is at i+12 and its value at
                                // i+14.
                                int numOfEntries = int.Parse(splitString[i + 4]);
                                for (int x = 0, extra = 0; x < numOfEntries; x ++)
                                {
                                    string pType = splitString[i + 6 + (x * 4 + extra)];
                                    string pString = splitString[i + 8 + (x * 4 + extra)];

                                    if (int.Parse(pType) == 0)
                                    {
                                        alist.Add(pString.Replace("\"", ""));
                                    }

                                    if (int.Parse(pType) == 1)
                                    {
                                        alist.Add(int.Parse(pString));
                                    }

                                    if (int.Parse(pType) == 2)
                                    {

                                        string pString2 = splitString[i + 10 + (x * 4 + extra)];
                                        alist.Add(new Vector2(float.Parse(pString), float.Parse(pString2)));
                                        extra += 2;
                                    }
                                    if (int.Parse(pType) == 3)
                                    {
                                        string pString2 = splitString[i + 10 + (x * 4 + extra)]; 
                                        string pString3 = splitString[i + 12 + (x * 4 + extra)];
                                        alist.Add(new Vector3(float.Parse(pString), float.Parse(pString2), float.Parse(pString3)));
                                        extra += 4;
                                    }
                                    if (int.Parse(pType) == 4)
                                    {
                                        alist.Add(float.Parse(pString));
                                    }
                                    if (int.Parse(pType) == 5)
                                    {
                                        alist.Add(double.Parse(pString));
                                    }
                                    if (int.Parse(pType) == 6)
                                    {
                                        alist.Add(bool.Parse(pString));
                                    }
                                    if (int.Parse(pType) == 10)
                                    {
                                        
                                        string lstr = pString.Replace("\"", "");
                                        

                                        if (Resources.Load(lstr, typeof(GameObject)))
                                        {
                                            alist.Add(Resources.Load(lstr, typeof(GameObject)));
                                        }
                                        else
                                        {
                                            // A missing prefab is only logged and its element is
                                            // left out, so the list comes back shorter than the
                                            // stored count.
                                            Debug.Log("Missing Prefab in Resources Folder");
                                        }
                                    }
                                }
                            }
                            return alist;
                        }



                    }
                }
            }
            // Reached when the text is empty or no piece matches node_name.
            return false;
        }


        //enumerator
        private IEnumerator LoadingCloud(MonoBehaviour owner, Action<object> action)
        {
            // Coroutine behind LoadLandeDorCloud. Without a cloud project id, it ends without
            // calling action.
            if (string.IsNullOrEmpty(Application.cloudProjectId) && isCloudActive)
            {
                Debug.Log("Missing Cloud Project Id. Click on the cloud button in the toolbar to create a Unity Project ID.");
                yield break;
            }

            string txt = string.Empty;

            // In cloud mode, the value comes from GetJsonFileToLoad through its callback and is
            // handed to action. someObj stays null when the request fails or the user is not
            // found, and action then receives null.
            if (isCloudActive)
            {
                object someObj = null;
                yield return owner.StartCoroutine(GetJsonFileToLoad((object returnValue) => someObj = returnValue));
                action(someObj);
                yield return someObj;
            }


            const string dllLocation = @"/Belrerel/CustomUnits/LandeDor.dll";
            string dllPath = Application.dataPath + dllLocation;
            bool doesFileExist = File.Exists(dllPath);

            // After the cloud branch, execution continues here. In cloud mode every later step is
            // guarded by !isCloudActive or finds txt empty, so the coroutine ends by yielding
            // false. For local use the code mirrors Loading, except that each result is yielded
            // instead of returned.
            if (string.IsNullOrEmpty(theNodeName) && !isCloudActive)
            {
                theNodeName = "Default";
            }


            if (!String.IsNullOrEmpty(thePath))
            {
                if (Path.GetExtension(thePath).ToLower() != ".json" && !isCloudActive)
                {
                    thePath += ".json";
                }
            }

            if (!Path.IsPathRooted(thePath) && !isPersistentDataPath && !string.IsNullOrEmpty(thePath) && !isCloudActive)
            {
                thePath = Application.dataPath + @"/Belrerel/LandeDor/DefaultSave/" + thePath;

            }

            if (string.IsNullOrEmpty(thePath) && !isPersistentDataPath && !isCloudActive)
            {
                thePath = Application.dataPath + @"/Belrerel/LandeDor/DefaultSave/" + "LandeDor.json";
            }

            if (isPersistentDataPath && !isCloudActive)
            {
                if (Path.IsPathRooted(thePath))
                {
                    Debug.Log("Persistent is checked and custom path is discarded");
                    thePath = Path.GetFileName(thePath);
                    thePath = Application.persistentDataPath + @"/" + thePath;
                }
                if (!Path.IsPathRooted(thePath) && !String.IsNullOrEmpty(thePath) && !isCloudActive)
                {
                    thePath = Application.persistentDataPath + @"/" + thePath;
                }
                if (String.IsNullOrEmpty(thePath) && !isCloudActive)
                {
                    thePath = Application.persistentDataPath + @"/" + "LandeDor.json";
                }

            }

            

            if (File.Exists(thePath) && !isCloudActive)
            {
                txt = File.ReadAllText(thePath);
            }







            foreach (string name in theNames)
            {


                // File exists so process
                if (txt.Length > 0)
                {

                    // Same '#' offsets as in Loading: the name at i, the type at i+2 and the first
                    // value at i+4.
                    string[] splitString = txt.Split('#');

                    for (int i = 1; i < splitString.Length; i += 2)
                    {
                        string searchString = theNodeName + "_" + name.ToString();

                        if (splitString[i] == searchString)
                        {
                            if (int.Parse(splitString[i + 2]) == 0)
                            {
                                yield return splitString[i + 4].Replace("\"", "");
                            }

                            if (int.Parse(splitString[i + 2]) == 1)
                            {
                                yield return int.Parse(splitString[i + 4]);
                            }

                            if (int.Parse(splitString[i + 2]) == 2)
                            {
                                yield return new Vector2(float.Parse(splitString[i + 4]), float.Parse(splitString[i + 6]));
                            }

                            if (int.Parse(splitString[i + 2]) == 3)
                            {
                                yield return new Vector3(float.Parse(splitString[i + 4]), float.Parse(splitString[i + 6]), float.Parse(splitString[i + 8]));
                            }
                            if (int.Parse(splitString[i + 2]) == 4)
                            {
                                yield return float.Parse(splitString[i + 4]);
                            }
                            if (int.Parse(splitString[i + 2]) == 5)
                            {
                                yield return double.Parse(splitString[i + 4]);
                            }
                            if (int.Parse(splitString[i + 2]) == 6)
                            {
                                yield return bool.Parse(splitString[i + 4]);
                            }

                            if (int.Parse(splitString[i + 2]) == 10)
                            {
                                yield return Resources.Load(splitString[i + 4].Replace("\"", ""), typeof(GameObject));
                            }

                            ArrayList alist = new ArrayList();
                            if (int.Parse(splitString[i + 2]) == 8)
                            {

                                int numOfEntries = int.Parse(splitString[i + 4]);

                                // Same element stepping as in Loading: four pieces per scalar,
                                // plus two more for each earlier Vector2 and four for each earlier
                                // Vector3.
                                for (int x = 0, extra = 0; x < numOfEntries; x++)
                                {
                                    string pType = splitString[i + 6 + (x * 4 + extra)];
                                    string pString = splitString[i + 8 + (x * 4 + extra)];

                                    if (int.Parse(pType) == 0)
                                    {
                                        alist.Add(pString.Replace("\"", ""));
                                    }

                                    if (int.Parse(pType) == 1)
                                    {
                                        alist.Add(int.Parse(pString));
                                    }

                                    if (int.Parse(pType) == 2)
                                    {

                                        string pString2 = splitString[i + 10 + (x * 4 + extra)];
                                        alist.Add(new Vector2(float.Parse(pString), float.Parse(pString2)));
                                        extra += 2;
                                    }
                                    if (int.Parse(pType) == 3)
                                    {
                                        string pString2 = splitString[i + 10 + (x * 4 + extra)];
                                        string pString3 = splitString[i + 12 + (x * 4 + extra)];
                                        alist.Add(new Vector3(float.Parse(pString), float.Parse(pString2), float.Parse(pString3)));
                                        extra += 4;
                                    }
                                    if (int.Parse(pType) == 4)
                                    {
                                        alist.Add(float.Parse(pString));
                                    }
                                    if (int.Parse(pType) == 5)
                                    {
                                        alist.Add(double.Parse(pString));
                                    }
                                    if (int.Parse(pType) == 6)
                                    {
                                        alist.Add(bool.Parse(pString));
                                    }
                                    if (int.Parse(pType) == 10)
                                    {

                                        string lstr = pString.Replace("\"", "");


                                        if (Resources.Load(lstr, typeof(GameObject)))
                                        {
                                            alist.Add(Resources.Load(lstr, typeof(GameObject)));
                                        }
                                        else
                                        {
                                            Debug.Log("Missing Prefab in Resources Folder");
                                        }
                                    }
                                }
                            }
                           
                            yield return alist;
                        }



                    }
                }
            }

            yield return false;
        }


        //Cloud
        IEnumerator GetJsonFileToLoad(System.Action<object> action)
        {
            
            // Fetches the user's stored text from users.php. The record is identified by three
            // form fields: devid and userid from the instance fields, and gameid from
            // Application.cloudProjectId.
            string gameID = Application.cloudProjectId;
            string url = cloudUrl + "users.php";

            List<IMultipartFormSection> formData = new List<IMultipartFormSection>
            {
                new MultipartFormDataSection("devid", devid),
                new MultipartFormDataSection("gameid", gameID),
                new MultipartFormDataSection("userid", userid)
            };

            UnityWebRequest www = UnityWebRequest.Post(url, formData);
            // Chunked transfer encoding is turned off for this request, so the form body is sent
            // in one piece.
            www.chunkedTransfer = false;
            yield return www.SendWebRequest();

            // Network and HTTP errors are only logged. action is not called, so the waiting caller
            // sees null.
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                // The service answers with the literal text "false" when the record does not
                // exist; any other reply is treated as the stored text.
                if (www.downloadHandler.text != "false")
                {
                    // The parsed value is first yielded to the coroutine runner. The text is then
                    // parsed a second time, and that fresh result is passed to action.
                    yield return ProcessJsonToLoad(www.downloadHandler.text);
                    action(ProcessJsonToLoad(www.downloadHandler.text));

                }
                else
                {
                    Debug.Log("Not in Database");
                }
            }
            // Releases the request on every path, whether or not it succeeded.
            www.Dispose();


        }

        /// <summary>
        /// Looks up the single name in text returned by the cloud, or, outside cloud mode, in the
        /// file at thePath. In cloud mode the node is userid, a dot and the cloud project id, the
        /// same node ProcessJsonToSave writes, so entries are found under userid.projectid_name.
        /// </summary>
        private object ProcessJsonToLoad(string txt)
        {
            string cloudProjectId = Application.cloudProjectId;
            string jsonString = string.Empty;

            if (isCloudActive)
            {
                theNodeName = userid + "." + cloudProjectId;
                jsonString = txt;
            }


            const string dllLocation = @"/Belrerel/CustomUnits/LandeDor.dll";
            string dllPath = Application.dataPath + dllLocation;
            bool doesFileExist = File.Exists(dllPath);

            if (string.IsNullOrEmpty(theNodeName) && !isCloudActive)
            {
                theNodeName = "Default";
            }


            if (!String.IsNullOrEmpty(thePath))
            {
                if (Path.GetExtension(thePath).ToLower() != ".json" && !isCloudActive)
                {
                    thePath += ".json";
                }
            }

            if (!Path.IsPathRooted(thePath) && !isPersistentDataPath && !string.IsNullOrEmpty(thePath) && !isCloudActive)
            {
                thePath = Application.dataPath + @"/Belrerel/LandeDor/DefaultSave/" + thePath;

            }

            if (string.IsNullOrEmpty(thePath) && !isPersistentDataPath && !isCloudActive)
            {
                thePath = Application.dataPath + @"/Belrerel/LandeDor/DefaultSave/" + "LandeDor.json";
            }

            if (isPersistentDataPath && !isCloudActive)
            {
                if (Path.IsPathRooted(thePath))
                {
                    Debug.Log("Persistent is checked and custom path is discarded");
                    thePath = Path.GetFileName(thePath);
                    thePath = Application.persistentDataPath + @"/" + thePath;
                }
                if (!Path.IsPathRooted(thePath) && !String.IsNullOrEmpty(thePath) && !isCloudActive)
                {
                    thePath = Application.persistentDataPath + @"/" + thePath;
                }
                if (String.IsNullOrEmpty(thePath) && !isCloudActive)
                {
                    thePath = Application.persistentDataPath + @"/" + "LandeDor.json";
                }

            }

            if (File.Exists(thePath) && !isCloudActive)
            {
                jsonString = File.ReadAllText(thePath);
            }



            foreach (object name in theNames)
            {


                // File exists so process
                if (jsonString.Length > 0)
                {



                    string[] splitString = jsonString.Split('#');

                    for (int i = 1; i < splitString.Length; i += 2)
                    {
                        string searchString = theNodeName + "_" + name.ToString();

                        if (splitString[i] == searchString)
                        {
                            // Decodes exactly as Loading does; the only difference is that a
                            // missing match returns null instead of false.
                            if (int.Parse(splitString[i + 2]) == 0)
                            {
                                return splitString[i + 4].Replace("\"", "");
                            }

                            if (int.Parse(splitString[i + 2]) == 1)
                            {
                                return int.Parse(splitString[i + 4]);
                            }

                            if (int.Parse(splitString[i + 2]) == 2)
                            {
                                return new Vector2(float.Parse(splitString[i + 4]), float.Parse(splitString[i + 6]));
                            }

                            if (int.Parse(splitString[i + 2]) == 3)
                            {
                                return new Vector3(float.Parse(splitString[i + 4]), float.Parse(splitString[i + 6]), float.Parse(splitString[i + 8]));
                            }
                            if (int.Parse(splitString[i + 2]) == 4)
                            {
                                return float.Parse(splitString[i + 4]);
                            }
                            if (int.Parse(splitString[i + 2]) == 5)
                            {
                                return double.Parse(splitString[i + 4]);
                            }
                            if (int.Parse(splitString[i + 2]) == 6)
                            {
                                return bool.Parse(splitString[i + 4]);
                            }

                            if (int.Parse(splitString[i + 2]) == 10)
                            {
                                return Resources.Load(splitString[i + 4].Replace("\"", ""), typeof(GameObject));
                            }

                            ArrayList alist = new ArrayList();
                            if (int.Parse(splitString[i + 2]) == 8)
                            {

                                int numOfEntries = int.Parse(splitString[i + 4]);
                                for (int x = 0, extra = 0; x < numOfEntries; x++)
                                {
                                    string pType = splitString[i + 6 + (x * 4 + extra)];
                                    string pString = splitString[i + 8 + (x * 4 + extra)];

                                    if (int.Parse(pType) == 0)
                                    {
                                        alist.Add(pString.Replace("\"", ""));
                                    }

                                    if (int.Parse(pType) == 1)
                                    {
                                        alist.Add(int.Parse(pString));
                                    }

                                    if (int.Parse(pType) == 2)
                                    {

                                        string pString2 = splitString[i + 10 + (x * 4 + extra)];
                                        alist.Add(new Vector2(float.Parse(pString), float.Parse(pString2)));
                                        extra += 2;
                                    }
                                    if (int.Parse(pType) == 3)
                                    {
                                        string pString2 = splitString[i + 10 + (x * 4 + extra)];
                                        string pString3 = splitString[i + 12 + (x * 4 + extra)];
                                        alist.Add(new Vector3(float.Parse(pString), float.Parse(pString2), float.Parse(pString3)));
                                        extra += 4;
                                    }
                                    if (int.Parse(pType) == 4)
                                    {
                                        alist.Add(float.Parse(pString));
                                    }
                                    if (int.Parse(pType) == 5)
                                    {
                                        alist.Add(double.Parse(pString));
                                    }
                                    if (int.Parse(pType) == 6)
                                    {
                                        alist.Add(bool.Parse(pString));
                                    }
                                    if (int.Parse(pType) == 10)
                                    {

                                        string lstr = pString.Replace("\"", "");


                                        if (Resources.Load(lstr, typeof(GameObject)))
                                        {
                                            alist.Add(Resources.Load(lstr, typeof(GameObject)));
                                        }
                                        else
                                        {
                                            Debug.Log("Missing Prefab in Resources Folder");
                                        }
                                    }
                                }
                            }
                            return alist;
                        }



                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Decodes one value from split text for a given type code. A string is always read at i+8
        /// and ignores x; the other types read at i+8 plus two pieces per x, with vector components
        /// two pieces apart. Any other code gives null.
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
                return new Vector3(float.Parse(str[i + 8 + (x * 2)]), float.Parse(str[i + 10 + (x * 2)]), float.Parse(str[i + 12 + (x * 2)]));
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
        /// Save-side counterpart of GetJsonFileToLoad. It fetches the user's current cloud text
        /// from users.php and, when the record exists, merges the new entry into it through
        /// ProcessJsonToSave, which starts the upload coroutines on owner. Errors and a "false"
        /// reply are only logged, so nothing is saved in those cases.
        /// </summary>
        IEnumerator GetJsonFile(MonoBehaviour owner)
        {
            string gameID = Application.cloudProjectId;




            string url = cloudUrl + "users.php";

            List<IMultipartFormSection> formData = new List<IMultipartFormSection>
            {
                new MultipartFormDataSection("devid", devid),
                new MultipartFormDataSection("gameid", gameID),
                new MultipartFormDataSection("userid", userid)
            };

            UnityWebRequest www = UnityWebRequest.Post(url, formData);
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
                    ProcessJsonToSave(www.downloadHandler.text, owner);

                }
                else
                {
                    Debug.Log("Not in Database");
                }
            }
            www.Dispose();


        }

        /// <summary>
        /// Cloud version of the merge in SaveJson, working on the text fetched from users.php
        /// instead of a file. The merged text is never written locally. It is sent with
        /// PostDataWrite, or with PostDataAppend when a new node is added to unhashed text. In
        /// cloud mode the node name becomes userid, a dot and the cloud project id, so all of one
        /// user's entries share one node.
        /// </summary>
        private void ProcessJsonToSave(string txt, MonoBehaviour owner)
        {
            nodeStringBuild = new StringBuilder();
            string cloudProjectId = Application.cloudProjectId;

            if (!string.IsNullOrEmpty(theNodeName) && !isCloudActive)
            {
                isNodeName = true;
            }

            // Check for Extension
            if (!String.IsNullOrEmpty(thePath))
            {
                if (Path.GetExtension(thePath).ToLower() != ".json" && !isCloudActive)
                {
                    thePath += ".json";
                }
            }
            if (!Path.IsPathRooted(thePath) && !isPersistentDataPath && !string.IsNullOrEmpty(thePath) && !isCloudActive)
            {
                thePath = Application.dataPath + @"/Belrerel/LandeDor/DefaultSave/" + thePath;

            }

            if (string.IsNullOrEmpty(thePath) && !isPersistentDataPath && !isCloudActive)
            {
                thePath = Application.dataPath + @"/Belrerel/LandeDor/DefaultSave/" + @"LandeDor.json";
            }

            if (isPersistentDataPath && !isCloudActive)
            {
                if (Path.IsPathRooted(thePath))
                {
                    Debug.Log("Persistent is checked and custom path is discarded");
                    thePath = Path.GetFileName(thePath);
                    thePath = Application.persistentDataPath + @"/" + thePath;
                }
                if (!Path.IsPathRooted(thePath) && !String.IsNullOrEmpty(thePath) && !isCloudActive)
                {
                    thePath = Application.persistentDataPath + @"/" + thePath;
                }
                if (String.IsNullOrEmpty(thePath) && !isCloudActive)
                {
                    thePath = Application.persistentDataPath + @"/" + "LandeDor.json";
                }

            }

            // In cloud mode the fetched text is used; otherwise the file at thePath is read if it
            // exists.
            string fileText = string.Empty;
            if (isCloudActive)
            {
                fileText = txt;
                theNodeName = userid + "." + cloudProjectId;
            }

            if (File.Exists(thePath) && !isCloudActive)
            {
                fileText = File.ReadAllText(thePath);

            }

            if (!isNodeName && !isCloudActive)
            {
                theNodeName = "Default";
            }

            // The opening tag goes into the builder only when the node is new. When the node
            // already exists, entries are spliced into the existing block instead.
            if (!Regex.IsMatch(fileText, ("<" + theNodeName + @">"), RegexOptions.Multiline))
            {

                nodeStringBuild.Append("<" + theNodeName + ">");
            }

            string anOutString = string.Empty;





            int i = 0;

            // A '#' inside a string would shift every later split index when loading, so any such
            // string stops the whole save before anything is built or sent.
            foreach (object lst in arguments)
            {
                if (lst is string)
                {
                    if (((string)lst).Contains("#"))
                    {

                        Debug.Log("Cannot Save \"#\"");
                        return;
                    }
                }
            }

            // Picks a type code for each value and builds its entry text; BuildJson and
            // SerializeListObject also append that same text to nodeStringBuild. A value of any
            // other type leaves anOutString as it was, which is empty for the first value.
            foreach (object lst in arguments)
            {
                string names = theNames[i];
                string Sname = theNodeName + "_" + names;

                if (lst is UnityEngine.Vector2)
                {
                    anOutString = BuildJson(lst, thePath, 2, Sname, theNodeName);
                }
                if (lst is UnityEngine.Vector3)
                {
                    anOutString = BuildJson(lst, thePath, 3, Sname, theNodeName);
                }
                if (lst is string)
                {
                    anOutString = BuildJson(lst, thePath, 0, Sname, theNodeName);
                }
                // Arrays, ILists and AotLists are written as type 8 with their element count;
                // SerializeListObject then writes each element under its own type.
                if (lst is System.Array || lst is IList || lst is AotList || lst is ArrayList)
                {
                    int count = ((ICollection)lst).Count;
                    anOutString = SerializeListObject((System.Collections.IEnumerable)lst, count, thePath, 8, Sname, theNodeName);
                }
                if (lst is UnityEngine.GameObject)
                {
                    anOutString = BuildJson(lst, thePath, 10, Sname, theNodeName);
                }
                if (lst is bool)
                {
                    anOutString = BuildJson(lst, thePath, 6, Sname, theNodeName);
                }
                if (lst is float)
                {
                    anOutString = BuildJson(lst, thePath, 4, Sname, theNodeName);
                }
                if (lst is double)
                {
                    anOutString = BuildJson(lst, thePath, 5, Sname, theNodeName);
                }
                if (lst is int)
                {
                    anOutString = BuildJson(lst, thePath, 1, Sname, theNodeName);
                }


                // When the entry tag already exists, its whole block (non-greedy and across lines)
                // is replaced with the new text. '$' is doubled because Regex.Replace treats $ in
                // a replacement as a group reference.
                if (Regex.IsMatch(fileText, ("<" + Sname + @">"), RegexOptions.Multiline))
                {

                    string pattern = "<" + Sname + ">(.*?)</" + Sname + ">";
                    string replacement = anOutString.Replace("$", "$$");



                    string pattern2 = "<hashOfContents>(.*?)</hashOfContents>";
                    string replacement2 = string.Empty;
                    string textBefore = fileText;



                    // With hashing on, the old digest is removed before the entry is replaced, and
                    // a digest of the new text is then appended, so the digest never covers
                    // itself.
                    if (isEncrypted)
                    {
                        if (Regex.IsMatch(fileText, ("<hashOfContents>"), RegexOptions.Multiline))
                        {


                            fileText = System.Text.RegularExpressions.Regex.Replace(fileText, pattern2, replacement2, RegexOptions.Singleline);
                        }

                        fileText = Regex.Replace(fileText, pattern, replacement, RegexOptions.Singleline);
                        fileText += SaveEncryption(fileText);
                    }
                    else
                    {
                        fileText = Regex.Replace(fileText, pattern, replacement, RegexOptions.Singleline);
                    }


                    // Uploads only when the new entry text was not already present, so saving an
                    // unchanged value sends no request.
                    if (!textBefore.Contains(anOutString))
                    {

                        owner.StartCoroutine(PostDataWrite(fileText));
                    }
                }

                else if (Regex.IsMatch(fileText, ("<" + theNodeName + @">"), RegexOptions.Multiline))
                {
                    // The node exists but the entry does not, so the node's current content is
                    // captured and the entry is added just before the closing node tag. The
                    // writers keep each block on one line, which this pattern relies on because it
                    // has no Singleline option.
                    Regex reg = new Regex(@"<" + theNodeName + ">(.*?)</" + theNodeName + ">");
                    string matchValue = reg.Match(fileText).Groups[1].ToString();

                    string pattern = "<" + theNodeName + ">(.*?)</" + theNodeName + ">";
                    string replacement = ("<" + theNodeName + ">" + matchValue + anOutString + "</" + theNodeName + ">").Replace("$", "$$");

                    string pattern2 = "<hashOfContents>(.*?)</hashOfContents>";
                   
                    if (isEncrypted)
                    {
                        if (Regex.IsMatch(fileText, ("<hashOfContents>"), RegexOptions.Multiline))
                        {


                            fileText = Regex.Replace(fileText, pattern2, string.Empty, RegexOptions.Singleline);
                        }

                        fileText = Regex.Replace(fileText, pattern, replacement, RegexOptions.Singleline);
                        fileText += SaveEncryption(fileText);
                    }
                    else
                    {
                        fileText = Regex.Replace(fileText, pattern, replacement, RegexOptions.Singleline);
                    }


                    owner.StartCoroutine(PostDataWrite(fileText));
                }



                i++;
            }





            // Logged after the loop whatever happened; the uploads started above finish later on
            // their own coroutines.
            Debug.Log("Saved to Cloud");





            // When the node is new, the builder now holds the full block: opening tag, entries and
            // closing tag.
            if (!Regex.IsMatch(fileText, ("<" + theNodeName + @">"), RegexOptions.Multiline))
            {
                nodeStringBuild.Append("</" + theNodeName + ">");


                string nodeOut = string.Empty;


                string pattern2 = "<hashOfContents>(.*?)</hashOfContents>";
             
                // With hashing on and text that already carries a digest, the digest is removed,
                // the new block is added after a newline, and the whole text is uploaded with a
                // fresh digest. Empty text is replaced by the block plus its digest.
                if (isEncrypted)
                {
                    if (!string.IsNullOrWhiteSpace(fileText))
                    {


                        if (Regex.IsMatch(fileText, ("<hashOfContents>"), RegexOptions.Multiline))
                        {
                            fileText = Regex.Replace(fileText, pattern2, string.Empty, RegexOptions.Singleline);
                            nodeOut = fileText.Trim() + Environment.NewLine + nodeStringBuild.ToString();
                            owner.StartCoroutine(PostDataWrite(nodeOut + SaveEncryption(nodeOut)));
                            
                        }
                    }
                    else
                    {
                        owner.StartCoroutine(PostDataWrite(nodeStringBuild.ToString() + SaveEncryption(nodeStringBuild.ToString())));
                    }
                }
                else
                {
                    // Without hashing, a new block is appended on a new line through
                    // usersAppend.php, or written as the whole record when the stored text is
                    // empty.
                    if (!string.IsNullOrWhiteSpace(fileText))
                    {
                        owner.StartCoroutine(PostDataAppend(Environment.NewLine + nodeStringBuild.ToString()));
                    }
                    else
                    {
                        owner.StartCoroutine(PostDataWrite(nodeStringBuild.ToString()));
                    }
                }
            }

        }


        //Cloud
        IEnumerator PostDataWrite(string action)
        {
            // Replaces the user's cloud record with the given text by posting it to
            // usersWrite.php. The text travels as a UTF-8 file part named action, along with the
            // same devid, gameid and userid fields used for reading. Errors and a "false" reply
            // are only logged.
            string gameID = Application.cloudProjectId;
            byte[] actionData = Encoding.UTF8.GetBytes(action);
            string url = cloudUrl + "usersWrite.php";

            List<IMultipartFormSection> formData = new List<IMultipartFormSection>
        {
            new MultipartFormFileSection("action", actionData, "test.txt", "text/plain"),
            new MultipartFormDataSection("devid", devid),
            new MultipartFormDataSection("gameid", gameID),
            new MultipartFormDataSection("userid", userid)
        };

            UnityWebRequest www = UnityWebRequest.Post(url, formData);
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
                    Debug.Log("Not in Database " );
                }
            }
            www.Dispose();


        }


        /// <summary>
        /// Logs upload progress (du 0) or download progress (du 1) of a running request every 0.1
        /// seconds until it finishes. The P1 format shows a fraction such as 0.5 as 50.0 percent.
        /// Any other du value returns at once.
        /// </summary>
        IEnumerator ShowDownloadProgress(UnityWebRequest www, int du)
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

        IEnumerator PostDataAppend(string action)
        {
            // Adds text to the end of the user's cloud record by posting to usersAppend.php with
            // the same fields as PostDataWrite; success is logged as Updated in Cloud.
            string gameID = Application.cloudProjectId;
            byte[] actionData = Encoding.UTF8.GetBytes(action);
            string url = cloudUrl + "usersAppend.php";

            List<IMultipartFormSection> formData = new List<IMultipartFormSection>
        {
            new MultipartFormFileSection("action", actionData, "test.txt", "text/plain"),
            new MultipartFormDataSection("devid", devid),
            new MultipartFormDataSection("gameid", gameID),
            new MultipartFormDataSection("userid", userid)
        };

            UnityWebRequest www = UnityWebRequest.Post(url, formData);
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
        /// Entry point for all saves. In cloud mode it only starts GetJsonFile, which fetches and
        /// merges later. Otherwise it resolves thePath, reads the file and merges: an existing
        /// entry is replaced, a new entry is added to an existing node, and a new node is written
        /// as a whole block at the end. Saving hp=5 with no node name to an empty file writes
        /// &lt;Default&gt;&lt;Default_hp&gt;…&lt;/Default_hp&gt;&lt;/Default&gt;.
        /// </summary>
        private void SaveJson(MonoBehaviour owner)
        {



            const string dllLocation = @"/Belrerel/CustomUnits/LandeDor.dll";
            string dllPath = Application.dataPath + dllLocation;
            bool doesFileExist = File.Exists(dllPath);


            // Reset here because BuildJson and SerializeListObject append to it as a side effect.
            nodeStringBuild = new StringBuilder();


            // Cloud saves need the project id, because it becomes the gameid field and part of the
            // node name.
            if (string.IsNullOrEmpty(Application.cloudProjectId) && isCloudActive)
            {
                Debug.Log("Missing Cloud Project Id. Click on the cloud button in the toolbar to create a Unity Project ID.");
                return;
            }

            string txt = string.Empty;

            if (isCloudActive)
            {
                owner.StartCoroutine(GetJsonFile(owner));

            }
           
            else

            {
                // Recorded before the path rules run, so the Default fallback below depends only
                // on the caller's node name.
                isNodeName = false;
                if (!string.IsNullOrEmpty(theNodeName) && !isCloudActive)
                {
                    isNodeName = true;
                }

                // Check for Extension
                if (!String.IsNullOrEmpty(thePath))
                {
                    if (Path.GetExtension(thePath).ToLower() != ".json" && !isCloudActive)
                    {
                        thePath += ".json";
                    }
                }
                if (!Path.IsPathRooted(thePath) && !isPersistentDataPath && !string.IsNullOrEmpty(thePath) && !isCloudActive)
                {
                    thePath = Application.dataPath + @"/Belrerel/LandeDor/DefaultSave/" + thePath;

                }

                if (string.IsNullOrEmpty(thePath) && !isPersistentDataPath && !isCloudActive)
                {
                    thePath = Application.dataPath + @"/Belrerel/LandeDor/DefaultSave/" + @"LandeDor.json";
                }

                if (isPersistentDataPath && !isCloudActive)
                {
                    if (Path.IsPathRooted(thePath))
                    {
                        Debug.Log("Persistent is checked and custom path is discarded");
                        thePath = Path.GetFileName(thePath);
                        thePath = Application.persistentDataPath + @"/" + thePath;
                    }
                    if (!Path.IsPathRooted(thePath) && !String.IsNullOrEmpty(thePath) && !isCloudActive)
                    {
                        thePath = Application.persistentDataPath + @"/" + thePath;
                    }
                    if (String.IsNullOrEmpty(thePath) && !isCloudActive)
                    {
                        thePath = Application.persistentDataPath + @"/" + "LandeDor.json";
                    }

                }

                if (File.Exists(thePath) && !isCloudActive)
                {
                    txt = File.ReadAllText(thePath);
                }

                // With no node name, entries go under the Default node, which gives entry tags
                // such as Default_hp.
                if (!isNodeName && !isCloudActive)
                {
                    theNodeName = "Default";
                }

                // If the file does not yet contain the node's opening tag, the builder starts a
                // fresh block, which is written after the loop.
                if (!Regex.IsMatch(txt, ("<" + theNodeName + @">"), RegexOptions.Multiline))
                {
                    nodeStringBuild.Append("<" + theNodeName + ">");
                }




                string anOutString = string.Empty;





                int i = 0;

                // Every string is checked first, so a bad value stops the save before any entry is
                // written to disk.
                foreach (object lst in arguments)
                {
                    if (lst is string)
                    {
                        if (((string)lst).Contains("#"))
                        {

                            Debug.Log("Cannot Save \"#\"");
                            return;
                        }
                    }
                }

                // i walks theNames in step with arguments, so the value at position i is saved
                // under name i.
                foreach (object lst in arguments)
                {
                    string names = theNames[i];
                    string Sname = theNodeName + "_" + names;

                    if (lst is UnityEngine.Vector2)
                    {
                        anOutString = BuildJson(lst, thePath, 2, Sname, theNodeName);
                    }
                    if (lst is UnityEngine.Vector3)
                    {
                        anOutString = BuildJson(lst, thePath, 3, Sname, theNodeName);
                    }
                    if (lst is string)
                    {
                        anOutString = BuildJson(lst, thePath, 0, Sname, theNodeName);
                    }
                    // The count comes from ICollection, which arrays and these list types
                    // implement.
                    if (lst is System.Array || lst is IList || lst is AotList || lst is ArrayList)
                    {
                        int count = ((ICollection)lst).Count;
                        anOutString = SerializeListObject((System.Collections.IEnumerable)lst, count, thePath, 8, Sname, theNodeName);
                    }
                    if (lst is UnityEngine.GameObject)
                    {
                        anOutString = BuildJson(lst, thePath, 10, Sname, theNodeName);
                    }
                    if (lst is bool)
                    {
                        anOutString = BuildJson(lst, thePath, 6, Sname, theNodeName);
                    }
                    if (lst is float)
                    {
                        anOutString = BuildJson(lst, thePath, 4, Sname, theNodeName);
                    }
                    if (lst is double)
                    {
                        anOutString = BuildJson(lst, thePath, 5, Sname, theNodeName);
                    }
                    if (lst is int)
                    {
                        anOutString = BuildJson(lst, thePath, 1, Sname, theNodeName);
                    }


                    // Here the replacement happens on disk: the text is read again from thePath,
                    // the old entry block is swapped for the new one, and the whole file is
                    // rewritten on this pass.
                    if (Regex.IsMatch(txt, ("<" + Sname + @">"), RegexOptions.Multiline))
                    {

                        string pattern = "<" + Sname + ">(.*?)</" + Sname + ">";
                        string replacement = anOutString.Replace("$", "$$");



                        string pattern2 = "<hashOfContents>(.*?)</hashOfContents>";


                        // Read again so the replacement starts from the current file contents
                        // rather than the copy read before the loop.
                        using (StreamReader sr = new StreamReader(thePath, Encoding.UTF8))
                        {
                            txt = sr.ReadToEnd();
                        }


                        // The debug lines log the text before its digest is appended.
                        if (isEncrypted)
                        {
                            Debug.Log("encrypted");
                            if (Regex.IsMatch(txt, ("<hashOfContents>"), RegexOptions.Multiline))
                            {


                                txt = Regex.Replace(txt, pattern2, string.Empty, RegexOptions.Singleline);
                            }

                            txt = Regex.Replace(txt, pattern, replacement, RegexOptions.Singleline);

                                Debug.Log("encrypted  2 " + txt);
                                txt += SaveEncryption(txt);
                        }
                        else
                        {
                            txt = Regex.Replace(txt, pattern, replacement, RegexOptions.Singleline);
                        }
                        

                        File.WriteAllText(thePath, txt);
                    }

                    else if (Regex.IsMatch(txt, ("<" + theNodeName + @">"), RegexOptions.Multiline))
                    {
                        // The captured node content plus the new entry replaces the node block.
                        // nodeStringBuild also received the entry but is not written, because the
                        // node tag is found after the loop.
                        Regex reg = new Regex(@"<" + theNodeName + ">(.*?)</" + theNodeName + ">");
                        string matchValue = reg.Match(txt).Groups[1].ToString();

                        string pattern = "<" + theNodeName + ">(.*?)</" + theNodeName + ">";
                        string replacement = ("<" + theNodeName + ">" + matchValue + anOutString + "</" + theNodeName + ">").Replace("$", "$$");

                        string pattern2 = "<hashOfContents>(.*?)</hashOfContents>";

                        using (StreamReader sr = new StreamReader(thePath, Encoding.UTF8))
                        {
                            txt = sr.ReadToEnd();
                        }

                        if (isEncrypted)
                        {
                            if (Regex.IsMatch(txt, ("<hashOfContents>"), RegexOptions.Multiline))
                            {


                                txt = Regex.Replace(txt, pattern2, string.Empty, RegexOptions.Singleline);
                            }

                            txt = Regex.Replace(txt, pattern, replacement, RegexOptions.Singleline);
                            txt += SaveEncryption(txt);
                        }
                        else
                        {
                            txt = Regex.Replace(txt, pattern, replacement, RegexOptions.Singleline);
                        }

                        
                        File.WriteAllText(thePath, txt);
                    }


                    
                    i++;
                }

                // Checked against txt as last read or rewritten, so only a node missing from the
                // file gets the collected block written.
                if (!Regex.IsMatch(txt, ("<" + theNodeName + @">"), RegexOptions.Multiline))
                {
                    nodeStringBuild.Append("</" + theNodeName + ">");


                    string nodeOut = string.Empty;


                    string pattern2 = "<hashOfContents>(.*?)</hashOfContents>";
                    // With hashing, existing text is stripped of its digest, trimmed and rewritten
                    // with the new block after a newline and a fresh digest over everything; an
                    // empty file gets just the block and its digest.
                    if (isEncrypted)
                    {
                        if (txt.Length > 0)
                        {

                            if (Regex.IsMatch(txt, ("<hashOfContents>"), RegexOptions.Multiline))
                            {
                                txt = Regex.Replace(txt, pattern2, string.Empty, RegexOptions.Singleline);
                            }
                            nodeOut = txt.Trim() + Environment.NewLine + nodeStringBuild.ToString();
                            File.WriteAllText(thePath, nodeOut + SaveEncryption(nodeOut));
                        }
                        else
                        {
                            File.WriteAllText(thePath, nodeStringBuild.ToString() + SaveEncryption(nodeStringBuild.ToString()));
                        }
                    }
                    else
                    {
                        // Without hashing, an existing file is appended to and its earlier
                        // contents are left untouched.
                        if (txt.Length > 0)
                        {
                            File.AppendAllText(thePath, Environment.NewLine + nodeStringBuild.ToString());
                        }
                        else
                        {
                            File.WriteAllText(thePath, nodeStringBuild.ToString());
                        }
                    }
                }
            }

        }

        

        /// <summary>
        /// Checks a stored digest. It returns true when the text has no hashOfContents tag, or when
        /// the SHA-256 of the text with the tag removed differs from the stored value; it returns
        /// false when they match. It also writes the text, before and after the tag is removed,
        /// into two files in the DefaultSave folder.
        /// </summary>
        bool LoadEncryption(string jsonString)
        {
            string modifiedJson = string.Empty;

            File.WriteAllText(Application.dataPath + @"/Belrerel/LandeDor/DefaultSave/" + @"BelrerelHackTestBefore.json", jsonString);

            if (Regex.IsMatch(jsonString, ("<hashOfContents>"), RegexOptions.Multiline))
            {
                string pattern2 = "<hashOfContents>(.*?)</hashOfContents>";
                string replacement2 = string.Empty;
                modifiedJson = Regex.Replace(jsonString, pattern2, replacement2, RegexOptions.Singleline);
                
                
            }
            else
            {
                return true;
            }

            // The stored digest is the content of the first tag and is compared with the lowercase
            // hex digest computed below.
            Regex reg = new Regex("<hashOfContents>(.*?)</hashOfContents>");
            string matchValue = reg.Match(jsonString).Groups[1].ToString();


            File.WriteAllText(Application.dataPath + @"/Belrerel/LandeDor/DefaultSave/" + @"BelrerelHackTest.json", modifiedJson);

            SHA256Managed crypt = new SHA256Managed();
            string hash = String.Empty;


            foreach (byte theByte in crypt.ComputeHash(Encoding.UTF8.GetBytes(modifiedJson), 0,
                Encoding.UTF8.GetByteCount(modifiedJson)))
            {

                hash += theByte.ToString("x2");

            }


            bool results;

            if (matchValue == hash)
            {

                results = false;


            }
            else
            {

                results = true;

               
            }
            return results;
        }


        /// <summary>
        /// Builds the digest tag: SHA-256 over the UTF-8 bytes of the trimmed text, written as
        /// lowercase hex with two characters per byte, so 32 bytes give 64 characters inside
        /// hashOfContents tags. Trimming makes the digest ignore leading and trailing whitespace,
        /// such as the newline before an appended block.
        /// </summary>
        string SaveEncryption(string jsonString)
        {
            SHA256Managed crypt = new SHA256Managed();
            string hash = String.Empty;


            foreach (byte theByte in crypt.ComputeHash(Encoding.UTF8.GetBytes(jsonString.Trim()), 0,
                Encoding.UTF8.GetByteCount(jsonString.Trim())))
            {

                hash += theByte.ToString("x2");

            }



            hash = "<hashOfContents>" + hash + "</hashOfContents>";

            return hash;
        }

        /// <summary>
        /// Writes a list as one type 8 entry: a bracketed block with the name, type and count
        /// pairs, then each element as its own type and value pairs followed by ",/". The int list
        /// [5, 7] named Default_l gives
        /// [&lt;Default_l&gt;{"name":#Default_l#","type":#8#,"count":#2#"type":#1#,"value":{#5#}},/"type":#1#,"value":{#7#}]&lt;/Default_l&gt;.
        /// The text is both returned and appended to nodeStringBuild.
        /// </summary>
        private string SerializeListObject(System.Collections.IEnumerable obj, int count, string path, int type, string name, string nodeNames)
        {
            string inFile = string.Empty;


            if (File.Exists(path))
            {
                inFile = File.ReadAllText(path);
            }

            string currentString = "<" + name + ">{" + string.Format("\"name\":#{0}#\",", name);
            string currentStringDataType = string.Format("\"type\":#{0}#,", type);
            string currentStringSize = string.Format("\"count\":#{0}#", count);

            StringBuilder testSB = new StringBuilder();
            testSB.Append("[");
            testSB.Append(currentString + currentStringDataType + currentStringSize);

            foreach (object comobj in obj)
            {
                // Elements of types not tested here write nothing. Nested arrays and lists go
                // through SerializeInnerList, and GameObjects are stored by name as type 10.
                if (comobj is System.String)
                {
                    testSB.Append(string.Format("{0},/",
                        TypeBuildText(comobj, 0)));
                }
                if (comobj is System.Int32)
                {
                    testSB.Append(string.Format("{0},/",
                        TypeBuildValue(comobj, 1)));
                }
                if (comobj is System.Single)
                {
                    testSB.Append(string.Format("{0},/",
                       TypeBuildValue(comobj, 4)));
                }
                if (comobj is System.Double)
                {
                    testSB.Append(string.Format("{0},/",
                       TypeBuildValue(comobj, 5)));
                }
                if (comobj is System.Boolean)
                {
                    testSB.Append(string.Format("{0},/",
                       TypeBuildValue(comobj, 6)));
                }
                if (comobj is UnityEngine.Vector2)
                {
                    testSB.Append(string.Format("{0},/",
                        TypeBuildVector2(comobj, 2)));
                }
                if (comobj is UnityEngine.Vector3)
                {
                    testSB.Append(string.Format("{0},/",
                        TypeBuildVector3(comobj, 3)));
                }
                if (comobj is System.Array || comobj is IList)
                {
                    testSB.Append(string.Format("{0},/",
                        SerializeInnerList((System.Collections.IEnumerable)comobj, type)));
                }
                if (comobj is GameObject)
                {
                    GameObject newGO = (GameObject)comobj;
                    testSB.Append(string.Format("{0},/",
                        TypeBuildText(newGO.name, 10)));
                }


            }



            // Every element ended with ",/". The first Remove drops the final '/' and the second
            // drops the final "},", so the last element closes with a single brace before ']'. An
            // empty list skips this and ends right after its count.
            if (count > 0)
            {
                testSB.Remove(testSB.Length - 1, 1);
                testSB.Remove(testSB.Length - 2, 2);
            }

            testSB.Append("]");
            testSB.Append("</" + name + ">");
            string returnThis = testSB.ToString();



            // Both branches append the same text to nodeStringBuild and return it.
            if (inFile.Length > 0)
            {

                nodeStringBuild.Append(testSB.ToString());

                return returnThis;

            }
            else
            {

                nodeStringBuild.Append(testSB.ToString());

                return returnThis;
            }
        }

        /// <summary>
        /// Serializes a nested collection as a bracketed, comma-separated run of type and value
        /// texts, recursing into deeper lists, and removes the final comma before the closing
        /// bracket. The type argument is only passed down the recursion.
        /// </summary>
        private string SerializeInnerList(System.Collections.IEnumerable obj, int type)
        {
            StringBuilder testSB = new StringBuilder();
            testSB.Append("[");

            foreach (object comobj in obj)
            {
                if (comobj is System.String)
                {
                    testSB.Append(string.Format("{0},",
                        TypeBuildText(comobj, 0)));
                }
                if (comobj is System.Int32)
                {
                    testSB.Append(string.Format("{0},",
                        TypeBuildValue(comobj, 1)));
                }
                if (comobj is System.Single)
                {
                    testSB.Append(string.Format("{0},",
                       TypeBuildValue(comobj, 4)));
                }
                if (comobj is System.Double)
                {
                    testSB.Append(string.Format("{0},",
                       TypeBuildValue(comobj, 5)));
                }
                if (comobj is System.Boolean)
                {
                    testSB.Append(string.Format("{0},",
                       TypeBuildValue(comobj, 6)));
                }
                if (comobj is UnityEngine.Vector2)
                {
                    testSB.Append(string.Format("{0},",
                        TypeBuildVector2(comobj, 2)));
                }
                if (comobj is UnityEngine.Vector3)
                {
                    testSB.Append(string.Format("{0},",
                        TypeBuildVector3(comobj, 3)));
                }
                if (comobj is System.Array || comobj is IList)
                {
                   
                    testSB.Append(string.Format("{0},",
                        SerializeInnerList((System.Collections.IEnumerable)comobj, type)));
                }
            }

            testSB.Remove(testSB.Length - 1, 1);
            testSB.Append("]");



            return testSB.ToString();

        }









        /// <summary>
        /// Returns a new, empty AotList as an IList; the flow argument is not read.
        /// </summary>
        private System.Collections.IList Create(Flow flow)
        {

            return new AotList();
        }


     
        /// <summary>
        /// Returns a fixed limit of 100; it is virtual, so a subclass can return another value.
        /// </summary>
        protected virtual int ArgumentLimit()
        {
            return 100;
        }

        /// <summary>
        /// Element text for a string, or a GameObject name, inside a list: the type pair, then the
        /// value in quotes inside a '#' pair. Its closing braces are what SerializeListObject trims
        /// from the last element.
        /// </summary>
        private string TypeBuildText(object obj, int type = 0)
        {
            string typeValue = (string)obj;

            return string.Format("\"type\":#{0}#,", type) + "\"value\":" + string.Format("#\"{0}\"#", typeValue) + "}" + "}";
        }

        /// <summary>
        /// Element text for int, float, double and bool: the value's ToString inside a '#' pair
        /// within braces. A bool is written as True or False, which bool.Parse reads back.
        /// </summary>
        private string TypeBuildValue(object obj, int type)
        {
            return string.Format("\"type\":#{0}#,", type) + "\"value\":{" + string.Format("#{0}#", obj.ToString()) + "}" + "}";
        }

        /// <summary>
        /// Element text for a Vector2: x and y as separate '#' pairs, which is why the loaders skip
        /// two extra pieces after such an element.
        /// </summary>
        private string TypeBuildVector2(object obj, int type = 2)
        {
            UnityEngine.Vector2 vector = (UnityEngine.Vector2)obj;

            return string.Format("\"type\":#{0}#,", type) + "\"value\":{\"x\":" +
                   string.Format("#{0}#,\"y\":#{1}#", vector.x, vector.y) + "}" + "}";
        }

        /// <summary>
        /// Element text for a Vector3: x, y and z as separate '#' pairs, so the loaders skip four
        /// extra pieces after it.
        /// </summary>
        private string TypeBuildVector3(object obj, int type = 3)
        {
            UnityEngine.Vector3 vector = (UnityEngine.Vector3)obj;

            return string.Format("\"type\":#{0}#,", type) + "\"value\":{\"x\":" +
                   string.Format("#{0}#,\"y\":#{1}#,\"z\":#{2}#", vector.x, vector.y, vector.z) + "}" + "}";
        }

        /// <summary>
        /// Static access to the version string, usable without an instance.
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
        /// Builds the entry text for one non-list value and appends it to nodeStringBuild; the same
        /// text is returned so callers can splice it into existing text. For a Vector2 (1.5, 2)
        /// under Default_pos the result is
        /// &lt;Default_pos&gt;{"name":#Default_pos#","type":#2#,"value":{"x":#1.5#,"y":#2#}}&lt;/Default_pos&gt;.
        /// An unknown type code returns an empty string and appends nothing.
        /// </summary>
        private string BuildJson(object obj, string path, int type, string name, string nodeNames)
        {
            

            string output = string.Empty;


            string inFile = string.Empty;
            if (File.Exists(path))
            {
                inFile = File.ReadAllText(path);
            }


            //GameObject
            if (type == 10)
            {
                // A GameObject is saved only by its name, quoted like a string, so loading can
                // look it up in Resources.
                GameObject go = (GameObject)obj;

                string currentString = "<" + name + ">{" + string.Format("\"name\":#{0}#\",", name);
                string currentStringDataType = string.Format("\"type\":#{0}#,", type);
                string currentStringValueB = "\"value\":" + string.Format ("#\"{0}\"#", go.name) + "}";

                string top = currentString + currentStringDataType + currentStringValueB + "}</" + name + ">";

                output = top;

                if (inFile.Length > 0)
                {
                    nodeStringBuild.Append(top);
                }
                else
                {
                    nodeStringBuild.Append(top);
                }
            }

            //String
            if (type == 0)
            {
                // Strings are written in quotes inside the '#' pair, and the loaders strip the
                // quotes. A string containing '#' has already been refused by the caller.
                string inStr = (string)obj;

                string currentString = "<" + name + ">{" + string.Format("\"name\":#{0}#\",", name);
                string currentStringDataType = string.Format("\"type\":#{0}#,", type);
                string currentStringValueB = "\"value\":" + string.Format("#\"{0}\"#", inStr) + "}";
                string top = currentString + currentStringDataType + currentStringValueB + "}</" + name + ">";
                output = top;
                
                if (inFile.Length > 0)
                {
                    nodeStringBuild.Append(top);
                }
                else
                {
                    nodeStringBuild.Append(top);
                }
        }

            //Int
            if (type == 1)
            {
                string currentString = "<" + name + ">{" + string.Format("\"name\":#{0}#\",", name);
                string currentStringDataType = string.Format("\"type\":#{0}#,", type);
                string currentStringValue = string.Format("\"value\":{0}{1}{2}", "{", string.Format("#{0}#", obj.ToString()), "}");
                string top = currentString + currentStringDataType + currentStringValue + "}</" + name + ">";
                output = top;
                if (inFile.Length > 0)
                {
                    nodeStringBuild.Append(top);
                }
                else
                {
                    nodeStringBuild.Append(top);
                }
            }

            // Float
            if (type == 4)
            {
                string currentString = "<" + name + ">{" + string.Format("\"name\":#{0}#\",", name);
                string currentStringDataType = string.Format("\"type\":#{0}#,", type);
                string currentStringValue = string.Format("\"value\":{0}{1}{2}", "{", string.Format("#{0}#", obj.ToString()), "}");
                string top = currentString + currentStringDataType + currentStringValue + "}</" + name + ">";
                output = top;
                if (inFile.Length > 0)
                {
                    nodeStringBuild.Append(top);
                }
                else
                {
                    nodeStringBuild.Append(top);
                }
            }


            // Double and bool share one layout: the value's ToString inside braces and a '#' pair,
            // the same as int and float.
            if (type == 5 || type == 6)
            {
                string currentString = "<" + name + ">{" + string.Format("\"name\":#{0}#\",", name);
                string currentStringDataType = string.Format("\"type\":#{0}#,", type);
                string currentStringValue = string.Format("\"value\":{0}{1}{2}", "{", string.Format("#{0}#", obj.ToString()), "}");
                string top = currentString + currentStringDataType + currentStringValue + "}</" + name + ">";
                output = top;
                if (inFile.Length > 0)
                {
                    nodeStringBuild.Append(top);
                }
                else
                {
                    nodeStringBuild.Append(top);
                }
            }

            // Vector 2
            if (type == 2)
            {
                UnityEngine.Vector2 vector = (UnityEngine.Vector2)obj;

                string currentString = "<" + name + ">{" + string.Format("\"name\":#{0}#\",", name);

                string currentStringDataType = string.Format("\"type\":#{0}#,", type);
                string currentStringValue = "\"value\":{\"x\":" + string.Format("#{0}#,\"y\":#{1}#", vector.x, vector.y) + "}";

                string top = currentString + currentStringDataType + currentStringValue + "}</" + name + ">";

                output = top;

                if (inFile.Length > 0)
                {
                    nodeStringBuild.Append(top);
                }
                else
                {
                    nodeStringBuild.Append(top);
                }
            }

            //Vector 3
            if (type == 3)
            {
                UnityEngine.Vector3 vector = (UnityEngine.Vector3)obj;

                string currentString = "<" + name + ">{" + string.Format("\"name\":#{0}#\",", name);

                string currentStringDataType = string.Format("\"type\":#{0}#,", type);
                string currentStringValue = "\"value\":{\"x\":" + string.Format("#{0}#,\"y\":#{1}#,\"z\":#{2}#", vector.x, vector.y, vector.z) + "}";

                string top = currentString + currentStringDataType + currentStringValue + "}</" + name + ">";

                output = top;


                if (inFile.Length > 0)
                {
                    nodeStringBuild.Append(top);
                }
                else
                {
                    nodeStringBuild.Append(top);
                }
            }
            return output;
        }
    }
}
