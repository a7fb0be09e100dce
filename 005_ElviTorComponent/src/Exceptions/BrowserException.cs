/*
 * Exception with a message and an optional inner exception; BrowserComponent.Run logs it instead
 * of rethrowing it.
 */
using System;

namespace ElviTor.Component.Exceptions
{

    public class BrowserException : Exception
    {
        public BrowserException(string message) : base(message)
        {

        }

        public BrowserException(string message, Exception innerException) : base(message, innerException) { }
    }
}
