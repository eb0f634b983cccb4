/*
 * Data-free marker that can only be applied to structs, found by reflecting on the type.
 */
using System;

namespace pure.refactor
{
    [AttributeUsage(AttributeTargets.Struct)]
    //标记可序列化的结构体
    public class SerializeStructAttribute : Attribute
    {
    }
}
