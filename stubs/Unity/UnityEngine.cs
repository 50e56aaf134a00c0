// Stand-in for the Unity engine (UnityEngine): only the members that the add-on calls, so that it runs
// outside the Unity editor. Not Unity itself.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", x, y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2})", x, y, z);
        }
    }

    public static class Mathf
    {
        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }

        public static int Clamp(int value, int min, int max)
        {
            return Math.Clamp(value, min, max);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Application
    {
        /// The project's Assets folder; as in Unity's editor, Assets under the working folder until the host sets it.
        public static string dataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Assets");

        /// A folder that exists, for data kept between runs.
        public static string persistentDataPath { get; set; } =
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "unity-persistentDataPath")).FullName;

        /// Empty until the host sets it, as in a project that has no cloud project id.
        public static string cloudProjectId { get; set; } = string.Empty;
    }

    public class Object
    {
        public string name { get; set; }

        /// Unity's null test: if (obj) is false for a missing object.
        public static implicit operator bool(Object obj)
        {
            return obj is not null;
        }
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
            this.name = name;
        }
    }

    public class Texture2D : Object
    {
    }

    public static class Resources
    {
        /// A file "path.prefab" in any folder named Resources under Application.dataPath gives a GameObject of that name.
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!Directory.Exists(Application.dataPath))
            {
                return null;
            }
            bool found = Directory.EnumerateDirectories(Application.dataPath, "Resources", SearchOption.AllDirectories)
                                  .Any(folder => File.Exists(Path.Combine(folder, path + ".prefab")));
            return found ? new GameObject(Path.GetFileName(path)) : null;
        }
    }

    public class YieldInstruction
    {
        /// Blocks until what the coroutine yielded is over.
        internal virtual void Wait()
        {
        }
    }

    /// A coroutine that has already run to its end.
    public class Coroutine : YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        private readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }

        internal override void Wait()
        {
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
        }
    }

    public class MonoBehaviour : Object
    {
        /// Runs the coroutine to its end before it returns: a yielded request is waited for, a WaitForSeconds
        /// sleeps, and anything else goes straight on.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                (routine.Current as YieldInstruction)?.Wait();
            }
            return new Coroutine();
        }
    }
}
