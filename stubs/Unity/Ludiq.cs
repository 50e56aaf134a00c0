// Stand-in for Ludiq, the framework under Bolt: graph references, serialization and editor marks, only the members
// that the add-on calls, so that it runs outside the Unity editor. Not Ludiq itself.
using System;
using System.Collections;
using UnityEngine;

namespace Ludiq
{
    public class GraphReference
    {
    }

    public class GraphStack
    {
        private readonly GraphReference reference;

        internal GraphStack(GraphReference reference)
        {
            this.reference = reference;
        }

        public GraphReference AsReference()
        {
            return reference;
        }
    }

    public class AotList : ArrayList
    {
    }

    /// The MonoBehaviour that runs coroutines for units, which are no MonoBehaviours themselves.
    public class CoroutineRunner : MonoBehaviour
    {
        public static CoroutineRunner instance { get; } = new CoroutineRunner();
    }

    public class SerializeAttribute : Attribute
    {
    }

    public class DoNotSerializeAttribute : Attribute
    {
    }

    public class SerializeAsAttribute : Attribute
    {
        public SerializeAsAttribute(string name)
        {
        }
    }

    public class InspectableAttribute : Attribute
    {
    }

    public class TypeIconAttribute : Attribute
    {
        public TypeIconAttribute(Type type)
        {
        }
    }

    /// Marks the editor's descriptor class for the type of the units that it describes.
    public class DescriptorAttribute : Attribute
    {
        public DescriptorAttribute(Type type)
        {
            this.type = type;
        }

        public Type type { get; }
    }

    public class EditorTexture
    {
        private EditorTexture(Texture2D texture)
        {
            this.texture = texture;
        }

        public Texture2D texture { get; }

        public static EditorTexture Single(Texture2D texture)
        {
            return new EditorTexture(texture);
        }
    }
}
