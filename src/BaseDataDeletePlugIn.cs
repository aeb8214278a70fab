/*
 * Removes base-data allocation records when base data is deleted. Before the operation loads data,
 * it asks for the form's use-organization field. At the end of the operation transaction, it acts
 * only when the form has both a use-organization and a create-organization field key. It then
 * collects the ids of the deleted entities and removes duplicates. Finally it deletes the matching
 * rows from the allocation entry table, filtered by the form id, in one SQL statement.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Enums;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 基础资料删除 PlugIn
    /// </summary>
    public class BaseDataDeletePlugIn : AbstractOperationServicePlugIn
    {
        // 删除基础资料时需要删除其分配记录
        // 以下通过SQL删除分配记录的方式比较高效
        private const string _delBaseDataAllocateInfoSql = "DELETE FROM T_ORG_BASEDATAALLOCATEENTRY WHERE EXISTS ({0} WHERE B.FID=T_ORG_BASEDATAALLOCATEENTRY.FDESTID) and FFORMID = @FFORMID";
        //  业务对象必须包含使用组织字段
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            // The use-organization field is added to the loaded field keys so it is available on
            // the entities during the operation.
            e.FieldKeys.Add(BusinessInfo.GetForm().UseOrgFieldKey);

            base.OnPreparePropertys(e);
        }
        // 在结束操作事务时删除分配记录
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            // Forms lacking either organization field key skip the cleanup entirely.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(base.BusinessInfo.GetForm().UseOrgFieldKey)
                && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(base.BusinessInfo.GetForm().CreateOrgFieldKey))
            {
                // 以下获取每一条被删除的记录的ID 
                List<string> idlst = new List<string>();
                foreach (DynamicObject item in e.DataEntitys)
                {
                    idlst.Add(item["Id"].ToString());
                }
                if (idlst.Count > 0)
                {
                    // Duplicate ids are dropped first, so deleting two entities with the same id
                    // sends that id once.
                    ClearAllocateTable(idlst.Distinct().ToArray(), GetAllocateTableName());
                }
            }

            base.EndOperationTransaction(e);
        }
        /// <summary>
        /// 清除基础资料的分配信息
        /// </summary>
        /// <param name="destIds">基础资料ID数组</param>
        /// <param name="tableName">分配表名</param>
        private void ClearAllocateTable(string[] destIds, string tableName)
        {
            List<SqlParam> listParam = new List<SqlParam>();
            // The ids travel as a single table-valued parameter rather than one parameter each,
            // and the cardinality hint in the subquery is built from the same id count.
            listParam.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, destIds));
            listParam.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, BusinessInfo.GetForm().Id));
            string condition = StringUtils.GetSqlWithCardinality(destIds.Length, "@IDS", 2, false);
            // The generated subquery replaces {0} in the statement, so only allocation rows whose
            // destination id matches one of the ids and whose form id equals this form's are
            // deleted.
            DBUtils.Execute(Context, string.Format(_delBaseDataAllocateInfoSql, condition), listParam);
        }
        /// <summary>
        /// 运行时：获取基础资料的分配表名称
        /// </summary>
        private string GetAllocateTableName()
        {
            // 系统资料的分配表 T_ORG_BASEDATAALLOCATEENTRY
            return "T_ORG_BASEDATAALLOCATEENTRY";
        }
    }
}
