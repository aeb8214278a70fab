/*
 * Cancels the publication of records to target organizations inside one transaction and returns a
 * status table for each record and organization pair. Excute builds a session temp table holding
 * one row for each combination of selected record and destination org. It marks the rows that have
 * a matching row in the entity's "_Issue" table, deletes exactly those issue rows, then reads the
 * temp table back. The temp table is dropped before the transaction completes. The transactional
 * override does nothing, so all the work happens in Excute, which reads its inputs from the JSON
 * keys BUSINESSINFO, DESTORGIDS and PKIDS.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.JSON;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Transactions;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.App.Core
{
    internal class CancelIssue : AbstractOprerationService
    {
        public CancelIssue(Kingdee.BOS.Context ctx) : base(ctx)
        {
        }

        protected override void ExecuteOperatinTransaction(Kingdee.BOS.Orm.DataEntity.DynamicObject[] objs)
        {
        }

        /// <summary>
        /// 取消发布
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="json">参数</param>
        /// <returns></returns>
        public DataTable Excute(Kingdee.BOS.Context ctx, JSONObject json)
        {
            DataTable result = new DataTable();
            StringBuilder sb = new StringBuilder();
            StringBuilder sbResult = new StringBuilder();

            BusinessInfo info = (BusinessInfo)json.Get("BUSINESSINFO");
            List<string> ids = (List<string>)json.Get("DESTORGIDS");
            Form form = info.GetForm();
            object[] pkIds = (object[])json.Get("PKIDS");
            // The main table is that of the first entity. The issue table name is built from it by
            // appending "_Issue", and the multilingual table name by appending "_L".
            string tableName = info.Entrys[0].TableName;
            string pkIdString = PkIdsUtil.GetPKIDString(pkIds, form.PkFieldType);
            Kingdee.BOS.Core.ListStrObject listStr = new Kingdee.BOS.Core.ListStrObject(ids);

            using (KDTransactionScope ts = new KDTransactionScope(TransactionScopeOption.Required))
            {
                // Set only when the name field is multilingual; it decides whether the "_L" table
                // is joined so that FName is read in the user's locale.
                bool bIsi18n = false;
                //新建临时表
                sb.Clear();
                using (SessionScope scope = new SessionScope())
                {
                    string tableTmpl = @"( FOrgNumber nvarchar(30),FOrgID int ,FID int ,FNumber nvarchar(30),FName nvarchar(80),FBillNo nvarchar(30),FStatus char(1) ,FOrgName nvarchar(80))";
                    // The temp table is session-scoped, and every later statement must use the
                    // generated name returned here.
                    string issueTmpTable = DBUtils.CreateSessionTemplateTable(ctx, "TM_BAS_ISSUE", tableTmpl);
                    var issueTmpTableStr = issueTmpTable;
                    sb.AppendLine(string.Format("Insert into {0} (FOrgNumber,FOrgID ,FID ,FNumber,FName,FBillNo ,FStatus,FOrgName ) ", issueTmpTableStr));
                    sb.AppendLine("SELECT t2.FNumber FOrgNumber,t2.FOrgID,t1." + form.PkFieldName + " as FID,");

                    #region  临时表
                    if (!Kingdee.BOS.Util.StringUtils.IsEmpty(form.NumberFieldKey))
                    {
                        sb.AppendLine("t1." + form.NumberFieldKey + " as FNumber, ");
                    }
                    else
                    {
                        // When the number, name or bill-number key is missing, an empty literal
                        // takes its place, so the insert's column list stays fixed.
                        sb.AppendLine("'' as FNumber,");
                    }
                    if (!Kingdee.BOS.Util.StringUtils.IsEmpty(form.NameFieldKey))
                    {
                        Field field = info.GetField(form.NameFieldKey);
                        if (field is MultiLangTextField)
                        {
                            bIsi18n = true;
                            sb.AppendLine("t1_L." + form.NameFieldKey + " as FName, ");
                        }
                        else
                        {
                            sb.AppendLine("t1." + form.NameFieldKey + " as FName, ");
                        }
                    }
                    else
                    {
                        sb.AppendLine("'' as FName,");
                    }
                    string billNoKey = IssueUtil.GetBillNoKey(info.GetEntity(0));
                    if (!Kingdee.BOS.Util.StringUtils.IsEmpty(billNoKey))
                    {
                        sb.AppendLine("t1." + billNoKey + " as FBillNo, ");
                    }
                    else
                    {
                        sb.AppendLine("'' as FBillNo,");
                    }
                    sb.AppendLine("1 FStatus,t3.fname as FOrgName ");
                    #endregion
                    sb.AppendLine("FROM " + tableName + " t1");
                    if (bIsi18n)
                    {
                        // This is an inner join, so when the name is multilingual a record with no
                        // row for the user's LCID produces no temp row.
                        sb.AppendLine("join " + tableName + "_L t1_L on t1." + form.PkFieldName + "=t1_L." + form.PkFieldName + " and t1_L.flocaleid=" + ctx.UserLocale.LCID);
                    }
                    // The org join has no condition on t1, so each record is paired with every
                    // destination org: 2 records and 3 orgs give 6 rows, each starting with
                    // FStatus 1.
                    sb.AppendLine("join t_org_organizations t2 on t2. forgid in (" + listStr.ListSetting + ")");
                    // The organization name also comes from the user's locale, and an org without
                    // a row for that locale is left out.
                    sb.AppendLine("join t_org_organizations_L t3 on t2. forgid=t3.forgid and t3.flocaleid=" + ctx.UserLocale.LCID);
                    sb.AppendLine("WHERE t1." + form.PkFieldName + " in (" + pkIdString + ") ");

                    DBUtils.Execute(ctx, sb.ToString());

                    //更新临时表
                    sb.Clear();
                    // FStatus 0 marks a record/org pair that currently has an issue row and will
                    // be cancelled. Pairs left at 1 had nothing to cancel.
                    sb.AppendLine("UPDATE " + issueTmpTable + " SET FStatus=0");
                    sb.AppendLine("FROM " + issueTmpTable + " t1");
                    sb.AppendLine("JOIN " + tableName + "_Issue t2 on t1.FID = t2." + form.PkFieldName + " and t1.FOrgID=t2.FIssueOrgID ");
                    DBUtils.Execute(ctx, sb.ToString());

                    //删除发布表
                    sb.Clear();
                    // Only issue rows matched to FStatus 0 pairs are deleted, so issue rows for
                    // orgs not in DESTORGIDS are untouched.
                    sb.AppendLine("DELETE " + tableName + "_Issue ");
                    sb.AppendLine("FROM " + tableName + "_Issue t1 ");
                    sb.AppendLine("JOIN " + issueTmpTable + " t2 on t2.FID = t1." + form.PkFieldName + " and t2.FOrgID=t1.FIssueOrgID ");
                    sb.AppendLine("WHERE t2.FStatus=0");

                    //生成返回结果字符串SQL
                    sbResult = new StringBuilder();
                    sbResult.AppendLine("SELECT FOrgID,FID,FStatus,FNumber,FName,FBillNO,FOrgName,FOrgNumber FROM " + issueTmpTable);
                    // The delete runs before the result query, but that query reads only the temp
                    // table, so the returned statuses describe the state before deletion.
                    DBUtils.Execute(ctx, sb.ToString());
                    result = DBUtils.ExecuteDataSet(ctx, sbResult.ToString()).Tables[0];

                    // The temp table is dropped before Complete. If any statement throws, Complete
                    // is never reached and the transaction scope rolls back.
                    DBUtils.DropSessionTemplateTable(ctx, issueTmpTable);
                }
                ts.Complete();
            }
            return result;
        }

    }
}
