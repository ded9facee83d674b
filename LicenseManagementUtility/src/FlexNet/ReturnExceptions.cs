using System;

namespace FlexNet
{
    /// <summary>
    /// Exceptions of a licence return: the return object cannot be created, the licence cannot be
    /// returned (no fulfillment record for it), or sending the return fails.
    /// </summary>
    public class CreateActReturnException : Exception
    {
        public CreateActReturnException()
        {
        }
        public CreateActReturnException(string message) : base(message) { }
    }

    public class ActivationReturnException : Exception
    {
        public ActivationReturnException()
        {
        }
        public ActivationReturnException(string message) : base(message) { }
    }

    public class SendActReturnException : Exception
    {
        public SendActReturnException()
        {
        }
        public SendActReturnException(string message) : base(message) { }
    }
}
