/*
 * Unity PropertyAttribute that carries a read-only label for a field or property. The
 * parameterless constructor gives an empty label.
 */
using UnityEngine;

namespace pure.refactor
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property)]
    public class EnumFlagAttribute : PropertyAttribute
    {
        public EnumFlagAttribute() : this(string.Empty)
        {
        }

        public EnumFlagAttribute(string desc)
        {
            label = desc;
        }

        public string label { get; }
    }
}
