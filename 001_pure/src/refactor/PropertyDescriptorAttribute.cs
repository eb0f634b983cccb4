/*
 * Gives a field or property a label and a tips string for editor drawing. The one-argument
 * constructor sets tips to an empty string.
 */
using UnityEngine;

namespace pure.refactor
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property)]
    public class PropertyDescriptorAttribute : PropertyAttribute
    {
        public PropertyDescriptorAttribute(string chn)
        {
            label = chn;
            tips = string.Empty;
        }
        /// <summary>
        /// Both values are stored as passed, with no check.
        /// </summary>
        public PropertyDescriptorAttribute(string chn, string t)
        {
            label = chn;
            tips = t;
        }
        public string label { get; }
        public string tips { get; }
    }
}
