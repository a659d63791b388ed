namespace CommonTask
{
    /// <summary>
    /// 任务类型
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 拼多多
        /// </summary>
        PddCopyTask = 1,

        /// <summary>
        /// ClientSpider
        /// </summary>
        ClientSpider = 2,

        /// <summary>
        /// 全部
        /// </summary>
        All = 3
    }
}
