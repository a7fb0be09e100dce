/*
 * Exception whose message puts a fixed label before the given error text.
 */
using System;

namespace ElviTor.Component.Exceptions
{
    public class ValidatorException : Exception
    {
        public ValidatorException(string error) : base($"验证错误：{error}")
        {
        }
    }
}
