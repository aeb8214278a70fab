/*
 * Maintains a pool of reusable bill flow numbers as a scheduled job. Run first deletes pool rows
 * that are marked used or were generated more than three days ago. It then reads every
 * auto-numbering code row and loads each row's form metadata to find the bill-number field, or the
 * specific-key field. It asks BillCodeRuleHelper.ComputeRepairFlowNo for up to 1000 candidate flow
 * numbers, drops those already in the pool, and bulk inserts the rest with locally assigned IDs.
 * When the schedule supplies a rule id, both the deletion and the computation are limited to codes
 * of that rule.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.BillCodeRule
{
    /// <summary>
    /// 计算单据号码补号资源
    /// </summary>
    public class BillNoRepairComputeService : IScheduleService
    {
        /// <summary>
        /// Passed to ComputeRepairFlowNo as the cap on candidates fetched for each code row, so one
        /// run can add at most this many pool rows per code.
        /// </summary>
        private const int MaxGetRepairCount = 1000; //最多取1000个可补号

        /// <summary>
        /// 执行服务
        /// </summary>
        public void Run(Context ctx, Schedule schedule)
        {
            Logger.Info("BOS", "(BCR)BillNoRepairComputeService start..");

            string specialRuleId = null;
            if (schedule != null)
            {
                // Parameters holds an optional rule id; null or whitespace means every rule is
                // processed.
                specialRuleId = schedule.Parameters;
            }

            // Deletion runs before the pool is read, so rows purged here no longer exclude their
            // numbers and those numbers can be computed and inserted again. Any exception is
            // logged and swallowed, so a failed deletion also skips the computation for this run.
            try
            {
                //先删除已经使用的补号，删除比较早期的补号
                DeleteUsedRepairNo(ctx, specialRuleId);

                //获取所有单据编码，计算单据号补号资源池
                SaveBillNoRepairData(ctx, specialRuleId);
            }
            catch (Exception ex)
            {
                Logger.Error("BOS", "单据补号计算服务执行异常", ex);
            }
        }

        /// <summary>
        /// 保存单据编码补号数据，并生成补号资源池
        /// </summary>
        private void SaveBillNoRepairData(Context ctx, string specialRuleId)
        {
            List<BillCode> billCodeList = GetBillCodes(ctx, specialRuleId);
            // With no code rows, the method returns before any metadata or pool rows are loaded.
            if (billCodeList.Count == 0)
            {
                return;
            }

            MetaDataService service = new MetaDataService();
            //查找所有补号资源记录：存在于补号资源表，但还没有被使用(不存在于单据编码使用表)
            List<RepairNoResource> sourceList = GetAllRepairNoSource(ctx, specialRuleId);

            foreach (var code in billCodeList)
            {
                // 加载动态单据元数据
                FormMetadata formMetadata = (FormMetadata)service.Load(ctx, code.FormId, true);
                if (formMetadata == null)
                {
                    continue;
                }

                //获取单据编码
                BusinessInfo bizInfo = formMetadata.BusinessInfo;
                //查询单据编码属性存储字段
                Field field = bizInfo.GetBillNoField();

                // specificKey stays empty unless the code row names one. In that case the field
                // switches to that key's field, and a key unknown to the form leads to the skip
                // below.
                var specificKey = string.Empty;
                if (!string.IsNullOrWhiteSpace(code.SpecificKey))
                {
                    //查询特别编码属性存储字段
                    field = bizInfo.GetField(code.SpecificKey);
                    specificKey = code.SpecificKey;
                }

                if (field == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(field.FieldName))
                {
                    continue;
                }

                // The rule must yield a project with a flow-by value, or the row is skipped. Its
                // defaults are then replaced by this code row's by-value, code-by data and
                // template, so the computation targets this row's numbering segment.
                CodeRuleSeqProject projectPara = BillCodeRuleHelper.CreateCodeRuleSeqProject(ctx, bizInfo, null, code.RuleId);
                if (projectPara == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(projectPara.FlowCodeByValue))
                {
                    continue;
                }

                projectPara.FlowCodeByValue = code.ByValue;
                projectPara.CodebyData = code.CodeByData;
                projectPara.NumberValue = code.BillNoTemplate;

                projectPara.SpecificKey = specificKey;

                List<decimal> billNoList;
                // A failure for one code row is logged with its identifiers and the loop moves on,
                // so the other rows still get their pool entries.
                try
                {
                    billNoList = BillCodeRuleHelper.ComputeRepairFlowNo(ctx, code.MaxNum, MaxGetRepairCount, projectPara, field.FieldName, field.TableName);
                }
                catch (Exception ex)
                {
                    string message = string.Format("RepairComputeService-ruleid:{0},codeid:{1},maxNum:{2},billnotemp:{3},byvalue:{4}", code.RuleId, code.CodeId, code.MaxNum, code.BillNoTemplate, code.ByValue);
                    Logger.Error("BOS", message, ex);
                    continue;
                }

                int curCodeId = code.CodeId;
                //获取当前单据编码下的已经存在的补号资源
                var resList = sourceList.Where(f => f.CodeID == curCodeId);
                //排除掉已有的补号资源
                foreach (RepairNoResource item in resList)
                {
                    // Remove drops only the first equal value and compares decimals by value. For
                    // example, candidates [3, 7, 9] with 7 already pooled become [3, 9].
                    billNoList.Remove(item.FlowNo);
                }

                if (billNoList.Count == 0)
                {
                    continue;
                }

                // Status "0" marks a new, unused entry. GenerateTime is what the three-day purge
                // in DeleteUsedRepairNo compares against.
                List<RepairNoResource> saveRepairList = billNoList.Select(flowNo => new RepairNoResource { FlowNo = flowNo, CodeID = code.CodeId, Status = "0", GenerateTime = DateTime.Now }).ToList();

                DataTable data = CreateRepairNoResourceDt(ctx, saveRepairList);
                if (data.Rows.Count != 0)
                {
                    DBUtils.BulkInserts(ctx, data);
                }
            }
        }

        /// <summary>
        /// 获取所有补号资源记录
        /// </summary>
        private List<RepairNoResource> GetAllRepairNoSource(Context ctx, string specialRuleId)
        {
            // Only the code id and flow number are needed, because the pool is used here just to
            // exclude duplicates.
            string sql = " SELECT FCODEID,FFLOWNO FROM T_BAS_BILLNOREPAIRSOURCE A";

            if (!string.IsNullOrWhiteSpace(specialRuleId))
            {
                // Doubling single quotes keeps the rule id inside the SQL string literal.
                sql += string.Format(" where exists  (select fcodeid from t_bas_billcodes where fcodeid =a.fcodeid and fruleid ='{0}') ", specialRuleId.Replace("'", "''"));
            }

            var query = DBUtils.ExecuteEnumerable(ctx, sql);
            var repairNoList = query.Select(q => new RepairNoResource { CodeID = Convert.ToInt32(q.GetValue(0)), FlowNo = Convert.ToDecimal(q.GetValue(1)) }).ToList();
            return repairNoList;
        }

        /// <summary>
        /// 获取补空资源池中的最大索引号，用于插入补空资源池
        /// </summary>
        private int GetMaxRepairNoSourceFID(Context ctx)
        {
            // ISNULL makes an empty table return 0, so the first inserted row gets FID 1.
            string sql = " SELECT ISNULL(MAX(FID),0) FROM T_BAS_BILLNOREPAIRSOURCE ";
            int maxFId = DBUtils.ExecuteScalar<int>(ctx, sql, 0);
            return maxFId;
        }

        /// <summary>
        /// 补空资源池对象转换成DataTable
        /// </summary>
        private DataTable CreateRepairNoResourceDt(Context ctx, List<RepairNoResource> repairNoList)
        {
            // FIDs are numbered upward from the current maximum. For example, a maximum of 40 and
            // three entries give 41, 42 and 43. The maximum is re-read for every code row, so each
            // batch continues after the previous one.
            int maxFid = GetMaxRepairNoSourceFID(ctx);

            DataTable data = new DataTable("T_BAS_BILLNOREPAIRSOURCE");
            data.Columns.Add("FID", typeof(int));
            data.Columns.Add("FCODEID", typeof(int));
            data.Columns.Add("FFLOWNO", typeof(decimal));
            data.Columns.Add("FSTATUS", typeof(string));
            // FTRACKNO and FUSETIME are never set here, so new rows carry DBNull in them.
            data.Columns.Add("FTRACKNO", typeof(string));
            data.Columns.Add("FUSETIME", typeof(DateTime));
            data.Columns.Add("FGENERATETIME", typeof(DateTime));

            int fid = maxFid;
            DataRow row;
            foreach (RepairNoResource repairNo in repairNoList)
            {
                ++fid;
                row = data.NewRow();
                row["FID"] = fid;
                row["FCODEID"] = repairNo.CodeID;
                row["FFLOWNO"] = repairNo.FlowNo;
                row["FSTATUS"] = repairNo.Status;
                row["FGENERATETIME"] = repairNo.GenerateTime;

                data.Rows.Add(row);
            }

            return data;
        }

        /// <summary>
        /// 获取编码规则数据，内部接口，存储过程ComputeBillRepairNO需要使用，不支持特殊流水号计算
        /// 还是依赖于缓存和数据库插值
        /// </summary>
        private List<BillCode> GetBillCodes(Context ctx, string specialRuleId)
        {
            List<BillCode> ret = new List<BillCode>();
            // The join and filters keep only codes whose rule has automatic bill numbering ('1')
            // and that have a bill-number template.
            string sql = @" SELECT C.FCODEID,
                                   C.FRULEID,
                                   R.FBILLFORMID,
                                   C.FBYVALUE,
                                   C.FNUMMAX,
                                   C.FBILLNOTEMPLATE,
                                   R.FVERSION,
                                   C.FCODEBYDATA,
								   R.FSPECIFICKEY
                              FROM T_BAS_BILLCODES C
                             INNER JOIN T_BAS_BILLCODERULE R
                                ON C.FRULEID = R.FRULEID
                             WHERE R.FISAUTOBILLNO = '1'
                               AND C.FBILLNOTEMPLATE IS NOT NULL ";

            if (!string.IsNullOrWhiteSpace(specialRuleId))
            {
                sql += string.Format(" AND R.FRULEID = '{0}' ", specialRuleId.Replace("'", "''"));

            }
            sql += " ORDER BY R.FBILLFORMID";

            using (IDataReader rd = DBUtils.ExecuteReader(ctx, sql))
            {
                while (rd.Read())
                {
                    // FNUMMAX is also tested for DBNull, so code rows with no recorded maximum are
                    // never processed.
                    if (rd["FCODEID"] == null || rd["FRULEID"] == null || rd["FBILLFORMID"] == null || rd["FNUMMAX"] == null || rd["FNUMMAX"] is DBNull || rd["FBYVALUE"] == null || rd["FBILLNOTEMPLATE"] == null)
                    {
                        continue;
                    }

                    BillCode bc = new BillCode()
                    {
                        CodeId = Convert.ToInt32(rd["FCODEID"]),
                        RuleId = rd["FRULEID"].ToString(),
                        FormId = rd["FBILLFORMID"].ToString(),
                        MaxNum = Convert.ToDecimal(rd["FNUMMAX"]),
                        ByValue = rd["FBYVALUE"].ToString(),
                        BillNoTemplate = rd["FBILLNOTEMPLATE"].ToString(),
                        Version = rd["FVERSION"] == null ? string.Empty : rd["FVERSION"].ToString(),
                        CodeByData = rd["FCODEBYDATA"] == null ? string.Empty : rd["FCODEBYDATA"].ToString()
                    };

                    // SpecificKey stays null when the column is blank, which makes
                    // SaveBillNoRepairData use the form's bill-number field.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(rd["FSPECIFICKEY"]))
                    {
                        bc.SpecificKey = rd["FSPECIFICKEY"].ToString();
                    }

                    ret.Add(bc);
                }
            }
            return ret;
        }

        /// <summary>
        /// 删除已经使用的补号资源记录
        /// </summary>
        private void DeleteUsedRepairNo(Context ctx, string specialRuleId)
        {
            DateTime cur = DateTime.Now;
            // The cutoff keeps only the date part of the time three days back. For example, a run
            // on day 10 at any hour deletes rows generated before the start of day 7.
            string limtiTime = cur.AddDays(-3).ToString("yyyy-MM-dd");

            // FSTATUS '1' marks entries that have been used. The second statement removes expired
            // entries whatever their status.
            string sql = "DELETE FROM T_BAS_BILLNOREPAIRSOURCE WHERE FSTATUS='1'";
            string sql2 = string.Format("DELETE FROM T_BAS_BILLNOREPAIRSOURCE  WHERE FGENERATETIME < DATE'{0}'", limtiTime);  // 过期的补号都需要删除

            if (!string.IsNullOrWhiteSpace(specialRuleId))
            {
                string safeRuleId = specialRuleId.Replace("'", "''");
                // The correlated EXISTS limits both deletions to pool rows whose code belongs to
                // the given rule.
                sql += string.Format(" AND exists  (select fcodeid from t_bas_billcodes where fcodeid =T_BAS_BILLNOREPAIRSOURCE.fcodeid and fruleid ='{0}') ", safeRuleId);
                sql2 += string.Format(" AND  exists  (select fcodeid from t_bas_billcodes where fcodeid =T_BAS_BILLNOREPAIRSOURCE.fcodeid and fruleid ='{0}') ", safeRuleId);
            }

            List<string> batchSql = new List<string> { sql, sql2 };

            // Both deletions are sent together as one batch.
            DBUtils.ExecuteBatch(ctx, batchSql, 2);
        }

        /// <summary>
        /// One pool row. Reads fill only CodeID and FlowNo, while inserts fill all four properties.
        /// </summary>
        class RepairNoResource
        {
            public int CodeID { get; set; }
            public decimal FlowNo { get; set; }
            public string Status { get; set; }
            public DateTime GenerateTime { get; set; }
        }

        /// <summary>
        /// One code row joined with its rule, as read by GetBillCodes. SpecificKey is null unless
        /// the rule has one.
        /// </summary>
        class BillCode
        {
            public int CodeId { get; set; }
            public string RuleId { get; set; }
            public string FormId { get; set; }
            public decimal MaxNum { get; set; }
            public string ByValue { get; set; }
            public string BillNoTemplate { get; set; }
            public string Version { get; set; }
            public string CodeByData { get; set; }
            public string SpecificKey { get; set; }
        }

        internal class CodebyData
        {
            public string FieldKey { get; set; }

            public KDDbType KdDbType { get; set; }

            public object FieldValue { get; set; }
        }
    }
}
