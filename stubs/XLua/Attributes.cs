// Replacement for the xLua runtime: the export marker attributes (markers only; this runtime binds by reflection)
using System;

namespace XLua
{
    public enum GenFlag
    {
        No = 0
    }

    public class LuaCallCSharpAttribute : Attribute
    {
        public LuaCallCSharpAttribute(GenFlag flag = GenFlag.No)
        {
        }
    }

    public class CSharpCallLuaAttribute : Attribute
    {
    }

    public class BlackListAttribute : Attribute
    {
    }

    public class GCOptimizeAttribute : Attribute
    {
    }
}
