using System.Collections.Generic;

using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
namespace Kingdee.BOS.App.Core.InputOutput
{
    // NumberAndIDMap实例集合
    internal class BuildIdAndNumMapWrapper
    {
        // 映射NumberAndIDMap实例集合
        public List<NumberAndIDMap> NumAndIDMapList { get; set; }

        // 单据的元数据
        public BusinessInfo Info { get; set; }

        // [主数据] ———单据体中、或者子分录基础资料字段集合（key为基础资料class,value为对应的列名）
        public Dictionary<Entity, List<string>> BaseDataDic { get; set; }

        // 主业务组织ID
        public long? MainOrgValue { get; set; }

    }
}
