/*
 * Issues base data records to a list of organizations and returns one row per record and
 * organization telling whether it was newly issued. Excute builds a session temp table holding
 * every pairing of the requested primary keys with the destination organizations, marks pairs
 * already present in the entity's _Issue table, inserts the remaining pairs there, then reads the
 * whole temp table back, all within one transaction. PkIdsUtil turns the key array into an SQL IN
 * list according to the form's key type, and IssueUtil finds the bill number column by field
 * element type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Operation;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 基础资料下放分配
    /// </summary>
    public class Issue : AbstractOprerationService
    {
        public Issue(Context ctx) : base(ctx)
        {

        }

        /// <summary>
        /// Does nothing; the work of this service happens in Excute.
        /// </summary>
        protected override void ExecuteOperatinTransaction(Kingdee.BOS.Orm.DataEntity.DynamicObject[] objs)
        {
        }

        /// <summary>
        /// 使用基础资料下放。
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="json"></param>
        public DataTable Excute(Context ctx, JSONObject json)
        {
            #region 参数解析

            DataTable dtResult = new DataTable();
            StringBuilder strBuilder = new StringBuilder();

            StringBuilder selectStr = new StringBuilder();

            BusinessInfo businessInfo = (BusinessInfo)json.Get("BUSINESSINFO");      //表单对象的BusinessInfo
            List<string> issueOrgIds = (List<string>)json.Get("DESTORGIDS");  //目标组织Id
            Form form = businessInfo.GetForm();
            object[] pkIds = (object[])json.Get("PKIDS");       //交换数据的Id列表
            // Only the first entity's table is read, and its name is also the stem of the _L and
            // _Issue tables used below.
            string tableName = businessInfo.Entrys[0].TableName;
            string items = PkIdsUtil.GetPKIDString(pkIds, form.PkFieldType);

            // Each id is round-tripped through Int64, so a non-numeric id throws and a padded one
            // such as "007" becomes "7" before it reaches the IN list.
            if (issueOrgIds != null)
            {
                issueOrgIds = issueOrgIds.Select(id => Convert.ToInt64(id).ToString()).ToList();
            }
            ListStrObject listObject = new ListStrObject(issueOrgIds);
            #endregion



            using (var work = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                bool isMutliLang = false;
                strBuilder.Clear();

                using (SessionScope scope = new SessionScope())
                {
                    string issueOrgSessionName = String.Empty;
                    //创建临时贺处理的组织表
                    string createIssueOrgTableSql = @"( FOrgNumber nvarchar(30),FOrgID int ,FID int ,FNumber nvarchar(30),FName nvarchar(80),FBillNo nvarchar(30),FStatus char(1) ,FOrgName nvarchar(80))";
                    // The session table lives only for this scope and is dropped after the result
                    // has been read.
                    issueOrgSessionName = DBUtils.CreateSessionTemplateTable(ctx, "TM_BAS_ISSUE", createIssueOrgTableSql);

                    // Joins every key with every listed organization, so 2 keys and 3
                    // organizations give 6 rows, all starting with FStatus 1. The inner joins drop
                    // an organization with no name row for the user's locale and, for a
                    // multi-language name field, a record with no _L row for that locale.
                    strBuilder.AppendLine($@"Insert into {issueOrgSessionName} (FOrgNumber,FOrgID ,FID ,FNumber,FName,FBillNo ,FStatus,FOrgName ) ");
                    strBuilder.AppendLine($"SELECT t2.FNumber FOrgNumber,t2.FOrgID,t1.{form.PkFieldName} as FID,");

                    // Missing number, name or bill number fields are filled with empty literals so
                    // the column list keeps its shape.
                    if (!StringUtils.IsEmpty(form.NumberFieldKey))
                    {
                        strBuilder.AppendLine($"t1.{form.NumberFieldKey} as FNumber, ");
                    }
                    else
                    {
                        strBuilder.AppendLine($"'' as FNumber,");
                    }
                    if (!StringUtils.IsEmpty(form.NameFieldKey))
                    {
                        Field field = businessInfo.GetField(form.NameFieldKey);
                        if (field is MultiLangTextField)
                        {
                            isMutliLang = true;
                            strBuilder.AppendLine($"t1_L.{form.NameFieldKey} as FName, ");
                        }
                        else
                        {
                            strBuilder.AppendLine($"t1.{form.NameFieldKey} as FName, ");
                        }
                    }
                    else
                    {
                        strBuilder.AppendLine($"'' as FName,");
                    }
                    string billNoKey = IssueUtil.GetBillNoKey(businessInfo.GetEntity(0));
                    if (!StringUtils.IsEmpty(billNoKey))
                    {
                        strBuilder.AppendLine($"t1.{billNoKey} as FBillNo, ");
                    }
                    else
                    {
                        strBuilder.AppendLine($"'' as FBillNo,");
                    }
                    strBuilder.AppendLine($"1 FStatus,t3.fname as FOrgName ");
                    strBuilder.AppendLine($"FROM {tableName} t1");
                    if (isMutliLang)
                    {
                        strBuilder.AppendLine($"join {tableName}_L t1_L on t1.{form.PkFieldName}=t1_L.{form.PkFieldName} and t1_L.flocaleid={ctx.UserLocale.LCID}");
                    }
                    strBuilder.AppendLine($"join t_org_organizations t2 on t2. forgid in ({listObject.ListSetting})");
                    strBuilder.AppendLine($"join t_org_organizations_L t3 on t2. forgid=t3.forgid and t3.flocaleid={ctx.UserLocale.LCID}");

                    strBuilder.AppendLine($"WHERE t1.{form.PkFieldName} in ({items}) ");

                    DBUtils.Execute(ctx, strBuilder.ToString());
                    strBuilder.Clear();

                    // Pairs already in the _Issue table for the same key and organization are set
                    // to 0, so they are not inserted again but still appear in the result.
                    strBuilder.AppendLine($"UPDATE {issueOrgSessionName} SET FStatus=0");
                    strBuilder.AppendLine($"FROM {issueOrgSessionName} t1");
                    strBuilder.AppendLine($"JOIN {tableName}_Issue t2 on t1.FID = t2.{form.PkFieldName} and t1.FOrgID=t2.FIssueOrgID ");
                    DBUtils.Execute(ctx, strBuilder.ToString());
                    strBuilder.Clear();

                    // Each new _Issue row gets a fresh NewID() key, the current user as issuer and
                    // the database server time.
                    strBuilder.AppendLine($"INSERT INTO {tableName}_Issue (FIssuePKID,{form.PkFieldName},FIssueOrgID,FIssueMan,FIssueDate)");
                    strBuilder.AppendLine($"SELECT NewID(),FID,FOrgID,{ctx.UserId.ToString()},getdate() FROM {issueOrgSessionName} WHERE FStatus = 1");

                    selectStr.AppendLine($"SELECT FOrgID,FID,FStatus,FNumber,FName,FBillNO,FOrgName,FOrgNumber FROM {issueOrgSessionName}");

                    DBUtils.Execute(ctx, strBuilder.ToString());


                    // Reads all pairs, with FStatus 1 for those inserted just now and 0 for those
                    // already issued, before the table is dropped.
                    dtResult = DBUtils.ExecuteDataSet(ctx, selectStr.ToString()).Tables[0];

                    DBUtils.DropSessionTemplateTable(ctx,issueOrgSessionName);
                }
                work.Complete();
            }

            return dtResult;
        }
    }

    internal class PkIdsUtil
    {
        /// <summary>
        /// 通过object返回
        /// </summary>
        /// <returns></returns>
        internal static string GetPKIDString(object[] pkIds,EnumPkFieldType pkFieldType)
        {
            // VARCHAR keys become quoted literals and every other key type becomes a list of Int64
            // values, both comma-separated with no spaces.
            string pkIdString = "";
            switch (pkFieldType)
            {
                case EnumPkFieldType.VARCHAR:
                    {
                        foreach (var pkId in pkIds)
                        {
                            // Doubling each single quote keeps an id inside its literal; for
                            // example, ab'c becomes 'ab''c'.
                            string safeStr = Convert.ToString(pkId).Replace("'", "''");
                            if (pkIdString == "")
                            {
                                pkIdString = $"'{safeStr}'";
                            }
                            else
                            {
                                pkIdString = $"{pkIdString},'{safeStr}'";
                            }
                        }
                        break;
                    }
                default:
                    {
                        // Example: {5, "12"} gives 5,12; a non-numeric string throws.
                        pkIdString = string.Join(",", pkIds.Select(id => Convert.ToInt64(id).ToString()));
                        break;
                    }
            }
            return pkIdString;
        }
    }
    internal static class IssueUtil
    {
        private const int BillNoElementType = 12;

        /// <summary>
        /// Returns the column name of the entity's field whose ElementType equals
        /// BillNoElementType; with several matches the last one wins, and with none the result is
        /// empty.
        /// </summary>
        public static string GetBillNoKey(Entity entity)
        {
            string billNoKey = "";
            foreach (Field field in entity.Fields)
            {
                if (field.ElementType == BillNoElementType)
                {
                    billNoKey = field.FieldName;
                }
            }
            return billNoKey;
        }
    }
}
