/*
 * Exception thrown by ApplicationActivation.ProcessResponse when the native response call returns
 * 0.
 */
using System;

namespace FlexNet
{
    public class ProcessResponseException : Exception
    {
        public ProcessResponseException()
        {

        }
        public ProcessResponseException(string message) : base(message) { }
    }
}
