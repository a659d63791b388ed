using System.ComponentModel;

namespace CommonTask.Model
{
    /// <summary>
    /// 数据来源类型
    /// </summary>
    public enum OriginType
    {
        /// <summary>
        /// 京东
        /// </summary>
        [Description("京东")]
        JD = 1,
        /// <summary>
        /// 阿里巴巴
        /// </summary>
        [Description("阿里巴巴")]
        Alibaba = 2,
        /// <summary>
        /// 淘宝
        /// </summary>
        [Description("淘宝")]
        TB = 4,
        /// <summary>
        /// 天猫
        /// </summary>
        [Description("天猫")]
        Tmall = 8,
        /// <summary>
        /// 拼多多
        /// </summary>
        [Description("拼多多")]
        PDD = 10,
        /// <summary>
        /// 其他
        /// </summary>
        [Description("其他")]
        Other = 11

    }
}
