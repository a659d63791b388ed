/*
 * Holds one fetched batch of typed tasks for a task runner and gives each runner the URLs it
 * fetches sub-tasks from and reports finished ones to.
 */
using CommonTask.Model;
using CommonTask.Util;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CommonTask.ClientTasks
{
    public abstract class BaseTaskExcutor<T> where T:TaskDetail
    {
        private TaskData<T> _basetask;
        protected string GetTaskApi { get; set; }
        protected string FinishTaskApi { get; set; }
        protected TaskData<T> BaseTask
        {
            get { return _basetask; }
            set { _basetask = value; }
        }

        /// <summary>
        /// Drops the held batch, so BaseTask returns null until a new batch is assigned.
        /// </summary>
        public virtual void ClearTask()
        {
            _basetask = null;
        }
    }
    
    /// <summary>
    /// The Alibaba-to-JD copy of JDZTask, run on its own task endpoints.
    /// </summary>
    public class JDFormAlibabaTask : JDZTask,ITaskManager
    {
        public JDFormAlibabaTask()
        {
            // Both URLs are set in the constructor, so every new instance starts with this pair of
            // endpoints.
            GetTaskApi = @"http://tasks.example/clientSpider/getSubTask?version=1.2.0.6";

            FinishTaskApi = @"http://tasks.example/clientSpider/finishSubTask?version=1.2.0.6";

            webUtils = new WebUtils();
        }
    }
}
