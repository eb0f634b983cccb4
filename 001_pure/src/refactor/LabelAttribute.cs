/*
 * Gives a field display text and a tips string, both readonly. The one-argument form uses an empty
 * tips string.
 */
using System;
using UnityEngine;

namespace pure.refactor
{
    [AttributeUsage(AttributeTargets.Field )]
    public class LabelAttribute : PropertyAttribute
    {
        public readonly string content;
        public readonly string tips;

        public LabelAttribute(string str, string tip)
        {
            content = str;
            tips = tip;
        }
        public LabelAttribute(string str) : this(str, string.Empty)
        {
        }
    }
}
