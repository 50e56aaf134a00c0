// Stand-in for Unity's editor (UnityEditor): only the members that the add-on calls. Not Unity itself.
using System;
using System.IO;
using UnityEngine;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        /// assetPath is relative to the project's root, the working folder. A texture is named after its file.
        public static UnityEngine.Object LoadAssetAtPath(string assetPath, Type type)
        {
            if (type != typeof(Texture2D) || !File.Exists(assetPath))
            {
                return null;
            }
            return new Texture2D { name = Path.GetFileNameWithoutExtension(assetPath) };
        }
    }
}
