/*
 * Tree node that pairs a data row with its parent and child nodes, plus the key values linking
 * parent and child entries; ChildRows starts as null.
 */
using System.Collections.Generic;

using System.Data;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Data;


namespace Kingdee.BOS.App.Core.InputOutput
{
    public class RelateRowData
    {
        // 组织数据记录
        public DataRow Row { get; set; }
        // 子集
        public List<RelateRowData> ChildRows { get; set; }
        // 父Key(与子表数据相关联的字段)
        public string ParentKey { get; set; }
        // 当前Key(当前分录的ID主键)
        public string EntryKey { get; set; }

        // 父节点对象
        public RelateRowData Parent { get; set; }
    }

}
