using System;

namespace CommonTask.Util
{
    /// <summary>
    /// 任务异常，带错误码和错误信息
    /// </summary>
    public class TaskException : Exception
    {
        public string ErrorCode { get; private set; }

        public string ErrorMsg { get; private set; }

        public TaskException(string errorCode, string errorMsg)
            : base(errorMsg)
        {
            ErrorCode = errorCode;
            ErrorMsg = errorMsg;
        }
    }
}
