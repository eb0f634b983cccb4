/*
 * Describes a field that refers to an asset by file extension, with an optional Type and an
 * optional label, all read-only once built.
 */
using System;
using UnityEngine;

namespace pure.refactor
{
    [AttributeUsage(AttributeTargets.Field)]
    public class AssetAttribute : PropertyAttribute
    {
        public string ext { get; }
        public string label { get; }
        public Type type { get; }
        /// <summary>
        /// Every overload ends in the three-argument constructor. An omitted type stays null and an
        /// omitted label becomes empty, so new AssetAttribute("png") gives type null, ext "png" and
        /// an empty label.
        /// </summary>
        public AssetAttribute(string @extension) : this(null, @extension, string.Empty)
        {
        }

        public AssetAttribute(Type t) : this(t, string.Empty, string.Empty)
        {
        }

        public AssetAttribute(Type t, string @extension) : this(t, @extension, string.Empty)
        {

        }
        public AssetAttribute(string @extension, string labelName) : this(null, @extension, labelName)
        {

        }
        public AssetAttribute(Type t, string @extension, string labelName)
        {
            type = t;
            ext = @extension;
            label = labelName;
        }
    }
}
