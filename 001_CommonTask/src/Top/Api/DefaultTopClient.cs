using CommonTask.Util;
using System;
using System.Collections.Generic;
using Top.Api.Parser;

namespace Top.Api
{
    /// <summary>
    /// TOP客户端：公共参数加MD5签名，一次POST到服务地址，有文件时用multipart/form-data
    /// </summary>
    public class DefaultTopClient : ITopClient
    {
        private readonly string serverUrl;
        private readonly string appKey;
        private readonly string appSecret;
        private readonly string format;
        private readonly WebUtils webUtils = new WebUtils();

        public DefaultTopClient(string serverUrl, string appKey, string appSecret, string format)
        {
            this.serverUrl = serverUrl;
            this.appKey = appKey;
            this.appSecret = appSecret;
            this.format = format;
        }

        public T Execute<T>(ITopRequest<T> request) where T : TopResponse
        {
            return Execute(request, null);
        }

        public T Execute<T>(ITopRequest<T> request, string session) where T : TopResponse
        {
            return Execute(request, session, DateTime.Now);
        }

        public T Execute<T>(ITopRequest<T> request, string session, DateTime timestamp) where T : TopResponse
        {
            request.Validate();
            var txtParams = new Dictionary<string, string>();
            foreach (var kv in request.GetParameters())
            {
                if (!string.IsNullOrEmpty(kv.Value))
                {
                    txtParams[kv.Key] = kv.Value;
                }
            }
            txtParams["method"] = request.GetApiName();
            txtParams["app_key"] = appKey;
            if (!string.IsNullOrEmpty(session))
            {
                txtParams["session"] = session;
            }
            txtParams["timestamp"] = timestamp.ToString("yyyy-MM-dd HH:mm:ss");
            txtParams["format"] = format;
            txtParams["v"] = "2.0";
            txtParams["sign_method"] = "md5";
            txtParams["sign"] = TopUtils.SignTopRequest(txtParams, appSecret);

            string body;
            var uploadRequest = request as ITopUploadRequest<T>;
            if (uploadRequest != null)
            {
                body = webUtils.DoPost(serverUrl, txtParams, uploadRequest.GetFileParameters());
            }
            else
            {
                body = webUtils.DoPost(serverUrl, txtParams);
            }
            return new TopJsonParser<T>().Parse(body);
        }
    }
}
