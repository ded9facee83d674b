/*
 * Exception that ApplicationActivation.CreateRequest throws when the native request call returns
 * 0.
 */
using System;

namespace FlexNet
{
    public class CreateRequestException : Exception
    {
        public CreateRequestException()
        {

        }
        public CreateRequestException(string message) : base(message) { }
    }
}
