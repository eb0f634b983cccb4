/*
 * Declares a serializable value struct that has no fields or members.
 */
using System;

namespace pure.database.kv
{
    [Serializable]
    public struct UnionValue
    {
    }
}
