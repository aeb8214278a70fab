/*
 * Scheduled job that deletes automatic allocation log records older than a configured number of
 * months, three by default. Run delegates to CleanData, which reads the month count and an on/off
 * flag from a user parameter stored as JSON. It stages up to 100000 old log ids in a staging
 * table, then deletes detail multilingual rows, detail rows, header multilingual rows and header
 * rows for those ids, in that order.
 */
using System;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core
{
    ///<summary>
    ///分配日志自动清理计划,默认保留3个月记录
    ///</summary>
    public class AllocateLogCleanService:IScheduleService
    {
        /// <summary>
        /// Any exception from the cleanup is written to the log and not rethrown.
        /// </summary>
        public void Run(Kingdee.BOS.Context ctx, Schedule schedule)
        {
            try
            {
                CleanData(ctx);
            }
            catch (Exception ex)
            {
                    Logger.Error("分配日志自动清理计划执行错误，Error:", ex.Message, ex);
            }
        }
        //清理分配日志数据
        private void CleanData(Kingdee.BOS.Context ctx)
        {
            int monthCount = 3;
            // Cleanup stays on unless the stored parameter sets isSetCleanLog to false; a missing
            // or undeserializable parameter keeps both defaults.
            bool isSetCleanLog = true;
            string paramValues = ServiceHelper.GetService<Kingdee.BOS.Contracts.IUserParameterService>().Load(ctx,"AutoAllocLogBackupCount", -1, "");
            var jsonObj = KDObjectConverter.DeserializeObject<JSONObject>(paramValues);
            if (jsonObj != null)
            {
                try
                {
                    // The flag is read first, because a missing "monthCount" key throws below.
                    jsonObj.TryGetValue<bool>("isSetCleanLog", true, out isSetCleanLog);
                    // If the value does not parse, monthCount keeps its default of three months.
                    int parsedMonthCount;
                    if (int.TryParse(jsonObj["monthCount"].ToString(), out parsedMonthCount))
                    {
                        monthCount = parsedMonthCount;
                    }
                }
                catch (Exception)
                {
                   
                }
            }
            if(!isSetCleanLog)
            {
                return;//如果没有设置，则不清理
            }

            int delRowCount = 0;
            string msg = "成功清理分配日志数据{0}条";
            // At this point the text is formatted with zero, and it is only logged when no rows
            // are old enough; the success message is built again after deletion.
            string formatMsg = string.Format(msg, delRowCount);

            // Clearing the staging table first makes the deletes below act only on ids staged by
            // this run.
            System.Text.StringBuilder sbSql = new System.Text.StringBuilder("TRUNCATE TABLE  T_ORG_AUTOALLOCLOGINFOTM");
            Kingdee.BOS.Log.Logger.Info("执行清空临时表数据数据Sql:", sbSql.ToString());
            Kingdee.BOS.App.Data.DBUtils.Execute(ctx, sbSql.ToString());

            // The month count becomes negative whatever its stored sign, so 3 and -3 both move the
            // cutoff three months back, and 0 puts the cutoff at the current time.
            monthCount = System.Math.Abs(monthCount)*-1;//取负数月份
            sbSql.Clear();
            string dates = DateTime.Now.AddMonths(monthCount).ToString("yyyy-MM-dd HH:mm:ss");
            // The cutoff is written as a {ts '...'} timestamp escape literal, and only rows whose
            // start time is strictly before it count as old.
            sbSql.Append("select count(*) DataCount from T_ORG_AUTOALLOCLOGINFO where FSTARTTIME<{ts");
            sbSql.AppendFormat("'{0}'", dates);
            sbSql.Append("}");
            var dyn = Kingdee.BOS.App.Data.DBUtils.ExecuteDynamicObject(ctx, sbSql.ToString());

            delRowCount = Convert.ToInt32(dyn[0]["DataCount"]);//查询需要更新的行数
            if (delRowCount <= 0)
            {
                Kingdee.BOS.Log.Logger.Info(formatMsg, formatMsg);
                return;//没有数据
            }

            // This cap matches the top 100000 in the staging insert, so one run deletes at most
            // 100000 log headers and older rows wait for later runs; with 250000 old rows, the
            // logged count is 100000.
            if (delRowCount > 100000)
            {
                delRowCount = 100000;
            }

            sbSql.Clear();
            sbSql.Append("INSERT INTO T_ORG_AUTOALLOCLOGINFOTM(FID) SELECT top 100000 FID FROM T_ORG_AUTOALLOCLOGINFO where FSTARTTIME<{ts");
            sbSql.AppendFormat("'{0}'", dates);
            sbSql.Append("}");
            Kingdee.BOS.App.Data.DBUtils.Execute(ctx, sbSql.ToString());

            sbSql.Clear();
            // Detail multilingual rows go first because they are found by joining the staged ids
            // through the detail table, and that join would match nothing once the detail rows
            // were gone.
            sbSql.Append("delete from T_ORG_AUTOALLOCLOGDETAIL_L where FAUTOALLOCLOGDETAILID in");//删除明细L表
            sbSql.Append("(");
            sbSql.Append("select b.FAUTOALLOCLOGDETAILID from T_ORG_AUTOALLOCLOGINFOTM a inner join T_ORG_AUTOALLOCLOGDETAIL b on a.FID=b.FID");
            sbSql.Append(")");
            Kingdee.BOS.Log.Logger.Info("执行删除分配日志明细多语言表数据Sql:", sbSql.ToString());
            Kingdee.BOS.App.Data.DBUtils.Execute(ctx, sbSql.ToString());

            sbSql.Clear();
            sbSql.Append("delete from  T_ORG_AUTOALLOCLOGDETAIL where FID in");//删除明细表
            sbSql.Append("(");
            sbSql.Append("select FID  from T_ORG_AUTOALLOCLOGINFOTM");
            sbSql.Append(")");
            Kingdee.BOS.Log.Logger.Info("执行删除分配日志明细表数据Sql:", sbSql.ToString());
            Kingdee.BOS.App.Data.DBUtils.Execute(ctx, sbSql.ToString());

            sbSql.Clear();
            // Header multilingual rows, and then the headers themselves, are removed after all
            // detail rows, so children are always deleted before their parents.
            sbSql.Append("delete from T_ORG_AUTOALLOCLOGINFO_l  where FID in");//删除日志多语言表
            sbSql.Append("(");
            sbSql.Append("select FID  from T_ORG_AUTOALLOCLOGINFOTM");
            sbSql.Append(")");
            Kingdee.BOS.Log.Logger.Info("执行删除分配日志多语言表数据Sql:", sbSql.ToString());
            Kingdee.BOS.App.Data.DBUtils.Execute(ctx, sbSql.ToString());

            sbSql.Clear();
            sbSql.Append("delete FROM T_ORG_AUTOALLOCLOGINFO WHERE FID in");//删除日志表
            sbSql.Append("(");
            sbSql.Append("select FID  from T_ORG_AUTOALLOCLOGINFOTM");
            sbSql.Append(")");
            Kingdee.BOS.Log.Logger.Info("执行删除分配日志表Sql:", sbSql.ToString());
            Kingdee.BOS.App.Data.DBUtils.Execute(ctx, sbSql.ToString());

            // msg still holds its {0} placeholder, so this fills in the capped count.
            msg = string.Format(msg, delRowCount);
            Kingdee.BOS.Log.Logger.Info(msg, msg);
        }

        //获取月份参数
        private int GetSysteParam(Kingdee.BOS.Context ctx)
        {
            // Reads the same parameter as CleanData but only the month count, returning 3 when the
            // parameter is absent or cannot be deserialized.
            int monthCount = 3;
            string paramValues = ServiceHelper.GetService<Kingdee.BOS.Contracts.IUserParameterService>().Load(ctx, "AutoAllocLogBackupCount", -1, "");
            var jsonObj = KDObjectConverter.DeserializeObject<JSONObject>(paramValues);
            if (jsonObj != null)
            {
                try
                {
                    int.TryParse(jsonObj["monthCount"].ToString(), out monthCount);
                }
                catch (Exception)
                {

                }
            }
            return monthCount;
        }
    }
}
