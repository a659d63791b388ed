using System.Collections.Generic;

namespace Top.Api
{
    /// <summary>
    /// 请求基类，子类给出API名称和应用参数
    /// </summary>
    public abstract class BaseTopRequest<T> : ITopRequest<T> where T : TopResponse
    {
        private string batchApiSession;
        private int batchApiOrder;
        private readonly IDictionary<string, string> headerParams = new Dictionary<string, string>();

        public abstract string GetApiName();

        public abstract IDictionary<string, string> GetParameters();

        public virtual string GetTargetAppKey()
        {
            return null;
        }

        public IDictionary<string, string> GetHeaderParameters()
        {
            return headerParams;
        }

        public string GetBatchApiSession()
        {
            return batchApiSession;
        }

        public void SetBatchApiSession(string session)
        {
            batchApiSession = session;
        }

        public int GetBatchApiOrder()
        {
            return batchApiOrder;
        }

        public void SetBatchApiOrder(int order)
        {
            batchApiOrder = order;
        }

        public virtual void Validate()
        {
        }

        protected static string Format(long? value)
        {
            return value?.ToString();
        }
    }
}
