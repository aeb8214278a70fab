using Kingdee.BOS.App.Core.Convertible.BatchRequest;
using Kingdee.BOS.Core.Metadata;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    /// <summary>
    /// 映射基础资料字段
    /// </summary>
    internal interface IMappingBaseDataField : IMappingField
    {
        /// <summary>
        /// 上下文对象
        /// </summary>
        Context Context { set; }
        /// <summary>
        /// 源业务对象
        /// </summary>
        BusinessInfo SourceBusinessInfo { set; }
        /// <summary>
        /// 目标业务对象
        /// </summary>
        BusinessInfo TargetBusinessInfo { set; }
        /// <summary>
        /// 源单数据对象集合
        /// </summary>
        object SourceDataEntities { set; }
        /// <summary>
        /// 源业务组织
        /// </summary>
        object SourceOrgBDId { get; set; }
        /// <summary>
        /// 字段别名对象集合
        /// </summary>
        Dictionary<string, string> DicFieldAlias { get; set; }
        /// <summary>
        /// 批量请求
        /// </summary>
        BatchOrgSeprFieldSetValue batchRequest { set; }
    }
}
