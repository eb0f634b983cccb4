/*
 * A class-level attribute holding a RunIn value, whose only option is frame.
 */
using System;

namespace pure.ticker
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CallCSharp : Attribute
    {
        public enum RunIn
        {
            frame,
        }

        public readonly RunIn runIn;

        public CallCSharp(RunIn runIn)
        {
            this.runIn = runIn;
        }
    }
}
