/*
 * Marker exception types with no members; the loop helpers catch BreakException and
 * ContinueException to end or skip an iteration.
 */
using System;

namespace ElviTor.Component.LogicComponent.Exceptions
{
    public class BaseLogicException : Exception
    {
    }
    public class BreakException : BaseLogicException
    {
    }
    public class ContinueException : BaseLogicException
    {
    }
    public class EndFlowException : BaseLogicException
    {
    }
}
