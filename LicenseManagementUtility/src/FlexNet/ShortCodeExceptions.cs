/*
 * Declares ShortCodePendingException, ShortCodeGenerateException and ShortCodeCancelException.
 * They derive from Exception directly, not from CommonLibraryException, so a handler for that type
 * does not catch them. Each has a parameterless constructor and one taking a message.
 */
using System;

namespace FlexNet
{
    public class ShortCodePendingException : Exception
    {
        public ShortCodePendingException()
        {
        }
        public ShortCodePendingException(string message) : base(message) { }
    }
    public class ShortCodeGenerateException : Exception
    {
        public ShortCodeGenerateException()
        {
        }
        public ShortCodeGenerateException(string message) : base(message) { }
    }

    public class ShortCodeCancelException : Exception
    {
        public ShortCodeCancelException()
        {
        }
        public ShortCodeCancelException(string message) : base(message) { }
    }
}
