/*
 * Static helpers that signal loop control by throwing the Break and Continue marker exceptions,
 * which the loop helpers catch.
 */
using ElviTor.Component.LogicComponent.Exceptions;

namespace ElviTor.Component.LogicComponent
{
    public class LogicFlow
    {
        public static void Break()
        {
            throw new BreakException();
        }
        public static void Continue()
        {
            throw new ContinueException();
        }
    }
}
