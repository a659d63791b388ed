using System;
using System.Threading;
using CommonTask.ClientTasks;

namespace CommonTask
{
    /// <summary>
    /// The client-spider loop: each round every executor pulls its batch, runs it once and drops
    /// it, then the loop pauses until the next round or Cancel.
    /// </summary>
    public class TaskClient : ITaskClient
    {
        private readonly ITaskManager[] managers = { new JDZTask(), new JDFormAlibabaTask(), new TBFormTBTask() };
        private readonly ManualResetEvent cancelled = new ManualResetEvent(false);

        /// <summary>
        /// 两轮之间的间隔
        /// </summary>
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(30);

        public void Excute()
        {
            while (!cancelled.WaitOne(0))
            {
                foreach (var manager in managers)
                {
                    if (cancelled.WaitOne(0))
                    {
                        return;
                    }
                    try
                    {
                        manager.GetTask();
                        manager.ExcuteTask();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                    manager.ClearTask();
                }
                cancelled.WaitOne(Interval);
            }
        }

        public void Cancel()
        {
            cancelled.Set();
        }
    }
}
