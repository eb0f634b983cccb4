/*
 * Describes a field that points to an asset, with an optional Type and label, plus lists of
 * extensions and folders and an ignorable flag.
 */
using System;
using UnityEngine;

namespace pure.refactor
{
    [AttributeUsage(AttributeTargets.Field )]
    public class AssetPtrAttribute : PropertyAttribute
    {
        public string[] extensions;
        public string[] folders;
        public string label;
        public Type type;
        public bool ignorable;

        /// <summary>
        /// Leaves every field null or false. No constructor takes extensions, folders or ignorable,
        /// so they can only be set as named arguments.
        /// </summary>
        public AssetPtrAttribute() { }

        public AssetPtrAttribute(Type type) : this(type, string.Empty) { }

        public AssetPtrAttribute(Type type, string label)
        {
            this.type = type;
            this.label = label;
        }
    }
}
