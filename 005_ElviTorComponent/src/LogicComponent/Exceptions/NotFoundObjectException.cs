/*
 * An exception type that carries only a message, which it passes to the base Exception.
 */
using System;

namespace ElviTor.Component.LogicComponent.Exceptions
{
    public class NotFoundObjectException : Exception
    {
        public NotFoundObjectException(string msg) : base(msg)
        {
        }
    }
}
