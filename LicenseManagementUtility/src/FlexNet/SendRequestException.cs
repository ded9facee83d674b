/*
 * Exception for a failed activation send or a failed product license specification lookup.
 */
using System;

namespace FlexNet
{
    public class SendRequestException : Exception
    {
        public SendRequestException()
        {

        }
        public SendRequestException(string message) : base(message) { }
    }
}
