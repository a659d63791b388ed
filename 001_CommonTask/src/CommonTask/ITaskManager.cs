using System.Collections.Generic;

namespace CommonTask
{
    /// <summary>
    /// 拉取任务，业务处理，
    /// </summary>
    public interface ITaskManager
    {
        /// <summary>
        /// 结束任务
        /// </summary>
        /// <param name="param"></param>
        void FinishTask(IDictionary<string, string> param);

        /// <summary>
        /// 拉取任务
        /// </summary>
        void GetTask();

        /// <summary>
        /// 循环执行任务
        /// </summary>
        void ExcuteTask();

        /// <summary>
        /// 清除已执行的任务
        /// </summary>
        void ClearTask();
 
    }
}
