/*
 * Exception thrown by the ApplicationActivation constructor when the native create call returns 0.
 */
using System;

namespace FlexNet
{
    public class CreateClientException : Exception
    {
        public CreateClientException()
        {

        }
        public CreateClientException(string message) : base(message) { }
    }
}
