/*
 * Runs a counter loop driven by delegates. The constructor sets the start value, While sets the
 * test, Cycle sets the step and Do runs the body. The body ends the loop or skips an iteration by
 * throwing BreakException or ContinueException.
 */
using System;
using ElviTor.Component.LogicComponent.Exceptions;

namespace ElviTor.Component.LogicComponent
{
    public class LogicFor
    {
        private Func<int, bool> _whileAct;
        private Func<int, int> _cycleAct;
        public int i { get; set; }
        public LogicFor(int start_num)
        {
            this.i = start_num;
        }
        public LogicFor While(Func<int, bool> whileAct)
        {
            this._whileAct = whileAct;
            return this;
        }
        public LogicFor Cycle(Func<int, int> cycleAct)
        {
            this._cycleAct = cycleAct;
            return this;
        }
        /// <summary>
        /// Without a While test, the loop ends only on BreakException or another exception. The
        /// step runs in the finally block, so the counter advances even when the body throws Break
        /// or Continue. Example: start 0, While(i =&gt; i &lt; 3) and no Cycle run the body with 0,
        /// 1 and 2, then stop at i == 3.
        /// </summary>
        public void Do(Action<int> doAct)
        {
            while (true)
            {
                try
                {
                    if (null != this._whileAct)
                    {
                        if (!this._whileAct(this.i))
                        {
                            break;
                        }
                    }
                    try
                    {
                        doAct(this.i);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    finally
                    {
                        if (null != this._cycleAct)
                        {
                            this.i = this._cycleAct(this.i);
                        }
                        else
                        {
                            this.i++;
                        }
                    }
                }
                catch (BreakException)
                {
                    break;
                }
                catch (ContinueException)
                {
                    continue;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
}
