using System;

namespace JALRATO.Helper.Exceptions
{
    /// <summary>A business rule stops the operation.</summary>
    public class BusinessRuleException : Exception
    {
        public BusinessRuleException(string pMessage) : base(pMessage) { }
    }

    /// <summary>The operation stops with a warning.</summary>
    public class WarningException : Exception
    {
        public WarningException(string pMessage) : base(pMessage) { }
    }

    /// <summary>There is nothing to save.</summary>
    public class NotDirtyException : Exception
    {
        public NotDirtyException(string pMessage) : base(pMessage) { }
    }

    /// <summary>Throws the framework's exceptions: each method stops the operation with the message.</summary>
    public static class ExceptionThower
    {
        public static void BusinessRuleStop(string pMessage) => throw new BusinessRuleException(pMessage);

        public static void WarningAndStop(string pMessage) => throw new WarningException(pMessage);

        public static void NotDirty(string pMessage) => throw new NotDirtyException(pMessage);
    }
}
