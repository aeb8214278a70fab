/*
 * Reads and writes per-user activity statistics for monthly and yearly reports. Each method builds
 * a SQL string from the context's user id, locale LCID and a month, runs it through DBUtils and
 * maps the rows into report objects. Each parameterless overload computes the first day of the
 * previous month and passes it to its month-taking twin, and QueryMonthReport runs the four
 * monthly queries into one MonthReport. SetReportInvisible writes a per-user flag in
 * T_BAS_REPORTSETTING that IsNotPushReport reads back. The class keeps no state between calls.
 */
using Kingdee.BOS.Contracts.K3BD;
using Kingdee.BOS.JSON;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Kingdee.BOS.BusinessEntity.K3BD;
using Kingdee.BOS.BusinessEntity.K3BD.Report;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.VerificationHelper;

namespace Kingdee.BOS.App.Core.K3BD
{
    public class WorkReportService : IWorkReportService
    {

        /// <summary>
        /// Sets the current user's FPUSH flag to '1': it inserts a row when the user has none and
        /// updates the existing row otherwise, so IsNotPushReport returns true for this user
        /// afterwards.
        /// </summary>
        public void SetReportInvisible(Context ctx)
        {
            #region
            //检查表记录是否存在
            string sql = string.Empty;

            // Any returned row, even more than one, sends control to the update branch, which sets
            // the flag on every row for the user.
            string sqlcheck = string.Format("select FUSER from T_BAS_REPORTSETTING where FUSER={0}", ctx.UserId);
            DynamicObjectCollection result =
                DBUtils.ExecuteDynamicObject(ctx, sqlcheck, null, null, CommandType.Text);
            if (result.Count < 1)
            {
                // The positional insert supplies exactly two values, so it depends on the table's
                // column order being the user id first and the flag second.
                sql = string.Format("insert into T_BAS_REPORTSETTING values({0}, '1')", ctx.UserId);
            }
            else
            {
                sql = string.Format("update T_BAS_REPORTSETTING set FPUSH='1' where FUSER={0}", ctx.UserId);
            }
            DBUtils.Execute(ctx, sql);
            #endregion
        }


        /// <summary>
        /// A user with no settings row counts as not opted out, so the method returns false and
        /// reports are still pushed.
        /// </summary>
        public bool IsNotPushReport(Context ctx)
        {
            #region
            string sql = string.Format("select FPUSH from T_BAS_REPORTSETTING where FUSER={0} ", ctx.UserId);
            DynamicObjectCollection result =
                DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text);
            if (result.Count < 1) { return false; }
            // Only the first row's FPUSH is read, and only the character '1' yields true.
            return '1' == Convert.ToChar(result.FirstOrDefault()["FPUSH"]);
            #endregion
        }

        /// <summary>
        /// The month is written with its full time into a {ts'...'} literal, so it matches FMONTH
        /// only when the time part equals the stored value; the parameterless overload always
        /// passes midnight on the first of a month.
        /// </summary>
        public WorkReport QueryWorkReport(Context ctx, DateTime month)
        {
            #region
            string sql = string.Format("select FLOGINDAYS, FTOTALDURATION, FEARLISTTIME, FTOPCOUNTS FROM T_BAS_USERLOGINMONTH where FMONTH = {{ts'{1}'}} and FUSERID={0} ", ctx.UserId, month.ToString("yyyy-MM-dd HH:mm:ss"));
            DynamicObjectCollection result =
                DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text);
            // With no row the result is null, and QueryMonthReport then carries a null WorkReport.
            if (result.Count < 1) { return null; }
            return new WorkReport(result[0]);
            #endregion
        }

        public WorkReport QueryWorkReport(Context ctx)
        {
            #region
            // Today minus one month is formatted as yyyyMM with "01" appended, then parsed back to
            // midnight on that day. Any day in March therefore yields the first of February. In
            // January, AddMonths rolls the year back, giving the first of December of the previous
            // year.
            string monthstr = DateTime.Today.AddMonths(-1).ToString("yyyyMM") + "01";
            DateTime month = DateTime.ParseExact(monthstr, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
            return QueryWorkReport(ctx, month);
            #endregion
        }

        public List<FormReportItem> QueryFormReport(Context ctx, DateTime month)
        {
            #region
            // The inner query ranks the user's object types by FCOUNTS descending, and frank<6
            // keeps the top five. The left join on localized names keeps types that have no name
            // in the user's locale, with FNAME null.
            string sql = string.Format("select FOBJECTTYPEID, FNAME, FCOUNTS, FGROWTH from \r\n(select M.FOBJECTTYPEID, L.FNAME, M.FCOUNTS, M.FGROWTH, row_number() over(order by M.FCOUNTS desc) as frank FROM T_BAS_OPERATIVETRACKMONTH M left join T_META_OBJECTTYPE_L L on M.FOBJECTTYPEID=L.FID and L.FLOCALEID={2} where M.FMONTH = {{ts'{1}'}} and M.FUSERID={0} ) a where frank<6", ctx.UserId, month.ToString("yyyy-MM-dd HH:mm:ss"), ctx.UserLocale.LCID);
            DynamicObjectCollection result =
                DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text);
            // An empty result becomes null rather than an empty list.
            if (result.Count < 1) { return null; }
            return result.Select(r => (FormReportItem)r).ToList();
            #endregion
        }

        public List<FormReportItem> QueryFormReport(Context ctx)
        {
            #region
            // Uses the same previous-month computation as the parameterless QueryWorkReport.
            string monthstr = DateTime.Today.AddMonths(-1).ToString("yyyyMM") + "01";
            DateTime month = DateTime.ParseExact(monthstr, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
            return QueryFormReport(ctx, month);
            #endregion
        }


        /// <summary>
        /// Runs two queries on T_BAS_STCUSERPROCESS for the user and month: one sums all counts,
        /// and the other keeps the three highest-count object types (frank&lt;4) for the item list.
        /// </summary>
        public BusinessProcessReport QueryBusinessProcessReport(Context ctx, DateTime month)
        {
            #region
            string sql1 = string.Format("select sum(FCOUNTS) as counts from T_BAS_STCUSERPROCESS where FMONTH={{ts'{1}'}} and FUSERID={0}", ctx.UserId, month.ToString("yyyy-MM-dd HH:mm:ss"));
            DynamicObjectCollection result1 =
                DBUtils.ExecuteDynamicObject(ctx, sql1, null, null, CommandType.Text);
            // A SUM over no rows returns one row holding NULL. Convert.ToString turns DBNull into
            // an empty string, so processCount becomes 0 instead of failing.
            string counts = Convert.ToString(result1[0]["counts"]);
            int processCount = string.IsNullOrWhiteSpace(counts) ? 0 : Convert.ToInt32(counts);

            string sql = string.Format("select FOBJECTTYPEID,FNAME,FCOUNTS from \r\n(select S.FOBJECTTYPEID, L.FNAME, S.FCOUNTS, row_number() over (order by S.FCOUNTS desc) as frank FROM T_BAS_STCUSERPROCESS S left join T_META_OBJECTTYPE_L L on S.FOBJECTTYPEID=L.FID and L.FLOCALEID={2} where S.FMONTH = {{ts'{1}'}} and S.FUSERID={0}) a where  frank<4", ctx.UserId, month.ToString("yyyy-MM-dd HH:mm:ss"), ctx.UserLocale.LCID);
            DynamicObjectCollection result =
                DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text);
            // Null is returned when the ranked query finds nothing. With the same filter the sum
            // above would also have been 0, so no count is lost.
            if (result.Count < 1) { return null; }
            List<ProcessReportItem> reportItems = result.Select(r => (ProcessReportItem)r).ToList();
            BusinessProcessReport proReport = new BusinessProcessReport { ProcessCount = processCount, ReportItems = reportItems };
            return proReport;
            #endregion
        }

        public BusinessProcessReport QueryBusinessProcessReport(Context ctx)
        {
            #region
            // Uses the same previous-month computation as the parameterless QueryWorkReport.
            string monthstr = DateTime.Today.AddMonths(-1).ToString("yyyyMM") + "01";
            DateTime month = DateTime.ParseExact(monthstr, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
            return QueryBusinessProcessReport(ctx, month);
            #endregion
        }

        /// <summary>
        /// Returns the user's total process count beside the total for all users in the same month.
        /// Both queries are plain sums that always return one row, so this method never returns
        /// null.
        /// </summary>
        public MyProcessReport QueryMyProcessReport(Context ctx, DateTime month)
        {
            #region
            string sql1 = string.Format
                ("select sum(FCOUNTS) as counts from T_BAS_STCUSERPROCESS where FMONTH={{ts'{1}'}} and FUSERID={0}", ctx.UserId, month.ToString("yyyy-MM-dd HH:mm:ss"));
            DynamicObjectCollection myresult =
                DBUtils.ExecuteDynamicObject(ctx, sql1, null, null, CommandType.Text);
            string counts = Convert.ToString(myresult[0]["counts"]);
            int processCount = string.IsNullOrWhiteSpace(counts) ? 0 : Convert.ToInt32(counts);

            // This query has no FUSERID filter, so it sums every user's counts for the month.
            string sql2 = string.Format("select sum(FCOUNTS) as counts from T_BAS_STCUSERPROCESS where FMONTH={{ts'{0}'}}", month.ToString("yyyy-MM-dd HH:mm:ss"));
            DynamicObjectCollection result =
                DBUtils.ExecuteDynamicObject(ctx, sql2, null, null, CommandType.Text);
            string counts2 = Convert.ToString(result[0]["counts"]);
            // The same empty-to-zero handling as the user's own total applies to the all-users
            // total.
            int processCountTotal = string.IsNullOrWhiteSpace(counts2) ? 0 : Convert.ToInt32(counts2);

            return new MyProcessReport { ProcessCount = processCount, ProcessCountAllUsers = processCountTotal };

            #endregion
        }

        public MyProcessReport QueryMyProcessReport(Context ctx)
        {
            #region
            // Uses the same previous-month computation as the parameterless QueryWorkReport.
            string monthstr = DateTime.Today.AddMonths(-1).ToString("yyyyMM") + "01";
            DateTime month = DateTime.ParseExact(monthstr, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
            return QueryMyProcessReport(ctx, month);
            #endregion
        }

        /// <summary>
        /// The four queries run one after another and independently; any of the members may be null
        /// while MyProcessReport is always set.
        /// </summary>
        public MonthReport QueryMonthReport(Context ctx, DateTime month)
        {
            #region
            return new MonthReport
            {
                WorkReport = this.QueryWorkReport(ctx, month),
                FormReport = this.QueryFormReport(ctx, month),
                BusinessProcessReport = this.QueryBusinessProcessReport(ctx, month),
                MyProcessReport = this.QueryMyProcessReport(ctx, month),
            };
            #endregion
        }

        public MonthReport QueryMonthReport(Context ctx)
        {
            #region
            // Uses the same previous-month computation as the parameterless QueryWorkReport.
            string monthstr = DateTime.Today.AddMonths(-1).ToString("yyyyMM") + "01";
            DateTime month = DateTime.ParseExact(monthstr, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
            return QueryMonthReport(ctx, month);
            #endregion
        }

        /// <summary>
        /// Fills the enterprise code and name from the current product container, then reads the
        /// user's single yearly row with the names of linked users, forms and keyword, and finally
        /// adds the user's most-used form.
        /// </summary>
        public YearlyReport QueryYearlyReport(Context ctx)
        {
            YearlyReport report = new YearlyReport();

            // 当前产品组产品信息
            ProductModelContainer productModelContainer = ProductModelContainerFactory.TryGetCurrent(ctx);
            // 获取企业登录编码
            report.EnterpriseCode = productModelContainer.KDProduct.K3CloudProductInstanceID ?? "";
            // 获取企业名称
            report.EnterpriseName = productModelContainer.GetProductCustomName(ctx) ?? "";


            // Every join is a left join, so a missing user, localized form name or keyword leaves
            // only that name column null. Convert.ToString then gives an empty string for it.
            string sql = string.Format(
                @"select u1.FKDPASSPORTID as KDPASSPORTID, yr.FUserId as UserId, u1.FNAME as UserName, FDays, FDuration, FEarliest, FLatest, FLateFormId, ol1.FNAME as LateFormName, FWorkTime, FWorkFlowCounts, u2.FKDPASSPORTID as UpKDPsID, UpStreamId, u2.FNAME as UpStreamName, UpStreamCounts, u3.FKDPASSPORTID as DownKDPsID, DownStreamId, u3.FNAME as DownStreamName, DownStreamCounts, FUnusedForm, ol2.FNAME as UnusedFormName, FKeyWord, kw.FWORD as KeyWord from T_BAS_YEARLYREPORT yr
                left join T_SEC_USER u1 on yr.FUserId=u1.FUSERID 
                left join T_META_OBJECTTYPE_L ol1 on yr.FLateFormId=ol1.FID and ol1.FLOCALEID={1}
                left join T_SEC_USER u2 on yr.UpStreamId=u2.FUSERID
                left join T_SEC_USER u3 on yr.DownStreamId=u3.FUSERID
                left join T_META_OBJECTTYPE_L ol2 on yr.FUnusedForm=ol2.FID and ol2.FLOCALEID={1}
                left join T_BAS_YEARLYREPORTKEYWORD kw on yr.FKeyWord=kw.FID
                where yr.FUserId={0} ",
                ctx.UserId, ctx.UserLocale.LCID);
            DynamicObjectCollection results =
                DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text);
            DynamicObject data = results.FirstOrDefault();
            // When the user has no yearly row the whole report is null, and the enterprise fields
            // set above are dropped.
            if (data == null) { return null; }
            report.KDPASSPORTID = Convert.ToString(data["KDPASSPORTID"]);
            // The integer, date and char conversions below require their columns to hold values in
            // this row, because Convert does not map DBNull to zero or a default for these types.
            report.UserId = Convert.ToInt32(data["UserId"]);
            report.UserName = Convert.ToString(data["UserName"]);
            report.Days = Convert.ToInt32(data["FDays"]);
            report.Duration = Convert.ToInt32(data["FDuration"]);
            report.Earliest = Convert.ToDateTime(data["FEarliest"]);
            report.Latest = Convert.ToDateTime(data["FLatest"]);
            report.LateFormId = Convert.ToString(data["FLateFormId"]);
            report.LateFormName = Convert.ToString(data["LateFormName"]);
            // FWorkTime is taken as a single character.
            report.WorkTime = Convert.ToChar(data["FWorkTime"]);
            report.WorkFlowCounts = Convert.ToInt32(data["FWorkFlowCounts"]);
            report.UpStreamKDPASSPORTID = Convert.ToString(data["UpKDPsID"]);
            report.UpStreamUserId = Convert.ToInt32(data["UpStreamId"]);
            report.UpStreamUserName = Convert.ToString(data["UpStreamName"]);
            report.UpStreamCounts = Convert.ToInt32(data["UpStreamCounts"]);
            report.DownStreamKDPASSPORTID = Convert.ToString(data["DownKDPsID"]);
            report.DownStreamUserId = Convert.ToInt32(data["DownStreamId"]);
            report.DownStreamUserName = Convert.ToString(data["DownStreamName"]);
            report.DownStreamCounts = Convert.ToInt32(data["DownStreamCounts"]);
            report.UnusedFormId = Convert.ToString(data["FUnusedForm"]);
            report.UnusedFormName = Convert.ToString(data["UnusedFormName"]);
            report.KeyWord = Convert.ToString(data["KeyWord"]);

            // The top 1 by FCOUNTER picks the user's most frequently used form, and its localized
            // name is joined on afterwards.
            string sql2 = string.Format(
                @" select FFORMID, Tb.FNAME as FFORMNAME, FCOUNTER from
                (select top 1 FFORMID, FCOUNTER from T_BAS_YEARLYREPORTFORMS WHERE FUSERID={0} order by FCOUNTER desc) Ta
                left join T_META_OBJECTTYPE_L Tb on Ta.FFORMID=Tb.FID and FLOCALEID ={1} ",
                ctx.UserId, ctx.UserLocale.LCID);
            DynamicObjectCollection results2 =
                DBUtils.ExecuteDynamicObject(ctx, sql2, null, null, CommandType.Text);
            DynamicObject data2 = results2.FirstOrDefault();
            // The frequent-form fields keep their defaults when the user has no rows in
            // T_BAS_YEARLYREPORTFORMS.
            if (data2 != null)
            {
                report.FreqFormId = Convert.ToString(data2["FFORMID"]);
                report.FreqFormName = Convert.ToString(data2["FFORMNAME"]);
                report.FreqUsedCounts = Convert.ToInt32(data2["FCOUNTER"]);
            }

            return report;
        }

        /// <summary>
        /// Builds a JSON array of today's ten users with the highest summed online duration, each
        /// entry holding UserName and OnlineDuration.
        /// </summary>
        public JSONArray QueryUserOnlineDurations(Context ctx)
        {
            JSONArray ja = new JSONArray();
            // Rows are grouped by FUserName, so rows with the same name are summed together. The
            // date literal holds only yyyy-MM-dd, which matches FDate at midnight.
            string sql = string.Format(
                @" select top 10
	                FUserName UserName, sum(FOnlineDuration) OnlineDuration
                from T_BAS_USERONLINEDETAIL 
                where FDate = {{ts'{0}'}}
                group by FUserName
                order by OnlineDuration desc ",
                DateTime.Today.ToString("yyyy-MM-dd"));

            // The using block disposes the reader once the loop ends or throws.
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    JSONObject jo = new JSONObject();
                    jo["UserName"] = reader["UserName"].ToString();
                    // Values above 24 are capped at 24: a summed 30.5 is stored as 24, while 7.25
                    // is kept as is.
                    jo["OnlineDuration"] = Convert.ToDouble(reader["OnlineDuration"]) > 24 ? 24 : Convert.ToDouble(reader["OnlineDuration"]);
                    ja.Add(jo);
                }
            }

            // When no rows exist for today, the array is returned empty rather than null.
            return ja;
        }

    }
}
