/*
 * Marks a field as a component identifier kept as a long or a string, defaulting to Long when no
 * mode is given.
 */
using System;
using UnityEngine;

namespace pure.refactor
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ComponentGUIDAttribute : PropertyAttribute
    {
        public enum Mode
        {
            Long,
            String,
        }

        public Mode mode { get; }

        public ComponentGUIDAttribute() : this(Mode.Long)
        {
        }

        /// <summary>
        /// Because this is a public field, usage can write [ComponentGUID(canReset = false)]. It
        /// defaults to true.
        /// </summary>
        public bool canReset = true;

        public ComponentGUIDAttribute(Mode m)
        {
            mode = m;
        } 
    }
}
