using System;
using System.Net.Security;
using CommonTask.Util;

namespace Top.Api
{
    /// <summary>
    /// Runs TOP API requests. The overloads add a user session and a client-chosen timestamp.
    /// </summary>
    public interface ITopClient
    {
        /// <summary>
        /// 执行不带session的API请求
        /// </summary>
        /// <typeparam name="T">与请求对应的领域响应对象类型</typeparam>
        /// <param name="request">请求对象</param>
        /// <returns>响应领域对象</returns>
        T Execute<T>(ITopRequest<T> request) where T : TopResponse;

        /// <summary>
        /// 执行带session的API请求
        /// </summary>
        /// <typeparam name="T">与请求对应的领域响应对象类型</typeparam>
        /// <param name="request">请求对象</param>
        /// <param name="session">session</param>
        /// <returns>响应领域对象</returns>
        T Execute<T>(ITopRequest<T> request, String session) where T : TopResponse;

        /// <summary>
        /// 执行带时间戳的API请求
        /// </summary>
        /// <typeparam name="T">与请求对应的领域响应对象类型</typeparam>
        /// <param name="request">请求对象</param>
        /// <param name="session">session</param>
        /// <param name="timestamp">时间戳</param>
        /// <returns>响应领域对象</returns>
        T Execute<T>(ITopRequest<T> request, String session, DateTime timestamp) where T : TopResponse;

    }
}
