/*
 * Exception that carries only a caller-supplied message and has no inner-exception constructor.
 */
using System;

namespace ElviTor.Component.Exceptions
{
    /// <summary>
    /// 配置检查异常
    /// </summary>
    public class ConfigCheckException : Exception
    {
        public ConfigCheckException(string message) : base(message)
        {

        }


    }
}
