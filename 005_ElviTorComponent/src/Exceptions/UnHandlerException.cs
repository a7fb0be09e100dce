/*
 * Sealed wrapper exception whose message is a fixed prefix, the inner message and "!". A null
 * inner exception leaves the middle empty.
 */
using System;

namespace ElviTor.Component.Exceptions
{
    /// <summary>
    /// 未处理组件异常
    /// </summary>
    public sealed class UnHandlerException : Exception
    {
        public UnHandlerException(Exception baseExcetion)
            : base("UnHandlerComponentException:" + (baseExcetion == null ? null : baseExcetion.Message) + "!", baseExcetion)
        {

        }


    }
}
