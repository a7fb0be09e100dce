/*
 * Repeats an action while a delegate returns true, either as a pre-test loop or, after DoFirst, as
 * a post-test loop. Break and Continue are signalled by exceptions thrown from the action.
 */
using ElviTor.Component.LogicComponent.Exceptions;
using System;

namespace ElviTor.Component.LogicComponent
{
    public class LogicWhile
    {
        private Func<bool> _whileAct;
        private bool _doFirst;
        public LogicWhile()
        {

        }
        public LogicWhile While(Func<bool> whileAct)
        {
            this._whileAct = whileAct;
            return this;
        }
        /// <summary>
        /// This returns void, so it can't be chained, and it must be called on the instance before
        /// Do to take effect.
        /// </summary>
        public void DoFirst()
        {
            this._doFirst = true;
        }
        public void Do(Action doAct)
        {
            // With no While test, both forms loop until the action throws. In the do-while form,
            // continue jumps to the test, so a ContinueException still re-checks the condition.
            if (this._doFirst)
            {
                do
                {
                    try
                    {
                        doAct();
                    }
                    catch (BreakException)
                    {
                        break;
                    }
                    catch (ContinueException)
                    {
                        continue;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                } while (null == this._whileAct || this._whileAct());
            }
            else
            {
                while (null == this._whileAct || this._whileAct())
                {
                    try
                    {
                        doAct();
                    }
                    catch (BreakException)
                    {
                        break;
                    }
                    catch (ContinueException)
                    {
                        continue;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    // Only the pre-test form pauses 1 ms after each completed pass, and a
                    // ContinueException skips that pause.
                    System.Threading.Thread.Sleep(1);
                }
            }

        }
    }
}
