using System;
using System.Collections.Generic;

namespace Top.Api.Parser
{
    /// <summary>
    /// Converts a value read by a reader into the given type.
    /// </summary>
    public delegate object DTopConvert(ITopReader reader, System.Type type);

    /// <summary>
    /// TOP的Response解析接口
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface ITopParser<T>
    {
        /// <summary>
        /// 解析响应文本成领域对象
        /// </summary>
        /// <param name="body"> 响应文本</param>
        /// <returns>领域对象</returns>
        T Parse(String body);

        /// <summary>
        /// 解析响应文本成领域对象
        /// </summary>
        /// <param name="body">响应文本</param>
        /// <param name="type">领域对象类型</param>
        /// <returns>领域对象</returns>
        T Parse(String body, System.Type type);
    }

    /// <summary>
    /// Reads fields from a parsed response. Nested objects and lists are built through the supplied
    /// convert callback.
    /// </summary>
    public interface ITopReader
    {
        bool HasReturnField(object name);

        object GetPrimitiveObject(object name);
        object GetReferenceObject(object name, System.Type type, DTopConvert convert);
        System.Collections.IList GetListObjects(String listName, String itemName, System.Type type, DTopConvert convert);
    }
}
