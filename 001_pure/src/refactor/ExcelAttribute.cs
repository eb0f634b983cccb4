/*
 * Ties a field to a sheet name with an optional label. The sheet cannot change, while label is a
 * public field that can also be set as a named argument.
 */
using System;
using UnityEngine;

namespace pure.refactor
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ExcelAttribute : PropertyAttribute
    {
        public string sheet { get; }
        public string label;

        public ExcelAttribute(string name) : this(name, string.Empty)
        {
        }

        public ExcelAttribute(string name, string title)
        {
            sheet = name;
            label = title;
        }
    }
}
