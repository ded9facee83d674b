/*
 * Defines CommonLibraryException and seven subclasses named for init, opening and closing a
 * handle, and setting server, communication type, callback and proxy. A handler for
 * CommonLibraryException catches all of them, while the other exceptions in this namespace derive
 * from Exception directly and slip past it. Each type offers a parameterless constructor and one
 * taking a message.
 */
using System;

namespace FlexNet
{
    /// <summary>
    /// The parameterless constructor leaves Exception's default message in place.
    /// </summary>
    public class CommonLibraryException : Exception
    {
        public CommonLibraryException()
        {

        }
        public CommonLibraryException(string message) : base(message) { }
    }

    public class InitException : CommonLibraryException 
    {
        public InitException()
        {

        }
        public InitException(string message) : base(message) { }
    }
    public class OpenHandleException : CommonLibraryException
    {
        public OpenHandleException()
        {

        }
        public OpenHandleException(string message) : base(message) { }
    }
    public class CloseHandleException : CommonLibraryException
    {
        public CloseHandleException()
        {

        }
        public CloseHandleException(string message) : base(message) { }
    }
    public class SetServerException : CommonLibraryException
    {
        public SetServerException()
        {

        }
        public SetServerException(string message) : base(message) { }
    }
    public class SetCommunicationTypeException : CommonLibraryException
    {
        public SetCommunicationTypeException()
        {

        }
        public SetCommunicationTypeException(string message) : base(message) { }
    }
    public class SetCallbackException : CommonLibraryException
    {
        public SetCallbackException()
        {

        }
        public SetCallbackException(string message) : base(message) { }
    }
    public class SetProxyException : CommonLibraryException
    {
        public SetProxyException()
        {

        }
        public SetProxyException(string message) : base(message) { }
    }
}
