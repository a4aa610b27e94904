using System;

namespace JALRATO.Helper.JALRATOAttributes
{
    /// <summary>Registers a (Lanletec) business object as a command, with its description.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LanletecCommandAttribute : Attribute
    {
        public string Desc { get; set; }
    }
}
