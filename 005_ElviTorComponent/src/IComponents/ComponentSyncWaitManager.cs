/*
 * Collects the names of components that asked the flow to wait, then blocks the calling thread in
 * Wait, either indefinitely or for TimeOut seconds. SetWait must run first, because Wait and
 * WaitLogInfo do nothing while IsWait is false.
 */
using System.Collections.Generic;
using System.Threading;

namespace ElviTor.Component.IComponents
{
    public class ComponentSyncWaitManager
    {
        public bool IsWait { get; set; } = false;
        public int WaitType { get; set; } = 0; //0:永远等待 1:等待超时

        //进入等待的组件名称

        public List<string> ComponentNames { get; set; } = new List<string>();

        public int TimeOut { get; set; } = 0;


        public void SetWait(string component_name)
        {
            // Duplicate names are skipped, so each component appears once in the log text.
            if(!ComponentNames.Contains(component_name)) 
                ComponentNames.Add(component_name);

            IsWait = true;
        }

        public string WaitLogInfo() 
        {
            if (IsWait)
            {
                if (WaitType == 0) 
                {
                    return $"流程包含异步 {string.Join(",", ComponentNames)} 组件进入一直等待";
                }else if (WaitType == 1)
                {
                    return $"流程包含异步 {string.Join(",", ComponentNames)} 组件等待{TimeOut}秒结束流程";
                }
            }
            return string.Empty;
        }

        public void Wait() 
        {
            if (IsWait) 
            {
                if (WaitType == 0)
                {
                    // The event is local and never signalled, so WaitOne blocks this thread
                    // permanently.
                    using var re = new AutoResetEvent(false);
                    re.WaitOne();
                }
                else if (WaitType == 1) 
                {
                    // TimeOut counts seconds: for example, 5 gives a 5000 ms sleep.
                    Thread.Sleep(TimeOut * 1000);
                }
            }
        }

    }
}
