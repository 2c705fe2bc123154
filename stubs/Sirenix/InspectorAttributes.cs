// Stand-in for the Odin Inspector attributes the game puts on its fields (Sirenix.OdinInspector):
// they only shape the Unity editor's inspector, so here they just keep their arguments.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class BoxGroupAttribute : Attribute
    {
        public BoxGroupAttribute(string group) { Group = group; }
        public string Group { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition, bool animate = true)
        {
            Condition = condition;
            Animate = animate;
        }
        public string Condition { get; }
        public bool Animate { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ShowInInspectorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class HideLabelAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class EnumToggleButtonsAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class TitleAttribute : Attribute
    {
        /// <summary>
        /// Odin's TitleAttribute takes a subtitle string as its second argument, with bold further
        /// on; here the second argument is bold.
        /// </summary>
        public TitleAttribute(string title, bool bold = true)
        {
            Title = title;
            Bold = bold;
        }
        public string Title { get; }
        public bool Bold { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class InfoBoxAttribute : Attribute
    {
        /// <summary>
        /// Only a message is accepted here, while Odin's InfoBox also takes a message type and a
        /// visibility condition.
        /// </summary>
        public InfoBoxAttribute(string message) { Message = message; }
        public string Message { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ValueDropdownAttribute : Attribute
    {
        public ValueDropdownAttribute(string valuesGetter) { ValuesGetter = valuesGetter; }
        public string ValuesGetter { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class SuffixLabelAttribute : Attribute
    {
        public SuffixLabelAttribute(string label, bool overlay = false)
        {
            Label = label;
            Overlay = overlay;
        }
        public string Label { get; }
        public bool Overlay { get; }
    }
}
