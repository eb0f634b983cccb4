/*
 * Data-free marker for classes, enums, properties and fields, found by reflecting on them.
 */
using System;

namespace pure.refactor
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class EditorUseOnlyAttribute : Attribute
    {
    }
}
