/*
 * Runs an action over a list's items on a fixed number of worker tasks. LogicParallelForEach hands
 * the list and thread count to ParallelComponentRun. That class queues every item up front, starts
 * one task per thread to drain the shared queue, and blocks until all tasks finish. Items are
 * taken in list order but may run at the same time on different workers.
 */
using ElviTor.Component.LogicComponent.Exceptions;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ElviTor.Component.LogicComponent
{
    public class LogicParallelForEach
    {
        private dynamic ListInputData;
        private int ThreadCount { get; set; }
        public LogicParallelForEach(IEnumerable<object> list, int thread_count)
        {
            this.ListInputData = list;
            this.ThreadCount = thread_count;
        }
        public void DoEach(Action<object> doAct)
        {
            ParallelComponentRun parallelComponentRun = new ParallelComponentRun(this.ThreadCount);
            try
            {
                parallelComponentRun.StartRun(doAct, this.ListInputData);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
    public class ParallelComponentRun
    {
        private System.Threading.Tasks.Task[] tasks;
        private int ThreadCount { get; set; }
        public ParallelComponentRun(int threadCount = 2)
        {
            this.ThreadCount = threadCount;
            tasks = new System.Threading.Tasks.Task[this.ThreadCount];
        }
        System.Collections.Concurrent.ConcurrentQueue<object> queue = new System.Collections.Concurrent.ConcurrentQueue<object>();
        private Action<object> ThreadRun { get; set; }
        /// <summary>
        /// The whole list is enqueued before any task starts, so a worker never finds the queue
        /// empty too early. With a thread count of 0 the task array is empty, and WaitAll returns
        /// without running any item. An exception rethrown by a worker ends only that worker; the
        /// others keep draining the queue, and the error reaches the caller wrapped in an
        /// AggregateException from WaitAll.
        /// </summary>
        public void StartRun(Action<object> act, dynamic arglist)
        {
            this.ThreadRun = act;
            foreach (var item in arglist)
            {
                queue.Enqueue(item);
            }
            for (var i = 0; i < this.ThreadCount; i++)
            {
                tasks[i] = System.Threading.Tasks.Task.Factory.StartNew(RunTask);
            }
            System.Threading.Tasks.Task.WaitAll(tasks);
        }
        private void RunTask()
        {
            while (true)
            {
                if (!queue.TryDequeue(out object item))
                {
                    break;
                }
                try
                {
                    ThreadRun(item);
                    // Each completed item is followed by a 1 ms pause, which a ContinueException
                    // skips.
                    Thread.Sleep(1);
                }
                catch (BreakException)
                {
                    // Emptying the queue stops the other workers too.
                    queue.Clear();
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
