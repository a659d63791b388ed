using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Top.Api.Parser
{
    /// <summary>
    /// Reads a JSON answer: the root holds one *_response or error_response object. A list is
    /// written wrapped, {"picture_categories":{"picture_category":[...]}}, and is unwrapped to the
    /// array before mapping.
    /// </summary>
    public class TopJsonParser<T> : ITopParser<T> where T : TopResponse
    {
        public T Parse(string body)
        {
            return Parse(body, typeof(T));
        }

        public T Parse(string body, Type type)
        {
            T rsp = null;
            var root = JObject.Parse(body);
            var content = root.Properties().FirstOrDefault()?.Value as JObject;
            if (content != null)
            {
                foreach (var p in content.Properties().ToList())
                {
                    var wrapper = p.Value as JObject;
                    if (wrapper != null && wrapper.Count == 1 && wrapper.Properties().First().Value is JArray)
                    {
                        p.Value = wrapper.Properties().First().Value;
                    }
                }
                rsp = (T)content.ToObject(type);
            }
            if (rsp == null)
            {
                rsp = (T)Activator.CreateInstance(type);
            }
            rsp.Body = body;
            return rsp;
        }
    }
}
