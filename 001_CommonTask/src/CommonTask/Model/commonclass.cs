/*
 * Defines the task data: TaskData<T> wraps a status flag, error code, message and list of task
 * details, TzgTaskInfo extends a detail with extra options, and UploadData carries a result back.
 */
using System.Collections.Generic;

namespace CommonTask.Model
{
    public class TaskData<T> where T:TaskDetail
    {
        public bool isok {get;set;}
        public int errorcode { get; set; }
        public string msg { get; set; }
        public List<T> res { get; set; }
    }

    public class TaskDetail
    {
        public string subTaskId { get; set; }

        public string taskId { get; set; }

        public string url { get; set; }

        public string wholeUrl { get; set; }

        public OriginType originType { get; set; }

        public string token { get; set; }

        public string publisher { get; set; }
    }

    public class TzgTaskInfo : TaskDetail
    {
        public bool needChange { get; set; }

        public string CategoryId { get; set; }

        public bool OnlyWlDesc { get; set; }
    }

    public class UploadData
    {
        /// <summary>
        /// Defaults to true, so an upload counts as successful unless the caller sets it false.
        /// </summary>
        public bool success { get; set; } = true;
        public string WebData { get; set; }
        public string SubId { get; set; }
        public string remark { get; set; }
    }
}
