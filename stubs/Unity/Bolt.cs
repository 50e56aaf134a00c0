// Stand-in for Bolt, Unity's visual scripting: units, their ports and the flow that runs them, only the members
// that the add-on calls, so that it runs outside the Unity editor. Not Bolt itself.
using System;
using System.Collections.Generic;
using Ludiq;

namespace Bolt
{
    public abstract class Unit
    {
        /// The inline values of the unit's inputs by key, as the graph inspector keeps them.
        public Dictionary<string, object> defaultValues { get; } = new Dictionary<string, object>();

        public void Define()
        {
            Definition();
        }

        protected abstract void Definition();

        protected ValueInput ValueInput<T>(string key)
        {
            return new ValueInput(this, key);
        }

        protected ValueInput ValueInput<T>(string key, T @default)
        {
            defaultValues.TryAdd(key, @default);
            return new ValueInput(this, key);
        }

        protected ValueOutput ValueOutput<T>(string key)
        {
            return new ValueOutput(key);
        }

        protected ControlInput ControlInput(string key, Func<Flow, ControlOutput> action)
        {
            return new ControlInput(key, action);
        }

        protected ControlOutput ControlOutput(string key)
        {
            return new ControlOutput(key);
        }

        /// Tells the editor that the input may lead on to the output; running does not need it.
        protected void Succession(ControlInput source, ControlOutput destination)
        {
        }
    }

    public class ControlInput
    {
        internal ControlInput(string key, Func<Flow, ControlOutput> action)
        {
            this.key = key;
            this.action = action;
        }

        public string key { get; }
        internal Func<Flow, ControlOutput> action { get; }
    }

    public class ControlOutput
    {
        internal ControlOutput(string key)
        {
            this.key = key;
        }

        public string key { get; }
        public ControlInput connection { get; private set; }

        public void ConnectTo(ControlInput destination)
        {
            connection = destination;
        }
    }

    public class ValueInput
    {
        internal ValueInput(Unit unit, string key)
        {
            this.unit = unit;
            this.key = key;
        }

        public Unit unit { get; }
        public string key { get; }
        public ValueOutput connection { get; private set; }

        public void ConnectTo(ValueOutput source)
        {
            connection = source;
        }
    }

    public class ValueOutput
    {
        internal ValueOutput(string key)
        {
            this.key = key;
        }

        public string key { get; }
    }

    public class Flow
    {
        private readonly Dictionary<ValueOutput, object> values = new Dictionary<ValueOutput, object>();

        private Flow(GraphReference reference)
        {
            stack = new GraphStack(reference);
        }

        public GraphStack stack { get; }

        public static Flow New(GraphReference reference)
        {
            return new Flow(reference);
        }

        /// The value of the connected output in this flow, else the input's inline value.
        public T GetValue<T>(ValueInput input)
        {
            object value;
            bool found = input.connection != null
                ? values.TryGetValue(input.connection, out value)
                : input.unit.defaultValues.TryGetValue(input.key, out value);
            if (!found)
            {
                throw new InvalidOperationException("Missing value for the input " + input.key);
            }
            return (T)value;
        }

        public void SetValue(ValueOutput output, object value)
        {
            values[output] = value;
        }

        /// Fires the input: runs its action, then goes on along the connection of the output that it returns.
        public void Run(ControlInput input)
        {
            while (input != null)
            {
                input = input.action(this)?.connection;
            }
        }

        /// Goes on along the output's connection.
        public void StartCoroutine(ControlOutput output, ICollection<Flow> registry = null)
        {
            Run(output.connection);
        }
    }

    public class UnitSurtitleAttribute : Attribute
    {
        public UnitSurtitleAttribute(string surtitle)
        {
        }
    }

    public class UnitTitleAttribute : Attribute
    {
        public UnitTitleAttribute(string title)
        {
        }
    }

    public class UnitCategoryAttribute : Attribute
    {
        public UnitCategoryAttribute(string category)
        {
        }
    }

    public class UnitHeaderInspectableAttribute : Attribute
    {
        public UnitHeaderInspectableAttribute(string label)
        {
        }
    }

    /// Bolt's unit that reads a saved variable; the add-on only names it for its icon.
    public class GetSavedVariable
    {
    }

    /// The editor's description of a unit: the icon that the graph shows for it.
    public class UnitDescriptor<TUnit> where TUnit : Unit
    {
        public UnitDescriptor(TUnit target)
        {
        }

        public EditorTexture Icon()
        {
            return DefinedIcon() ?? DefaultIcon();
        }

        protected virtual EditorTexture DefinedIcon()
        {
            return null;
        }

        protected virtual EditorTexture DefaultIcon()
        {
            return null;
        }
    }
}
