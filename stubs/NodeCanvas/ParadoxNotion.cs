// Stand-in for ParadoxNotion.OperationTools, CompareMethod and the ParadoxNotion.Design attributes
// (NodeCanvas plug-in): number comparison for tasks, and editor labels that change nothing at run time.
using System;

namespace ParadoxNotion
{
    public enum CompareMethod { EqualTo, GreaterThan, LessThan, GreaterOrEqualTo, LessOrEqualTo }

    public static class OperationTools
    {
        /// Compares a with b; values within floatingPoint of each other count as equal.
        public static bool Compare(float a, float b, CompareMethod cm, float floatingPoint)
        {
            bool equal = Math.Abs(a - b) <= floatingPoint;
            switch (cm)
            {
                case CompareMethod.EqualTo: return equal;
                case CompareMethod.GreaterThan: return a > b && !equal;
                case CompareMethod.LessThan: return a < b && !equal;
                case CompareMethod.GreaterOrEqualTo: return a > b || equal;
                case CompareMethod.LessOrEqualTo: return a < b || equal;
            }
            return false;
        }

        public static string GetCompareString(CompareMethod cm)
        {
            switch (cm)
            {
                case CompareMethod.EqualTo: return "==";
                case CompareMethod.GreaterThan: return ">";
                case CompareMethod.LessThan: return "<";
                case CompareMethod.GreaterOrEqualTo: return ">=";
                case CompareMethod.LessOrEqualTo: return "<=";
            }
            return "?";
        }
    }
}

namespace ParadoxNotion.Design
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CategoryAttribute : Attribute
    {
        public readonly string category;
        public CategoryAttribute(string category) { this.category = category; }
    }

    /// The name a node or task gets when it is created.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NameAttribute : Attribute
    {
        public readonly string name;
        public NameAttribute(string name) { this.name = name; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SliderFieldAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;
        public SliderFieldAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}
