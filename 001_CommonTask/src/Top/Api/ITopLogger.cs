using System;
using System.Collections.Generic;

namespace Top.Api
{
    /// <summary>
    /// Logging 供TOP内部扩展使用的日志接口。
    /// </summary>
    public interface ITopLogger
    {
        /// <summary>
        /// 是否启动debug日志
        /// </summary>
        /// <returns></returns>
        bool IsDebugEnabled();

        /// <summary>
        /// 记录TOP API的错误日志
        /// 
        ///|时间日期(yyyyMMddHHmmss)|^|Appkey|^|接口名称|^|格式|^|API 服务器|^|请求证书名称|^|完整的HTTP URL（见备注）|^|延迟时间（毫秒）|^|错误码|^|子错误码|^|错误描述
        /// 
        /// 延迟时间（毫秒）是从程序发起请求到收到TOP响应所用的总时间
        /// </summary>
        /// <param name="appKey"></param>
        /// <param name="apiName"></param>
        /// <param name="url"></param>
        /// <param name="parameters"></param>
        /// <param name="latency"></param>
        /// <param name="errorMessage"></param>
        void TraceApiError(String appKey, String apiName, String url, Dictionary<String, String> parameters, double latency, String errorMessage);

        /// <summary>
        /// 错误信息输出
        /// </summary>
        /// <param name="message"></param>
        void Error(string message);

        /// <summary>
        /// 错误信息格式化输出
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        void Error(string format, params object[] args);

        /// <summary>
        /// 警报信息输出
        /// </summary>
        /// <param name="message"></param>
        void Warn(string message);

        /// <summary>
        /// 警报信息格式化输出
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        void Warn(string format, params object[] args);

        /// <summary>
        /// 一般性信息输出
        /// </summary>
        /// <param name="message"></param>
        void Info(string message);

        /// <summary>
        /// 一般性信息格式化输出
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        void Info(string format, params object[] args);

        /// <summary>
        /// 调试信息输出
        /// </summary>
        /// <param name="message"></param>
        void Debug(string message);

        /// <summary>
        /// 调试信息格式化输出
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        void Debug(string format, params object[] args);
    }
}
