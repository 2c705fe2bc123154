// Stand-in for NodeCanvas.Framework.BBParameter<T> and BlackboardOnlyAttribute (NodeCanvas plug-in):
// a task's parameter, holding its own value or, when it names a variable, the running graph's
// variable of that name.
using System;
using System.Collections.Generic;

namespace NodeCanvas.Framework
{
    internal interface IBBParameter
    {
        void Bind(Dictionary<string, object> variables);
    }

    public class BBParameter<T> : IBBParameter
    {
        T _value;
        /// Name of the graph variable this parameter stands for; empty for its own value.
        string _name = "";
        [NonSerialized] Dictionary<string, object> variables;

        public BBParameter() { }

        public BBParameter(T value) { _value = value; }

        bool IsBound { get { return variables != null && !string.IsNullOrEmpty(_name); } }

        public T value
        {
            get
            {
                if (!IsBound) { return _value; }
                if (!variables.TryGetValue(_name, out object v) || v == null) { return default(T); }
                if (v is T t) { return t; }
                // Numbers read from an asset's data arrive as long or double.
                return v is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)) ? (T)Convert.ChangeType(v, typeof(T)) : default(T);
            }
            set
            {
                if (IsBound) { variables[_name] = value; }
                else { _value = value; }
            }
        }

        void IBBParameter.Bind(Dictionary<string, object> variables)
        {
            this.variables = variables;
            if (IsBound && !variables.ContainsKey(_name)) { variables[_name] = _value; }
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(_name)) { return "$" + _name; }
            object v = _value;
            return v == null || (v is UnityEngine.Object o && o == null) ? "NULL" : v.ToString();
        }
    }

    /// Marks a parameter meant to name a graph variable.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class BlackboardOnlyAttribute : Attribute { }
}
