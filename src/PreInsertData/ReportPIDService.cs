/*
 * Exports and re-imports, as pre-inserted data, the open-report record that belongs to a form.
 * Generate asks DevReportService either for the report's localized detail or for its template
 * objects, and wraps the result in one ReportData_L or one ReportData. For the localized detail it
 * takes the first row of t_BOS_DevReport. ExecuteUpdate writes that object back with an IF EXISTS
 * update-or-insert statement against t_BOS_DevReport_L or t_BOS_DevReport. The statement is keyed
 * by report id, plus locale for names, and every string value enters the SQL text through
 * EscapeSql.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Core.Report;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.PreInsertData
{
    /// <summary>
    /// 开放式报表预置数据
    /// </summary>
    public class ReportPIDService : AbstractInsertDataService
    {
        static ConcurrentDictionary<string, DynamicObjectType> dctDynamicObjectType = new ConcurrentDictionary<string, DynamicObjectType>();
        /// <summary>
        /// 产生预置数据
        /// </summary>
        /// <param name="metaData">对应的业务模块元数据信息</param>
        /// <param name="iLocaleId">语言ID</param>
        /// <returns></returns>
        public override IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId)
        {
            // The form id serves as the report id, so a form without an id produces no data.
            Form form = metaData.BusinessInfo.GetForm();
            if (StringUtils.IsEmpty(form.Id))
                return null;
            // The locale decides which of the two record shapes is produced, and ExecuteUpdate
            // later branches on the same distinction.
            if (IsGenerateMultiLanguageObject(iLocaleId))
            {
                DataSet ds = GetReportDetail(ctx, form.Id, iLocaleId);
                if (ds != null)
                {
                    ReportData_L report_L = null;
                    // Only the first row of the t_BOS_DevReport table in the returned set is used;
                    // a null set, a missing table or a table with no rows all lead to null.
                    DataTable tbReport = ds.Tables["t_BOS_DevReport"];
                    if (tbReport != null && tbReport.Rows.Count > 0)
                    {
                        DataRow dr = tbReport.Rows[0];
                        report_L = new ReportData_L();
                        report_L.PKID = dr["FPKID"].ToString();
                        report_L.LocaleId = iLocaleId;
                        report_L.ReportId = dr["FREPORTID"].ToString();
                        report_L.Name = dr["FNAME"].ToString();
                        return CreateListPreDataStruct(report_L);
                    }

                }
                return null;
            }
            else
            {
                DynamicObjectCollection col = GetReportTemplateObjs(ctx, form.Id);
                if (col != null && col.Count > 0)
                {
                    ReportData report = new ReportData();
                    // A single ReportData receives SetValue for each template object in turn, and
                    // one record is returned however many objects there are.
                    foreach (DynamicObject dy in col)
                    {
                        report.SetValue(dy);
                    }
                    return CreateListPreDataStruct(report);
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// 执行预置数据存储
        /// </summary>
        /// <param name="bAddNotExistsData">是否添加不存在的数据</param>
        /// <returns></returns>
        public override List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData)
        {
            if (data == null)
                return _results;
            if (IsMultiLanguageObject(data))
            {
                // Placeholders {0}, {3} and {5} all carry the report id, while {1}, {4} and {6}
                // carry the locale, written unquoted as a number. On insert the key comes from
                // NewID(), not from the PKID read in Generate.
                string sqlText = @"IF EXISTS(SELECT 1 FROM t_BOS_DevReport_L WHERE FREPORTID='{0}' AND FLOCALEID={1})
     UPDATE t_BOS_DevReport_L SET FNAME='{2}' WHERE FREPORTID='{3}' AND FLOCALEID={4}
ELSE
     INSERT INTO t_BOS_DevReport_L (FPKID,FREPORTID,FLOCALEID,FNAME) VALUES(NewID(),'{5}',{6},'{7}');";

                ReportData_L report_L = data as ReportData_L;
                List<SqlObject> sqlList = new List<SqlObject>();

                // A record with an empty report id produces no statement, so nothing is executed.
                if (!StringUtils.IsEmpty(report_L.ReportId))
                {
                    sqlList.Add(new SqlObject(string.Format(sqlText, EscapeSql(report_L.ReportId),
                        report_L.LocaleId, EscapeSql(report_L.Name), EscapeSql(report_L.ReportId), report_L.LocaleId,
                        EscapeSql(report_L.ReportId), report_L.LocaleId, EscapeSql(report_L.Name)), new List<SqlParam>()));
                }
                if (sqlList.Count > 0)
                {
                    DBUtils.ExecuteBatch(ctx, sqlList);
                }

                return _results;
            }
            else
            {
                // The report id fills {0}, {6} and {7}, while UserDefine, ReportType and CreateId
                // are inserted unquoted. An existing row keeps its creator and gets FMODIFYTIME
                // set; a new row gets FCREATEID and FCREATEDATETIME instead.
                string sqlText = @"IF EXISTS(SELECT 1 FROM t_BOS_DevReport WHERE FREPORTID='{0}')
     UPDATE t_BOS_DevReport SET FBILLFORMID='{1}',FSUBSYSTEMID='{2}',FUSERDEFINE={3},
         FMODIFYTIME=getdate(),FREPORTTYPE={4},FSELECTEDPAGE='{5}'
      WHERE FREPORTID='{6}'
ELSE
      INSERT INTO t_BOS_DevReport (FREPORTID,FBILLFORMID,FSUBSYSTEMID,FUSERDEFINE,FREPORTTYPE,FCREATEID,FCREATEDATETIME,FSELECTEDPAGE)
      VALUES ('{7}','{8}','{9}',{10},{11},{12},getdate(),'{13}');";

                ReportData report = data as ReportData;
                List<SqlObject> sqlList = new List<SqlObject>();

                if (!StringUtils.IsEmpty(report.ReportId))
                {
                    sqlList.Add(new SqlObject(string.Format(sqlText, EscapeSql(report.ReportId), EscapeSql(report.BillFormId),
                        EscapeSql(report.SubSystemId), report.UserDefine, report.ReportType, EscapeSql(report.SelectedPage),
                        EscapeSql(report.ReportId), EscapeSql(report.ReportId), EscapeSql(report.BillFormId), EscapeSql(report.SubSystemId),
                        report.UserDefine, report.ReportType, report.CreateId, EscapeSql(report.SelectedPage)), new List<SqlParam>()));
                }
                if (sqlList.Count > 0)
                {
                    DBUtils.ExecuteBatch(ctx, sqlList);
                }

                return _results;
            }
        }
        /// <summary>
        /// 获取报表信息
        /// </summary>
        /// <param name="pkValue"></param>
        /// <param name="LCID"></param>
        /// <returns></returns>
        private DataSet GetReportDetail(Context ctx, string pkValue, int LCID)
        {
            DevReportService svr = new DevReportService();
            // A positive locale id asks for that language's detail; zero or a negative id uses the
            // overload that takes no locale.
            if (LCID > 0)
                return svr.GetReportDetail(ctx, pkValue, LCID);
            else
                return svr.GetReportDetail(ctx, pkValue);
        }
        /// <summary>
        /// 获取报表模板
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="reportId"></param>
        /// <returns></returns>
        private DynamicObjectCollection GetReportTemplateObjs(Context ctx, string reportId)
        {
            // Supplies the template objects for the non-localized path of Generate, looked up by
            // the report id, which is the form id.
            DevReportService svr = new DevReportService();
            return svr.GetReportTemplateObjs(ctx, reportId);
        }
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(object value)
        {
            // Convert.ToString turns a null object into an empty string, so a null value is
            // written as ''. Each single quote is doubled, so a'b becomes a''b.
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
