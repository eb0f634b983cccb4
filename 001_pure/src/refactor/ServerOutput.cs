/*
 * Marks a class, struct or field with an output flag and an alias, both read-only once built.
 */
using System;

namespace pure.refactor
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field)]
    public class ServerOutput : Attribute
    {
        /// <summary>
        /// All overloads chain to the two-argument one. With no arguments, output is true and the
        /// alias is empty, and ServerOutput(false) also keeps the empty alias.
        /// </summary>
        public ServerOutput() : this(true, string.Empty)
        {
        }
        public ServerOutput(string @alias) : this(true, @alias)
        {
        }
        public ServerOutput(bool ok) : this(ok, string.Empty)
        {
        }

        public ServerOutput(bool ok, string @alias)
        {
            output = ok;
            this.alias = @alias;
        }

        public bool output { get; }

        public string alias { get; }
    }
}
