/*
 * Appends the managed heap size in whole KB without forcing a garbage collection.
 */
using System;
using System.Text;

namespace pure.utils.debug
{
    public static class MemProfile
    {
        public static void SampleMemory(StringBuilder sb)
        {
            sb.AppendLine($"memory:{GC.GetTotalMemory(false) / 1024}KB");
        }
    }
}
