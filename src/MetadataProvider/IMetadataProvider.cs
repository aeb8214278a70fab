using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.App.Core.MetadataProvider
{
    /// <summary>
    /// 元数据供应器
    /// </summary>
    public interface IMetadataProvider
    {
        /// <summary>
        /// 获取元数据的版本号
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="fromId">表单ID</param>
        /// <returns>返回元数据的版本号</returns>
        string GetFormMetaDataVerion(Context ctx, string fromId);

        /// <summary>
        /// 根据表单标识获取元数据信息
        /// </summary>
        /// <param name="ctx">Context</param>
        /// <param name="id">表单对象标识</param>
        /// <param name="bGetBaseObject">是否获取业务对象内存中的副本，默认为false。
        /// 当bGetBaseObject=true时，注意: 1.该对象是内存中的副本，修改该对象不会对原有数据产生影响;2.因为此值为业务对象中的副本，避免任何对此对象的直接修改, 否则会影响之后的调用该业务对象的相关方法。
        /// 使用场景:更新元数据时为了及时看到更新结果;</param>
        /// <returns>元数据信息</returns>
        AbstractBusinessMetadata GetFormMetadata(Context ctx, string id, bool bGetBaseObject = false);

        /// <summary>
        /// 更新元数据表中的一些列
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="fm">更新后的元数据</param>
        void UpdateFormMetadataTable(Context ctx, FormMetadata fm);

        /// <summary>
        /// 获取操作日志ObjectTypeID
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="formId">表单ID</param>
        /// <returns>ObjectTypeID</returns>
        string GetLogObjectTypeId(Context ctx, string formId);

        /// <summary>
        /// 获取过滤方案ObjectTypeID
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="formId">表单ID</param>
        /// <returns>ObjectTypeID</returns>
        string GetFilterSchemaObjectTypeId(Context ctx, string formId);

        /// <summary>
        /// 获取被克隆表单的继承层次树根表单ID
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="id">表单ID</param>
        /// <returns>继承层次树根表单ID</returns>
        string GetBaseFormId(Context ctx, string id);

    }
}
