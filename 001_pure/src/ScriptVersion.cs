/*
 * Reads an integer version from the attributes on a class. A ScriptAot value takes precedence over
 * a ScriptHotfix value, and a class with neither reports zero.
 */
using System;
using System.Reflection;
using pure.utils;
using pure.utils.debug;

namespace pure
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ScriptHotfixAttribute : Attribute
    {
        public readonly int version;

        public ScriptHotfixAttribute(int ver)
        {
            version = ver;
        }
    }
    
    [AttributeUsage(AttributeTargets.Class)]
    public class ScriptAotAttribute : Attribute
    {
        public readonly int version;

        public ScriptAotAttribute(int ver)
        {
            version = ver;
        }
    }
    
    public static class ScriptVersion
    {
        public const int AOT_VERSION = 1;

        /// <summary>
        /// The Aot attribute is checked first. A class marked with ScriptAot(1) and ScriptHotfix(5)
        /// reports 1, a class with only ScriptHotfix(5) reports 5, and an unmarked class reports 0.
        /// </summary>
        public static int Version(this Type t)
        {
            if (t.GetCustomAttribute<ScriptAotAttribute>() is { } versionAttribute)
            {
                return versionAttribute.version;
            }

            if (t.GetCustomAttribute<ScriptHotfixAttribute>() is { } hotfixAttribute)
            {
                return hotfixAttribute.version;
            }

            return 0;
        }
    }
}
