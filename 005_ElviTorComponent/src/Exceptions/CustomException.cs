/*
 * Exception with a message-only constructor and a message-plus-inner constructor, both passed
 * straight to the base Exception.
 */
using System;

namespace ElviTor.Component.Exceptions
{

    public class CustomException : Exception
    {
        public CustomException(string message) : base(message)
        {

        }

        public CustomException(string message, Exception innerException) : base(message, innerException) { }
    }
}
