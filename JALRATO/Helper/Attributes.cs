using System;

namespace JALRATO.Helper
{
    /// <summary>Table of a business object; XXX in the name stands for the entity code.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DBAttribute : Attribute
    {
        public string TableName { get; set; }
    }

    /// <summary>Registers a business object as a command, with its description.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PhoebusCommandAttribute : Attribute
    {
        public string Desc { get; set; }
        public bool Hide { get; set; }
    }

    /// <summary>Validation of a property: the rules AddBusinessRules adds through ClassSchema.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RuleAttribute : Attribute
    {
        public bool Required { get; set; }
        public string RegexRule { get; set; }
    }
}
