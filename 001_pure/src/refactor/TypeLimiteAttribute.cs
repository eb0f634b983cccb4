/*
 * Records, for a field, a base type, an array of allowed types and a label, all read-only once the
 * attribute is built.
 */
using System;
using UnityEngine;

namespace pure.refactor
{
    [AttributeUsage(AttributeTargets.Field)]
    public class TypeLimiteAttribute : PropertyAttribute
    {
        public Type baseType { get; }

        public Type[] limites { get; }

        public string label { get; }

        /// <summary>
        /// Given one type, that type becomes both the base and the only entry in limites, and the
        /// label is empty.
        /// </summary>
        public TypeLimiteAttribute(Type type) : this(type, new []{type}, string.Empty)
        {
        }

        /// <summary>
        /// The array is stored as passed, not copied.
        /// </summary>
        public TypeLimiteAttribute(Type type, params Type[] limteTypes) :this(type, limteTypes, string.Empty)
        {
            
        }

        public TypeLimiteAttribute(Type type, Type[] limteTypes, string title)
        {
            baseType = type;
            limites = limteTypes;
            label = title;
        }
    }
}
