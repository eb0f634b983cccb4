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
        public GenFlag Flag { get; }

        public LuaCallCSharpAttribute(GenFlag flag = GenFlag.No)
        {
            Flag = flag;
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
