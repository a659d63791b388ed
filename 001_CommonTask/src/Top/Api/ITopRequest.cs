/*
 * Describes a TOP API request whose response type is T: API name, target app key, query and header
 * parameters, batch session and order, and validation; ITopUploadRequest adds file parameters
 * keyed by name.
 */
using CommonTask.Util;
using System.Collections.Generic;

namespace Top.Api
{
    /// <summary>
    /// Because T is covariant, a request for a derived response type can be used where a request
    /// for a base response type is expected.
    /// </summary>
    public interface ITopRequest<out T> where T : TopResponse
    {
        string GetApiName();
        string GetTargetAppKey();
        IDictionary<string, string> GetParameters();
        IDictionary<string, string> GetHeaderParameters();
        string GetBatchApiSession();
        void SetBatchApiSession(string session);
        int GetBatchApiOrder();
        void SetBatchApiOrder(int order);
        void Validate();
    }

    public interface ITopUploadRequest<T> : ITopRequest<T> where T : TopResponse
    {

        IDictionary<string, FileItem> GetFileParameters();
    }
}
