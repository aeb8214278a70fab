/*
 * Operation plug-in for deleting records of a tree-structured form, whose hierarchy is kept as
 * nested-set left and right numbers in a table named after the first entity's table with a
 * _TVRELATION suffix. It registers a validator on the first entry. After the delete transaction it
 * removes each deleted record's subtree from that table and closes the gap in the numbering.
 */
using Kingdee.BOS.App.Core.Validation;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
namespace Kingdee.BOS.App.Core
{

    /// <summary>
    /// 树形表传入处理插件
    /// </summary>
    internal class TreeModelDeletePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 添加检查插件
        /// </summary>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            e.Validators.Add(new CheckCanDeleteTVRelationValidator() { EntityKey = this.BusinessInfo.Entrys[0].Key });

        }
        /// <summary>
        /// 删除TVRelation表格数据
        /// </summary>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            // Every deleted entity is handled in turn by its Id, and each one gets its own batch
            // of statements.
            object[] ids = e.DataEntitys.Select<DynamicObject, object>(p => p["Id"]).ToArray();
            foreach (object id in ids)
            {
                this.DeleteTVRelationTable(id);
            }
        }
        /// <summary>
        /// Null or empty ids are skipped, and nothing runs if the id has no row in the relation
        /// table. Example: a node with FLeft 4 and FRight 9 has width 9-4+1 = 6. Rows inside 4..9
        /// are deleted, then every remaining FLeft above 4 and every FRight above 9 drop by 6, so
        /// ancestors shrink and later nodes shift left.
        /// </summary>
        private void DeleteTVRelationTable(object Id)
        {
            if (Id != null && Id.ToString().Length > 0)
            {
                string TVRelationTableName = this.BusinessInfo.GetEntity(0).TableName + "_TVRELATION";
                string PKFieldName = this.BusinessInfo.GetForm().PkFieldName;
                string ParentFieldName = this.BusinessInfo.GetField("FParentID").FieldName;
                List<string> sqlList = new List<string>();
                string strSql = string.Format(@"select {0},FLeft,FRight From {1} Where {0} = @Id ", PKFieldName, TVRelationTableName);
                var dt = DBUtils.ExecuteDataSet(this.Context, strSql, new SqlParam("@Id", KDDbType.String, Id.ToString())).Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow dr in dt.Rows)
                    {
                        sqlList.Add(string.Format(@"  delete from {0} where FLeft>={1} and FRight<={2}", TVRelationTableName, dr["FLeft"].ToString(), dr["FRight"].ToString()));
                        sqlList.Add(string.Format(@"  update {0} set FLeft=FLeft-({1}-{2}+1) where FLeft>{2}", TVRelationTableName, dr["FRight"].ToString(), dr["FLeft"].ToString()));
                        sqlList.Add(string.Format(@"  update {0} set FRight=FRight-({1}-{2}+1) where FRight>{1}", TVRelationTableName, dr["FRight"].ToString(), dr["FLeft"].ToString()));

                    }
                    DBUtils.ExecuteBatch(Context, sqlList);
                }

            }

        }

    }
}
