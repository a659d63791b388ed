namespace CommonTask
{
    /// <summary>
    /// A client that can be started and cancelled.
    /// </summary>
    public interface ITaskClient
    {
        /// <summary>
        /// 开始
        /// </summary>
        void Excute();

        /// <summary>
        /// 取消
        /// </summary>
        void Cancel();
    }
}
