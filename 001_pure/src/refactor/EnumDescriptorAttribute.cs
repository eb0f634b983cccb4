/*
 * Unity PropertyAttribute that gives a field or property a read-only label. The parameterless form
 * chains through with an empty label.
 */
using System;
using UnityEngine;

namespace pure.refactor
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property)]
    public class EnumDescriptorAttribute : PropertyAttribute
    {
        public EnumDescriptorAttribute() : this(string.Empty)
        {
        }

        public EnumDescriptorAttribute(string title)
        {
            label = title;
        }

        public string label { get; }
    }
}
