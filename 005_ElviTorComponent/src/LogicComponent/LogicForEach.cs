/*
 * Runs an action for each item of any enumerable passed in, honouring the Break and Continue
 * exceptions the action throws.
 */
using ElviTor.Component.LogicComponent.Exceptions;
using System;

namespace ElviTor.Component.LogicComponent
{
    public class LogicForEach
    {
        private dynamic _list;

        public LogicForEach(object list)
        {
            this._list = list;
        }
        public void DoEach(Action<object> doAct)
        {
            // A null list means no iterations rather than an error. The list is dynamic, so an
            // object that can't be enumerated fails at runtime in the foreach.
            if (null == this._list)
            {
                return;
            }

            foreach (var item in this._list)
            {
                try
                {
                    doAct(item);
                }
                catch (ContinueException)
                {
                    continue;
                }
                catch (BreakException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
}
