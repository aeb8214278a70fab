/*
 * Keeps developer report definitions and their localized names in t_BOS_DevReport tables, mirrors
 * each saved or deleted report into permission-object rows, and builds the bill data sets that
 * report templates bind to. Saving upserts report and name rows and then calls
 * CreatePermissionObject, while deleting removes both kinds of rows inside one transaction. For
 * bill data, GetBillDataCommon resolves the primary keys and then calls Do_Entity on the head
 * entity and each top-level entry; Do_Entity recurses into subentries and referenced base data
 * through Do_BaseData and links every table to its parent with a DataRelation in one DataSet.
 * ParseSelectKey registers select keys, captions and replacement expressions in dictionaries that
 * ToSqlQueryString later uses to rewrite the SELECT clause. GetBillDataCommon stores the report's
 * binding columns in an instance field that IsBindingField reads, so that state is shared by every
 * call on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.WNReport;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.SQL;
using Kingdee.BOS.SQL.Exception;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.FileServer.Core;
using Kingdee.BOS.FileServer.Core.Object;
using Kingdee.BOS.FileServer.Core.Proxys;
using System.Net;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core.Report
{
    /// <summary>
    /// 报表服务
    /// </summary>
    public class DevReportService : AbstractDevReportService, IDevReportService
    {
        /// <summary>
        /// Element type code for text-block fields; Do_Entity and Do_BaseData drop fields of this
        /// type before choosing columns.
        /// </summary>
        private const int TextBlockFieldElementType = 76;
        /// <summary>
        /// Element type code that ParseSelectKey checks to spot flex-group fields, whose display
        /// properties are joined into one text column.
        /// </summary>
        private const int RelatedFlexGroupFieldElementType = 60523;
        /// <summary>
        /// EntityType value for entities that are never queried as entries or subentries.
        /// </summary>
        private const int PreEntryEntityType = 2;

        /// <summary>
        /// Only rows whose FREPORTTYPE text is "2" or "4" are handled. For each one it builds an
        /// upsert of the permission object, one upsert per locale found in FNAME, and three guarded
        /// entry inserts, each with a fixed permission item id. Everything runs in one batched call
        /// at the end. A DataSet without a t_BOS_DevReport table returns at once and writes
        /// nothing.
        /// </summary>
        public void CreatePermissionObject(Context ctx,DataSet ds)
        {
            DataTable dt = ds.Tables["t_BOS_DevReport"];
            
            if(dt==null)
            {
                return;
            }
            List<string> lstSql = new List<string>();
            // Placeholders: {0} report id, {1} object number, {2} subsystem id. An existing object
            // only has its subsystem updated, so the "WNReport" number and the forbid and preset
            // flags are set only when the row is first inserted.
            string updatesql = "IF EXISTS(SELECT 1 FROM T_SEC_PERMISSIONOBJECT WHERE FITEMID='{0}') UPDATE T_SEC_PERMISSIONOBJECT SET FSUBSYSTEMID='{2}' WHERE FITEMID='{0}' ELSE " +
                " INSERT INTO T_SEC_PERMISSIONOBJECT(FITEMID,FFORBIDSTATUS,FNUMBER,FSUBSYSTEMID,FISSYSPRESET) VALUES ('{0}','A','{1}','{2}','0'); ";
            // Placeholders: {0} report id, {1} locale id (unquoted integer), {2} name, {3} new
            // FPKID. {3} is used only in the INSERT branch, so an existing localized row keeps its
            // key and only its name changes.
            string updatesqlLz = " IF EXISTS(SELECT 1 FROM T_SEC_PERMISSIONOBJECT_L WHERE FITEMID='{0}' AND FLOCALEID={1}) UPDATE T_SEC_PERMISSIONOBJECT_L SET FNAME='{2}' WHERE FITEMID='{0}' AND FLOCALEID={1} " +
                " ELSE " +
                " INSERT INTO T_SEC_PERMISSIONOBJECT_L(FPKID,FITEMID,FLOCALEID,FNAME) VALUES ('{3}','{0}','{1}','{2}') ;";
            // The entry is inserted only when the same report and permission item pair is missing,
            // so saving the same report again adds no duplicate entries. {1} is a fresh entry id.
            string updatesqlEntry = " IF NOT EXISTS(SELECT 1 FROM T_SEC_PERMISSIONOBJECTENTRY WHERE FITEMID='{0}' AND FPERMISSIONITEMID='{2}') INSERT INTO T_SEC_PERMISSIONOBJECTENTRY(FITEMID,FENTRYID,FPERMISSIONITEMID) VALUES ('{0}','{1}','{2}');";
            
            foreach (DataRow dr in dt.Rows)
            {
                // The column value is compared as text, so a numeric 2 and the string "2" both
                // pass.
                if(dr["FREPORTTYPE"].ToString() != "2" && dr["FREPORTTYPE"].ToString() != "4")
                {
                    continue;
                }

                // These statements are built with string.Format rather than parameters, so every
                // text value passes through EscapeSqlText, which doubles single quotes. For
                // example, a subsystem id a'b goes into the SQL as 'a''b'.
                lstSql.Add(string.Format(updatesql, EscapeSqlText(dr["FREPORTID"].ToString()), "WNReport", EscapeSqlText(dr["FSUBSYSTEMID"].ToString())));

                // FNAME holds every locale's name packed in one string. An empty FNAME gives an
                // empty LocaleValue, so no localized rows are written for that report.
                LocaleValue localeValue = ParseLocaleValue(dr["FNAME"].ToString());

                foreach (var v in localeValue)
                {
                    // v.Key is the integer locale id and goes into the SQL unquoted. Only the name
                    // text is escaped.
                    lstSql.Add(string.Format(updatesqlLz,
                        EscapeSqlText(dr["FREPORTID"].ToString()),
                        v.Key,
                        EscapeSqlText(v.Value),
                        Kingdee.BOS.Util.SequentialGuid.NewGuid().ToString().Replace("-", "")));
                }
                // Each report is linked to the same three fixed permission item ids. Each
                // statement gets its own sequential GUID with the dashes removed (32 hex
                // characters) as the entry id.
                lstSql.Add(string.Format(updatesqlEntry, EscapeSqlText(dr["FREPORTID"].ToString()), Kingdee.BOS.Util.SequentialGuid.NewGuid().ToString().Replace("-", ""), "6e44119a58cb4a8e86f6c385e14a17ad"));
                lstSql.Add(string.Format(updatesqlEntry, EscapeSqlText(dr["FREPORTID"].ToString()), Kingdee.BOS.Util.SequentialGuid.NewGuid().ToString().Replace("-", ""), "8dfa91ae26774d7ea46b29e29ecb3044"));
                lstSql.Add(string.Format(updatesqlEntry, EscapeSqlText(dr["FREPORTID"].ToString()), Kingdee.BOS.Util.SequentialGuid.NewGuid().ToString().Replace("-", ""), "1ce1e2c39990476d900a34b07d664343"));
            }

            // Statements are sent in groups of 100. For example, 30 qualifying reports with two
            // locales each make 30 × (1 + 2 + 3) = 180 statements, sent as two batches.
            DBUtils.ExecuteBatch(ctx, lstSql, 100);
        }


        /// <summary>
        /// Removes the permission object, its localized rows and its entry rows for one report id,
        /// using an AnsiString parameter instead of inlined text. DeleteReport calls it inside its
        /// transaction scope, so these deletes commit or roll back together with the report rows.
        /// </summary>
        public void DeletePermissionObject(Context ctx,string reportID)
        {
            List<SqlObject> lstSql = new List<SqlObject>();
            var sql = new SqlObject("DELETE T_SEC_PERMISSIONOBJECT WHERE  FITEMID=@FITEMID;", new List<SqlParam>());
            sql.Param.Add(new SqlParam("@FITEMID", KDDbType.AnsiString, reportID));
            lstSql.Add(sql);
            sql = new SqlObject("DELETE T_SEC_PERMISSIONOBJECT_L WHERE  FITEMID=@FITEMID;", new List<SqlParam>());
            sql.Param.Add(new SqlParam("@FITEMID", KDDbType.AnsiString, reportID));
            lstSql.Add(sql);
            sql = new SqlObject("DELETE T_SEC_PERMISSIONOBJECTENTRY WHERE  FITEMID=@FITEMID;", new List<SqlParam>());
            sql.Param.Add(new SqlParam("@FITEMID", KDDbType.AnsiString, reportID));
            lstSql.Add(sql);
            DBUtils.ExecuteBatch(ctx, lstSql);
        }



        /// <summary>
        /// Returns every report column plus the name in the caller's locale. Because of the LEFT
        /// JOIN, FNAME is DBNull when no translation exists for that locale. An unknown id gives a
        /// table with no rows, not an empty DataSet.
        /// </summary>
        public DataSet GetReportDetail(Context ctx, string reportID)
        {
            List<SqlParam> parameters = new List<SqlParam>();
            string strSql = "SELECT r1.*,l1.FNAME FROM t_BOS_DevReport r1 LEFT JOIN t_BOS_DevReport_l l1 ON r1.FReportID=l1.FReportID AND l1.FLocaleId=@FLocaleId WHERE r1.FReportID=@FReportID";
            parameters.Add(new SqlParam("@FLocaleId", System.Data.DbType.Int32, ctx.UserLocale.LCID));
            parameters.Add(new SqlParam("@FReportID", System.Data.DbType.AnsiString, reportID));
            DataSet ds = Kingdee.BOS.App.Data.DBUtils.ExecuteDataSet(ctx, strSql, parameters);
            // The table is renamed to t_BOS_DevReport because SaveReport and
            // CreatePermissionObject look it up by that name when this DataSet is sent back.
            ds.Tables[0].TableName = "t_BOS_DevReport";
            return ds;
        }

        /// <summary>
        /// Same as the overload above, but the locale comes from the argument instead of the user
        /// context, and it also returns FPKID of the matching localized row (DBNull when there is
        /// none).
        /// </summary>
        public DataSet GetReportDetail(Context ctx, string reportID, int LCID)
        {
            List<SqlParam> parameters = new List<SqlParam>();
            string strSql = "SELECT r1.*,l1.FNAME, l1.FPKID FROM t_BOS_DevReport r1 LEFT JOIN t_BOS_DevReport_l l1 ON r1.FReportID=l1.FReportID AND l1.FLocaleId=@FLocaleId WHERE r1.FReportID=@FReportID";
            parameters.Add(new SqlParam("@FLocaleId", System.Data.DbType.Int32, LCID));
            parameters.Add(new SqlParam("@FReportID", System.Data.DbType.AnsiString, reportID));
            DataSet ds = Kingdee.BOS.App.Data.DBUtils.ExecuteDataSet(ctx, strSql, parameters);
            ds.Tables[0].TableName = "t_BOS_DevReport";
            return ds;
        }



        /// <summary>
        /// Lists the reports of the given subsystems, with names in the user's locale, using one of
        /// three type filters. All applies no type condition. SalReport_Mutil widens to a fixed set
        /// of types. Any other type must match exactly. The subsystem ids are inlined as an escaped
        /// quoted list. An empty array gives IN (''), and a null array throws from Select.
        /// </summary>
        public DataSet GetReports(Context ctx, string[] SubSystemIDs, BOSEnums.Enu_DevReportType ReporType)
        {
            List<SqlParam> parameters = new List<SqlParam>();
            string strSql = string.Empty;

            if (ReporType == BOSEnums.Enu_DevReportType.All)
            {
                // With ids "A" and "B'C" the condition becomes FSUBSYSTEMID in ('A','B''C').
                strSql = string.Format("SELECT r1.*,l1.FNAME FROM t_BOS_DevReport r1 LEFT JOIN t_BOS_DevReport_l l1 ON r1.FReportID=l1.FReportID AND l1.FLocaleId=@FLocaleId WHERE r1.FSUBSYSTEMID in ('{0}')", string.Join("','", SubSystemIDs.Select(EscapeSqlText)));
                parameters.Add(new SqlParam("@FLocaleId", System.Data.DbType.Int32, ctx.UserLocale.LCID));
            }
            else if (ReporType != BOSEnums.Enu_DevReportType.SalReport_Mutil)
            {
                strSql = string.Format("SELECT r1.*,l1.FNAME FROM t_BOS_DevReport r1 LEFT JOIN t_BOS_DevReport_l l1 ON r1.FReportID=l1.FReportID AND l1.FLocaleId=@FLocaleId WHERE r1.FREPORTTYPE=@FREPORTTYPE and r1.FSUBSYSTEMID in ('{0}')", string.Join("','", SubSystemIDs.Select(EscapeSqlText)));
                parameters.Add(new SqlParam("@FLocaleId", System.Data.DbType.Int32, ctx.UserLocale.LCID));
                // The enum's integer value is compared with FREPORTTYPE as an Int32 parameter.
                parameters.Add(new SqlParam("@FREPORTTYPE", System.Data.DbType.Int32, (int)ReporType));
            }
            else
            {
                // The list is the enum's own integer followed by 5, 7 and 8. For an enum value n
                // this builds "n,5,7,8", which is inlined into the IN clause.
                string type = (int)ReporType + "," + 5 + "," + 7 + "," + 8;
                strSql = string.Format("SELECT r1.*,l1.FNAME FROM t_BOS_DevReport r1 LEFT JOIN t_BOS_DevReport_l l1 ON r1.FReportID=l1.FReportID AND l1.FLocaleId=@FLocaleId WHERE r1.FREPORTTYPE in ({1}) and r1.FSUBSYSTEMID in ('{0}')", string.Join("','", SubSystemIDs.Select(EscapeSqlText)), type);
                parameters.Add(new SqlParam("@FLocaleId", System.Data.DbType.Int32, ctx.UserLocale.LCID));
            }

            DataSet ds = Kingdee.BOS.App.Data.DBUtils.ExecuteDataSet(ctx, strSql, parameters);
            ds.Tables[0].TableName = "t_BOS_DevReport";

            return ds;
        }

        /// <summary>
        /// Applies the data rules of the current user to the GetReports result. It loads the
        /// data-rule filter for the BOS_DevReport form under one fixed permission item. If the user
        /// has no rule, the full list is returned. Otherwise it reads the ids of the matching
        /// WN_Report object types and removes every report row whose FREPORTID is not among them.
        /// </summary>
        public DataSet GetReportsWithDataRule(Context ctx, string[] subSystemIDs, BOSEnums.Enu_DevReportType ReporType)
        {
            var ds = this.GetReports(ctx, subSystemIDs, ReporType);
          
            FormMetadata formMetadata = (FormMetadata)new MetaDataService().Load(ctx, "BOS_DevReport", true);
            DataRuleFilterParamenter parms = new DataRuleFilterParamenter(
                formMetadata.BusinessInfo.GetForm().Id, 
                DataRuleFilterVersion.V1) {
                    PermissionItemId = "6e44119a58cb4a8e86f6c385e14a17ad",
                    BusinessInfo = formMetadata.BusinessInfo,
                    IsLookUp = false,
                    IsSupportSqlParam = false,
                    CustomParams = null
            };
            var permissionSvr = ServiceFactory.GetPermissionService(ctx);
            var perm_filter_obj = permissionSvr.LoadDataRuleFilter(ctx, parms);
            // No rule, or a blank rule text, means no restriction, and the unfiltered DataSet is
            // returned.
            if (perm_filter_obj == null || perm_filter_obj.FilterString.IsNullOrEmptyOrWhiteSpace())
            {
                return ds;
            }

            // The model type is inlined as an integer so that only object types of the report
            // model are matched.
            string filter = string.Format(" FModelTypeId = {0}", (int)ModelType.WN_Report);
            // The subsystem condition is added only when ids were given. GetReports has already
            // restricted the rows, so this only narrows the object-type query.
            if (subSystemIDs!=null && subSystemIDs.Length>0)
            {
                filter = StringUtils.JoinFilterString(filter, string.Format(" FSubSystemId IN('{0}')", string.Join("','", subSystemIDs.Select(EscapeSqlText))), "AND");
            }
            filter = StringUtils.JoinFilterString(filter, perm_filter_obj.FilterString, "AND");

            List<SelectorItemInfo> slt = SelectorItemInfo.CreateItems("FID");

            // Only FID is selected. Each value is turned into a string so it can be compared with
            // the FREPORTID text of the report rows.
            DynamicObject[] objs = new BusinessDataReader(ctx).Load("BOS_ObjectType", slt,  OQLFilter.CreateHeadEntityFilter(filter));
            HashSet<string> objIds = new HashSet<string>();
            foreach (DynamicObject objItem in objs)
            {
                objIds.Add(ObjectUtils.Object2String(objItem[0]));
            }
            if (ds.Tables.Count>0)
            {
                int count = ds.Tables[0].Rows.Count;
                // Rows are walked from the last index down to 0, so RemoveAt never shifts a row
                // that is still to be visited.
                for (int i = count - 1; i >= 0; i--)
                {
                    string formID = ObjectUtils.Object2String(ds.Tables[0].Rows[i]["FREPORTID"]);
                    if (!objIds.Contains(formID))
                    {
                        ds.Tables[0].Rows.RemoveAt(i);
                    }
                }
            }


            return ds;
        }

        /// <summary>
        /// Upserts every row of the t_BOS_DevReport table and each of its localized names, then
        /// creates or updates the permission objects for the same DataSet. It returns true once
        /// statements were executed, and false when the table is missing or has no rows.
        /// </summary>
        public bool SaveReport(Context ctx, DataSet ds)
        {
            DataTable dt = ds.Tables["t_BOS_DevReport"];
            if (dt != null)
            {
                // Placeholders {0}–{5} fill the UPDATE, {6} its WHERE, and {7}–{13} the INSERT.
                // The UPDATE stamps FMODIFYTIME and keeps the creator fields. The INSERT records
                // ctx.UserId and the current time as creator. FUSERDEFINE and FREPORTTYPE go into
                // the SQL unquoted, as bare literals.
                string reportSql = "IF EXISTS(SELECT 1 FROM t_BOS_DevReport WHERE FREPORTID='{0}') " +
                    "    UPDATE t_BOS_DevReport SET FBILLFORMID='{1}',FSUBSYSTEMID='{2}',FUSERDEFINE={3}, " +
                    "FMODIFYTIME=getdate(),FREPORTTYPE={4},FSELECTEDPAGE='{5}'" +
                    "    WHERE FREPORTID='{6}' ELSE " +
                    "    INSERT INTO t_BOS_DevReport (FREPORTID,FBILLFORMID,FSUBSYSTEMID,FUSERDEFINE,FREPORTTYPE,FCREATEID,FCREATEDATETIME,FSELECTEDPAGE) " +
                    "    VALUES ('{7}','{8}','{9}',{10},{11},{12},getdate(),'{13}');";

                // Placeholders {0}/{1} identify the existing row, {2} is the new name, {3}/{4}
                // repeat the key for the UPDATE, and {5}–{7} fill the INSERT, whose FPKID comes
                // from NewID() on the database side.
                string reportSqlLz = "IF EXISTS(SELECT 1 FROM t_BOS_DevReport_L WHERE FREPORTID='{0}' AND FLOCALEID={1}) " +
                    "    UPDATE t_BOS_DevReport_L SET FNAME='{2}' WHERE FREPORTID='{3}' AND FLOCALEID={4} ELSE " +
                    "    INSERT INTO t_BOS_DevReport_L (FPKID,FREPORTID,FLOCALEID,FNAME) VALUES(NewID(),'{5}',{6},'{7}');";

                List<string> lstSql = new System.Collections.Generic.List<string>();
                foreach (DataRow dr in dt.Rows)
                {
                    // The argument order has to follow the placeholder numbers above. Report id,
                    // bill form id, subsystem id and selected page are escaped; the numeric fields
                    // and the user id are passed as they are.
                    lstSql.Add(string.Format(reportSql, 
                        EscapeSqlText(dr["FREPORTID"].ToString()), 
                        EscapeSqlText(dr["FBILLFORMID"].ToString()), 
                        EscapeSqlText(dr["FSUBSYSTEMID"].ToString()), 
                        dr["FUSERDEFINE"].ToString(), 
                        dr["FREPORTTYPE"].ToString(),
                        EscapeSqlText(dr["FSELECTEDPAGE"].ToString()),

                        EscapeSqlText(dr["FREPORTID"].ToString()), 
                        EscapeSqlText(dr["FREPORTID"].ToString()), 
                        EscapeSqlText(dr["FBILLFORMID"].ToString()), 
                        EscapeSqlText(dr["FSUBSYSTEMID"].ToString()),
                        dr["FUSERDEFINE"].ToString(),
                        dr["FREPORTTYPE"].ToString(),
                        ctx.UserId.ToString(),
                        EscapeSqlText(dr["FSELECTEDPAGE"].ToString())));

                    // FNAME is parsed the same way as in CreatePermissionObject, so both write one
                    // localized row per locale present.
                    LocaleValue localeValue = ParseLocaleValue(dr["FNAME"].ToString());
                    
                    foreach (var v in localeValue)
                    {
                        // The report id and locale id appear twice, once for the existence test
                        // and once for the UPDATE, before the INSERT values.
                        lstSql.Add(string.Format(reportSqlLz, 
                            EscapeSqlText(dr["FREPORTID"].ToString()), 
                            v.Key,
                            EscapeSqlText(v.Value),

                            EscapeSqlText(dr["FREPORTID"].ToString()),
                            v.Key,
                            EscapeSqlText(dr["FREPORTID"].ToString()),
                            v.Key,
                            EscapeSqlText(v.Value)));
                    }
                }

                // Every data row adds at least its main upsert statement, so the count is above
                // zero whenever the table has rows.
                if (lstSql.Count() > 0)
                {
                    // Report rows are written before CreatePermissionObject reads the same
                    // DataSet, which keeps the report and its permission object in step on each
                    // save.
                    DBUtils.ExecuteBatch(ctx, lstSql, 100);

                    //创建报表权限
                    CreatePermissionObject(ctx, ds);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the report row, its localized names and its permission rows inside one ambient
        /// transaction scope, with all ids passed as parameters. The method returns true whenever
        /// no exception escapes; deleting an id that does not exist still returns true.
        /// </summary>
        public bool DeleteReport(Context ctx, string reportId)
        {
            using (KDTransactionScope tx = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                string reportSql = "Delete from t_BOS_DevReport WHERE FREPORTID =@FREPORTID;";

                string reportSqlLz = "Delete from t_BOS_DevReport_L WHERE FREPORTID=@FREPORTID;";

                List<SqlObject> lstSql = new List<SqlObject>();

                // Each SqlObject gets its own SqlParam instance, even though both carry the same
                // value.
                lstSql.Add(new SqlObject(reportSql, new SqlParam("@FREPORTID", KDDbType.AnsiString, reportId)));

                lstSql.Add(new SqlObject(reportSqlLz, new SqlParam("@FREPORTID", KDDbType.AnsiString, reportId)));

                DBUtils.ExecuteBatch(ctx, lstSql);

                //删除权限
                this.DeletePermissionObject(ctx, reportId);

                // Complete is reached only when every delete succeeded. If any call throws,
                // disposing the scope without Complete rolls all of them back.
                tx.Complete();
            }

                return true;
        }

        /// <summary>
        /// Returns the id and the user-locale name of each SalReport_Bill template bound to the
        /// given bill form. The type is inlined as an integer, and the form id and locale are
        /// parameters.
        /// </summary>
        public DynamicObjectCollection GetBillReportTemplate(Context ctx, string bilFormId)
        {
            List<SqlParam> parameters = new List<SqlParam>();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT r1.FReportId,l1.FName FROM t_BOS_DevReport r1 ");
            strSql.AppendFormat(" LEFT JOIN t_BOS_DevReport_L l1 ON l1.FReportId = r1.FReportId and l1.FLocaleId=@FLocaleId WHERE r1.FBillFormId=@FBillFormId and r1.FREPORTTYPE={0}", (int)BOSEnums.Enu_DevReportType.SalReport_Bill);
            parameters.Add(new SqlParam("@FLocaleId", System.Data.DbType.Int32, ctx.UserLocale.LCID));
            parameters.Add(new SqlParam("@FBillFormId", System.Data.DbType.AnsiString, bilFormId));
            return DBUtils.ExecuteDynamicObject(ctx, strSql.ToString(), null, null, System.Data.CommandType.Text, parameters.ToArray());
        }

        /// <summary>
        /// Returns only the columns of t_BOS_DevReport for one report id. The localized join
        /// filters on the user's locale but adds no selected columns.
        /// </summary>
        public DynamicObjectCollection GetReportTemplateObjs(Context ctx, string reportId)
        {
            List<SqlParam> parameters = new List<SqlParam>();
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT r1.* FROM t_BOS_DevReport r1 ");
            strSql.Append(" LEFT JOIN t_BOS_DevReport_L l1 ON l1.FReportId = r1.FReportId and l1.FLocaleId=@FLocaleId WHERE r1.FREPORTID=@FREPORTID ");
            parameters.Add(new SqlParam("@FLocaleId", System.Data.DbType.Int32, ctx.UserLocale.LCID));
            parameters.Add(new SqlParam("@FREPORTID", System.Data.DbType.AnsiString, reportId));
            return DBUtils.ExecuteDynamicObject(ctx, strSql.ToString(), null, null, System.Data.CommandType.Text, parameters.ToArray());
        }

        /// <summary>
        /// Loads one bill into a DataSet with one table per non-subentry entity, named by the
        /// entity key. Each table selects every field of that entity and is filtered by the form's
        /// primary key. The key parameter is Int32 or Int64 for integer keys and AnsiString for any
        /// other key type. A form with no such entities returns null.
        /// </summary>
        public DataSet GetBusinessObjectData(Context ctx, BusinessInfo info, object billId)
        {
            DataSet ds = null;
            Form form = info.GetForm();
            System.Data.DbType pkDbType = System.Data.DbType.AnsiString;
            if (form.PkFieldType == EnumPkFieldType.KeyFieldType_Int32)
            {
                pkDbType = System.Data.DbType.Int32;
            }
            else if (form.PkFieldType == EnumPkFieldType.KeyFieldType_Int64)
            {
                pkDbType = System.Data.DbType.Int64;
            }
            //执行查询
            QueryService qSer = new QueryService();
            foreach (Entity e in info.Entrys)
            {
                if (e is SubEntryEntity)
                {
                    continue;
                }
                // The same parameter object goes into the query builder, so the generated SQL
                // refers to @FBillId, and into the list used to execute that SQL.
                SqlParam billIdParam = new SqlParam("@FBillId", pkDbType, billId);
                List<SqlParam> billParams = new List<SqlParam>() { billIdParam };
                QueryBuilderParemeter paramter = new QueryBuilderParemeter
                {
                    FormId = form.Id,
                    SelectItems = GetSelectItems(info, e),
                    FilterClauseWihtKey = string.Format("{0}=@FBillId", form.PkFieldName)
                };
                paramter.SqlParams.Add(billIdParam);
                QueryObject qo = qSer.GetQueryObject(ctx, paramter);
                string sql = qo.ToSqlQueryString();
                // The first query creates the DataSet. Later queries add their result to it as a
                // new table named by entity key.
                if (ds == null)
                {
                    ds = DBUtils.ExecuteDataSet(ctx, sql, billParams);
                    ds.Tables[0].TableName = e.Key;
                }
                else
                {
                    DBUtils.ExecuteDataSet(ctx, sql, ds, e.Key, billParams);
                }
            }
            return ds;
        }

        /// <summary>
        /// 根据表单Id获取报表Id
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="BillFormId">表单Id</param>
        /// <returns>报表Id</returns>
        public string GetReportIdByBillFormId(Context ctx, string BillFormId)
        {
            // Returns the FReportID of the first row for the bill form, or null when none exists.
            // When several reports share the form, the SQL sets no order, so which id is returned
            // is not defined by the query.
            List<SqlParam> parameters = new List<SqlParam>();
            string strSql = "SELECT FReportID FROM t_BOS_DevReport WHERE FBillFormID=@FBillFormID";
            parameters.Add(new SqlParam("@FBillFormID", System.Data.DbType.AnsiString, BillFormId));

            DataSet ds = Kingdee.BOS.App.Data.DBUtils.ExecuteDataSet(ctx, strSql, parameters);
            if (ds.Tables[0].Rows.Count > 0)
                return (string)ds.Tables[0].Rows[0][0];
            return null;
        }


        /// <summary>
        /// Builds a sample data set and caption map for designing a template on a form. It loads
        /// the form metadata, takes the key of one existing record when there is one, and passes it
        /// to GetDevReportDataSource together with the DataSet and dictionary to fill. Null is
        /// returned when the metadata has no BusinessInfo.
        /// </summary>
        public Tuple<DataSet, Dictionary<string, string>> GetSchemaData(Context ctx, string formId)
        {
            MetadataXmlReader mr = new MetadataXmlReader(ctx);
            var entityInfo = ((FormMetadata)mr.Load(formId, true, true, false, 0, false));
            BusinessInfo busiInfo = null;
            busiInfo = entityInfo.BusinessInfo;
            if (busiInfo == null)
            {
                return null;
            }

            DataSet ds = new DataSet();
            // Caption keys are compared without regard to case, because the binding paths stored
            // in it are upper-cased while callers may look them up in any case.
            Dictionary<string, string> dispNameDicts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            //取单据第一条记录主键
            string firstRowPk = GetFirstRecordPk(ctx, busiInfo, "0");
            // "0" is both the default passed in and the value GetFirstRecordPk returns when there
            // is no head table or no row. In that case a null key array is passed instead of one
            // with "0".
            if (firstRowPk == "0")
            {
                GetDevReportDataSource(ctx, formId, null, ds, dispNameDicts, false);
            }
            else
            {
                GetDevReportDataSource(ctx, formId, new string[] { firstRowPk }, ds, dispNameDicts, false);
            }

            return new Tuple<DataSet, Dictionary<string, string>>(ds, dispNameDicts);
        }

        /// <summary>
        /// 查询单据的相关数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="formId">表单ID</param>
        /// <param name="reportId">报表数据源</param>
        /// <param name="pkArray">订阅记录的ID列表</param>
        /// <returns></returns>
        public DataSet GetBillData(Context ctx, string formId, string reportId, object[] pkArray)
        {
            // This overload hands the whole job to DevReportRuntimeService and does not use
            // GetBillDataCommon.
            return new DevReportRuntimeService().GetBillData(ctx, formId, reportId, pkArray);
        }

        /// <summary>
        /// Loads bill data, with the rows of one entry limited to the chosen entry ids. Do_Entity
        /// casts the object back to List&lt;string&gt; when entryEntityKey names that entry.
        /// </summary>
        public DataSet GetBillDataBySelectedEtys(Context ctx, string formId, string reportId, object[] pkArray, string entryEntityKey, List<string> SelectedEtyIds)
        {
            return GetBillDataCommon(ctx, formId, reportId, pkArray, entryEntityKey, SelectedEtyIds);
        }

        private List<string> controlkey = new List<string>();
        /// <summary>
        /// Binding columns of the report's bill design, set by GetBillDataCommon and read by
        /// IsBindingField. When empty, IsBindingField treats every field as bound.
        /// </summary>
        List<string> BillDesignInfoBindingColumns = new List<string>();

        /// <summary>
        /// Loads the bill and report metadata, builds the list of head keys as SQL literals, and
        /// falls back to the first stored record when no usable key was given. It fills the DataSet
        /// with the head table first and then each top-level entry, using the head table as parent.
        /// Subentries and base data are added recursively inside Do_Entity. It returns null when
        /// either metadata has no usable form.
        /// </summary>
        private DataSet GetBillDataCommon(Context ctx, string formId, string reportId, object[] pkArray, string entryEntityKey = null, object SelectedEtyIds = null)
        {
            MetadataXmlReader reader = new MetadataXmlReader(ctx);
            BusinessInfo busiInfo = ((FormMetadata)reader.Load(formId, true, true, false, 0, false)).BusinessInfo;
            if (busiInfo == null)
            {
                return null;
            }

            // The report id is loaded as form metadata, and its form is cast to WNReportForm to
            // reach the bill design binding columns.
            WNReportForm reportForm = (WNReportForm)((FormMetadata)reader.Load(reportId, true, true, false, 0, false)).BusinessInfo.GetForm();
            if (reportForm == null)
            {
                return null;
            }
            this.BillDesignInfoBindingColumns = reportForm.BillDesignInfo.BindingColumns;

            DataSet ds = new DataSet();
            List<string> relaPks = new List<string>();
            // String keys become escaped, quoted literals and numeric keys stay bare text, because
            // the list is later joined straight into an IN clause. For example, 1001 becomes 1001,
            // and A'1 becomes 'A''1'.
            bool isStringPk = busiInfo.GetForm().PkFieldType == EnumPkFieldType.KeyFieldType_Varchar;
            foreach (object pk in pkArray)
            {
                if (isStringPk)
                {
                    relaPks.Add("'" + EscapeSqlText(pk.ToString()) + "'");
                }
                else
                {
                    relaPks.Add(pk.ToString());
                }
            }

            // Only the first key is checked for the "0" sentinel. If the head table is empty,
            // GetFirstRecordPk returns "0" again, so the list becomes "0" or "'0'" and every query
            // returns an empty table instead of failing on an empty IN list.
            if (relaPks.Count() == 0 || relaPks[0] == "'0'" || relaPks[0] == "0")
            {
                relaPks.Clear();
                string firstRowPk = GetFirstRecordPk(ctx, busiInfo, "0");
                if (isStringPk)
                {
                    relaPks.Add("'" + firstRowPk + "'");
                }
                else
                {
                    relaPks.Add(firstRowPk);
                }
            }

            if (relaPks.Count == 0)
            {
                return null;
            }

            // SingleOrDefault expects at most one head entity; a second one throws
            // InvalidOperationException.
            HeadEntity headEntity = (HeadEntity)busiInfo.Entrys.Where(o => o is HeadEntity).SingleOrDefault();
            // A head entity without a physical table gives back an empty DataSet.
            if (string.IsNullOrEmpty(headEntity.TableName))
            {
                return ds;
            }

            // Captions are not needed here, so null is passed for the caption dictionary.
            // GetNeedFields_Ext chooses the columns, and the head table becomes the parent of
            // every entry.
            DataTable headTable = Do_Entity(ds, null, headEntity, reader, busiInfo, ctx, null, "", GetNeedFields_Ext, relaPks, entryEntityKey, SelectedEtyIds);

            // Only top-level entries are queried here. Subentries are skipped because Do_Entity
            // reaches them from their parent entry. Entries of PreEntryEntityType and entries
            // without a table are skipped too.
            List<Entity> entrys = busiInfo.Entrys.Where(o => !(o is SubEntryEntity)
                && !(o is HeadEntity)
                && o.EntityType != PreEntryEntityType
                && !string.IsNullOrEmpty(o.TableName)).ToList();
            foreach (Entity entry in entrys)
            {
                // The head table's name is passed as the binding path prefix for each entry's
                // relation and caption keys.
                Do_Entity(ds, headTable, entry, reader, busiInfo, ctx, null, headTable.TableName, GetNeedFields_Ext, relaPks, entryEntityKey, SelectedEtyIds);
            }
            return ds;
        }

        /// <summary>
        /// True only when an entry key was given, it equals this entity's key (case-insensitive),
        /// and the selected ids are not null or empty. Do_Entity uses this to replace the key-list
        /// WHERE clause with a join on the selected ids.
        /// </summary>
        private bool IsSelectedEtyIds(string entryEntityKey, object selectedEtyIds, string entityKey)
        {
            bool isSelected = false;
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(entryEntityKey)
                && StringUtils.EqualsIgnoreCase(entryEntityKey, entityKey)
                && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(selectedEtyIds))
            {
                isSelected = true;
            }
            return isSelected;
        }

        /// <summary>
        /// Keeps at most the first 30 characters of a column alias. For example, a 35-character
        /// name is cut to its first 30; a 12-character name is returned unchanged.
        /// </summary>
        private string TruncateColName(string colName)
        {
            if (colName.Length <= 30)
            {
                return colName;
            }
            return colName.Substring(0, 30);
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal; null is
        /// returned as null. For example, it's becomes it''s.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Queries the rows of one entity for the given key literals and adds them to ds as a table
        /// named by the entity's physical table. Along the way it converts image and large-text
        /// columns, sets a primary key, and links the table to its parent with a DataRelation. When
        /// a caption dictionary is given, it fills in display names. It then recurses into the
        /// subentries and base-data lookups of this entity, using values read from the new table as
        /// their key lists, and returns the table.
        /// </summary>
        private DataTable Do_Entity(
            DataSet ds,
            DataTable parent,
            Entity entity, 
            MetadataXmlReader reader,
            BusinessInfo busiInfo, 
            Context ctx,
            Dictionary<string, string> dispNameDicts,
            string bindingPath,
            Func<IEnumerable<Field>, BusinessInfo, IEnumerable<Field>> getNeedFields , 
            List<string> relaPks,
            string entryEntityKey=null,
            object SelectedEtyIds=null)
        {
            DataTable dt = null;
            string bindingEntityPath = "";

            string headEntityPkFld = busiInfo.GetForm().PkFieldName;
            // An entity without its own entry key uses the head key, so for the head entity both
            // names are equal.
            string entityPkFldFact = string.IsNullOrEmpty(entity.EntryPkFieldName) ? headEntityPkFld : entity.EntryPkFieldName;
            string entityPkFldFactTruncate = entityPkFldFact;
            // For an entry with its own key, the select key is prefixed with the entity key. For
            // example, entity FEntity with key FEntryID gives FEntity_FEntryID. Names over 30
            // characters keep a truncated result-column alias.
            if (string.Compare(headEntityPkFld, entityPkFldFact, true) != 0)
            {
                entityPkFldFact = entity.Key + "_" + entityPkFldFact;
                entityPkFldFactTruncate = entityPkFldFact;
                if (entityPkFldFact.Length > 30)
                {
                    entityPkFldFactTruncate = entityPkFldFactTruncate.Substring(0, 30);
                }
            }
            string upperEntityPkFld = "";
            string upperEntityPkFldFact = "";
            string upperEntityPkFldTruncate = "";
            string upperEntityPkFldFactMaybe = "";
            // A subentry also needs its parent entry's key. It is kept three ways: the bare column
            // name, the entity-prefixed select key, and the alias-qualified column used in the
            // WHERE clause.
            if (entity is SubEntryEntity)
            {
                upperEntityPkFld = (entity as SubEntryEntity).ParentEntity.EntryPkFieldName;
                upperEntityPkFldFact = (entity as SubEntryEntity).ParentEntity.Key + "_" + upperEntityPkFld;
                upperEntityPkFldFactMaybe = string.Format("{0}.{1}", (entity as SubEntryEntity).ParentEntity.TableAlias, upperEntityPkFld);

                upperEntityPkFldTruncate = upperEntityPkFldFact;
                if (upperEntityPkFldTruncate.Length > 30)
                {
                    upperEntityPkFldTruncate = upperEntityPkFldTruncate.Substring(0, 30);
                }

            }
            // Candidate fields need a database column or must be base-data properties. Text blocks
            // and lookups without a target object are excluded. The sort by localized name fixes
            // the column order of the select list.
            List<Field> templFlds = entity.Fields.Where(f => !string.IsNullOrEmpty(f.FieldName) || f is BasePropertyField)
                .Where(f => f.ElementType != TextBlockFieldElementType)
                .Where(f => !(f is BaseDataField) || (f as ILookUpField).LookUpObject != null)
                .OrderBy(f => f.Name[ctx.UserLocale.LCID]).
                ToList();

            // The selector narrows the candidates to fields known to the query metadata.
            // GetNeedFields_Ext also adds control fields.
            IEnumerable<Field> fldsNeedSelect = getNeedFields.Invoke(templFlds, busiInfo);
            Dictionary<string, string> key2Mapping = new Dictionary<string, string>();
            Dictionary<string, string> key2Caption = new Dictionary<string, string>();

            StringBuilder sbKeys = new StringBuilder();
            // The head key is always the first select item, so every entity's table carries the
            // head key it belongs to.
            sbKeys.Append(headEntityPkFld);
            
            string pkFldFact=entityPkFldFact;
            // An alias is written only when the key was truncated, for example "FEntity_FEntryID
            // As " followed by its first 30 characters, so the result column matches
            // entityPkFldFactTruncate.
            if (string.Compare(entityPkFldFactTruncate, entityPkFldFact, true) != 0)
            {
                pkFldFact = entityPkFldFact + " As " + entityPkFldFactTruncate;
            }
            // The entity key is added only if the text gathered so far does not already contain it
            // (case-insensitive substring) and the query metadata knows it. For the head entity it
            // equals the head key and is skipped.
            if (!sbKeys.ToString().ToUpperInvariant().Contains(pkFldFact.ToUpperInvariant())
                && busiInfo.GetQueryInfo().GetSelectField(pkFldFact) != null)
            {
                sbKeys.Append(",").Append(pkFldFact.ToUpperInvariant());
            }

            string upperMonkeyPkFldFact;
            // A subentry selects its parent entry key, aliased when truncated, so the relation to
            // the parent entry table has a column to bind.
            if (entity is SubEntryEntity)
            {
                if (!string.IsNullOrEmpty(upperEntityPkFld))
                {
                    upperMonkeyPkFldFact = upperEntityPkFldFact;
                    if (string.Compare(upperEntityPkFldTruncate, upperEntityPkFldFact, true) != 0)
                    {
                        upperMonkeyPkFldFact = upperEntityPkFldFact + " As " + upperEntityPkFldTruncate;
                    }
                    sbKeys.Append(",").Append(upperMonkeyPkFldFact.ToUpperInvariant());
                }
            }


            Dictionary<string, string> strKeys = new Dictionary<string, string>();
            // ParseSelectKey returns null for a field already registered, so no field is selected
            // twice. It also fills key2Mapping, key2Caption and the SELECT replacements in
            // strKeys.
            foreach (Field f in fldsNeedSelect)
            {
                // 注册字段
                string key = ParseSelectKey(ctx, busiInfo, f, sbKeys, key2Mapping, key2Caption, strKeys);
                if (!string.IsNullOrEmpty(key))
                {
                    sbKeys.Append(",").Append(key);
                }
            }

            string EntitySeqKey = "";

            string sqlWhere = "";
            // A subentry is filtered by its parent entry keys and other entities by head keys. In
            // both cases the entity key must not be null, so heads without entry rows add nothing.
            // With keys 1 and 2 and head key FID, the clause reads " FID in (1,2) and
            // FEntity_FEntryID IS NOT NULL ". On the selected-entry path the WHERE stays empty and
            // the join does the filtering.
            if (entity is SubEntryEntity)
            {
                sqlWhere = string.Format(" {0} in ({1}) and {2} IS NOT NULL and {3} IS NOT NULL ",
                    upperEntityPkFldFactMaybe, string.Join(",", relaPks), upperEntityPkFldFactMaybe, entityPkFldFact);
            }
            else if(!IsSelectedEtyIds(entryEntityKey, SelectedEtyIds, entity.Key))
            {
                sqlWhere = string.Format(" {0} in ({1}) and {2} IS NOT NULL ",
                    headEntityPkFld, string.Join(",", relaPks), entityPkFldFact);
            }
            // The sequence key is the entity key plus the seq field, defaulting to FSeq, for
            // example FEntity_FSeq. It is selected and used for ordering only when the query
            // metadata knows it; otherwise it is cleared and the rows keep database order.
            EntitySeqKey = string.Format("{0}_{1}", entity.Key, string.IsNullOrEmpty(entity.SeqFieldKey)?"FSeq":entity.SeqFieldKey);

            var queryInfo = new QueryInfo(busiInfo);
            if (queryInfo.GetSelectField(EntitySeqKey) != null)
            {
                sbKeys.Append(",").Append(EntitySeqKey);
            }
            else
            {
                EntitySeqKey = string.Empty;
            }

            QueryBuilderParemeter qpEntity = new QueryBuilderParemeter
            {
                FormId = busiInfo.GetForm().Id,
                BusinessInfo = busiInfo,
                SelectItems = SelectorItemInfo.CreateItems(sbKeys.ToString()),
                FilterClauseWihtKey = sqlWhere,
                OrderByClauseWihtKey = EntitySeqKey
            };
            List<SqlParam> externalParam = null;
            // On the selected-entry path the ids are sent as one table-valued parameter named
            // after the entity key. The parameter type follows the head form's key type:
            // udt_inttable for Int32 or Int64, udt_varchartable otherwise. The builder joins that
            // table as SP on FID against the entity key.
            if (IsSelectedEtyIds(entryEntityKey, SelectedEtyIds, entity.Key))
            {
                //选中分录查询，使用临时表关联查询功能
                var selectedIds = (List<string>)SelectedEtyIds;
                var finalSqlParamType = KDDbType.udt_varchartable;
                string finalScourceVal = "";

                switch (busiInfo.GetForm().PkFieldType)
                {
                    case EnumPkFieldType.KeyFieldType_Int32:
                    case EnumPkFieldType.KeyFieldType_Int64:
                        finalScourceVal = StringUtils.GetSqlWithCardinality(selectedIds.Distinct().Count(), "@" + entityPkFldFact, 1, true);
                        finalSqlParamType = KDDbType.udt_inttable;
                        break;
                    case EnumPkFieldType.KeyFieldType_Varchar:
                    default:
                        finalScourceVal= StringUtils.GetSqlWithCardinality(selectedIds.Distinct().Count(), "@" + entityPkFldFact, 2, true);
                        finalSqlParamType = KDDbType.udt_varchartable;
                        break;
                }

                var extJoin = new ExtJoinTableDescription
                {
                    TableName = finalScourceVal,
                    TableNameAs = "SP",
                    FieldName = "FID",
                    ScourceKey = entityPkFldFact
                };
                // The parameter is attached to the builder and also kept in externalParam, because
                // the final SQL is executed separately. On other paths externalParam stays null.
                var externalParam_ = new SqlParam(string.Format("@{0}",  entityPkFldFact), finalSqlParamType, selectedIds.ToArray());
                externalParam = new List<SqlParam>() { externalParam_ };
                qpEntity.SqlParams.Add(externalParam_);

                qpEntity.ExtJoinTables.Add(extJoin);
            }

            QueryObject qoEntity = ServiceHelper.GetService<Kingdee.BOS.Contracts.IQueryService>().GetQueryObject(ctx, qpEntity);
            // The SQL is rebuilt by ToSqlQueryString instead of the query object's own text, so
            // the flex-group concatenations collected in strKeys replace their plain column
            // expressions.
            string sqlEntity = ToSqlQueryString(qoEntity, strKeys);
            using (DataSet dsEntity = Kingdee.BOS.App.Data.DBUtils.ExecuteDataSet(ctx, sqlEntity, externalParam))
            {
                DataTable dtTemp = dsEntity.Tables[0];
                // The physical table name becomes the DataSet table name and is later used in
                // relation names and binding paths.
                dtTemp.TableName = entity.TableName;

                // A DataRelation needs columns of the same type on both sides. When the child's
                // binding column differs from the parent key type, the schema is cloned with the
                // parent's type and rows are imported one by one. The loop sits inside one try, so
                // the first row that cannot be imported ends the copy, and the rows already
                // imported are kept.
                if (parent != null)
                {

                    // The parent table must already have a primary key, which the parent's own
                    // Do_Entity call set before recursing.
                    DataColumn parentPkCol = parent.Columns[parent.PrimaryKey[0].ColumnName];

                    // A subentry binds on its parent entry key and any other entity on the head
                    // key, because those are the columns both tables share.
                    string bindingPkColName = entity is SubEntryEntity ? upperEntityPkFld : headEntityPkFld;
                    DataColumn entityPkCol = dtTemp.Columns[bindingPkColName];
                    
                    if (entityPkCol != null && parentPkCol != null && entityPkCol.DataType != parentPkCol.DataType)
                    {
                        dt = dtTemp.Clone();
                        dt.Columns[bindingPkColName].DataType = parentPkCol.DataType;

                        try
                        {
                            foreach (DataRow copyRow in dtTemp.Rows)
                            {
                                dt.ImportRow(copyRow);
                            }
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                    else
                    {
                        dt = dtTemp.Copy();
                    }
                }
                else
                {
                    dt = dtTemp.Copy();
                }
                //文件服务器图片转换
                var imgEntityFields = fldsNeedSelect.Where(f => f is ImageFileServerField || f is PictureField).ToList();
                dt = UpdateDataTable(ctx, dt, imgEntityFields);

                //文本块类型，将内容转为字符串
                List<LargeTextField> textBlocks = fldsNeedSelect.Where(f => f is Kingdee.BOS.Core.Metadata.FieldElement.LargeTextField)
                        .Select(f => f as LargeTextField).ToList();
                // Large-text content is decoded to strings only when such fields were selected.
                if (textBlocks.Count > 0)
                {
                    dt = this.UpdateTextBlock(ctx, dt, textBlocks);
                }

                // The entity key becomes the primary key so child tables can relate to it. If it
                // has duplicates, setting it throws ArgumentException; the table is then rebuilt
                // as distinct rows over all columns, and the key is set again. For example, two
                // identical rows become one. The second attempt throws again if duplicates differ
                // in any other column.
                if (dt.PrimaryKey.Count() == 0 && dt.Columns.Contains(entityPkFldFactTruncate))
                {
                    try
                    {
                        dt.PrimaryKey = new DataColumn[] { dt.Columns[entityPkFldFactTruncate] };
                    }
                    catch (ArgumentException)
                    {
                        string[] colName = new string[dt.Columns.Count];
                        int i = 0;
                        foreach (DataColumn column in dt.Columns)
                        {
                            colName[i++] = column.ColumnName;
                        }
                        dt = dt.DefaultView.ToTable(true, colName);
                        dt.PrimaryKey = new DataColumn[] { dt.Columns[entityPkFldFactTruncate] };
                    }
                }


                // The table is added before relations are built, because DataRelation needs both
                // tables in the same DataSet.
                ds.Tables.Add(dt);

                // The binding path names the table for template binding: the upper-cased table
                // name for the head entity, and the parent path plus the table name for children.
                // It is replaced below by the relation name when a relation is created.
                if (entity is HeadEntity)
                {
                    bindingEntityPath = dt.TableName.ToUpperInvariant();
                }
                else if (parent != null)
                {
                    bindingEntityPath =(bindingPath + "." + dt.TableName).ToUpperInvariant();
                    var pc = parent.Columns[parent.PrimaryKey[0].ColumnName];

                    string bindingCol = headEntityPkFld;
                    if (entity is SubEntryEntity)
                    {
                        if (dt.Columns.Contains(upperEntityPkFldTruncate))
                        {
                            bindingCol = upperEntityPkFldTruncate;
                        }
                        else if (dt.Columns.Contains(upperEntityPkFldFact))
                        {
                            bindingCol = upperEntityPkFldFact;
                        }
                        else if (dt.Columns.Contains(upperEntityPkFld))
                        {
                            bindingCol = upperEntityPkFld;
                        }
                    }

                    // The relation is named R_ plus the table name and is created without
                    // constraints, so child rows without a matching parent do not throw. ADO.NET
                    // requires both tables to share a Locale, so the child takes the parent's
                    // locale first.
                    var cc = dt.Columns[bindingCol];
                    if (pc != null && cc != null)
                    {
                        //RelationShip
                        string releName = string.Format("R_{0}", entity.TableName);
                        bindingEntityPath =(bindingPath + "." + releName).ToUpperInvariant();
                        DataRelation dr = new DataRelation(releName, pc, cc, false);
                        if (parent.Locale.LCID != dt.Locale.LCID)
                        {
                            dt.Locale = parent.Locale;
                        }
                        dt.ParentRelations.Add(dr);
                    }
                }
            }

            //求FIELD名称映射
            if (dispNameDicts != null)
            {
                // Captions are built only when a dictionary was passed. The head and top-level
                // entry calls from GetBillDataCommon pass null. A child's caption joins the form
                // name and the entity name, for example "Order_Details"; the head entity uses its
                // own name.
                string entityCaption = busiInfo.GetForm().Name[ctx.UserLocale.LCID];
                if (!string.IsNullOrEmpty(bindingPath))
                {
                    entityCaption = entityCaption + "_" + entity.Name[ctx.UserLocale.LCID];
                }
                else
                {
                    entityCaption = entity.Name[ctx.UserLocale.LCID];
                }
                // Keys are upper-cased, and the first caption stored for a key is never
                // overwritten here.
                if (!dispNameDicts.ContainsKey(bindingEntityPath.ToUpperInvariant()))
                {
                    dispNameDicts.Add(bindingEntityPath.ToUpperInvariant(), entityCaption);
                }
                // When the binding path differs from the physical table name, the table name is
                // also recorded with a NOTDISP_ prefix, which marks that entry as hidden.
                if (string.Compare(bindingEntityPath, dt.TableName, true) != 0 && !dispNameDicts.ContainsKey(dt.TableName.ToUpperInvariant()))
                {
                    dispNameDicts.Add(dt.TableName.ToUpperInvariant(), "NOTDISP_" + entity.Name[ctx.UserLocale.LCID]);
                }
                // Each selected column gets a caption in this order: the caption registered by
                // ParseSelectKey, the field's metadata name, the number or name caption for an
                // item-class property key, and otherwise the column name with a NOTDISP_ prefix.
                foreach (var item in key2Mapping)
                {
                    string itemFldName = (bindingEntityPath + "." + item.Value).ToUpperInvariant();
                    if (!dispNameDicts.ContainsKey(itemFldName))
                    {
                        if (key2Caption.ContainsKey(item.Key))
                        {
                            dispNameDicts.Add(itemFldName, key2Caption[item.Key]);
                        }
                        else if (busiInfo.GetField(item.Key) != null)
                        {
                            dispNameDicts.Add(itemFldName, busiInfo.GetField(item.Key).Name[ctx.UserLocale.LCID]);
                        }
                        else if(item.Key.IndexOf('.') != -1)
                        {
                            // A dotted key is split into the field key and the property key. For
                            // example, FX.FNumber gives field FX and property FNumber.
                            string fieldID = item.Key.Split('.')[0];
                            string fldItemKey = item.Key.Split('.')[1];
                            BaseDataField baseFld = busiInfo.GetField(fieldID) as BaseDataField;
                            // Only item-class fields get captions here; their number and name
                            // properties show as the field name plus a localized "number" or
                            // "name" suffix.
                            if (baseFld is ItemClassField)
                            {
                                if(string.Compare(fldItemKey,(baseFld as ItemClassField).NumberProperty.Key,true)==0)
                                {
                                    dispNameDicts.Add(itemFldName, string.Format("{0}_{1}", baseFld.Name[ctx.UserLocale.LCID],ResManager.LoadKDString("编码", "002002030018088", Kingdee.BOS.Resource.SubSystemType.BOS)));
                                }
                                else if (string.Compare(fldItemKey, (baseFld as ItemClassField).NameProperty.Key, true) == 0)
                                {
                                    dispNameDicts.Add(itemFldName, string.Format("{0}_{1}", baseFld.Name[ctx.UserLocale.LCID], ResManager.LoadKDString("名称", "002002030022981", Kingdee.BOS.Resource.SubSystemType.BOS)));
                                }
                                //基础资料的属性与基础资料一般意义上是同步全景的，这里主要处理如果基础资料的属性存在，
                                //而基础资料自身的显示名称则将其改为不显示.
                                var basedataCtrlFieldKey = (bindingEntityPath + "." + key2Mapping[fieldID]).ToUpperInvariant();
                                if (key2Mapping.ContainsKey(fieldID) && dispNameDicts.ContainsKey(basedataCtrlFieldKey)
                                    && !dispNameDicts[basedataCtrlFieldKey].StartsWith("NOTDISP_"))
                                {
                                    dispNameDicts[basedataCtrlFieldKey] = "NOTDISP_" + dispNameDicts[basedataCtrlFieldKey];
                                }
                            }
                        }
                        else
                        {
                            dispNameDicts.Add(itemFldName, "NOTDISP_" + item.Value);
                        }
                    }
                }
                //Entity主键

                string pkFldCtlFldFullName = (bindingEntityPath + "." + headEntityPkFld).ToUpperInvariant();
                if (!dispNameDicts.ContainsKey(pkFldCtlFldFullName))
                {
                    dispNameDicts.Add(pkFldCtlFldFullName, ResManager.LoadKDString("主键", "002002030021238", Kingdee.BOS.Resource.SubSystemType.BOS));
                }

                string seqFldCtlFldFullName = (bindingEntityPath + "." + EntitySeqKey).ToUpperInvariant();
                if (!dispNameDicts.ContainsKey(seqFldCtlFldFullName))
                {
                    dispNameDicts.Add(seqFldCtlFldFullName, ResManager.LoadKDString("序号", "002002030026728", Kingdee.BOS.Resource.SubSystemType.BOS));
                }
                

                string entryPkFldFullName = (bindingEntityPath + "." + entityPkFldFactTruncate).ToUpperInvariant();
                if (!dispNameDicts.ContainsKey(entryPkFldFullName))
                {
                    dispNameDicts.Add(entryPkFldFullName, ResManager.LoadKDString("分录主键", "002002030021239", Kingdee.BOS.Resource.SubSystemType.BOS));
                }

                // A subentry's parent entry key column is recorded as hidden.
                if (entity is SubEntryEntity)
                {
                    var upperEntryPkFldFullName = (bindingEntityPath + "." + upperEntityPkFld).ToUpperInvariant();
                    if (!dispNameDicts.ContainsKey(upperEntryPkFldFullName))
                    {
                        dispNameDicts.Add(upperEntryPkFldFullName, "NOTDISP_" + upperEntityPkFld);
                    }
                }
            }

            // Only direct subentries of this entity are queried, skipping pre-entry types and
            // tables without storage; each is handled by a recursive call.
            var subEntities = busiInfo.Entrys.Where(o => o is SubEntryEntity
                   && entity.Key.Equals((o as SubEntryEntity).ParentEntityKey)
                   && o.EntityType != PreEntryEntityType
                   && !string.IsNullOrEmpty(o.TableName));

            foreach (var subEntity in subEntities)
            {
                List<string> maySubEntrys = new List<string>();
                // The distinct non-empty entity keys of the rows just loaded become the subentry's
                // key list. String and char keys are wrapped in quotes, and other keys stay bare.
                foreach (DataRow row in dt.Rows)
                {
                    if (!(row[entityPkFldFact] is DBNull) && row[entityPkFldFact] != null 
                        && !string.IsNullOrEmpty(row[entityPkFldFact].ToString().Trim()))
                    {
                        string strVal = "";
                        if (entity.PkFieldType == typeof(string) || entity.PkFieldType == typeof(char))
                        {
                            strVal = "'" + row[entityPkFldFact].ToString() + "'";
                        }
                        else
                        {
                            strVal = row[entityPkFldFact].ToString();
                        }
                        if (!string.IsNullOrEmpty(strVal) && !maySubEntrys.Contains(strVal))
                        {
                            maySubEntrys.Add(strVal);
                        }
                    }
                }

                // When no row has a key, a single 0 sentinel is used, so the IN list is never
                // empty and the subentry still gets an empty table and its captions.
                if (maySubEntrys.Count == 0)
                {
                    if (entity.PkFieldType == typeof(string) || entity.PkFieldType == typeof(char))
                    {
                        maySubEntrys.Add("'0'");
                    }
                    else
                    {
                        maySubEntrys.Add("0");
                    }
                }

                // The recursion passes this table as parent and the current binding path. It does
                // not pass the selected-entry arguments, so subentries are always filtered by
                // their parent's keys.
                Do_Entity(ds, dt, subEntity, reader, busiInfo, ctx, dispNameDicts, bindingEntityPath,getNeedFields, maySubEntrys,null,null);
            }
            #region 基础资料表
            //基础资料表
            var baseDataFields = fldsNeedSelect.Where(f => f is BaseDataField)
                .Where(f => (f as ILookUpField).LookUpType == (int)EnumLookUpType.EnumLookUpByField 
                || (f as ILookUpField).LookUpType == 400).Where(f => (f as ILookUpField).LookUpObject != null);
            foreach (var fld1 in baseDataFields)
            {
                string formId1 = (fld1 as ILookUpField).LookUpObject.FormId;
                
                // Each lookup loads the target form's metadata, and its key type decides how the
                // collected values are quoted.
                BusinessInfo bdBusiInfo = ((FormMetadata)reader.Load(formId1, true, true, false, 0, false)).BusinessInfo;
       
                if (bdBusiInfo != null)
                {
                    List<string> bdRelaPks = new List<string>();
                    foreach (DataRow row in dt.Rows)
                    {
                        
                        // The distinct non-empty values of the lookup column become the target
                        // form's key list. Integer keys stay bare and varchar keys are quoted. Any
                        // other key type gives an empty value, and that value is dropped.
                        if (!(row[fld1.Key] is DBNull) && row[fld1.Key] != null 
                            && !string.IsNullOrEmpty(row[fld1.Key].ToString().Trim()))
                        {
                            string strVal = "";
                            switch (bdBusiInfo.GetForm().PkFieldType)
                            {
                                case EnumPkFieldType.KeyFieldType_Int32:
                                case EnumPkFieldType.KeyFieldType_Int64:
                                    strVal = row[fld1.Key].ToString();
                                    break;
                                case EnumPkFieldType.KeyFieldType_Varchar:
                                    strVal = "'" + row[fld1.Key].ToString() + "'";
                                    break;
                            }
                            if (!string.IsNullOrEmpty(strVal) && !bdRelaPks.Contains(strVal))
                            {
                                bdRelaPks.Add(strVal);
                            }

                        }
                    }

                    // With no values, a 0 sentinel of the matching type keeps the IN list valid.
                    // For other key types the list stays empty.
                    if (bdRelaPks.Count == 0)
                    {
                        switch (bdBusiInfo.GetForm().PkFieldType)
                        {
                            case EnumPkFieldType.KeyFieldType_Int32:
                            case EnumPkFieldType.KeyFieldType_Int64:
                                bdRelaPks.Add("0");
                                break;
                            case EnumPkFieldType.KeyFieldType_Varchar:
                                bdRelaPks.Add("'0'");
                                break;
                        }
                        
                    }


                    // The returned table is not used here; Do_BaseData adds it to ds and links it
                    // to this table.
                    Do_BaseData(ds, dt,fld1 , reader, bdBusiInfo,ctx,dispNameDicts,bindingEntityPath,getNeedFields, bdRelaPks);
             
                }
            }
            #endregion

            return dt;
        }

        /// <summary>
        /// Adds one table of referenced base data for a lookup column of the parent table, keyed by
        /// the target's head key and related to the parent lookup column. If a table with the same
        /// derived name already exists in ds, it is reused, and only captions are added. Null is
        /// returned when the target head entity has no table or when building or running the query
        /// throws.
        /// </summary>
        private DataTable Do_BaseData(
            DataSet ds,
            DataTable parent,
            Field bdField,
            MetadataXmlReader reader,
            BusinessInfo bdBusiInfo, 
            Context ctx, 
            Dictionary<string, string> dispNameDicts,
            string bindingPath,
            Func<IEnumerable<Field>, BusinessInfo, IEnumerable<Field>> getNeedFields, 
            List<string> relaPks)
        {
            HeadEntity bdEntity = (HeadEntity)bdBusiInfo.Entrys.Where(ent => ent is HeadEntity).SingleOrDefault();
            // Sub-head entities that have a table add their fields to the same select, so one
            // table holds head and sub-head columns.
            var subEntitys = bdBusiInfo.Entrys.Where(ent => ent is SubHeadEntity && !string.IsNullOrEmpty(ent.TableName));

            if (string.IsNullOrEmpty(bdEntity.TableName))
            {
                return null;
            }

            string headPkFld = bdBusiInfo.GetForm().PkFieldName;
            // The table name joins the binding path (dots turned into underscores), the target
            // table and the lookup column, all upper-cased. For example, path T_A.R_T_B, table T_C
            // and field FX give T_A_R_T_B_T_C_FX. This makes the name unique per lookup column and
            // path.
            string upperEntityPkFld = string.Format("{0}_{1}_{2}",bindingPath.Replace('.','_'), bdEntity.TableName, bdField.FieldName).ToUpperInvariant();
            string relaName = string.Format("Rela_{0}", upperEntityPkFld).ToUpperInvariant();
            DataTable dt = null;

            // Only plain columns of the target are taken. Nested base-data and lookup fields are
            // excluded, so base data is never expanded a second level.
            List<Field> fldTpls = bdEntity.Fields.Where(f => !string.IsNullOrEmpty(f.FieldName) 
                && f.ElementType != TextBlockFieldElementType 
                && !(f is BaseDataField) && !(f is ILookUpField))
                .OrderBy(f => f.Name[ctx.UserLocale.LCID]).ToList();

            IEnumerable<Field> fldsNeedSelect = getNeedFields.Invoke(fldTpls, bdBusiInfo);

            StringBuilder sbKeys = new StringBuilder();
            Dictionary<string, string> key2Mapping = new Dictionary<string, string>();
            Dictionary<string, string> key2Caption = new Dictionary<string, string>();

            // The head key is always selected first, because the relation and primary key depend
            // on it.
            sbKeys.Append(bdBusiInfo.GetForm().PkFieldName);

            Dictionary<string, string> strKeys = new Dictionary<string, string>();
            foreach (Field f in fldsNeedSelect)
            {
                // 注册字段
                string key = ParseSelectKey(ctx, bdBusiInfo, f, sbKeys, key2Mapping, key2Caption, strKeys);
                if (!string.IsNullOrEmpty(key))
                {
                    sbKeys.Append(",").Append(key);
                }
            }
            
            foreach (var subEntity in subEntitys)
            {
                    IEnumerable<Field> subEtryfldTpls = subEntity.Fields.Where(f => !string.IsNullOrEmpty(f.FieldName) 
                        && f.ElementType != TextBlockFieldElementType 
                        && !(f is BaseDataField) 
                        && !(f is ILookUpField)).OrderBy(f => f.Name[ctx.UserLocale.LCID]);

                    IEnumerable<Field> subEntyfldsNeedSelect = getNeedFields.Invoke(subEtryfldTpls, bdBusiInfo);
                    foreach (Field f in subEntyfldsNeedSelect)
                    {
                        // 注册字段
                        string key = ParseSelectKey(ctx, bdBusiInfo, f, sbKeys, key2Mapping, key2Caption, strKeys);
                        if (!string.IsNullOrEmpty(key))
                        {
                            sbKeys.Append(",").Append(key);
                        }
                    }
                
            }

            string sqlWhere = "";

                // The target rows are limited to the collected key literals, and rows with a null
                // key are excluded.
                sqlWhere = string.Format(" {0} in ({1}) and {2} IS NOT NULL ",
                    headPkFld, string.Join(",", relaPks), headPkFld);


            // A table with the same derived name already exists when this path and lookup were
            // processed before; it is reused without adding another relation.
            if (ds.Tables.Contains(upperEntityPkFld))
            {
                dt = ds.Tables[upperEntityPkFld];
            }
            else
            {

                QueryBuilderParemeter qp = new QueryBuilderParemeter
                {
                    FormId = bdBusiInfo.GetForm().Id,
                    BusinessInfo = bdBusiInfo,
                    SelectItems = SelectorItemInfo.CreateItems(sbKeys.ToString()),
                    FilterClauseWihtKey = sqlWhere
                };

                QueryObject qoEntity = ServiceHelper.GetService<Kingdee.BOS.Contracts.IQueryService>().GetQueryObject(ctx, qp);
         
                // Any exception from building or running the query returns null before captions
                // are written, and no table is added to ds.
                try
                {
                    string sqlBaseData = ToSqlQueryString(qoEntity, strKeys);
                    // No parameters are passed because the key values are already inlined in the
                    // WHERE clause.
                    using (DataSet dsEntity = Kingdee.BOS.App.Data.DBUtils.ExecuteDataSet(ctx, sqlBaseData))
                    {
                        DataTable dtTemp = dsEntity.Tables[0];
                        dtTemp.TableName = upperEntityPkFld;
                        // The target key is converted to the type of the parent lookup column, as
                        // Do_Entity does for entries, so the relation can be created. The first
                        // row that fails to import ends the copy.
                        if (dtTemp.Columns[headPkFld] != null && parent.Columns[bdField.Key] != null 
                            && dtTemp.Columns[headPkFld].DataType != parent.Columns[bdField.Key].DataType)
                        {
                            dt = dtTemp.Clone();
                            dt.Columns[headPkFld].DataType = parent.Columns[bdField.Key].DataType;

                            try
                            {
                                foreach (DataRow copyRow in dtTemp.Rows)
                                {
                                    dt.ImportRow(copyRow);
                                }
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                        else
                        {
                            dt = dtTemp.Copy();
                        }
   
                        // The target key becomes the primary key. Duplicate rows are collapsed to
                        // distinct rows over all columns before it is set again.
                        if (dt.PrimaryKey.Count() == 0 && dt.Columns.Contains(headPkFld))
                        {
                            try
                            {
                                dt.PrimaryKey = new DataColumn[] {dt.Columns[headPkFld]};
                            }
                            catch (ArgumentException)
                            {
                                string[] colName = new string[dt.Columns.Count];
                                int i = 0;
                                foreach (DataColumn column in dt.Columns)
                                {
                                    colName[i++] = column.ColumnName;
                                }
                                dt = dt.DefaultView.ToTable(true, colName);
                                dt.PrimaryKey = new DataColumn[] {dt.Columns[headPkFld]};
                            }
                        }

                        ds.Tables.Add(dt);

                        // The relation goes from the parent lookup column to the target key, with
                        // no constraints, after the locales are aligned.
                        if (parent != null)
                        {
                            var pc = parent.Columns[bdField.Key];
                            var cc = dt.Columns[headPkFld];
                            if (pc != null && cc != null)
                            {
                                DataRelation dr = new DataRelation(relaName, pc, cc, false);
                                if (parent.Locale.LCID != dt.Locale.LCID)
                                {
                                    dt.Locale = parent.Locale;
                                }
                                dt.ParentRelations.Add(dr);
                            }

                        }
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }

            // 求FIELD名称映射
            if (dispNameDicts != null)
            {
                // The table name itself is recorded as hidden. The parent's lookup column caption
                // moves to the relation path, and the parent column becomes hidden. For example, a
                // visible caption "Material" on the lookup column moves to the relation key, and
                // the column's own entry becomes "NOTDISP_Material".
                string bdCaption = bdField.Name[ctx.UserLocale.LCID];
                if (!dispNameDicts.ContainsKey(upperEntityPkFld.ToUpperInvariant()))
                {
                    string notDisp = "NOTDISP_" + bdCaption;
                    dispNameDicts.Add(upperEntityPkFld.ToUpperInvariant(), notDisp);
                }
                // The key uses the field's column name, FieldName, not its Key, under the parent
                // binding path.
                string controlkey = (bindingPath + "." + bdField.FieldName).ToUpperInvariant();
                string colCaption = "";
                if (dispNameDicts.ContainsKey(controlkey))
                {
                    colCaption = dispNameDicts[controlkey];
                    dispNameDicts[controlkey] = "NOTDISP_" + dispNameDicts[controlkey];
                }
                else
                {
                    colCaption = bdCaption;
                }

                string upperEntityPkFldFullName = (bindingPath + "." + relaName).ToUpperInvariant();
                if (!dispNameDicts.ContainsKey(upperEntityPkFldFullName))
                {
                    dispNameDicts.Add(upperEntityPkFldFullName, colCaption);
                }

                foreach (var item in key2Mapping)
                {
                    // Column captions of the base-data table are keyed under the relation path, so
                    // they sit below the lookup column in the caption tree.
                    string itemFldName = (upperEntityPkFldFullName + "." + item.Value).ToUpperInvariant();
                    if (!dispNameDicts.ContainsKey(itemFldName))
                    {
                        if (key2Caption.ContainsKey(item.Key))
                        {
                            dispNameDicts.Add(itemFldName, key2Caption[item.Key]);
                        }
                        else if (bdBusiInfo.GetField(item.Key) != null)
                        {
                            dispNameDicts.Add(itemFldName, bdBusiInfo.GetField(item.Key).Name[ctx.UserLocale.LCID]);
                        }
                        else
                        {
                            dispNameDicts.Add(itemFldName, "NOTDISP_" + item.Value);
                        }
                    }
                }
                string pkCtlFldFullName = (upperEntityPkFldFullName + "." + headPkFld).ToUpperInvariant();
                if (!dispNameDicts.ContainsKey(pkCtlFldFullName))
                {
                    dispNameDicts.Add(pkCtlFldFullName, ResManager.LoadKDString("主键", "002002030021238", Kingdee.BOS.Resource.SubSystemType.BOS));
                }
            }


            return dt;
        }


        /// <summary>
        ///  注册字段：返回注册使用的字段Key
        /// </summary>
        /// <param name="busiInfo"></param>
        /// <param name="field"></param>
        /// <param name="sb">查询链</param>
        /// <param name="key2FieldName">下一个临时表的列名 key-columnname</param>
        /// <param name="key2FieldCaption">findfield(key) map of caption</param>
        /// <param name="selectKeysToReplace">查询替换的字段 临时值key-真正的查询逻辑</param>
        /// <returns></returns>
        private string ParseSelectKey(Context ctx, BusinessInfo busiInfo, Kingdee.BOS.Core.Metadata.FieldElement.Field 
            field, StringBuilder sb, Dictionary<string, string> key2FieldName, 
            Dictionary<string, string> key2FieldCaption, Dictionary<string, string> selectKeysToReplace = null)
        {
            // A field whose key is already registered returns null, so the caller adds nothing.
            // Keys in key2FieldName are upper-cased field keys and values are result column names.
            if (key2FieldName.ContainsKey(field.Key.ToUpperInvariant()))
            {
                return null;
            }

            QueryInfo queryInfo = busiInfo.GetQueryInfo();

            // 下拉选控件对应的是基础资料字段
            if (field is BaseDataField)
            {
                // Base-data fields with these lookup types, a target object and an entry in
                // SelectRefFieldsMap expand into the field key plus each referenced property.
                if ((field as ILookUpField).LookUpType == (int)EnumLookUpType.EnumLookUpByField 
                    || (field as ILookUpField).LookUpType == 400
                    || (field as ILookUpField).LookUpType == 402
                    || (field as ILookUpField).LookUpType == 401)
                {
                    if ((field as ILookUpField).LookUpObject != null && busiInfo.GetQueryInfo().SelectRefFieldsMap.ContainsKey(field.Key))
                    {
                        string fieldName = field.Key;
                        key2FieldName.Add(field.Key.ToUpperInvariant(), field.Key.ToUpperInvariant());
                        key2FieldCaption.Add(field.Key.ToUpperInvariant(), field.Name[ctx.UserLocale.LCID]);
                        List<SelectField> refFields = queryInfo.SelectRefFieldsMap[field.Key];

                        string formId = (field as ILookUpField).LookUpObject.FormId;
                        // The target form's layout is loaded so that lookup captions can use the
                        // caption shown on the target form.
                        MetadataXmlReader reader = new MetadataXmlReader(ctx);
                        var entityInfo = ((FormMetadata)reader.Load(formId, true, true, false, 0, false));

                        LayoutInfo layoutInfo = entityInfo.GetLayoutInfo();

                        foreach (var selRef in refFields)
                        {
                            if (string.Compare(selRef.FieldName, field.Key, true) != 0)
                            {
                                string fld = selRef.FieldName;
                                // Property columns are aliased by their FieldName, cut to 30
                                // characters.
                                if (fld.Length > 30)
                                {
                                    fld = fld.Substring(0, 30);
                                }
                                
                                
                                // 处理下拉选项后的查询内容
                                string fieldItem = string.Format("{0} As {1}", selRef.Key, fld);
                                // A property is skipped when its key or its alias is already
                                // registered, so two properties never produce the same result
                                // column.
                                if (!key2FieldName.ContainsKey(selRef.Key.ToUpperInvariant()) 
                                    && !key2FieldName.ContainsValue(fld.ToUpperInvariant()))
                                {
                                    fieldName = fieldName + "," + fieldItem;
                                    key2FieldName.Add(selRef.Key.ToUpperInvariant(), fld.ToUpperInvariant());
                                    string fieldItemCap = selRef.Caption[ctx.UserLocale.LCID];
                                    if (selRef is SelectLookUpField)
                                    {
                                        FieldAppearance apf = layoutInfo.GetFieldAppearance((selRef as SelectLookUpField).DispalyFieldName);
                                        if (apf != null)
                                        {
                                            // A lookup property's caption becomes "Field.Caption",
                                            // for example "Material.Name", when the target layout
                                            // has an appearance for the displayed field.
                                            fieldItemCap = string.Format("{0}.{1}", field.Name[ctx.UserLocale.LCID], apf.Caption[ctx.UserLocale.LCID]);
                                        }
                                    }
                                    key2FieldCaption.Add(selRef.Key.ToUpperInvariant(), fieldItemCap);
                                }
                            }
                        }
                        // Returns a comma-separated fragment, for example "FX,FX.FY As FY", which
                        // the caller appends to the select list as it is.
                        return fieldName;
                    }
                }
            }

            //辅助资料组合字段(特性组合)
            if (field.ElementType == RelatedFlexGroupFieldElementType 
                && queryInfo.SelectRefFieldsMap.ContainsKey(field.Key))
            {
                string fieldName = field.Key;

                List<SelectField> refFields = queryInfo.SelectRefFieldsMap[field.Key];

                string src = "";
                string fldsep = " || ';' || ";
                string srcKey = field.Key;

                key2FieldName.Add(field.Key.ToUpperInvariant(), field.FieldName.ToUpperInvariant());
                key2FieldCaption.Add(field.Key.ToUpperInvariant(), field.Name[ctx.UserLocale.LCID]);
                foreach (var selRef in refFields)
                {
                    if (string.Compare(selRef.FieldName, field.Key, true) != 0)
                    {

                        // Property aliases turn dots into underscores and are cut to 30
                        // characters, for example FX.FY becomes FX_FY.
                        string fld = selRef.Key.Replace('.', '_');
                        if (fld.Length > 30)
                        {
                            fld = fld.Substring(0, 30);
                        }
                       
                        // 处理下拉选项后的查询内容
                        string fieldItem = string.Format("{0} As {1}", selRef.Key, fld);
                        // The duplicate test here compares the property's FieldName against the
                        // registered column names, not its alias.
                        if (!key2FieldName.ContainsKey(selRef.Key.ToUpperInvariant()) 
                            && !key2FieldName.ContainsValue(selRef.FieldName.ToUpperInvariant()))
                        {
                            fieldName = fieldName + "," + fieldItem;

                            // Non-display properties are still selected but get no caption entry
                            // and are not part of the joined expression.
                            if (selRef is SelectFlexField && (selRef as SelectFlexField).IsDisplayProperty
                                && string.Compare((selRef as SelectFlexField).DispalyFieldName, "FOPCODE", true) != 0)
                            {
                                src = src + fldsep + " tochar(" + selRef.GetSelectFieldNameNoAs() + ")";

                                key2FieldName.Add(selRef.Key.ToUpperInvariant(), fld.ToUpperInvariant());
                                key2FieldCaption.Add(selRef.Key.ToUpperInvariant(), selRef.Caption[ctx.UserLocale.LCID]);
                            }
                        }
                    }
                    else
                    {
                        // The entry for the group itself gives the full select text that
                        // ToSqlQueryString will search for and replace.
                        srcKey = selRef.GetSelectFieldName();
                    }

                }

                if (!string.IsNullOrEmpty(src))
                {
                    // src starts with a separator, which Substring removes before the alias is
                    // added.
                    src = string.Format("{0} As {1}", src.Substring(fldsep.Length), field.Key);
                    if (selectKeysToReplace != null)
                    {
                        // The replacement is recorded only when the caller passed a dictionary.
                        selectKeysToReplace.Add(srcKey, src);
                    }
                }
                return fieldName;
            }
            // A large-text field registers two columns: the field key as the title and
            // TagFieldName as the content, each with a localized suffix. It returns a
            // "LARGETEXTKEY=" token with the upper-cased key, which the caller appends to the
            // select list.
            if (field is LargeTextField)
            {
                var ltextFld = field as LargeTextField;
                key2FieldName.Add(field.Key.ToUpperInvariant(), field.Key.ToUpperInvariant());
                key2FieldCaption.Add(field.Key.ToUpperInvariant(), field.Name[ctx.UserLocale.LCID] + ResManager.LoadKDString("_标题", "002002000005099", Kingdee.BOS.Resource.SubSystemType.BOS));
                key2FieldName.Add(ltextFld.TagFieldName.ToUpperInvariant(), ltextFld.TagFieldName.ToUpperInvariant());
                key2FieldCaption.Add(ltextFld.TagFieldName.ToUpperInvariant(), ltextFld.Name[ctx.UserLocale.LCID] +  ResManager.LoadKDString("_内容", "002002000005100", Kingdee.BOS.Resource.SubSystemType.BOS));
                return "LARGETEXTKEY=" + ltextFld.Key.ToUpperInvariant();
            }

            // Any other field is selected by its upper-cased key, with the column named the same.
            if (!key2FieldName.ContainsKey(field.Key.ToUpperInvariant()))
            {
                key2FieldName.Add(field.Key.ToUpperInvariant(), field.Key.ToUpperInvariant());
                key2FieldCaption.Add(field.Key.ToUpperInvariant(), field.Name[ctx.UserLocale.LCID]);
                return field.Key.ToUpperInvariant();
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the SQL text from the query object's parts. When replacements exist, the whole
        /// SELECT is upper-cased before each replacement, so only the inserted expressions keep
        /// their own case. WHERE, ORDER BY and GROUP BY are appended in that order, only when
        /// non-blank. A null query gives an empty string.
        /// </summary>
        private string ToSqlQueryString(QueryObject oQuery, Dictionary<string, string> selectKeysToReplace = null)
        {
            if (oQuery == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();

            string select = oQuery.SQLSelect;
            if (selectKeysToReplace != null && selectKeysToReplace.Count > 0)
            {
                foreach (var pair in selectKeysToReplace)
                {
                    // Replace is ordinal and replaces every occurrence, so a key that is part of a
                    // longer name is replaced inside that name too.
                    select = select.ToUpperInvariant().Replace(pair.Key.ToUpperInvariant(), pair.Value);
                }
            }

            sb.Append(" SELECT ").Append(oQuery.IsDistincted ? " DISTINCT " : "").Append(select);
            sb.Append(" FROM ").Append(oQuery.SQLFrom);

            if (!string.IsNullOrWhiteSpace(oQuery.SQLWhere))
            {
                sb.Append(" WHERE ").Append(oQuery.SQLWhere);
            }

            if (!string.IsNullOrWhiteSpace(oQuery.SQLOrderBy))
            {
                sb.Append(" ORDER BY ").Append(oQuery.SQLOrderBy);
            }
            
            if (!string.IsNullOrWhiteSpace(oQuery.SQLGroupBy))
            {
                sb.Append(" GROUP BY ").Append(oQuery.SQLGroupBy);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Keeps only the fields whose key is one of the query metadata's select fields.
        /// </summary>
        IEnumerable<Field> GetNeedFields_Ori(IEnumerable<Field> ori, BusinessInfo busiInfo)
        {
            List<string> selectflds = busiInfo.GetQueryInfo().SelectFields.Select(s => s.Key).ToList();
            return ori.Where(f => selectflds.Contains(f.Key)).ToList();
        }

        /// <summary>
        /// Adds each field's control field when the control field's entity has a Seq no greater
        /// than the field's own entity. It then keeps only keys known to the query metadata, the
        /// same filter GetNeedFields_Ori uses.
        /// </summary>
        IEnumerable<Field> GetNeedFields_Ext(IEnumerable<Field> ori, BusinessInfo busiInfo)
        {
            IEnumerable<Field> controlFlds = ori.Where(f => f.ControlField != null 
                && f.ControlField.Entity.Seq <= f.Entity.Seq).Select(f => f.ControlField).Distinct();
            IEnumerable<Field> newOri = ori.Union(controlFlds).Distinct();
            
            List<string> selectflds = busiInfo.GetQueryInfo().SelectFields.Select(s => s.Key).ToList();
            return newOri.Where(f => selectflds.Contains(f.Key)).ToList();
        }

        /// <summary>
        /// With no binding columns every field counts as bound. Otherwise a field counts when some
        /// binding column contains both the table name and the field name, compared as
        /// case-insensitive substrings. For example, "T_X.FQTY" matches table T_X and field FQTY.
        /// </summary>
        bool IsBindingField(string fieldName, string tableName)
        {
            if (this.BillDesignInfoBindingColumns.Count < 1)
            {
                return true;
            }

            var qtyMulDatas = this.BillDesignInfoBindingColumns.Where(c => c.ToUpperInvariant().Contains(tableName.ToUpperInvariant()) && c.ToUpperInvariant().Contains(fieldName.ToUpperInvariant()));

            if (qtyMulDatas.Any())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the head entry key of one stored record as text, or the given default when the
        /// head has no table or the table is empty. TOP 1 without ORDER BY leaves the chosen row up
        /// to the database.
        /// </summary>
        private string GetFirstRecordPk(Context ctx, BusinessInfo busiInfo, string pkFieldValue)
        {
            string firstRowPk = pkFieldValue;
            HeadEntity headEntity = (HeadEntity)busiInfo.Entrys.Where(ent => ent is HeadEntity).FirstOrDefault();
            
            string tblName = headEntity.TableName;
            if (string.IsNullOrEmpty(tblName))
            {
                return firstRowPk;
            }

            // Column and table names come from metadata and are inlined, since identifiers cannot
            // be passed as parameters.
            string sqlQry = string.Format("SELECT top 1 {0} FROM {1} ", headEntity.EntryPkFieldName, tblName);
            using (IDataReader reader = Kingdee.BOS.App.Data.DBUtils.ExecuteReader(ctx, sqlQry, true))
            {
                object objid = null;
                // Only the first row is read; the break leaves the loop right after it.
                while (reader.Read())
                {
                    objid = reader[headEntity.EntryPkFieldName];
                    break;
                }
                reader.Close();
                if (objid == null)
                {
                    return firstRowPk;
                }
                else
                {
                    firstRowPk = objid.ToString();
                    return firstRowPk;
                }
            }
        }

        /// <summary>
        /// Selects every field of the form whose EntityKey equals the entity key, ignoring case,
        /// each as a reference selector item.
        /// </summary>
        private List<SelectorItemInfo> GetSelectItems(BusinessInfo info, Entity entity)
        {
            List<SelectorItemInfo> res = new List<SelectorItemInfo>();
            List<Field> mainFields = info.GetFieldList().Where(f => f.EntityKey.Equals(entity.Key, StringComparison.InvariantCultureIgnoreCase)).ToList();
            foreach (Field field in mainFields)
            {
                SelectorRefItemInfo selectorItemInfo = new SelectorRefItemInfo(field.Key);
                res.Add(selectorItemInfo);
            }
            return res;
        }

        /// <summary>
        /// Parses "LCID==text" pairs separated by "#%". For example, "2052==A#%1033==B" gives
        /// {2052: "A", 1033: "B"}. Splitting at most twice keeps any later "==" inside the text.
        /// Pairs with an empty side are skipped, a repeated locale id keeps its last text, and a
        /// non-numeric id throws FormatException.
        /// </summary>
        private Kingdee.BOS.LocaleValue ParseLocaleValue(string localeValueString)
        {
            LocaleValue localeValue = new LocaleValue();
            if(string.IsNullOrEmpty(localeValueString))
            {
                return localeValue;
            }
            string[] arrLz = localeValueString.Split(new string[] { "#%" }, StringSplitOptions.RemoveEmptyEntries);
            foreach(var item in arrLz)
            {
                string[] arrD = item.Split(new string[] { "==" }, 2, StringSplitOptions.RemoveEmptyEntries);
                if(arrD.Length>=2)
                {
                    localeValue[int.Parse(arrD[0])] = arrD[1];
                }
            }
            return localeValue;
        }


        /// <summary>
        /// 获取报表中的某一列的数据源,用于列表
        /// </summary>
        /// <param name="ctx">session</param>
        /// <param name="FormId">报表的表单ID</param>
        /// <param name="ColumnInfo">报表列的数据源字段</param>
        /// <param name="strOrderByClauseWithKey">排序</param>
        /// <param name="strFilterClauseWihtKey">过滤条件</param>
        /// <returns>DataSet</returns>
        public DataSet GetListReportData(Context ctx, string FormId, List<ColumnField> ColumnInfo, string strOrderByClauseWithKey, string strFilterClauseWihtKey)
        {
            // Resolves the requested column keys into select items, including base-data
            // properties, flex-group concatenations and control fields. It runs one query that
            // returns at most one row, with the given key-based filter and order clauses.
            DataSet ds = new DataSet();
            // The select-field map and the form metadata are loaded separately, and each load
            // reads the same form's metadata.
            Dictionary<string, List<SelectField>> selFldMap = this.GetSelectRefFieldsMap(ctx, FormId);

            MetaDataService service = new MetaDataService();
            FormMetadata formMeta =(FormMetadata)service.Load(ctx, FormId,true);
            Dictionary<string, string> selectKeysToReplace = new Dictionary<string, string>();
            List<string> selectKeys = this.ParseSelectKey(formMeta, selFldMap, ColumnInfo.Select(p=>p.Key).ToList(), selectKeysToReplace);

            QueryBuilderParemeter qp = new QueryBuilderParemeter
            {
                FormId = FormId,
                BusinessInfo =  formMeta.BusinessInfo ,
                SelectItems = SelectorItemInfo.CreateItems(string.Join(",", selectKeys)),
                FilterClauseWihtKey = strFilterClauseWihtKey,
                OrderByClauseWihtKey = strOrderByClauseWithKey
            };
            // When no key can be resolved, an empty DataSet with no tables is returned.
            if (qp.SelectItems.Count <= 0)
            {
                return ds;
            }

            QueryService qSer = new QueryService();
            QueryObject qo = qSer.GetQueryObject(ctx, qp);
            // The list version of the SQL builder adds TOP 1, so only a single row is fetched.
            string strSql = this.ToSqlQueryStringListReport(qo, selectKeysToReplace);
            ds = DBUtils.ExecuteDataSet(ctx, strSql);
            return ds;
        }

        /// <summary>
        /// 修改查询语句的行数，加上top关键字
        /// </summary>
        /// <param name="oQuery"></param>
        /// <param name="selectKeysToReplace"></param>
        /// <returns></returns>
        private string ToSqlQueryStringListReport(QueryObject oQuery, Dictionary<string, string> selectKeysToReplace = null)
        {
            // Works like ToSqlQueryString but puts TOP 1 in front of the select list, so DISTINCT
            // queries read "SELECT DISTINCT TOP 1 ...". As there, the select text is upper-cased
            // only when replacements exist.
            if (oQuery == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();

            string select = oQuery.SQLSelect;

            select = string.Format(" TOP 1 {0}", select);

            if (selectKeysToReplace != null && selectKeysToReplace.Count > 0)
            {
                foreach (var pair in selectKeysToReplace)
                {
                    select = select.ToUpperInvariant().Replace(pair.Key.ToUpperInvariant(), pair.Value);
                }
            }

            sb.Append(" SELECT ").Append(oQuery.IsDistincted ? " DISTINCT " : "").Append(select);
            sb.Append(" FROM ").Append(oQuery.SQLFrom);

            if (!string.IsNullOrWhiteSpace(oQuery.SQLWhere))
            {
                sb.Append(" WHERE ").Append(oQuery.SQLWhere);
            }

            if (!string.IsNullOrWhiteSpace(oQuery.SQLOrderBy))
            {
                sb.Append(" ORDER BY ").Append(oQuery.SQLOrderBy);
            }

            if (!string.IsNullOrWhiteSpace(oQuery.SQLGroupBy))
            {
                sb.Append(" GROUP BY ").Append(oQuery.SQLGroupBy);
            }

            return sb.ToString();
        }


        /// <summary>
        /// Returns a copy of the table where each large-text content column (TagFieldName) is a
        /// string. Content bytes are decoded as UTF-8. When the field's own key column is null or
        /// blank, or the content is not a byte array, the content becomes an empty string. All
        /// other columns are copied as they are.
        /// </summary>
        private DataTable UpdateTextBlock(Context ctx, DataTable argDataTable, List<LargeTextField> textBlockFields)
        {
            DataTable dt = new DataTable();
            // Clone copies only the schema, so column types can still change before any row is
            // added.
            dt = argDataTable.Clone();
            var imgDictField = textBlockFields.ToDictionary(p => p.TagFieldName, StringComparer.OrdinalIgnoreCase);
            foreach (DataColumn item in dt.Columns)
            {
                if (imgDictField.ContainsKey(item.ColumnName))
                {
                    item.DataType = typeof(string);
                }
            }

            foreach (DataRow dr in argDataTable.Rows)
            {
                DataRow row = dt.NewRow();
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    string columnName = dt.Columns[i].ColumnName;
                    if (imgDictField.ContainsKey(columnName))
                    {
                        var lfld = imgDictField[columnName];
                        // The key is lower-cased before lookup, but DataRow column lookup ignores
                        // case when no exact match exists.
                        if (dr[((AbstractElement)lfld).Key.ToLowerInvariant()] is DBNull || dr[((AbstractElement)lfld).Key.ToLowerInvariant()] == null || string.IsNullOrEmpty(dr[((AbstractElement)lfld).Key.ToLowerInvariant()].ToString().Trim()))
                        {
                            row[i] = string.Empty;
                            continue;
                        }
                        var val=dr[i] as byte[];
                        string str =null;
                        if (val != null)
                        {
                            str = System.Text.Encoding.UTF8.GetString(val);
                            row[i] = str;
                        }
                        else
                        {
                            row[i] = string.Empty;
                        }
                    }
                    else
                    {
                        row[i] = dr[i];
                    }
                }
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// 图片处理
        /// </summary>
        /// <param name="ctx">当前会话</param>
        /// <param name="argDataTable">数据源</param>
        /// <param name="imgfileFields">图片字段</param> 
        /// <returns></returns>
        private DataTable UpdateDataTable(Context ctx, DataTable argDataTable, List<Field> imgfileFields)
        {
            // Returns a copy of the table where each image column, matched by field key, becomes a
            // byte array. A null or blank value is left empty. Any other value is fetched through
            // GetImageByte using the field's file-server download setting. All other columns are
            // copied unchanged.
            DataTable dt = new DataTable();
            dt = argDataTable.Clone();
            var imgDictField = imgfileFields.ToDictionary(p => p.Key, StringComparer.OrdinalIgnoreCase);
            foreach (DataColumn item in dt.Columns)
            {
                if (imgDictField.ContainsKey(item.ColumnName))
                {
                    item.DataType = typeof(byte[]);
                }
            }
        
            foreach (DataRow dr in argDataTable.Rows)
            {
                DataRow row = dt.NewRow();

                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    string columnName = dt.Columns[i].ColumnName;
                    if (imgDictField.ContainsKey(columnName))
                    {
                        var fld = imgDictField[columnName];
                        if (dr[((AbstractElement)fld).Key.ToLowerInvariant()] is DBNull || dr[((AbstractElement)fld).Key.ToLowerInvariant()] == null || string.IsNullOrEmpty(dr[((AbstractElement)fld).Key.ToLowerInvariant()].ToString().Trim()))
                        {
                            row[i] = null;
                            continue;
                        }
                        FileServerField fsFld = fld as FileServerField;
                        row[i] = GetImageByte(ctx,dr[i], fsFld.ExDownLoadUrl);
                    }
                    else
                    {
                        row[i] = dr[i];
                    }
                }
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// 根据图片ID返回图片数据
        /// </summary>
        /// <param name="ctx">当前会话</param>
        /// <param name="value">图片ID</param>
        /// <param name="downloadUrl">附件服务器的URL</param>
        /// <returns>byte[]</returns>
        private byte[] GetImageByte(Context ctx,object value, string downloadUrl)
        {
            // A value that is not a GUID is treated as a URI, and its bytes are downloaded with
            // WebClient. A GUID is treated as a file id and read through the file service.
            // downloadUrl plays no part in either path.
            byte[] bytes = null;
            Guid guid=Guid.Empty;
            // Guid.TryParse accepts the usual GUID formats, with or without dashes and braces.
            bool isGuid= Guid.TryParse(value.ToString(), out guid);
            if (!isGuid)
            {
                UriBuilder iconUri = new UriBuilder(value.ToString());
                Uri fileUri = iconUri.Uri;
                using (WebClient webClient = new WebClient())
                {
                    bytes = webClient.DownloadData(fileUri);
                }
                return bytes;
            }
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(value))
            {
                IUpDownloadService upload = FileServiceContainer.GetUpDownloadService();
                TFileInfo info = new TFileInfo()
                {
                    FileId = value.ToString(),
                    CTX = ctx
                };
                bytes = upload.GetFileData(info);
            }
            return bytes;
        }


        #region 根据字段顺序解析查询应该查询的字段
        /// <summary>
        /// 获取报表中的所有数据源字段ID对应的字段数据
        /// </summary>
        /// <param name="ctx">session</param>
        /// <param name="formId">报表的表单ID</param>
        /// <returns></returns>
        public Dictionary<string, List<SelectField>> GetSelectRefFieldsMap(Context ctx, string formId)
        {
            // Loads the form's metadata and returns the QueryInfo map from each field key to the
            // select fields it can expand into.
            MetaDataService service = new MetaDataService();
            FormMetadata formMeta =(FormMetadata)service.Load(ctx, formId,true);
            QueryInfo queryInfo = new QueryInfo(formMeta.BusinessInfo);
            return queryInfo.SelectRefFieldsMap;
        }
        /// <summary>
        /// 根据selectfield和字段顺序解析字段
        /// </summary>
        /// <param name="srcBillMetadata"></param>
        /// <param name="selFldMap"></param>
        /// <param name="selectedFieldKeys"></param>
        /// <returns></returns>
        private List<string> ParseSelectKey(FormMetadata srcBillMetadata,Dictionary<string, List<SelectField>> selFldMap, List<string> selectedFieldKeys, Dictionary<string, string> selectKeysToReplace = null)
        {
            // Resolves each requested key to a field: first directly, then by the part before the
            // first dot, then by searching the map for a select field with that key. Unresolved
            // keys are dropped. Each field is expanded once, and its control field once. The
            // original key is added last unless already present, so the returned list keeps
            // request order without duplicates.
            List<string> res = new List<string>();
            List<string> selectKeys = new List<string>();
            List<string> selectflgs = new List<string>();
            foreach (var key in selectedFieldKeys)
            {
                string newKey = key;

                Field fld = srcBillMetadata.BusinessInfo.GetField(newKey);
                if (fld == null)
                {
                    // For example, FX.FY is not a field key, so the part before the dot, FX, is
                    // tried.
                    newKey = key.Split('.').FirstOrDefault();
                    fld = srcBillMetadata.BusinessInfo.GetField(newKey);
                }
                if (fld == null)
                {
                    foreach (var selKey in selFldMap)
                    {
                        if (selKey.Value == null)
                        {
                            continue;
                        }
                        if (selKey.Value.Any(m => m.Key.EqualsIgnoreCase(key)))
                        {
                            newKey = selKey.Key;
                            fld = srcBillMetadata.BusinessInfo.GetField(newKey);
                            break;
                        }
                    }
                }

                if (fld == null)
                {
                    continue;
                }

                // selectflgs stops a field from being expanded again when several requested keys
                // resolve to it.
                if (!selectflgs.Contains(fld.Key) && selFldMap.ContainsKey(fld.Key))
                {
                    selectflgs.Add(fld.Key);
                    List<SelectField> usefulField = selFldMap[fld.Key];

                    if (fld is BaseDataField)
                    {
                        foreach (var u in usefulField)
                        {
                            if (!selectKeys.Contains(u.Key))
                            {
                                // Every base-data select field is aliased by its FieldName, cut to
                                // 30 characters.
                                string formatStr = string.Format("{0} AS {1}", u.Key, TruncateColName(u.FieldName));
                                res.Add(formatStr);
                                selectKeys.Add(u.Key);
                            }
                        }
                    }
                    else if (fld is RelatedFlexGroupField)
                    {
                        List<string> strParams = new List<string>();
                        string main = fld.Key;
                        string ctrlKey2 = string.Empty;
                        foreach (var u in usefulField)
                        {
                            // The group's own entry gives the select expression to replace and the
                            // column name to keep as the alias.
                            if (u.Key.EqualsIgnoreCase(fld.Key))
                            {
                                main = u.GetSelectFieldName();
                                ctrlKey2 = u.FieldName;
                                continue;
                            }
                            if (selectKeys.Contains(u.Key))
                            {
                                continue;
                            }
                            if (u is SelectFlexField && (u as SelectFlexField).IsDisplayProperty
                                && !(u as SelectFlexField).DispalyFieldName.EqualsIgnoreCase("FOPCODE"))
                            {
                                string formatStr = string.Format("{0} AS {1}", u.Key, TruncateColName(u.Key.Replace(".", "_")));
                                res.Add(formatStr);
                                selectKeys.Add(u.Key);

                                string sFieldName = u.GetSelectFieldNameNoAs();
                                if (!strParams.Contains(sFieldName))
                                {
                                    strParams.Add(sFieldName);
                                }
                            }
                        }

                        if (strParams.Count > 0 && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(main) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(ctrlKey2))
                        {
                            // Each display property becomes ISNULL(TOCHAR(x),''), so a null part
                            // yields an empty piece and does not void the whole text. For example,
                            // a and b give "ISNULL(TOCHAR(a),'') || ';' || ISNULL(TOCHAR(b),'') AS
                            // FCOL".
                            string strValue = string.Join(" || ';' || ", strParams.Select(r => string.Format("ISNULL(TOCHAR({0}),'')", r)).ToList());
                            strValue = string.Format("{0} AS {1}", strValue, ctrlKey2);


                            if (selectKeysToReplace != null)
                            {
                                if (!selectKeysToReplace.ContainsKey(fld.Key))
                                {
                                    selectKeysToReplace.Add(main, strValue);
                                }
                            }
                        }
                    }
                }
                // A control field's select fields are added once, aliased by their FieldName
                // without truncation.
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(fld.ControlFieldKey) && !selectflgs.Contains(fld.ControlFieldKey) && selFldMap.ContainsKey(fld.ControlFieldKey))
                {
                    selectflgs.Add(fld.ControlFieldKey);
                    List<SelectField> controlFields = selFldMap[fld.ControlFieldKey];
                    foreach (var ctrlFld in controlFields)
                    {
                        string fldNameAs = string.Format("{0} As {1}", ctrlFld.Key, ctrlFld.FieldName);
                        if (!selectKeys.Contains(ctrlFld.Key))
                        {
                            res.Add(fldNameAs);
                            selectKeys.Add(ctrlFld.Key);
                        }
                    }
                }

                // The requested key is also selected as it is, so a property key like FX.FY
                // appears alongside the expanded columns.
                if (!selectKeys.Contains(key))
                {
                    res.Add(key);
                    selectKeys.Add(key);
                }

            }

            return res;
        }
        #endregion




        /// <summary>
        /// 转换KSQL
        /// </summary>
        /// <param name="ctx">上下文信息</param>
        /// <param name="kSQL">KSQL</param>
        /// <param name="targetDbTypes">目标数据库类型</param>
        /// <returns></returns>
        public string TranslateKSQL(Context ctx, string kSQL, int[] targetDbTypes)
        {
            // Translates the KSQL once for each target database type. Header comment lines appear
            // only when there is more than one target, and any type other than SQL Server, MySQL
            // or PostgreSQL is labelled Oracle. A translation error writes its message in place of
            // that target's SQL, so the other targets are still translated. An empty array returns
            // an empty string.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < targetDbTypes.Length; i++)
            {
                if (targetDbTypes.Length > 1)
                {
                    if (targetDbTypes[i] == (int)DatabaseType.MSSQL)
                    {
                        sb.AppendLine("--TO SQL SERVER:");
                    }
                    else if (targetDbTypes[i] == (int)DatabaseType.MySql)
                    {
                        sb.AppendLine("--TO MYSQL:");
                    }
                    else if (targetDbTypes[i] == (int)DatabaseType.Postgres)
                    {
                        sb.AppendLine("--TO PostgreSQL:");
                    }
                    else
                    {
                        sb.AppendLine("--TO ORACLE:");
                    }
                }
                try
                {
                    sb.AppendLine(TransUtil.Translate(kSQL, System.Convert.ToInt32(targetDbTypes[i])));
                }
                catch (SqlTranslateException ex)
                {
                    sb.AppendLine(ex.Message.ToString());
                }
            }
            return sb.ToString();
        }

    }
}
