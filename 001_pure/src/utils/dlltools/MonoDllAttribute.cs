/*
 * Class-level attribute that stores a name and a MonoDllTags tag in readonly fields. The
 * one-argument constructor chains to the two-argument one and passes MonoDllTags.Server as the
 * tag.
 */
using System;

namespace pure.utils.dlltools
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MonoDllAttribute : Attribute
    {
        public readonly string name;
        public readonly MonoDllTags tag;
        
        public MonoDllAttribute(string nameVal):this(nameVal,MonoDllTags.Server)
        {
        }
        
        public MonoDllAttribute(string nameVal, MonoDllTags tagVal)
        {
            name = nameVal;
            tag = tagVal;
        }
    }
}
