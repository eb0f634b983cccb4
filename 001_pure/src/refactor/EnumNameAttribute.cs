/*
 * Attaches a fixed name string to a field through a Unity PropertyAttribute.
 */
using UnityEngine;

namespace pure.refactor
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class EnumNameAttribute : PropertyAttribute
    {
        public readonly string name;
        public EnumNameAttribute(string n)
        {
            name = n;
        }
    }
}
