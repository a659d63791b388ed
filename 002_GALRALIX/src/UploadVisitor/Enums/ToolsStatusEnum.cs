namespace UploadVisitor.Enums
{
    /// <summary>
    /// 工具状态
    /// </summary>
    public enum ToolsStatusEnum
    {
        /// <summary>
        /// 不需要更新
        /// </summary>
        TOOLS_STATUS_NOTUPDATE = 1,
        /// <summary>
        /// 需要更新
        /// </summary>
        TOOLS_STATUS_FORCEUPDATE = 2
    }
}
