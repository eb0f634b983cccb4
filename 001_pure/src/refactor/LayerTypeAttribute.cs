/*
 * Unity PropertyAttribute that carries a read-only label for a field or property. The
 * parameterless form passes an empty label.
 */
using UnityEngine;

namespace pure.refactor
{
    [System.AttributeUsage(System.AttributeTargets.Field |System.AttributeTargets.Property)]
    public class LayerTypeAttribute : PropertyAttribute
    {
        public LayerTypeAttribute() : this(string.Empty)
        {
        }

        public LayerTypeAttribute(string l)
        {
            label = l;
        }
        public string label { get; }
    }
}
