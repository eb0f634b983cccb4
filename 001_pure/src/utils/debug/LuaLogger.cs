/*
 * Declares an empty internal class that holds no state and has no behavior.
 */
using UnityEngine;

namespace pure.utils.debug
{
    internal class LuaLogger
    {
    }
}
