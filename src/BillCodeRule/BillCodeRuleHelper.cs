/*
 * Allocates and formats serial numbers for bill code rules, and finds unused numbers to reissue.
 * The last issued value for each rule ID and code-by value is kept as FNUMMAX in T_BAS_BILLCODES,
 * and rule definitions are read from T_BAS_BILLCODERULE and T_BAS_BILLCODERULEENTRY. Allocation
 * first checks whether the counter row exists, then either inserts it at the seed or adds the
 * increment in a transaction of its own, reads FNUMMAX back and formats it through CalcFlowNo and
 * the padding helpers; a plug-in registered on BillCodeRuleService can format the value instead.
 * The repair path collects bill numbers already stored in the business table, builds a regular
 * expression from the rule entries or the number template to recognise them, and walks candidates
 * from the seed in windows of CalculateCount, keeping those not yet used.
 */
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.CodeRule;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Transactions;
using static Kingdee.BOS.App.Core.BillCodeRule.BillNoRepairComputeService;

namespace Kingdee.BOS.App.Core.BillCodeRule
{
    /// <summary>
    /// Stateless static helper: every method receives the Context it needs, and the only
    /// class-level member is a constant, so concurrent callers share only database rows and the
    /// plug-in registry on BillCodeRuleService.
    /// </summary>
    public static class BillCodeRuleHelper
    {
        /// <summary>
        /// 核心参数，代表每次分段计算100万
        /// <remarks>这是问题的根本，但是要注意内存消耗问题，此参数设置不能太大</remarks>
        /// </summary>
        private const int CalculateCount = 1000000;

        #region 方法：获取流水号值
        /// <summary>
        /// 计算流水号值
        /// </summary>
        /// <param name="project">规则对象</param>
        /// <param name="val">流水号值</param>
        /// <returns></returns>
        private static string CalcFlowNo(CodeRuleSeqProject project, decimal val)
        {
            // The format keeps at most ten decimals and drops trailing zeros, so 12.50 gives
            // '12.5' and 7 gives '7'. The branches below then either restore decimals or pad to
            // width.
            string setFlowNo = val.ToString("#0.##########");
            // A fractional seed or increment makes this a decimal rule: decimals are restored but
            // no width padding is added. Integer rules get width padding instead. Decimal.Ceiling
            // differs from the value only when the value has a fraction, so 0.05 differs from 1
            // but 1 does not.
            if ((project.FlowSeed != decimal.Ceiling(project.FlowSeed)) || (project.FlowIncrement != decimal.Ceiling(project.FlowIncrement)))//小数
            {
                int maxSeedLength = 0;
                // Counts the decimals the seed shows as text; a seed of 1 has no '.', so the count
                // stays 0, and 1.5 gives 1.
                var lseeding = Convert.ToDouble(project.FlowSeed).ToString();
                if (lseeding.Split('.').Length == 2)
                {
                    maxSeedLength = lseeding.Split('.')[1].Length;
                }
                int maxLength = 0;
                // The increment is measured the same way; 0.05 gives 2.
                var lStep = Convert.ToDouble(project.FlowIncrement).ToString();
                if (lStep.Split('.').Length == 2)
                {
                    maxLength = lStep.Split('.')[1].Length;
                }
                // The wider of the two counts is the minimum number of decimals the result must
                // show.
                maxLength = maxLength > maxSeedLength ? maxLength : maxSeedLength;
                int nowMaxLength = 0;
                // Decimals already present in the formatted value; '1.1' gives 1, and '1' has no
                // '.' and gives 0.
                if (setFlowNo.Split('.').Length == 2)
                {
                    nowMaxLength = setFlowNo.Split('.')[1].Length;
                }
                // Adds the missing decimals as zeros. Worked example with seed 1 and increment
                // 0.05: val 1.1 is '1.1' with one decimal, so one '0' is appended to give '1.10';
                // val 1 is '1', which becomes '1.' and then '1.00'.
                if (maxLength > nowMaxLength)
                {
                    if (nowMaxLength == 0)
                    {
                        setFlowNo = setFlowNo + '.';
                    }
                    // '0'.PadRight(n, '0') is n zeros for any n of 1 or more, and n is at least 1
                    // here because maxLength is greater than nowMaxLength.
                    setFlowNo += ('0'.ToString()).PadRight(maxLength - nowMaxLength, '0');
                }
            }
            else
            {
                // With an integer seed and increment, a value that still carries a fraction is
                // rounded up, so 7.2 gives '8'.
                if (setFlowNo.Contains("."))
                {
                    setFlowNo = Math.Ceiling(val).ToString("#0.##########");
                }

                // Width padding applies only when the text is shorter than FlowLen and a pad
                // character is set; '\0' means no padding. Example: FlowLen 5, pad '0', style 0
                // turns 7 into '00007', and style 1 gives '70000'. Text longer than FlowLen is
                // returned unchanged, and the callers check its length.
                var addSpaceCount = project.FlowLen - setFlowNo.Length;//需要补的空格数量
                if (addSpaceCount > 0 && project.FlowAddChar != '\0')
                {
                    // Only styles 0 (left) and 1 (right) pad; any other style value leaves the
                    // text as it is.
                    if (project.FlowAddStyle == 0)
                    {
                        setFlowNo = string.Empty.PadLeft(addSpaceCount, project.FlowAddChar) + setFlowNo;
                    }
                    else if (project.FlowAddStyle == 1)
                    {
                        setFlowNo = setFlowNo + string.Empty.PadLeft(addSpaceCount, project.FlowAddChar);
                    }
                }
            }
            return setFlowNo;
        }
        #endregion

        #region 方法：调用客户端插件计算流水号
        /// <summary>
        /// 是否已存在的流水号
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="ruleId">规则ID</param>
        /// <returns>true 存在; false 不存在</returns>
        private static bool IsExistsBillCodes(Context ctx, string ruleId, string flowCodeByValue)
        {
            // Tests whether a counter row exists for this rule ID and code-by value. ExecuteScalar
            // receives 0 as its default and the query returns 1 for a present row, so the method
            // is true only when a row is found.
            string exitSql = "SELECT 1 FROM T_BAS_BILLCODES WHERE FRULEID=@FRULEID AND FBYVALUE=@FBYVALUE";
            List<SqlParam> exitpara = new List<SqlParam>
            {
                new SqlParam("@FRULEID",KDDbType.AnsiString,ruleId),
                new SqlParam("@FBYVALUE",KDDbType.String,flowCodeByValue)
            };
            //检查是否已存在
            int exitsOrNot = DBUtils.ExecuteScalar(ctx, exitSql, 0, exitpara.ToArray());
            return exitsOrNot == 1;
        }

        /// <summary>
        /// 首次插入编码流水记录，已存在时按步长累加，并返回当前流水号
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="project">规则对象</param>
        /// <param name="isUpdateMaxnum">是否立即更新最大值</param>
        /// <returns>流水号</returns>
        private static string GetInsertBillFlowNo(Context ctx, CodeRuleSeqProject project, bool isUpdateMaxnum)
        {
            // FCODEBYDATA is filled only for version 'A' rules, from the code-by values serialized
            // by GetCodebyData(project). Single quotes are doubled because the text is spliced
            // into the SQL below.
            string codeByData = string.Empty;
            if (project.Version == "A")
            {
                codeByData = GetCodebyData(project).Replace("'", "''");
            }
            // Read back after the write, inside the same transaction, to get the value just
            // stored.
            string getMaxnumSql = "SELECT FNUMMAX FROM T_BAS_BILLCODES WHERE FRULEID=@FRuleID AND FBYVALUE = @FBYVALUE ";
            List<SqlParam> maxPara = new List<SqlParam>
            {
                new SqlParam("@FRuleID",KDDbType.AnsiString,project.RuleID),
                new SqlParam("@FBYVALUE", KDDbType.String,project.FlowCodeByValue)
            };
            // One T-SQL batch. If no row exists for the rule and code-by value, it inserts one
            // with FNUMMAX set to the seed and an FCODEID one above the largest non-negative
            // FCODEID; otherwise it adds the increment. Values are formatted into the text, which
            // is why the rule ID and code-by value have their quotes doubled. Example: seed 1 on a
            // new pair stores 1, and an existing FNUMMAX of 12 with increment 1 becomes 13.
            string insertSql = string.Format(@"                                        
                                        IF NOT  EXISTS(SELECT 1 FROM T_BAS_BILLCODES  WHERE FRULEID='{0}' AND FBYVALUE = N'{1}') 
                                        INSERT INTO T_BAS_BILLCODES
                                          (FCODEID, FRULEID, FBYVALUE, FNUMMAX, FCODEBYDATA)
                                          SELECT ISNULL(MAX(FCODEID),0)+1,'{0}', N'{1}', {2}, N'{3}' from T_BAS_BILLCODES WHERE FCODEID >= 0
                                         ELSE 
                                         UPDATE T_BAS_BILLCODES
                                            SET FNUMMAX = FNUMMAX + {4}
                                          WHERE FRULEID = '{0}'
                                            AND FBYVALUE = N'{1}'",
                                          project.RuleID.Replace("'", "''"), project.FlowCodeByValue.Replace("'", "''"), project.FlowSeed, codeByData, project.FlowIncrement);
            // Without isUpdateMaxnum the ELSE branch is dropped. A missing row is still created at
            // the seed, but an existing row is left untouched, so the value read back is the
            // current maximum and nothing is reserved.
            if (!isUpdateMaxnum)
            {
                insertSql = string.Format(@"                                        
                                       IF NOT  EXISTS(SELECT 1 FROM T_BAS_BILLCODES  WHERE FRULEID='{0}' AND FBYVALUE = N'{1}') 
                                        INSERT INTO T_BAS_BILLCODES
                                          (FCODEID, FRULEID, FBYVALUE, FNUMMAX, FCODEBYDATA)
                                          SELECT ISNULL(MAX(FCODEID),0)+1,'{0}', N'{1}', {2}, N'{3}' from T_BAS_BILLCODES WHERE FCODEID >= 0 ",
                                          project.RuleID.Replace("'", "''"), project.FlowCodeByValue.Replace("'", "''"), project.FlowSeed, codeByData);
            }
            // Run first inside the new transaction. It targets only rows whose FCODEID is -99999,
            // which the insert never generates because its IDs start at 1.
            string maxNotemp = "UPDATE T_BAS_BILLCODES SET FBILLNOTEMPLATE = '' WHERE FCODEID = -99999 ";
            decimal maxValue = 0M;
            // RequiresNew gives the counter change a transaction of its own. It commits at
            // Complete whatever happens to a transaction the caller has open, and an exception
            // before Complete leaves the counter as it was.
            using (var scope = new Kingdee.BOS.App.Data.KDTransactionScope(TransactionScopeOption.RequiresNew))
            {
                DBUtils.Execute(ctx, maxNotemp);
                // If the first execution throws, the same batch is run once more. A second failure
                // propagates, and the scope is then left without Complete.
                try
                {
                    DBUtils.Execute(ctx, insertSql);
                }
                catch
                {
                    DBUtils.Execute(ctx, insertSql);
                }
                // 0M is passed to ExecuteScalar as the default. The value read is then formatted
                // by CalcFlowNo; for example, 13 with FlowLen 5 and pad '0' on the left gives
                // '00013'.
                maxValue = DBUtils.ExecuteScalar(ctx, getMaxnumSql, 0M, maxPara.ToArray());
                scope.Complete();
            }
            string flowNo = CalcFlowNo(project, maxValue);
            return flowNo;
        }

        /// <summary>
        /// 是否存在编码规则插件
        /// </summary>
        /// <param name="dbId">数据中心ID</param>
        /// <param name="ruleId">规则ID</param>
        /// <returns>true 存在; false 不存在</returns>
        public static bool IsExistsPlugIn(string dbId, string ruleId)
        {
            // True only when the static registry exists, has an entry for this data center, and
            // that entry contains the rule ID. GetBillFlowNo reads the plug-in type with the same
            // two keys.
            if (BillCodeRuleService.billCodePlugIn != null
                && BillCodeRuleService.billCodePlugIn[dbId] != null
                && BillCodeRuleService.billCodePlugIn[dbId].ContainsKey(ruleId))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// 分阶段准备数据的方法，通过去获取分阶段方式
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="project">规则对象</param>
        /// <param name="batchFlowIncrement">批量增加数量</param>
        /// <param name="count">分阶段数量</param>
        /// <returns></returns>
        private static List<string> BatchGetUpdateFlowNo(Context ctx, CodeRuleSeqProject project,
            decimal batchFlowIncrement, int count)
        {
            // Reserves a block of numbers with one UPDATE that adds batchFlowIncrement (count ×
            // increment, computed by the caller) to FNUMMAX, reads the new maximum, and rebuilds
            // the block downward from it. The counter row must already exist, because an UPDATE on
            // its own creates nothing.
            decimal maxValue = 0M;
            var getMaxnumSql = "SELECT FNUMMAX FROM T_BAS_BILLCODES WHERE FRULEID=@FRULEID AND FBYVALUE = @FBYVALUE ";
            List<SqlParam> maxPara = new List<SqlParam>
            {
                new SqlParam("@FRuleID",KDDbType.AnsiString,project.RuleID),
                new SqlParam("@FBYVALUE", KDDbType.String,project.FlowCodeByValue)
            };

            //开启独立事务检查是否已存在
            using (var scope = new Kingdee.BOS.App.Data.KDTransactionScope(TransactionScopeOption.RequiresNew))
            {
                string updateMaxnumSql = @"UPDATE T_BAS_BILLCODES  SET FNUMMAX=FNUMMAX+@FlowIncrement 
                                            WHERE FRULEID=@FRULEID AND FBYVALUE=@FBYVALUE";
                List<SqlParam> updatePara = new List<SqlParam>
                {
                    new SqlParam("@FRuleID",KDDbType.AnsiString,project.RuleID),
                    new SqlParam("@FBYVALUE", KDDbType.String,project.FlowCodeByValue),
                    new SqlParam("@FlowIncrement", KDDbType.Decimal, batchFlowIncrement)
                };
                // A single UPDATE reserves the whole block, so the block is taken in one write
                // rather than one write per number.
                DBUtils.Execute(ctx, updateMaxnumSql, updatePara);

                maxValue = DBUtils.ExecuteScalar(ctx, getMaxnumSql, 0M, maxPara.ToArray());
                // Only the highest value of the block is formatted and checked against FlowLen.
                // When IsConstLen is set, an overlong value throws before Complete, so the
                // reservation is not committed.
                string flowNoView = CalcFlowNo(project, maxValue);
                //如果不能超过初始化长度
                if (project.FlowLen < flowNoView.Length && project.IsConstLen)
                {
                    string msg = string.Format(ResManager.LoadKDString("流水号（{0}）超出长度设置，且禁止自动增加长度！", "002002030031736", SubSystemType.BOS),
                    flowNoView);
                    throw new Exception(msg);
                }
                scope.Complete();
            }
            // The list is built outside the transaction, from the maximum captured inside it.
            List<string> allFlowNo = new List<string>();
            for (int i = 0; i < count; i++)
            {
                // Values are rebuilt downward from the new maximum. Example: FNUMMAX 10, increment
                // 1, count 3. The update stores 13, and the loop yields 11, 12 and 13 in ascending
                // order, each formatted by CalcFlowNo.
                decimal noVal = maxValue - project.FlowIncrement * (count - i - 1);
                string flowNo = CalcFlowNo(project, noVal);
                allFlowNo.Add(flowNo);
            }
            return allFlowNo;
        }
        /// <summary>
        /// 获取最大编码值
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="project">规则对象</param>
        /// <param name="isUpdateMaxnum">是否立即更新最大值</param>
        /// <returns></returns>
        private static string GetUpdateBillFlowNo(Context ctx, CodeRuleSeqProject project, bool isUpdateMaxnum)
        {
            string updateFormat;
            string getMaxnumSql = "SELECT FNUMMAX FROM T_BAS_BILLCODES WHERE FRULEID=@FRULEID AND FBYVALUE = @FBYVALUE ";
            List<SqlParam> maxPara = new List<SqlParam>
            {
                new SqlParam("@FRuleID",KDDbType.AnsiString,project.RuleID),
                new SqlParam("@FBYVALUE", KDDbType.String,project.FlowCodeByValue)
            };
            ////开启非追踪事务检查是否已存在
            using (var scope = new Kingdee.BOS.App.Data.KDTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // With isUpdateMaxnum the stored maximum is advanced by one increment before it is
                // read, so the returned value is newly reserved. Without it the current maximum is
                // only read and formatted.
                if (isUpdateMaxnum)
                {
                    string updateMaxnumSql = @"UPDATE T_BAS_BILLCODES  SET FNUMMAX=FNUMMAX+@FlowIncrement 
                                            WHERE FRULEID=@FRULEID AND FBYVALUE=@FBYVALUE";
                    List<SqlParam> updatePara = new List<SqlParam>
                    {
                        new SqlParam("@FRuleID",KDDbType.AnsiString,project.RuleID),
                        new SqlParam("@FBYVALUE", KDDbType.String,project.FlowCodeByValue),
                        new SqlParam("@FlowIncrement", KDDbType.Decimal, project.FlowIncrement)
                    };
                    DBUtils.Execute(ctx, updateMaxnumSql, updatePara);
                }



                // The read-back runs in the same RequiresNew transaction as the update, so it sees
                // the value just written.
                decimal maxValue = DBUtils.ExecuteScalar(ctx, getMaxnumSql, 0M, maxPara.ToArray());
                updateFormat = CalcFlowNo(project, maxValue);
                //如果不能超过初始化长度
                if (project.FlowLen < updateFormat.Length && project.IsConstLen)
                {
                    string msg = string.Format(ResManager.LoadKDString("流水号（{0}）超出长度设置，且禁止自动增加长度！", "002002030031736", SubSystemType.BOS),
                    updateFormat);
                    throw new Exception(msg);
                }
                scope.Complete();
            }
            return updateFormat;
        }
        /// <summary>
        /// 获取客户端插件
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="ruleId"></param>
        /// <param name="plugInType"></param>
        /// <returns></returns>
        internal static AbstractBillCodeRulePlugIn GetBillCodePlugIn(Context ctx, string ruleId, Type plugInType)
        {
            // Returns null when no type is given or when the created object is not an
            // AbstractBillCodeRulePlugIn. Activator.CreateInstance(Type) needs a public
            // parameterless constructor on the type.
            if(plugInType == null)
            {
                return null;
            }
            var billCodePlugIn = Activator.CreateInstance(plugInType) as AbstractBillCodeRulePlugIn;
            if(billCodePlugIn == null)
            {
                return null;
            }
            //从数据库中获取编码流水号长度，赋值给客户端插件length
            int billCodeLength = GetPlugInSeqLength(ctx, ruleId);
            billCodePlugIn.FlowLength = billCodeLength;

            return billCodePlugIn;
        }

        #endregion

        /// <summary>
        /// 根据ctx获取编码流水号长度(客户端)
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private static int GetPlugInSeqLength(Context ctx, string rueleId)
        {
            string sqlStr = @"SELECT FSEQLEN FROM T_BAS_BILLCODERULEPLUGIN WHERE FRULEID=@FRULEID ";
            var myParams = new SqlParam("@FRuleID", KDDbType.AnsiString, rueleId);
            int billCodeLen = DBUtils.ExecuteScalar(ctx, sqlStr, 0, myParams);
            return billCodeLen;
        }

        /// <summary>
        /// 通过单据编码规则获分段获取值 服务端
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="project">代码规则流水号对象</param>
        /// <param name="count">获取数量</param>
        /// <returns>流水号</returns>
        public static List<string> BatchGetFlowNo(Context ctx, CodeRuleSeqProject project, int count)
        {
            // A count of zero or less is rejected before any database access.
            if (count <= 0)
            {
                throw new ArgumentNullException("count");
            }

            var batchAllFlowNo = new List<string>();
            //为空直接返回
            if (string.IsNullOrWhiteSpace(project.RuleID))
            {
                return batchAllFlowNo;
            }
            string flowView = string.Empty;
            //是否已存在的流水号
            bool isExitsRuleCodeFlow = IsExistsBillCodes(ctx, project.RuleID, project.FlowCodeByValue);
            //从系统表中检查是否已存在编码流水号
            if (!isExitsRuleCodeFlow)
            {
                //是否可以存在最初的设置种子值
                flowView = GetInsertBillFlowNo(ctx, project, true);
                // ProduceFlowNo pads to FlowLen, or throws when the text is already longer.
                flowView = ProduceFlowNo(flowView, project);
                batchAllFlowNo.Add(flowView);

            }
            // For a single number, a newly created row already supplies it. Otherwise one
            // increment is reserved through GetUpdateBillFlowNo.
            if (count == 1 && batchAllFlowNo.Count == 1)
            {
                return batchAllFlowNo;
            }
            if (count == 1 && batchAllFlowNo.Count == 0)
            {
                flowView = GetUpdateBillFlowNo(ctx, project, true);
                flowView = ProduceFlowNo(flowView, project);
                batchAllFlowNo.Add(flowView);
                return batchAllFlowNo;
            }
            // 如果最大的编码数-生成数量的编码不一致,需要重新计算
            decimal batchFlowIncrement = project.FlowIncrement * (count - batchAllFlowNo.Count);

            var generateFlow = BatchGetUpdateFlowNo(ctx, project, batchFlowIncrement, count - batchAllFlowNo.Count);
            foreach (var g in generateFlow)
            {
                flowView = ProduceFlowNo(g, project);
                batchAllFlowNo.Add(flowView);
            }
            return batchAllFlowNo;
        }

        /// <summary>
        /// 流水号自动补齐，允许前后添加字符串
        /// </summary>
        /// <param name="orginalNo">初始流水号</param>
        /// <param name="project">非追踪代码规则对象</param>
        /// <returns></returns>
        private static string ProduceFlowNo(string orginalNo, CodeRuleSeqProject project)
        {
            short flowAddStyle = project.FlowAddStyle;
            Char flowAddChar = project.FlowAddChar;
            string output = orginalNo;

            //如果生成流水超过设置的进行提示
            if (project.FlowLen < output.Length)
            {
                throw new KDException(string.Empty, ResManager.LoadKDString("生成流水号长度超过编码规则设置的长度", "002002030032763", SubSystemType.BOS));
            }
            if (project.FlowLen == output.Length)
            {
                return output;
            }
            if (flowAddStyle == 0)
            {
                string addStr = new string(flowAddChar, project.FlowLen - output.Length);
                output = addStr + output;
            }
            else if (flowAddStyle == 1)
            {
                output += new string(flowAddChar, project.FlowLen - output.Length);
            }
            return output;
        }
        #region 方法：获取单据的编码流水号
        /// <summary>
        /// 获取单据流水号
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="project">代码规则流水号对象</param>
        /// <param name="isUpdateMaxnum">是否立即更新最大值，是则每次都会累加一次</param>
        /// <returns>KeyValuePair.Key 表示单据编号组成形式中的流水号值，如流水号长度为5，流水号值为1，则Key为: 00001
        /// <para>KeyValuePair.Value 下一次的流水号值</para></returns>
        public static KeyValuePair<string, decimal> GetBillFlowNo(Context ctx, CodeRuleSeqProject project, bool isUpdateMaxnum)
        {
            // Returns the formatted number as Key and, when no plug-in is used, the next value
            // (current + increment) as Value. A rule without an ID yields an empty string and 0.
            if (string.IsNullOrEmpty(project.RuleID))
            {
                return new KeyValuePair<string, decimal>("", 0);
            }
            string str = "";
            decimal flowNo = 0;
            string flowView = "";
            //是否已存在
            var isExitsRuleCodeFlow = IsExistsBillCodes(ctx, project.RuleID, project.FlowCodeByValue);

            //从系统表中检查是否已存在编码流水号
            if (!isExitsRuleCodeFlow)
            {
                //是否可以存在最初的设置种子
                flowView = GetInsertBillFlowNo(ctx, project, isUpdateMaxnum);
            }
            // 存在最大编码数的特殊更新编码流水号  领域模型的方式
            else
            {
                flowView = GetUpdateBillFlowNo(ctx, project, isUpdateMaxnum);
            }
            //如果有插件
            flowView = RemoveAddChar(project, flowView);
            // When a plug-in is registered for this data center and rule, its FormattedValue
            // becomes Key and Value stays 0, because flowNo is set only in the other branch.
            if (IsExistsPlugIn(ctx.DBId, project.RuleID))
            {
                Type plugInType = BillCodeRuleService.billCodePlugIn[ctx.DBId][project.RuleID];
                AbstractBillCodeRulePlugIn plugIn = GetBillCodePlugIn(ctx, project.RuleID, plugInType);
                // The plug-in receives the numeric current value together with the rule, code-by
                // value and business info, and writes its result to FormattedValue.
                BillCodeRuleSetArgs args = new BillCodeRuleSetArgs(ctx)
                {
                    Businessinfo = project.Businessinfo,
                    RuleId = project.RuleID,
                    CodeByValue = project.FlowCodeByValue,
                    CurFlowNoValue = Convert.ToDecimal(flowView)
                };
                plugIn.GetFormattedSeqValue(args);
                flowView = args.FormattedValue;

                str = flowView;
            }
            //没有自定义插件
            else
            {
                // The next value is the seed when nothing came back, and otherwise current +
                // increment; '12' with increment 1 gives 13.
                if (ObjectUtils.IsNullOrEmpty(flowView))
                {
                    flowNo = project.FlowSeed;
                }
                else
                {
                    flowNo = Convert.ToDecimal(flowView) + project.FlowIncrement;
                }
                short flowAddStyle = project.FlowAddStyle;
                Char flowAddChar = project.FlowAddChar;
                //判断规则中设置的流水号长度是否小于最大的流水号长度
                if (project.FlowLen < flowView.Length)
                {
                    //  bug 825ary168：流水号长度更改后，保存时流水号不自动增加数据库中流水号长度的bug修复add方法
                    project.FlowLen = Convert.ToInt16(flowView.Length);

                    string updateFormat = "UPDATE T_BAS_BILLCODERULEENTRY SET FLENGTH=@FLength WHERE FENTRYID=@FEntryID";
                    List<SqlParam> ps = new List<SqlParam>
                    {
                        new SqlParam("@FLength",KDDbType.Int16,project.FlowLen),
                        new SqlParam("@FEntryID",KDDbType.AnsiString,project.FlowEntryID)
                    };
                    using (var scope = new Kingdee.BOS.App.Data.KDTransactionScope(TransactionScopeOption.Required))
                    {
                        DBUtils.Execute(ctx, updateFormat, ps);
                        scope.Complete();
                    }
                    str = flowView;
                }
                else if (project.FlowLen == flowView.Length)
                {
                    str = flowView;
                }
                else
                {

                    // Pads the bare digits back to FlowLen unless the pad character is '\0'.
                    // Example with FlowLen 5 and pad 'X': style 0 turns '12' into 'XXX12', style 1
                    // gives '12XXX', and any other style leaves '12'.
                    if (flowAddChar != '\0')
                    {

                        if (flowAddStyle == 0)
                        {
                            str = new String(flowAddChar, project.FlowLen - flowView.Length);
                        }
                        //组装新的流水号
                        str += flowView;

                        if (flowAddStyle == 1)
                        {
                            str += new String(flowAddChar, project.FlowLen - flowView.Length);
                        }
                    }
                    else
                    {
                        str = flowView;
                    }
                }

            }
            //返回生成的流水号以及流水号增长进度
            return new KeyValuePair<string, decimal>(str, flowNo);
        }

        /// <summary>
        /// 移除前一步补齐的字符
        /// <remarks>v1改版时，新增的无流水号单据进行流水号补偿时，需要移除之前补齐的字符</remarks>
        /// </summary>
        /// <param name="project">代码规则流水号对象</param>
        /// <param name="flowNo">流水号</param>
        /// <returns>流水号</returns>
        internal static string RemoveAddChar(CodeRuleSeqProject project, string flowNo)
        {
            // Strips leading pad characters for style 0 and trailing ones for every other style.
            // Nothing is removed when project is null, the text is blank, or the pad character is
            // '0'. Example: pad 'X' with style 0 turns 'XXX12' into '12'.
            if (project != null && project.FlowAddChar != '0'
                 && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(flowNo))
            {
                if (project.FlowAddStyle == 0)
                {
                    flowNo = flowNo.TrimStart(project.FlowAddChar);
                }
                else
                {
                    flowNo = flowNo.TrimEnd(project.FlowAddChar);
                }
            }
            return flowNo;
        }

        /// <summary>
        /// 通过单据编码规则获取值 客户端
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="project">代码规则流水号对象</param>
        /// <param name="maxValue">数据库表中最大流水号增长进度</param>
        /// <returns></returns>
        public static KeyValuePair<string, decimal> GetBillFlowNo(Context ctx, CodeRuleSeqProject project, decimal maxValue)
        {
            // Variant that computes the number and next value from a maxValue supplied by the
            // caller, with no database read or write. A rule without an ID yields an empty string
            // and 0.
            if (string.IsNullOrEmpty(project.RuleID))
            {
                return new KeyValuePair<string, decimal>("", 0);
            }
            string str = "";
            //下一次的流水号
            decimal flowNo = 0;
            string flowView = "";
            // The larger of the seed and maxValue is used, so maxValue 0 with seed 1 starts at 1.
            if (Convert.ToDecimal(project.FlowSeed) > Convert.ToDecimal(maxValue))
            {
                flowView = Convert.ToDecimal(project.FlowSeed).ToString();
            }
            else
            {
                flowView = maxValue.ToString();
            }

            double maxValueRemove;
            // The round trip through double drops trailing zeros from the decimal text, so 12.50
            // gives '12.5' before decimals are restored below.
            if (double.TryParse(flowView, out maxValueRemove))
            {
                flowView = maxValueRemove.ToString();
            }

            //br  125397 系统存在一个编码为CS001，步长为0.1，规则流水号长度为3的单据。 计算编码时会出现死循环
            if ((project.FlowSeed != decimal.Ceiling(project.FlowSeed)) || (project.FlowIncrement != decimal.Ceiling(project.FlowIncrement)))//小数
            {
                int maxSeedLength = 0;
                var lseeding = Convert.ToDouble(project.FlowSeed).ToString();
                if (lseeding.Split('.').Count() == 2)
                {
                    maxSeedLength = lseeding.Split('.')[1].Count();
                }
                int maxLength = 0;
                var lStep = Convert.ToDouble(project.FlowIncrement).ToString();
                if (lStep.Split('.').Count() == 2)
                {
                    maxLength = lStep.Split('.')[1].Count();
                }
                maxLength = maxLength > maxSeedLength ? maxLength : maxSeedLength;
                int nowMaxLength = 0;
                if (flowView.Split('.').Count() == 2)
                {
                    nowMaxLength = flowView.Split('.')[1].Count();
                }
                if (maxLength > nowMaxLength)
                {
                    if (nowMaxLength == 0)
                    {
                        flowView = flowView + '.';
                    }
                    flowView += ('0'.ToString()).PadRight(maxLength - nowMaxLength, '0');
                }
            }

            // The next value is the shown value plus one increment.
            if (ObjectUtils.IsNullOrEmpty(flowView))
            {
                flowNo = project.FlowSeed;
            }
            else
            {

                flowNo = Convert.ToDecimal(flowView) + project.FlowIncrement;
            }

            short flowAddStyle = project.FlowAddStyle;
            Char flowAddChar = project.FlowAddChar;
            // Unlike the database variant, an overlong value is returned as it is, without
            // widening the rule or raising an error.
            if (project.FlowLen < flowView.Length)
            {
                str = flowView;
            }
            else if (project.FlowLen == flowView.Length)
            {
                str = flowView;
            }
            else
            {

                // Padding follows the database variant: left for style 0, right for style 1, and
                // none for '\0'. Example: seed 1, maxValue 0, FlowLen 4, pad '0' and style 0 give
                // Key '0001' and Value 2.
                if (flowAddChar != '\0')
                {

                    if (flowAddStyle == 0)
                    {
                        str = new String(flowAddChar, project.FlowLen - flowView.Length);
                    }
                    //组装新的流水号
                    str += flowView;

                    if (flowAddStyle == 1)
                    {
                        str += new String(flowAddChar, project.FlowLen - flowView.Length);
                    }
                }
                else
                {
                    str = flowView;
                }


            }
            //返回生成的流水号以及流水号增长进度
            return new KeyValuePair<string, decimal>(str, flowNo);
        }
        #endregion

        #region 方法：获取数据库中的最大编码值
        /// <summary>
        /// 获取数据库中最大编码值
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="project">代码规则流水号对象</param>
        /// <returns></returns>
        public static decimal GetMaxValue(Context ctx, CodeRuleSeqProject project)
        {
            StringBuilder str = new StringBuilder();
            str.Append("SELECT FNUMMAX FROM T_BAS_BILLCODES WHERE FRULEID=@FRuleID AND FBYVALUE = @FlowCodeByValue ");
            List<SqlParam> ps = new List<SqlParam>();
            ps.Add(new SqlParam("@FRuleID", KDDbType.AnsiString, project.RuleID));
            ps.Add(new SqlParam("@FlowCodeByValue", KDDbType.String, project.FlowCodeByValue));
            // A pair with no counter row reads as 0, since ExecuteScalar receives 0 as its
            // default; this is the same value as a counter stored at zero.
            decimal flownum = DBUtils.ExecuteScalar<decimal>(ctx, str.ToString(), new decimal(0), ps.ToArray());
            return flownum;
        }

        /// <summary>
        /// 获取依据值数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="ruleID">规则ID</param>
        /// <param name="flowCodeByValue">流水号依据值</param>
        /// <returns>依据数据</returns>
        public static string GetCodebyData(Context ctx, string ruleID, string flowCodeByValue)
        {
            // Returns the JSON code-by data stored when the row was created for a version 'A'
            // rule, with string.Empty passed as the default.
            string sql = "SELECT FCODEBYDATA FROM T_BAS_BILLCODES WHERE FRULEID = @FRULEID AND FBYVALUE = @FBYVALUE ";
            SqlParam[] para = new SqlParam[]
            {
                new SqlParam("@FRULEID", KDDbType.String, ruleID),
                new SqlParam("@FBYVALUE", KDDbType.String, flowCodeByValue)
            };
            return DBUtils.ExecuteScalar<string>(ctx,sql, string.Empty , para);
        }
        #endregion

        #region 方法：更新数据库中最大编码值
        /// <summary>
        /// 更新数据库中最大编码值
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="ruleID">规则ID</param>
        /// <param name="flowCodeByValue">流水号依据值</param>
        /// <param name="maxValue">最大值</param>
        public static void UpdateMaxValue(Context ctx, string ruleID,
            string flowCodeByValue, decimal maxValue)
        {
            // Delegates without a project, so a row created through this overload gets an empty
            // FCODEBYDATA.
            UpdateMaxValue(ctx, ruleID, flowCodeByValue, maxValue, null);
        }

        /// <summary>
        /// 更新数据库中最大编码值
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="ruleID">规则ID</param>
        /// <param name="flowCodeByValue">流水号依据值</param>
        /// <param name="maxValue">最大值</param>
        public static void UpdateMaxValue(Context ctx, string ruleID,
            string flowCodeByValue, decimal maxValue, CodeRuleSeqProject project)
        {
            // A blank rule ID is rejected before any query.
            if (string.IsNullOrWhiteSpace(ruleID))
            {
                throw new Exception(ResManager.LoadKDString("异常： 参数RuleID为空. ", "002002030029029", SubSystemType.BOS));
            }
            SqlParam[] para = new SqlParam[]
            {
                new SqlParam("@FRULEID", KDDbType.String, ruleID),
                new SqlParam("@FBYVALUE", KDDbType.String, flowCodeByValue)
            };
            string sqlGetMax = "SELECT FNUMMAX  FROM T_BAS_BILLCODES WHERE FRULEID = @FRULEID AND FBYVALUE = @FBYVALUE ";
            // The nullable read tells a missing row (null) from a stored value. The counter is
            // only ever raised: a stored 20 with maxValue 15 returns at once, and a stored 10
            // becomes 15.
            decimal? dbValue = DBUtils.ExecuteScalar<decimal?>(ctx,sqlGetMax,null, para);
            if (dbValue.HasValue && dbValue.Value >= maxValue)
            {
                return;
            }
            //表示不存在,插入
            if (!dbValue.HasValue)
            {
                // Creates the row directly at maxValue, with code-by data only when a version 'A'
                // project is given.
                string codeByData = string.Empty;
                if(project != null && project.Version == "A")
                {
                    codeByData = GetCodebyData(project).Replace("'", "''");
                }
                var insertsql = string.Format(@"                                        
                                       IF NOT  EXISTS(SELECT 1 FROM T_BAS_BILLCODES  WHERE FRULEID='{0}' AND FBYVALUE = N'{1}') 
                                        INSERT INTO T_BAS_BILLCODES
                                          (FCODEID, FRULEID, FBYVALUE, FNUMMAX, FCODEBYDATA)
                                          SELECT ISNULL(MAX(FCODEID),0)+1,'{0}', N'{1}', {2}, N'{3}' from T_BAS_BILLCODES WHERE FCODEID >= 0 ",
                                          ruleID.Replace("'", "''"), flowCodeByValue.Replace("'", "''"), maxValue, codeByData);
                //开启非追踪事务检查是否已存在
                string maxNotemp = "UPDATE T_BAS_BILLCODES SET FBILLNOTEMPLATE = '' WHERE FCODEID = -99999 ";
                // The insert commits in a transaction of its own, the same way as
                // GetInsertBillFlowNo, after the same leading FCODEID -99999 update.
                using (var scope = new Kingdee.BOS.App.Data.KDTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    DBUtils.Execute(ctx, maxNotemp);
                    DBUtils.Execute(ctx, insertsql);
                    scope.Complete();
                }
            }
            else //更新
            {
                string sqlUpdate = "UPDATE T_BAS_BILLCODES SET FNUMMAX = @FNUMMAX WHERE FRULEID = @FRULEID AND FBYVALUE = @FBYVALUE";
                List<SqlParam> para1 = new List<SqlParam>
                {
                    new SqlParam("@FNUMMAX",KDDbType.Decimal,maxValue),
                    new SqlParam("@FRULEID",KDDbType.AnsiString,ruleID),
                    new SqlParam("@FBYVALUE",KDDbType.String,flowCodeByValue)                    
                };
                // The update runs under Suppress, so it executes outside any transaction the
                // caller has open and is not rolled back with it.
                using (var scope = new Kingdee.BOS.App.Data.KDTransactionScope(TransactionScopeOption.Suppress))
                {
                    DBUtils.Execute(ctx, sqlUpdate, para1);
                    scope.Complete();
                }
            }
        }
        #endregion

        /// <summary>
        /// Reserves count numbers in one statement and returns the maximum as it was before the
        /// reservation. Example: FNUMMAX 10, increment 1 and count 5 store 15 and return 10, so the
        /// reserved values are 11 to 15. A missing row is created with FNUMMAX = increment × count,
        /// without using the seed, and 0 is returned.
        /// </summary>
        public static decimal GetMaxValueAndUpdate(Context ctx, CodeRuleSeqProject project, int count)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            decimal maxValue = 0M;
            string codeByData = string.Empty;
            // Only version 'A' rules store code-by data, as in the other insert paths.
            if (project.Version == "A")
            {
                codeByData = GetCodebyData(project).Replace("'", "''");
            }
            using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.RequiresNew))
            {

                // A null RuleID is treated as empty, while FlowCodeByValue must not be null
                // because Replace is called on it.
                string sqltemp = string.Format(@"
                        IF not  Exists(select 1 from T_BAS_BILLCODES  WHERE FRULEID='{0}' AND FBYVALUE = N'{1}') 
                        INSERT into T_BAS_BILLCODES(FCODEID,FRULEID,FBYVALUE,FNUMMAX,FCODEBYDATA) Select isnull(max(fcodeid), 0)+1, '{0}', N'{1}', 0 + {2}, N'{3}' from T_BAS_BILLCODES  
                        ElSE
                        UPDATE T_BAS_BILLCODES SET FNUMMAX=FNUMMAX + {2} WHERE  FRULEID='{0}' AND FBYVALUE = N'{1}'", 
                    (project.RuleID ?? string.Empty).Replace("'", "''"), project.FlowCodeByValue.Replace("'", "''"), project.FlowIncrement * (decimal)count, codeByData);
                DBUtils.Execute(ctx, sqltemp);

                // Read inside the same RequiresNew transaction as the write, so it sees the value
                // just stored, before subtracting the block.
                maxValue = GetMaxValue(ctx, project) - project.FlowIncrement * count;
                scope.Complete();
            }
            return maxValue;
        }

        /// <summary>
        /// 读取编码未超长直接处理
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="project"></param>
        /// <returns></returns>
        public static List<string> GetAllBillFlowNOs(Context ctx, CodeRuleSeqProject project)
        {
            // Lists every value from the seed up to the stored maximum, formatted without padding.
            // Example: seed 1, increment 2 and maximum 7 give '1', '3', '5', '7'; a maximum below
            // the seed gives an empty list.
            Decimal maxNum = new Decimal(0);
            maxNum = GetMaxFlowNoNum(ctx, project);//得到当前取到的最大值
            List<string> str = new List<string>();
            for (decimal i = project.FlowSeed; i <= maxNum; i = i + project.FlowIncrement)
            {
                str.Add(i.ToString("#0.##########"));
            }
            return str;
        }

        #region 通过ID,从数据库中获取编码规则明细，包括编码规则ID（元数据中设计的编码规则ID）
        /// <summary>
        /// 通过ID,从数据库中获取编码规则明细，包括编码规则ID（元数据中设计的编码规则ID）
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="ruleId"></param>
        /// <returns>执行后的规则ID</returns>
        internal static DataTable GetRuleEntityById(Context ctx, string ruleId)
        {
            // One row per rule entry, with the rule header columns repeated on each row, ordered
            // by FSEQ so callers see elements in rule order. An unknown rule ID gives an empty
            // table.
            StringBuilder sql = new StringBuilder(@"
                            SELECT T1.FNEWSIMULATION,
                                   T1.FISDEFAULT,
                                   T1.FISAUTOBILLNO,
                                   T1.FVERSION,
                                   T1.FSPECIFICKEY,
                                   T1.FISCONSTLEN,
                                   T2.FENTRYID,
                                   T2.FRULEID,
                                   T2.FSEQ,
                                   T2.FPROJECTTYPE,
                                   T2.FPROJECTID,
                                   T2.FLENGTH,
                                   T2.FCUTSTYLE,
                                   T2.FSEPERATOR,
                                   T2.FFORMAT,
                                   T2.FADDCHAR,
                                   T2.FRECHAR,
                                   T2.FADDSTYLE,
                                   T2.FPROJECTPROPERTY,
                                   T2.FPROJECTVALUE,
                                   T2.FSEED,
                                   T2.FINCREMENT,
                                   T2.FCODEONLYBY,
                                   T2.FCODEELEMENT
                              FROM T_BAS_BILLCODERULE T1
                             INNER JOIN T_BAS_BILLCODERULEENTRY T2
                                ON T1.FRULEID = T2.FRULEID
                             WHERE T1.FRULEID = @FRULEID 
                                ORDER BY T2.FSEQ");
            var para = new List<SqlParam>();
            var pamensamenId = new SqlParam("@FRULEID", KDDbType.AnsiString, ruleId);
            para.Add(pamensamenId);
            var row = DBUtils.ExecuteDataSet(ctx, sql.ToString(), para).Tables[0];
            return row;
        }
        #endregion

        #region 通过FormID从数据库中获取编码规则明细，包括编码规则ID（元数据中设计的编码规则ID）
        /// <summary>
        /// 通过FormID从数据库中获取编码规则明细，包括编码规则ID（元数据中设计的编码规则ID）
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formID"></param>
        /// <returns>执行后的规则ID</returns>
        public static DataTable GetRuleEntrysByFormID(Context ctx, string formID)
        {
            StringBuilder sql = new StringBuilder(@"
                            SELECT T1.FNEWSIMULATION,
                                   T1.FISDEFAULT,
                                   T1.FISAUTOBILLNO,
                                   T1.FVERSION,
                                   T1.FSPECIFICKEY,
                                   T1.FISCONSTLEN,
                                   T2.FENTRYID,
                                   T2.FRULEID,
                                   T2.FSEQ,
                                   T2.FPROJECTTYPE,
                                   T2.FPROJECTID,
                                   T2.FLENGTH,
                                   T2.FCUTSTYLE,
                                   T2.FSEPERATOR,
                                   T2.FFORMAT,
                                   T2.FADDCHAR,
                                   T2.FRECHAR,
                                   T2.FADDSTYLE,
                                   T2.FPROJECTPROPERTY,
                                   T2.FPROJECTVALUE,
                                   T2.FSEED,
                                   T2.FINCREMENT,
                                   T2.FCODEONLYBY,
                                   T2.FCODEELEMENT
                              FROM T_BAS_BILLCODERULE T1
                             INNER JOIN T_BAS_BILLCODERULEENTRY T2
                                ON T1.FRULEID = T2.FRULEID
                             WHERE T1.FBILLFORMID = @BILLFORMID ");
            // Ordering by rule and then sequence keeps all entries of one rule together when a
            // form has several rules.
            sql.AppendFormat(" ORDER BY T2.FRULEID, T2.FSEQ");
            var para = new List<SqlParam>();
            SqlParam pamensamenId = new SqlParam("@BillFormID", KDDbType.AnsiString, formID);
            para.Add(pamensamenId);
            var row = DBUtils.ExecuteDataSet(ctx, sql.ToString(), para).Tables[0];
            return row;
        }

        #endregion

        #region 根据执行后的编码规则ID,查找使用的编码规则
        /// <summary>
        /// 根据执行后的编码规则ID,查找使用的编码规则
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="RuleId"></param>
        /// <returns></returns>
        public static DataTable GetRuleEntryById(Context ctx, string RuleId)
        {
            // UNION puts the entries' project IDs and the rule's FSPECIFICKEY in one column,
            // FPROJECTID, and removes duplicates.
            var sql = @"SELECT DISTINCT FPROJECTID
                              FROM T_BAS_BILLCODERULEENTRY
                             WHERE FRULEID = @FRULEID
                            UNION
                            SELECT FSPECIFICKEY AS FPROJECTID
                              FROM T_BAS_BILLCODERULE
                             WHERE FRULEID = @FRULEID";
            var para = new List<SqlParam>();
            var RuleIdPara = new SqlParam("@FRULEID", KDDbType.AnsiString, RuleId);
            para.Add(RuleIdPara);
            var row = DBUtils.ExecuteDataSet(ctx, sql, para).Tables[0];
            return row;

        }
        /// <summary>
        /// 通用查询特定或默认编码规则
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formID"></param>
        /// <param name="specificRuleID"></param>
        /// <returns></returns>
        public static DataTable GetSpecificOrDefaultRuleEntrys(Context ctx, string formID,
            string specificRuleID)
        {
            DataTable rows = null;
            // A non-blank specific rule ID selects that rule; otherwise the form's default rules
            // are returned.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(specificRuleID))
            {
                rows = GetSpecificRuleEntrys(ctx, formID, specificRuleID);
            }
            else
            {
                rows = GetDefaultRuleEntrys(ctx, formID);
            }
            return rows;
        }
        #endregion

        #region 获取某个表单默认的编码规则
        /// <summary>
        /// 从数据库中获取某个表单默认的编码规则
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="formID">表单ID</param>
        /// <returns>编码规则实体集合</returns>
        public static DataTable GetDefaultRuleEntrys(Context ctx, string formID)
        {
            string strContentError;
            // Throws on a blank form ID. Only rules flagged FISDEFAULT = '1' are returned, and
            // this is the only query here that also returns FISREPAIRBILLNO.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(formID))
            {
                strContentError = ResManager.LoadKDString("参数-FormID不允许为空", "002002030029030", SubSystemType.BOS);
                throw new Exception(strContentError);
            }
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"
                        SELECT T1.FNEWSIMULATION,
                               T1.FISDEFAULT,
                               T1.FVERSION,
                               T1.FISCONSTLEN,
                               T1.FISAUTOBILLNO,
                               T1.FISREPAIRBILLNO,
                               T1.FSPECIFICKEY,
                               T2.FENTRYID,
                               T2.FRULEID,
                               T2.FSEQ,
                               T2.FPROJECTTYPE,
                               T2.FPROJECTID,
                               T2.FLENGTH,
                               T2.FCUTSTYLE,
                               T2.FSEPERATOR,
                               T2.FFORMAT,
                               T2.FADDCHAR,
                               T2.FRECHAR,
                               T2.FADDSTYLE,
                               T2.FPROJECTPROPERTY,
                               T2.FPROJECTVALUE,
                               T2.FSEED,
                               T2.FINCREMENT,
                               T2.FCODEONLYBY,
                               T2.FCODEELEMENT
                          FROM T_BAS_BILLCODERULE T1
                         INNER JOIN T_BAS_BILLCODERULEENTRY T2
                            ON T1.FRULEID = T2.FRULEID
                         WHERE T1.FBILLFORMID = @BILLFORMID
                           AND T1.FISDEFAULT = '1'
                         ORDER BY T2.FRULEID, T2.FSEQ");
            var para = new List<SqlParam>()
            {
                new SqlParam("@BillFormID", KDDbType.AnsiString, formID)
            };
            var row = DBUtils.ExecuteDataSet(ctx, sql.ToString(), para).Tables[0];
            return row;
        }
        #endregion

        #region 获取某个表单特定的编码规则
        /// <summary>
        /// 从Sqlserver数据库中获取某个表单特定的编码规则
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="formID">表单ID</param>
        /// <param name="specificRuleID">特定规则ID</param>
        /// <returns>编码规则实体集合</returns>
        public static DataTable GetSpecificRuleEntrys(Context ctx, string formID,
            string specificRuleID)
        {
            string strContentError;
            // Throws on a blank rule ID. The rule must also belong to the given form, otherwise
            // the table is empty. The column list leaves out FISAUTOBILLNO and FISREPAIRBILLNO,
            // which the default-rule query includes.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(specificRuleID))
            {
                strContentError = ResManager.LoadKDString("参数-编码规则ID(ruleID)不允许为空", "002002030029031", SubSystemType.BOS);
                throw new Exception(strContentError);
            }
            string sql = @"
                            SELECT T1.FNEWSIMULATION,
                                   T1.FISDEFAULT,
                                   T1.FVERSION,
                                   T1.FISCONSTLEN,
                                   T1.FSPECIFICKEY,
                                   T2.FENTRYID,
                                   T2.FRULEID,
                                   T2.FSEQ,
                                   T2.FPROJECTTYPE,
                                   T2.FPROJECTID,
                                   T2.FLENGTH,
                                   T2.FCUTSTYLE,
                                   T2.FSEPERATOR,
                                   T2.FFORMAT,
                                   T2.FADDCHAR,
                                   T2.FRECHAR,
                                   T2.FADDSTYLE,
                                   T2.FPROJECTPROPERTY,
                                   T2.FPROJECTVALUE,
                                   T2.FSEED,
                                   T2.FINCREMENT,
                                   T2.FCODEONLYBY,
                                   T2.FCODEELEMENT
                              FROM T_BAS_BILLCODERULE T1
                             INNER JOIN T_BAS_BILLCODERULEENTRY T2
                                ON T1.FRULEID = T2.FRULEID
                             WHERE T1.FBILLFORMID = @BILLFORMID
                               AND T1.FRULEID = @RULEID
                             ORDER BY T2.FRULEID, T2.FSEQ";
            var para = new List<SqlParam>()
            {
                new SqlParam("@BillFormID",KDDbType.AnsiString,formID),
                new SqlParam("@RuleID", KDDbType.AnsiString, specificRuleID)
            };
            var row = DBUtils.ExecuteDataSet(ctx, sql, para).Tables[0];
            return row;
        }
        #endregion
        #region 判断字段是否为单据编号字段
        /// <summary>
        /// 子段是否bizinfo中的单据编号字段
        /// </summary>
        /// <param name="info">元数据</param>
        /// <param name="billNoFieldName">单据编号字段</param>
        /// <returns>true or false</returns>
        internal static bool IsBillNoField(BusinessInfo info, string billNoFieldName)
        {
            // Defaults to true when there is no metadata or no bill-no field. Otherwise the method
            // compares field names ignoring case.
            bool result = true;

            if (info != null)
            {
                Field billNoField = info.GetBillNoField();
                if (billNoField != null)
                {
                    result = StringUtils.EqualsIgnoreCase(billNoField.FieldName, billNoFieldName);
                }
            }
            return result;
        }
        #endregion
        #region 修补类的编码获取实现
        #region 根据规则版本获取单据编码
        /// <summary>
        /// 根据规则版本获取单据编码
        /// </summary>
        /// <param name="project">规则元素</param>
        /// <param name="batchAllFlowNo">批量的流水号</param>
        /// <param name="usedBillNoList">已生成的单据编码列表</param>
        /// <param name="getCount">获取数量</param>
        /// <param name="version">编码版本</param>
        /// <returns>单据编码列表</returns>
        private static List<decimal> GetRepairNoByVersion(CodeRuleSeqProject project,
            List<decimal> batchAllFlowNo, HashSet<string> usedBillNoList, int getCount, string version)
        {
            List<decimal> noList = new List<decimal>();

            // An empty batch needs no version dispatch.
            if (batchAllFlowNo.Count == 0)
            {
                return noList;
            }

            //版本
            switch (version)
            {
                case "":
                    noList = GetRepaireNo(project, batchAllFlowNo, usedBillNoList, getCount);
                    break;
                case "A":
                    noList = GetRepaireNoByVerA(project, batchAllFlowNo, usedBillNoList, getCount);
                    break;
                default:
                    noList = GetRepaireNo(project, batchAllFlowNo, usedBillNoList, getCount);
                    break;
            }
            return noList;
        }

        /// <summary>
        /// v2规则的修补编码计算
        /// </summary>
        /// <param name="project">规则对象</param>
        /// <param name="batchAllFlowNo">批次的所有流水号</param>
        /// <param name="usedBillNotList">已使用的单据编号列表</param>
        /// <param name="getCount">获取的数量</param>
        /// <returns>单据编码号列表</returns>
        private static List<decimal> GetRepaireNoByVerA(CodeRuleSeqProject project, List<decimal> batchAllFlowNo,
            HashSet<string> usedBillNotList, int getCount)
        {
            // The only capturing group in this pattern comes from BuildRepairFlowNoExp, which is
            // why Groups[1] holds the serial part. A rule without a serial element has no group,
            // and the Groups.Count check skips it.
            string regExp = BuildRepairExpression(project);
            Regex regular = new Regex(regExp);
            List<decimal> usedFlowNoList = new List<decimal>();
            //计算子段
            foreach (string no in usedBillNotList)
            {
                var result = regular.Match(no);
                if (result.Success && result.Groups.Count > 1)
                {
                    string noTemp = result.Groups[1].Value;
                    // Pad characters are removed before parsing unless the pad is '0', since '007'
                    // already parses as 7; 'XX7' becomes '7'. Text that does not parse is left
                    // out.
                    if (project.FlowAddChar != '0')
                    {
                        noTemp = noTemp.Replace(project.FlowAddChar.ToString(), string.Empty);
                    }
                    decimal noDec;
                    if (decimal.TryParse(noTemp, out noDec))
                    {
                        usedFlowNoList.Add(noDec);
                    }
                }
            }

            List<decimal> resultLstDecimal = new List<decimal>();
            int pickNo = 1;
            // Walks candidates in order and keeps those whose value is not used, stopping after
            // getCount picks. Example: used values 5 and 7, candidates 5 to 9 and getCount 2 pick
            // 6 and 8.
            foreach (decimal no in batchAllFlowNo)
            {
                if (pickNo > getCount)
                {
                    break;
                }
                if (!usedFlowNoList.Contains(no) && pickNo <= getCount)
                {
                    resultLstDecimal.Add(no);
                    pickNo++;
                }
            }
            return resultLstDecimal;
        }

        /// <summary>
        /// 规则修补
        /// </summary>
        /// <param name="project"></param>
        /// <param name="batchAllFlowNo"></param>
        /// <param name="usedBillNoList"></param>
        /// <param name="getCount"></param>
        /// <returns></returns>
        private static List<decimal> GetRepaireNo(CodeRuleSeqProject project,
            List<decimal> batchAllFlowNo, HashSet<string> usedBillNoList, int getCount)
        {
            //建立模板
            string flowItemExpress = BuildFlowNoExpression(project);
            // Builds an anchored pattern from the bill-number template. Literal text around the
            // placeholder is escaped, and the placeholder is replaced by the serial pattern from
            // BuildFlowNoExpression. A template without the placeholder yields '^$', which matches
            // only an empty string.
            string escapePlaceHolder = GetEscapeFlowNo(project.NumberValue, project);

            string replaceFlow = escapePlaceHolder.Replace(project.PlaceHolder, flowItemExpress);
            //模板正则          
            replaceFlow = string.Format("^{0}$", replaceFlow);
            Regex searchTerm = new Regex(replaceFlow);

            // Keeps the full text of each used number that fits the template; the others take no
            // part in the comparison below.
            var mathchUsedNoList = (from no in usedBillNoList
                                    select new { no, match = searchTerm.Match(no) })
                                    .Where(a => a.match.Success)
                                    .Select(a => a.match.Value).ToArray();
            var pickNo = 1;
            List<decimal> resultLstDecimal = new List<decimal>();
            foreach (decimal curNo in batchAllFlowNo)
            {
                // Each candidate is rendered as it would be issued, padded by CreateFlowNo and
                // placed into the template, then compared as text. The loop does not break early;
                // pickNo only stops further additions once getCount is reached.
                string curNoStr = CreateFlowNo(curNo, project);
                string curNoStrValue = project.NumberValue.Replace(project.PlaceHolder, curNoStr);
                if (!mathchUsedNoList.Contains(curNoStrValue) && pickNo <= getCount)
                {
                    resultLstDecimal.Add(curNo);
                    pickNo++;
                }
            }
            return resultLstDecimal;
        }
        #endregion

        /// <summary>
        /// 按转变为codebyData
        /// </summary>
        /// <param name="strCodeBy"></param>
        /// <returns></returns>
        private static List<CodebyData> GetCodeByList(string strCodeBy)
        {
            // Returns null for blank input or for text that Json.NET cannot deserialize as a list
            // of CodebyData; GetCodeByFieldList treats null as no filters.
            if (string.IsNullOrWhiteSpace(strCodeBy))
            {
                return null;
            }
            try
            {
                List<CodebyData> dataList = JsonConvert.DeserializeObject<List<CodebyData>>(strCodeBy);
                return dataList;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #region 转换获取codebyfield
        /// <summary>
        /// Pairs each stored code-by entry with its field from the metadata. Keys the metadata does
        /// not know are skipped, and a null list gives an empty result.
        /// </summary>
        internal static List<Tuple<Field, object>> GetCodeByFieldList(List<CodebyData> codebyDataList, BusinessInfo info)
        {
            List<Tuple<Field, object>> codeByFields = new List<Tuple<Field, object>>();
            if (codebyDataList == null)
            {
                return codeByFields;
            }
            foreach (CodebyData codeBy in codebyDataList)
            {
                Field field = info.GetField(codeBy.FieldKey);
                if (field == null)
                {
                    continue;
                }
                var fieldValue = codeBy.FieldValue;
                var codebyTuple = new Tuple<Field, object>(field, fieldValue);
                codeByFields.Add(codebyTuple);
            }
            return codeByFields;
        }
        #endregion
        #region 获取没有单据编码的列表
        /// <summary>
        /// 获取没有单据编码的列表
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="billNoField"></param>
        /// <param name="project"></param>
        /// <returns></returns>
        private static HashSet<string> GetNoneBillNo(Context ctx,
            Field billNoField, CodeRuleSeqProject project)
        {
            // Collects used values of a specific code field, filtered to the generated number
            // length and to the current code-by values. Returns null when either argument is null.
            if (billNoField == null || project == null)
            {
                return null;
            }
            // Code-by data cached on the project is used first; it is rebuilt from the current
            // data object only when blank.
            var codeByData = project.CodebyData;
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(codeByData))
            {
                codeByData = GetCodebyData(project);
            }
            List<Tuple<Field, object>> codeByFields = GetCodeByFieldList(GetCodeByList(codeByData), project.Businessinfo);


            //获取非单据编号的列表
            QueryService queryService = new QueryService();
            QueryBuilderParemeter parameter = new QueryBuilderParemeter();
            parameter.BusinessInfo = project.Businessinfo;
            // The HashSet keeps selected keys unique when the specific field is also a code-by
            // field.
            HashSet<string> pramList = new HashSet<string>();
            pramList.Add(billNoField.Key);
            if (project.CodeByFields != null && project.CodeByFields.Count > 0)
            {
                foreach (Field f in project.CodeByFields)
                {
                    pramList.Add(f.Key);
                }
            }
            foreach (string pram in pramList)
            {
                parameter.SelectItems.Add(new SelectorItemInfo(pram));
            }
            StringBuilder filterBuilder = new StringBuilder();
            // Only values exactly as long as a generated number (GetGenNoLen) are considered.
            filterBuilder.AppendFormat(" LENGTH({0}) = {1} ",
                billNoField.Key, project.GetGenNoLen());
            if (codeByFields.Count > 0)
            {
                foreach (var codeBy in codeByFields)
                {
                    // Values of numeric field types are compared unquoted; all others are quoted,
                    // with single quotes doubled.
                    if (!IsNumberField(codeBy.Item1.FieldType))
                    {
                        filterBuilder.AppendFormat(" AND {0} = '{1}'", codeBy.Item1.Key, Convert.ToString(codeBy.Item2).Replace("'", "''"));
                        continue;
                    }
                    filterBuilder.AppendFormat(" AND {0} = {1}", codeBy.Item1.Key, codeBy.Item2);
                }
            }
            parameter.FilterClauseWihtKey = filterBuilder.ToString();

            // The query service turns field keys into table columns, and the resulting SQL is run
            // as plain text by GetUsedNoSet.
            QueryObject queryObject = queryService.GetQueryObject(ctx, parameter);
            string sql = queryObject.ToSqlQueryString();
            return GetUsedNoSet(ctx, sql, billNoField.FieldName, project);
        }
        /// <summary>
        /// 获取已使用的编号
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="sql">SQL表达式</param>
        /// <param name="fieldName">字段名</param>
        /// <returns>已使用的编号列表</returns>
        private static HashSet<string> GetUsedNoSet(Context ctx, string sql, string fieldName, CodeRuleSeqProject project)
        {
            // Reads the column named fieldName. An empty result, or a result without that column,
            // gives an empty set, and duplicates collapse in the HashSet.
            DataTable data = DBUtils.ExecuteDataSet(ctx, CommandType.Text, sql, (List<SqlParam>)null).Tables[0];
            HashSet<string> noList = new HashSet<string>();
            if (data == null || data.Rows.Count == 0)
            {
                return noList;
            }
            if (!data.Columns.Contains(fieldName))
            {
                return noList;
            }
            for (int i = 0; i < data.Rows.Count; i++)
            {
                string no = data.Rows[i][fieldName].ToString();
                noList.Add(no);
            }
            return noList;
        }
        #endregion
        /// <summary>
        /// 是否是数值形类型
        /// </summary>
        /// <param name="fieldType"></param>
        /// <returns></returns>
        internal static bool IsNumberField(int fieldType)
        {
            // True for a fixed set of ten field type codes; GetNoneBillNo uses it to decide
            // whether a filter value is quoted.
            if (fieldType == 104
                || fieldType == 127
                || fieldType == 106
                || fieldType == 62
                || fieldType == 56
                || fieldType == 60
                || fieldType == 108
                || fieldType == 59
                || fieldType == 52
                || fieldType == 48)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 计算修补编码
        /// </summary>
        /// <param name="project">规则对象</param>
        /// <param name="maxFlowNum">最大数量</param>
        /// <param name="maxGetCount">获取数量</param>
        /// <param name="billNoFieldName">单据编号字段名</param>
        /// <param name="tableName">表单名</param>
        /// <returns>修补编码</returns>
        internal static List<decimal> ComputeRepairFlowNo(Context ctx, decimal maxFlowNum, int maxGetCount,
            CodeRuleSeqProject project, string billNoFieldName, string tableName)
        {
            List<decimal> noList = new List<decimal>();
            // A non-positive maximum means nothing has been issued, so there is nothing to repair.
            if (maxFlowNum <= 0)
            {
                return noList;
            }
            // res says whether billNoFieldName is the form's bill-no field; it is also true when
            // the metadata or that field is missing.
            var res = IsBillNoField(project.Businessinfo, billNoFieldName);
            //修补范围，从数据库中获取已使用的单据编号，存入集合
            HashSet<string> usedBillNoList = default(HashSet<string>);
            // Picks the source of used numbers. A blank Version on its own selects the unfiltered
            // read of every distinct value. A specific code field other than the bill-no field is
            // queried through GetNoneBillNo. Otherwise GetAllBillNo filters by generated length
            // and code-by values.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(project.Version) ||
                (ObjectUtils.IsNullOrEmptyOrWhiteSpace(project.Version) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(project.SpecificKey)))
            {
                //为临时修改，需要更进一步的对编码规则元素中包含的字段进行处理
                usedBillNoList = GetAllBillNo(ctx, billNoFieldName, tableName);
            }
            else if (!res && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(project.SpecificKey))
            {
                Field spField = project.Businessinfo.GetField(project.SpecificKey);
                usedBillNoList = GetNoneBillNo(ctx, spField, project);
            }
            else
            {
                usedBillNoList = GetAllBillNo(ctx, billNoFieldName, tableName, project);
            }
            // Candidates start at the seed, and geted counts how many numbers are still wanted.
            decimal batchStart = project.FlowSeed;
            int geted = maxGetCount;
            // The window count is maxFlowNum / CalculateCount rounded down, plus one. Across
            // windows the total never exceeds maxGetCount: geted shrinks by each window's picks
            // and both pickers stop at it, so once it reaches 0 later windows add nothing.
            for (int i = 0; i <= maxFlowNum / CalculateCount; i++)
            {
                List<decimal> batchAllFlowNo = GetBatchAllFlowNo(maxFlowNum, batchStart, CalculateCount, project);
                // The start is advanced by CalculateCount * FlowIncrement, so each window begins
                // right after the last candidate of the previous one.
                batchStart += CalculateCount * project.FlowIncrement;
                // A window that starts past maxFlowNum, or past the last value that fits FlowLen,
                // is empty and skipped.
                if (batchAllFlowNo.Count == 0)
                {
                    continue;
                }
                List<decimal> batchRepair = GetRepairNoByVersion(project, batchAllFlowNo, usedBillNoList, geted, project.Version);
                noList.AddRange(batchRepair);
                geted -= batchRepair.Count;
                // True only when one window supplies every number while geted is still
                // maxGetCount, meaning no earlier window picked any. noList then equals
                // batchRepair, and the loop ends early.
                if (batchRepair.Count >= maxGetCount)
                {
                    noList = batchRepair;
                    break;
                }
            }
            return noList;
        }

        #region 根据数据包创建修补编码正则表达式
        /// <summary>
        /// 根据数据包创建修补编码正则表达式
        /// </summary>
        /// <param name="project">规则对象</param>
        /// <param name="dataObj">数据包</param>
        /// <returns>正则表达式字符串</returns>
        internal static string BuildRegExpByData(CodeRuleSeqProject project, DynamicObject dataObj)
        {
            // Works like BuildRepairExpression, except that a code element flagged code-only
            // contributes its actual value from dataObj, escaped, instead of a wildcard of its
            // length. The pattern therefore matches only numbers built from this data package.
            StringBuilder regularExpression = new StringBuilder();
            regularExpression.Append("^");

            foreach (DataRow row in project.CodeRuleEntrys)
            {
                int type = Convert.ToInt32(row["FPROJECTTYPE"]);
                //非空判断防止类型2，4，16等情况下，FLENGTH和FSEPERATOR保存为空报错
                int projectLen = row["FLENGTH"] is DBNull ? 0 :
                    Convert.ToInt32(row["FLENGTH"]);
                // For the code-type cases, only entries with FCodeElement '1' and a project ID add
                // anything; FCODEONLYBY '1' selects the literal value.
                bool isUserCodeLevel = row["FCodeElement"].ToString().Equals("1");
                bool isCodeOnly = row["FCODEONLYBY"].ToString().Equals("1");
                // Entries without a length are skipped unless they are fixed text or the serial
                // element.
                if (projectLen != 0 || type == (int)CodeRuleProjectType.Word || type == (int)CodeRuleProjectType.FlowCode)
                {
                    string end = ObjectUtils.IsNullOrEmptyOrWhiteSpace(row["FSEPERATOR"].ToString()) ?
                        string.Empty : row["FSEPERATOR"].ToString();
                    end = RegexKeyChar(end);
                    switch ((CodeRuleProjectType)type)
                    {
                        case CodeRuleProjectType.Word:
                            {
                                Dictionary<string, object> dict = new Dictionary<string, object>();
                                // GetFixTextValue fills dict; fixed text is added only when a
                                // non-blank NumberValue comes back.
                                project.GetFixTextValue(row, ref dict);
                                if (dict.ContainsKey("NumberValue") &&
                                    !ObjectUtils.IsNullOrEmptyOrWhiteSpace(dict["NumberValue"].ToString()))
                                {
                                    regularExpression.Append(RegexKeyChar(dict["NumberValue"].ToString()) + end);
                                }
                                break;
                            }
                        case CodeRuleProjectType.Code:
                        case CodeRuleProjectType.BillDate:
                        case CodeRuleProjectType.BillFormat:
                        case CodeRuleProjectType.Organization:
                        case CodeRuleProjectType.Cust:
                            {
                                string projectId = row["FPROJECTID"] is DBNull ?
                                    "" : row["FPROJECTID"].ToString();
                                if (string.IsNullOrWhiteSpace(projectId) || !isUserCodeLevel)
                                {
                                    // continue also skips the separator, so an element that is not
                                    // a code part leaves nothing in the pattern.
                                    continue;
                                }
                                if (isCodeOnly)
                                {
                                    // The value is escaped because it is inserted into the pattern
                                    // as literal text.
                                    string val = project.GetDynamicCodebyVal((CodeRuleProjectType)type, row, dataObj);
                                    regularExpression.AppendFormat("{0}{1}", RegexKeyChar(val), end);
                                }
                                else
                                {
                                    // Any projectLen characters followed by the separator; length
                                    // 4 with separator '-' gives '.{4}-'.
                                    regularExpression.AppendFormat(@".{{{0}}}{1}", projectLen, end);
                                }
                                break;
                            }
                        case CodeRuleProjectType.FlowCode:
                            {
                                // The serial part as one capturing group, followed by its
                                // separator.
                                regularExpression.Append(BuildRepairFlowNoExp(project) + end);
                                break;
                            }
                    }
                }
            }
            regularExpression.Append("$");
            return regularExpression.ToString();
        }
        #endregion
        #region 创建修补编码正则表达式
        /// <summary>
        /// 创建修补编码正则表达式
        /// </summary>
        /// <param name="project">规则对象</param>
        /// <returns>正则表达式</returns>
        internal static string BuildRepairExpression(CodeRuleSeqProject project)
        {
            // Builds an anchored pattern for a whole bill number from the rule entries in order:
            // fixed text as literal text, code parts as '.{length}' wildcards, and the serial part
            // as a group. Example: fixed text 'AB' with separator '-', then a serial of length 3
            // padded with '0', gives '^AB-(0{1}\d{2}|0{2}\d{1}|[1-9][0-9]{2}|\d{2}[0])$'.
            StringBuilder regularExpression = new StringBuilder();
            regularExpression.Append("^");

            foreach (DataRow row in project.CodeRuleEntrys)
            {
                //获取每条规则的项目类型
                int type = Convert.ToInt32(row["FPROJECTTYPE"]);

                /*1、非空判断防止类型2的时候FLENGTH保存为空报错
                 *2、类型为1、16时需特殊处理
                */
                int projectLen = row["FLENGTH"] is DBNull ? 0 : Convert.ToInt32(row["FLENGTH"]);
                bool isUserCodeLevel = row["FCodeElement"].ToString().Equals("1");

                //begin正则表达式头,end表达式尾
                if (projectLen != 0 || type == (int)CodeRuleProjectType.Word ||
                    type == (int)CodeRuleProjectType.FlowCode)
                {

                    string end = ObjectUtils.IsNullOrEmptyOrWhiteSpace(row["FSEPERATOR"].ToString()) ?
                        string.Empty : row["FSEPERATOR"].ToString();

                    //需清除正则通配匹配的关键字
                    end = RegexKeyChar(end);
                    switch ((CodeRuleProjectType)type)
                    {
                        case CodeRuleProjectType.Word:     //编码的类型为固定文本
                            {
                                Dictionary<string, object> dict = new Dictionary<string, object>();
                                project.GetFixTextValue(row, ref dict);

                                if (dict.ContainsKey("NumberValue") &&
                                    !ObjectUtils.IsNullOrEmptyOrWhiteSpace(dict["NumberValue"].ToString()))
                                {
                                    regularExpression.Append(RegexKeyChar(dict["NumberValue"].ToString()) + end);
                                }
                                break;
                            }
                        case CodeRuleProjectType.Code:         //编码的类型为编码成分
                        case CodeRuleProjectType.BillDate:     //编码的类型为单据日期
                        case CodeRuleProjectType.BillFormat:   //表单名称
                        case CodeRuleProjectType.Organization://组织
                        case CodeRuleProjectType.Cust://客户
                            {
                                string projectId = row["FPROJECTID"] is DBNull ?
                                    "" : row["FPROJECTID"].ToString();
                                //该编码不是成分
                                if (string.IsNullOrWhiteSpace(projectId) || !isUserCodeLevel)
                                {
                                    continue;
                                }
                                // Code parts match any characters of their configured length, so
                                // numbers that differ only in those parts fall under one pattern.
                                regularExpression.AppendFormat(@".{{{0}}}{1}", projectLen, end);
                                break;
                            }
                        case CodeRuleProjectType.FlowCode://编码的类型为流水号
                            {
                                regularExpression.Append(BuildRepairFlowNoExp(project) + end);
                                break;
                            }
                    }
                }
            }
            regularExpression.Append("$");
            return regularExpression.ToString();
        }
        /// <summary>
        /// 编码规则流水号部分的匹配情况
        /// </summary>
        /// <param name="seqField">规则元素对象</param>
        /// <returns>正则表达式</returns>
        internal static string BuildRepairFlowNoExp(CodeRuleSeqProject seqField)
        {
            // Alternatives for a serial of exactly FlowLen characters: i pad characters then
            // FlowLen - i digits for i from 1 to FlowLen - 1, a number whose first digit is not
            // zero, or FlowLen - 1 digits followed by 0. Example: FlowLen 3 and pad '0' give
            // '(0{1}\d{2}|0{2}\d{1}|[1-9][0-9]{2}|\d{2}[0])'. The pad character is inserted as it
            // is.
            StringBuilder flowNoRule = new StringBuilder();
            flowNoRule.Append("(");
            for (short i = 1; i <= seqField.FlowLen - 1; i++)
            {
                flowNoRule.AppendFormat(@"{0}{{{1}}}\d{{{2}}}|", seqField.FlowAddChar, i, seqField.FlowLen - i);
            }
            flowNoRule.AppendFormat(@"[1-9][0-9]{{{0}}}|\d{{{0}}}[0]", seqField.FlowLen - 1);
            flowNoRule.Append(")");
            return flowNoRule.ToString();
        }
        #endregion
        #region 转换char
        internal static string GetFlowNoRegex(CodeRuleSeqProject seqField)
        {
            // Same pattern as BuildRepairFlowNoExp, but the pad character is passed through
            // RegexKeyChar first.
            StringBuilder flowNoRule = new StringBuilder();
            flowNoRule.Append("(");
            for (short i = 1; i <= seqField.FlowLen - 1; i++)
            {
                flowNoRule.AppendFormat(@"{0}{{{1}}}\d{{{2}}}|", RegexKeyChar(seqField.FlowAddChar.ToString()),
                    i, seqField.FlowLen - i);
            }
            flowNoRule.AppendFormat(@"[1-9][0-9]{{{0}}}|\d{{{0}}}[0]", seqField.FlowLen - 1);
            flowNoRule.Append(")");
            return flowNoRule.ToString();
        }

        /// <summary>
        /// 使用小数的时候，编码的正则表达式
        /// </summary>
        /// <param name="seqField"></param>
        /// <returns></returns>
        internal static string BuildFlowNoExpression(CodeRuleSeqProject seqField)
        {
            StringBuilder flowNoRule = new StringBuilder();
            // Fractional increments produce an integer part followed by an optional decimal tail;
            // whole increments produce integer alternatives only. 'FlowIncrement % 1 > 0' is true
            // for 0.05 and false for 1.
            if (seqField.FlowIncrement % 1 > 0)
            {
                // decimalPlaces is meant as the increment's decimal place count. For example, 0.05 gives
                // LastIndexOf('5') - 1 = 3 - 1 = 2.
                int decimalPlaces = seqField.FlowIncrement.ToString().LastIndexOfAny(new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9' }) - 1;
                flowNoRule.Append("((");
                // Integer-part alternatives leave decimalPlaces + 1 characters of FlowLen for the
                // point and decimals. Example: FlowLen 6 and increment 0.05 (decimalPlaces 2) give
                // '0{1}\d{2}|0{2}\d{1}|0{3}\d{0}|[1-9][0-9]{0,3}|\d{0,3}[0]'.
                for (short i = 1; i < seqField.FlowLen - decimalPlaces; i++)
                {
                    flowNoRule.Append(seqField.FlowAddChar).Append("{").Append(i).Append("}");
                    flowNoRule.Append(@"\d").Append("{").Append(seqField.FlowLen - decimalPlaces - 1 - i).Append("}");
                    flowNoRule.Append("|");
                }
                flowNoRule.Append(@"[1-9][0-9]").Append("{0,").Append(seqField.FlowLen - decimalPlaces - 1).Append("}");
                flowNoRule.Append("|");
                flowNoRule.Append(@"\d").Append("{0,").Append(seqField.FlowLen - decimalPlaces - 1).Append("}[0]");
                flowNoRule.Append(")");
                // The integer part may be followed by up to decimalPlaces decimals or by the end of input.
                flowNoRule.Append(@"(\.\d{1,").Append(decimalPlaces).Append("}|$))");
            }
            else
            {
                // The last two alternatives use {0,FlowLen-1}, so shorter unpadded numbers also
                // match. Example: FlowLen 3 and pad '0' give
                // '(0{1}\d{2}|0{2}\d{1}|[1-9][0-9]{0,2}|\d{0,2}[0])'.
                flowNoRule.Append(@"(");
                for (short i = 1; i <= seqField.FlowLen - 1; i++)
                {
                    flowNoRule.Append(seqField.FlowAddChar).Append("{").Append(i).Append("}");
                    flowNoRule.Append(@"\d").Append("{").Append(seqField.FlowLen - i).Append("}");
                    flowNoRule.Append("|");
                }
                flowNoRule.Append(@"[1-9][0-9]").Append("{0,").Append(seqField.FlowLen - 1).Append("}");
                flowNoRule.Append("|");
                flowNoRule.Append(@"\d").Append("{0,").Append(seqField.FlowLen - 1).Append("}[0]");
                flowNoRule.Append(")");
            }

            return flowNoRule.ToString();
        }
        #endregion
        #region 通过FlowNo获取所有的账单编号
        /// <summary>
        /// 通过FlowNo转换为字符，并处理前部填补数值
        /// </summary>
        /// <param name="no">数字</param>
        /// <param name="project">规则对象</param>
        /// <returns>编码规则中的编码片段</returns>
        internal static string CreateFlowNo(decimal no, CodeRuleSeqProject project)
        {
            // Renders a candidate the way it is issued. Text already FlowLen long is returned,
            // longer text throws KDException, and shorter text is padded by CalcFlowNo. Example: 7
            // with FlowLen 3 and pad '0' on the left gives '007'.
            string noStr = no.ToString("#0.##########");
            if (noStr.Length == project.FlowLen)
            {
                return noStr;
            }
            int addSpace = project.FlowLen - noStr.Length;
            if (addSpace < 0)
            {
                string tempStr = string.Format(ResManager.LoadKDString("获取的流水号（{0}）长度超过了设置的编码流水号长度（{1}），请重新设置编码规则", "002002030031815", SubSystemType.BOS),
                    noStr, project.FlowLen);
                throw new KDException(string.Empty, tempStr);
            }
            noStr = CalcFlowNo(project, no);
            return noStr;
        }
        #region 生成规则元素
        /// <summary>
        /// 生成规则元素
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="bInfo">表单元素</param>
        /// <param name="entity">单据数据包</param>
        /// <param name="ruleID">指定编码规则ID</param>
        /// <returns>规则元素</returns>
        internal static CodeRuleSeqProject CreateCodeRuleSeqProject(Context ctx, BusinessInfo bInfo, Orm.DataEntity.DynamicObject entity,
        string ruleID)
        {
            // Loads the specific rule when ruleID is given and the form's default rules otherwise.
            // With no rows there is no rule to apply, so null is returned. Select() with no filter
            // passes every row to the project.
            var formId = bInfo.GetForm().Id;
            var rows = GetSpecificOrDefaultRuleEntrys(ctx, formId, ruleID);
            if (rows.Rows.Count == 0)
            {
                return null;
            }
            var codeRuleEntrys = rows.Select();
            CodeRuleSeqProject project = new CodeRuleSeqProject(ctx, bInfo, entity, codeRuleEntrys);
            return project;
        }
        #endregion
        #region 获取所有的流水号
        /// <summary>
        /// 获取所有线上编码
        /// </summary>
        /// <param name="maxNum">最大值</param>
        /// <param name="project">规则对象</param>
        /// <returns>批量的流水号</returns>
        private static List<decimal> GetAllFlowNos(decimal maxNum, CodeRuleSeqProject project)
        {
            List<decimal> str = new List<decimal>();
            // Walks from the seed to maxNum with no count limit, stopping at the first value whose
            // unpadded text is longer than FlowLen.
            for (decimal i = project.FlowSeed; i <= maxNum; i = i + project.FlowIncrement)
            {
                string noStr = i.ToString("#0.##########");
                if (noStr.Length > project.FlowLen)
                {
                    break;
                }
                str.Add(i);
            }
            return str;
        }
        #endregion
        #region 获取批量的流水号
        /// <summary>
        /// 获取批量的流水号
        /// </summary>
        /// <param name="maxNo">最大值</param>
        /// <param name="startNo">开始值</param>
        /// <param name="count">计算数量</param>
        /// <param name="project">规则对象</param>
        /// <returns>批量的流水号</returns>
        private static List<decimal> GetBatchAllFlowNo(decimal maxNo, decimal startNo, int count, CodeRuleSeqProject project)
        {
            List<decimal> str = new List<decimal>();
            // Collects up to count candidates from startNo, stopping at maxNo or at the first
            // value whose unpadded text is longer than FlowLen. Example: startNo 1, increment 1,
            // maxNo 5 and count 3 give 1, 2, 3. With FlowLen 1, startNo 8 and maxNo 20, only 8 and
            // 9 fit.
            for (decimal i = startNo; i <= maxNo; i = i + project.FlowIncrement)
            {
                string noStr = i.ToString("#0.##########");
                if (noStr.Length > project.FlowLen)
                {
                    break;
                }
                str.Add(i);
                if (str.Count >= count)
                {
                    break;
                }
            }
            return str;
        }
        #endregion
        internal static decimal GetMaxFlowNoNum(Context ctx, CodeRuleSeqProject project)
        {
            // Same read as GetMaxValue, with 0 passed as the default for a missing row.
            string getMaxnumSql = "SELECT FNUMMAX FROM T_BAS_BILLCODES WHERE FRULEID=@FRuleID AND FBYVALUE = @FlowCodeByValue ";
            List<SqlParam> maxPara = new List<SqlParam>
            {
                new SqlParam("@FRuleID", KDDbType.AnsiString, project.RuleID),
                new SqlParam("@FlowCodeByValue", KDDbType.String, project.FlowCodeByValue)
            };
            decimal maxValue = new decimal(0);
            maxValue = DBUtils.ExecuteScalar(ctx, getMaxnumSql, new decimal(0), maxPara.ToArray());
            return maxValue;
        }
        #endregion
        #region 从数据库获取所有的已存在的单据编号
        /// <summary>
        /// 从数据库获取所有的已存在的单据编号
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="billNoFieldName">单据编号字段</param>
        /// <param name="tableName">表名</param>
        /// <returns>单据编号列表</returns>
        private static HashSet<string> GetAllBillNo(Context ctx, string billNoFieldName, string tableName, CodeRuleSeqProject project)
        {
            // Collects existing bill numbers whose trimmed length equals GetGenNoLen. When code-by
            // data exists, the result is narrowed to rows whose code-by values match the current
            // document. Blank field or table names give an empty set.
            HashSet<string> noList = new HashSet<string>();
            if (string.IsNullOrWhiteSpace(billNoFieldName) ||
                string.IsNullOrWhiteSpace(tableName))
            {
                return noList;
            }
            List<SqlParam> paras = new List<SqlParam>()
            {
                new SqlParam("@FLENGTH", KDDbType.Int32, project.GetGenNoLen())
            };
            StringBuilder sqlBuilderSelect = new StringBuilder();
            StringBuilder sqlFromBuilder = new StringBuilder();
            string strWhere = string.Format(" WHERE LENGTH(TRIM(T0.{0})) = @FLENGTH ", billNoFieldName);
            sqlBuilderSelect.AppendFormat("SELECT T0.{0}", billNoFieldName);
            sqlFromBuilder.AppendFormat(" FROM {0} T0", tableName);

            //获取编码依据字段数据
            var codeByData = project.CodebyData;
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(codeByData))
            {
                codeByData = GetCodebyData(project);
            }
            int joinIndex = 1;
            var joinedTable = new List<object>();
            // When code-by data exists but business info does not, this block is skipped, and the
            // code below queries only when codeByData is blank, so an empty set is returned.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(codeByData) && project.Businessinfo != null)
            {
                List<CodebyData> codeByDataList = new List<CodebyData>();
                // Unparsable JSON leaves the list empty, so only the length filter and
                // IsSameByValue shape the result.
                try
                {
                    codeByDataList = JsonConvert.DeserializeObject<List<CodebyData>>(codeByData);
                }
                catch (Exception)
                {

                }
                string headNoFKey = project.Businessinfo.GetForm().PkFieldName;
                foreach (CodebyData field in codeByDataList)
                {
                    Field f = project.Businessinfo.GetField(field.FieldKey);
                    if (f == null)
                    {
                        continue;
                    }

                    // A single-valued lookup field is joined to its lookup table to read the
                    // number, and through the '_L' table for the user's locale to read the name.
                    // Each column is aliased as the field name followed by the lookup column name,
                    // which is the form IsSameByValue receives in the row.
                    if (f is ILookUpField && !(f is UserField) && !(f is MulBaseDataField))
                    {
                        BaseDataField basef = f as BaseDataField;
                        // A lookup that is not a BaseDataField, or has no lookup object, or whose
                        // value is already in joinedTable, is skipped.
                        if (basef == null || basef.LookUpObject == null || joinedTable.Contains(field.FieldValue))
                        {
                            continue;
                        }

                        string leftFEntryName = "T0";
                        // Fields on a non-header entity, or with a suffix, first need their own
                        // table, joined to T0 on the header primary key; otherwise the lookup is
                        // joined straight from T0.
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(basef.Suffix) || !(basef.Entity is HeadEntity))
                        {
                            leftFEntryName = string.Format("T{0}", joinIndex);
                            sqlFromBuilder.AppendFormat(" LEFT JOIN {0} AS {1} ON T0.{2} = {1}.{2}", f.TableName,
                                leftFEntryName, headNoFKey);
                            joinedTable.Add(field.FieldValue);
                            joinIndex++;
                        }
                        LookUpObject lookUp = basef.LookUpObject;

                        sqlFromBuilder.AppendFormat(" LEFT JOIN {0} AS T{1} ON {2}.{3} = T{1}.{4}",
                            lookUp.TableName,
                            joinIndex,
                            leftFEntryName,
                            basef.FieldName,
                            lookUp.PkFieldName);

                        sqlBuilderSelect.AppendFormat(",T{2}.{0} AS {1}{0}",
                            lookUp.NumberFieldName,
                            basef.FieldName,
                            joinIndex);

                        joinIndex++;
                        joinedTable.Add(field.FieldValue);

                        // Aliases advance T1, T2 and so on with each join. The locale join refers
                        // back to the lookup join through joinIndex - 1 and is limited to the
                        // user's LCID.
                        sqlFromBuilder.AppendFormat(" LEFT JOIN {0}_L T{3} ON T{1}.{2} = T{3}.{2} AND T{3}.FLOCALEID ={4} ",
                              lookUp.TableName, joinIndex - 1, lookUp.PkFieldName, joinIndex, ctx.UserLocale.LCID);

                        sqlBuilderSelect.AppendFormat(",T{2}.{0} AS {1}{0}",
                            lookUp.NameFieldName,
                            basef.FieldName,
                            joinIndex);
                        joinIndex++;
                        joinedTable.Add(field.FieldValue);
                    }
                    else if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(f.Suffix) && f.Entity is HeadEntity)
                    {
                        // Plain header fields without a suffix are read from T0 with no join.
                        sqlBuilderSelect.AppendFormat(",T0.{0}", f.FieldName);
                        continue;
                    }
                    else
                    {
                        // Any other field reads from its own entity table, joined on the header
                        // primary key.
                        sqlBuilderSelect.AppendFormat(",T{0}.{1}", joinIndex, f.FieldName);
                        sqlFromBuilder.AppendFormat(" LEFT JOIN {0} AS T{1} ON T0.{2} = T{1}.{2}",
                            f.TableName, joinIndex, headNoFKey);
                        joinedTable.Add(field.FieldValue);
                        joinIndex++;
                    }
                }
                string sql = sqlBuilderSelect.ToString() + sqlFromBuilder + strWhere;
                var data = DBUtils.ExecuteDataSet(ctx, CommandType.Text, sql, paras).Tables[0];
                if (data == null || data.Rows.Count == 0)
                {
                    return noList;
                }
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    string no = data.Rows[i][billNoFieldName].ToString();
                    // IsSameByValue decides, row by row, whether the selected code-by columns
                    // match the current document; rows that do not match are left out.
                    if (!project.IsSameByValue(data.Rows[i]))
                    {
                        continue;
                    }
                    noList.Add(no);
                }
                return noList;
            }

            string sqlTemp = sqlBuilderSelect.ToString() + sqlFromBuilder + strWhere;
            {
                // Without code-by data the query carries only the length filter, and the first
                // column of each row with a non-blank value is kept.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(codeByData))
                {
                    var query = DBUtils.ExecuteEnumerable(ctx, sqlTemp, CommandType.Text, paras.ToArray());
                    var array = query.Where(q => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(q)
                        && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(q.GetValue(0))).Select(q => q.GetValue(0).ToString()).ToArray();
                    foreach (var no in array)
                    {
                        noList.Add(no);
                    }
                }
                return noList;
            }
        }

        /// <summary>
        /// 从数据库获取所有的已存在的单据编号
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="billNoFieldName">单据编号字段</param>
        /// <param name="tableName">表名</param>
        /// <returns>单据编号列表</returns>
        private static HashSet<string> GetAllBillNo(Context ctx, string billNoFieldName, string tableName)
        {
            // Reads every distinct non-blank value of the column, with no length or code-by
            // filter. Blank names give an empty set.
            HashSet<string> noList = new HashSet<string>();
            if (string.IsNullOrWhiteSpace(billNoFieldName) ||
                string.IsNullOrWhiteSpace(tableName))
            {
                return noList;
            }
            string sqlTemp = string.Format("SELECT DISTINCT {0} FROM {1} ", billNoFieldName, tableName);
            var query = DBUtils.ExecuteEnumerable(ctx, sqlTemp, CommandType.Text, new SqlParam[] { });
            var array = query.Where(q => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(q)
                && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(q.GetValue(0)))
                .Select(q => q.GetValue(0).ToString()).ToArray();
            foreach (var no in array)
            {
                noList.Add(no);
            }
            return noList;
        }
        #endregion
        #region 处理转义字符
        /// <summary>
        /// 处理转义字符
        /// </summary>
        /// <param name="input">输入值</param>
        /// <returns>新字符串</returns>
        internal static string RegexKeyChar(string input)
        {
            // Puts a backslash before ? * ^ $ + ( ) | { } [ ] and backslash; every other character
            // passes through. Example: 'A(1)' becomes 'A\(1\)'.
            Regex reg = new Regex(@"[\?\*\^\$\+\(\)\|\{\}\[\]\\]");
            MatchEvaluator evaluator = (e) => { return @"\" + e.Value; };
            string output = reg.Replace(input, evaluator);
            return output;
        }
        #endregion
        #region 正则表达式的转意
        /// <summary>
        /// 正则表达式的转意
        /// </summary>
        /// <param name="billNoTemplate"></param>
        /// <param name="project"></param>
        /// <returns></returns>
        internal static string GetEscapeFlowNo(string billNoTemplate, CodeRuleSeqProject project)
        {
            // Escapes the template text before and after the first placeholder, leaving the
            // placeholder itself for a later Replace. Example: 'X(' + placeholder + ')' becomes
            // 'X\(' + placeholder + '\)'. A template without the placeholder gives an empty
            // string.
            int index = billNoTemplate.IndexOf(project.PlaceHolder);
            if (index < 0)
            {
                return string.Empty;
            }
            string preStr = billNoTemplate.Substring(0, index);
            // Length of the text after the placeholder; it is 0 when the placeholder ends the
            // template.
            int remainLen = billNoTemplate.Length - project.PlaceHolder.Length - index;
            string lastStr = string.Empty;
            if (remainLen > 0)
            {
                lastStr = billNoTemplate.Substring(index + project.PlaceHolder.Length, remainLen);
            }

            preStr = RegexKeyChar(preStr);
            lastStr = RegexKeyChar(lastStr);
            billNoTemplate = string.Format("{0}{1}{2}",
                preStr, project.PlaceHolder, lastStr);

            return billNoTemplate;
        }
        #endregion
        #region 获取当前编码
        /// <summary>
        /// 获取当前编码
        /// </summary>
        /// <param name="dataObj">单据包</param>
        /// <param name="billNoField">单据编号字段</param>
        /// <returns></returns>
        internal static List<string> GetBillNoList(DynamicObject dataObj, Field billNoField)
        {
            // A header property yields at most one value. An entry field yields one value per row
            // that holds a non-blank value. A property found in neither place, or an entry
            // collection where no row has it, gives an empty list.
            List<string> origilnals = new List<string>();
            if (dataObj.DynamicObjectType.Properties.ContainsKey(billNoField.PropertyName))
            {
                object current = dataObj[billNoField.PropertyName];
                if (current != null && !string.IsNullOrWhiteSpace(current.ToString()))
                {
                    origilnals.Add(current.ToString());
                }
            }
            else if (billNoField.Entity is EntryEntity)
            {
                DynamicObjectCollection rows = dataObj[billNoField.Entity.EntryName] as DynamicObjectCollection;
                // The collection is read only if at least one row's type declares the property.
                if (rows != null && rows.Any(f => f.DynamicObjectType.Properties.ContainsKey(billNoField.PropertyName)))
                {
                    foreach (DynamicObject entry in rows)
                    {
                        if (entry[billNoField.PropertyName] != null && !string.IsNullOrWhiteSpace(entry[billNoField.PropertyName].ToString()))
                        {
                            origilnals.Add(entry[billNoField.PropertyName].ToString());
                        }
                    }
                }
            }
            return origilnals;
        }
        #endregion

        #region 获取编码依据值
        /// <summary>
        /// 按codebydata
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        internal static string GetCodebyData(CodeRuleSeqProject project)
        {
            // Serializes the current document's code-by field values as JSON. The counter inserts
            // store it as FCODEBYDATA, and the used-number queries use it as filters. Returns
            // empty when there is no project, no data object, or no usable value.
            if (project == null || project.CurDataObject == null)
            {
                return string.Empty;
            }
            #region 根据规则元素创建codebyData数据包
            List<CodebyData> dataList = new List<CodebyData>();

            using (DynamicFormModelProxy proxy = DynamicFormModelHelper.CreateModelProxy(project.Context, project.Businessinfo, null))
            {
                proxy.DataObject = project.CurDataObject;
                if (proxy.DataObject == null)
                {
                    return string.Empty;
                }
                foreach (Field field in project.CodeByFields)
                {
                    CodebyData codebyData = new CodebyData();
                    // Text fields other than bill-no and base-property fields are kept only when
                    // their value is non-blank, and are stored as String.
                    if (field is TextField && !(field is BillNoField) && !(field is BasePropertyField))
                    {
                        object fieldValue = proxy.GetValue(field);
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldValue))
                        {
                            continue;
                        }
                        codebyData.FieldKey = field.Key;
                        codebyData.KdDbType = KDDbType.String;
                        codebyData.FieldValue = fieldValue.ToString();
                        dataList.Add(codebyData);
                    }
                    else if (field is DateTimeField)
                    {
                        object fieldValue = proxy.GetValue(field);
                        DateTime dateVal;
                        // Date values are kept only when their text parses as a DateTime, and the
                        // parsed value is stored with type Date.
                        if (!(fieldValue != null && DateTime.TryParse(fieldValue.ToString(), out dateVal)))
                        {
                            continue;
                        }
                        codebyData.FieldKey = field.Key;
                        codebyData.KdDbType = KDDbType.Date;
                        codebyData.FieldValue = dateVal;
                        dataList.Add(codebyData);
                    }
                    else if (field is ComboField)
                    {
                        // Combo fields are always recorded, with a null value stored as an empty
                        // string, so an unset combo still contributes its key.
                        object fieldValue = proxy.GetValue(field);

                        codebyData.FieldKey = field.Key;
                        codebyData.KdDbType = KDDbType.String;
                        codebyData.FieldValue = fieldValue == null ? string.Empty : fieldValue.ToString();
                        dataList.Add(codebyData);
                    }
                    else if (field is ILookUpField || field is BillTypeField)
                    {
                        // User and multi-select base data fields are skipped.
                        if (field is UserField || field is MulBaseDataField)
                        {
                            continue;
                        }
                        else if (field is BaseDataField)
                        {
                            var basef = field as BaseDataField;
                            object fieldValue = null;
                            // The referenced ID is read from the header, or from the first row of
                            // a sub-header entity's collection. It is typed AnsiString when the ID
                            // property is a string and Int64 otherwise.
                            if (basef.Entity is HeadEntity && project.CurDataObject.DynamicObjectType.Properties.Contains(basef.RefIDDynamicProperty.Name))
                            {
                                fieldValue = basef.RefIDDynamicProperty.GetValue(project.CurDataObject);
                            }
                            else if (basef.Entity is SubHeadEntity)
                            {
                                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(basef.Entity.EntryName))
                                {
                                    continue;
                                }
                                DynamicObjectCollection rows = (DynamicObjectCollection)project.CurDataObject[basef.Entity.EntryName];
                                DynamicObject first = rows[0];
                                if (first.DynamicObjectType.Properties.Contains(basef.RefIDDynamicProperty.Name))
                                {
                                    fieldValue = basef.RefIDDynamicProperty.GetValue(first);
                                }
                            }
                            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldValue))
                            {
                                KDDbType type = KDDbType.Int64;
                                if (basef.RefIDDynamicProperty.PropertyType.FullName == typeof(String).FullName)
                                {
                                    type = KDDbType.AnsiString;
                                }
                                codebyData.FieldKey = field.Key;
                                codebyData.KdDbType = type;
                                codebyData.FieldValue = fieldValue;
                                dataList.Add(codebyData);
                            }
                        }
                        else
                        {
                            // A lookup or bill type field that is not a BaseDataField ends the
                            // loop, so fields after it are not recorded.
                            break;
                        }
                    }
                }
            }
            #endregion
            // When nothing was recorded the result is string.Empty rather than '[]', which callers
            // treat as having no code-by data.
            if (dataList.Count <= 0)
            {
                return string.Empty;
            }
            return JsonConvert.SerializeObject(dataList);
        } 
        #endregion
        #region 获取特定的编码规则
        #region  获取基于乐观锁算法的编码规则选项
        /// <summary>
        /// 获取基于乐观锁算法的编码规则选项
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="ruleId">规则ID</param>
        /// <returns>编码规则</returns>
        private static string GetSpecificCodeKey(Context ctx, string ruleId)
        {
            // A blank rule ID returns empty without a query, and a rule with no row gives the
            // string.Empty default.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(ruleId))
            {
                return string.Empty;
            }
            string sql = "SELECT FSPECIFICKEY FROM T_BAS_BILLCODERULE WHERE FRULEID = @RULEID";
            SqlParam[] paras = new SqlParam[] { new SqlParam("@RuleID", KDDbType.AnsiString, ruleId) };
            return DBUtils.ExecuteScalar<string>(ctx, sql, string.Empty, paras);
        }

        /// <summary>
        /// 获取元数据中特定编码字段
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="info">元数据</param>
        /// <param name="ruleId">规则ID</param>
        /// <returns>特定编码字段</returns>
        internal static Field GetRealBillNoField(Context ctx, BusinessInfo info, string ruleId)
        {
            // Without a specific key the form's own bill-no field is used. A key the metadata
            // cannot resolve throws KDException.
            string fieldKey = GetSpecificCodeKey(ctx, ruleId);
            if (string.IsNullOrWhiteSpace(fieldKey))
            {
                Field billNoFiled = info.GetBillNoField();
                return billNoFiled;
            }
            Field billNoField = info.GetField(fieldKey);
            if (billNoField == null)
            {
                throw new KDException("FieldNotFound", "can not find specific field by key. key = " + fieldKey, true);
            }
            return billNoField;
        }
        #endregion
        internal static Dictionary<string, Field> GetSpecificFieldDic(Context ctx, BusinessInfo info, List<string> ruleList)
        {
            // Builds a quoted IN list, with single quotes doubled and null IDs as empty strings;
            // IDs R1 and a'b give 'R1','a''b'.
            StringBuilder sb = new StringBuilder();
            foreach (string rule in ruleList)
            {
                sb.AppendFormat("'{0}',", (rule ?? string.Empty).Replace("'", "''"));
            }
            string ruleIds = sb.ToString().TrimEnd(new char[] { ',' });
            string sql = string.Format(" SELECT FRULEID , FSPECIFICKEY FROM T_BAS_BILLCODERULE WHERE FSPECIFICKEY != '' AND FRULEID IN ({0})", ruleIds);
            Dictionary<string, Field> dic = new Dictionary<string, Field>();
            // Maps each rule that has a non-empty specific key to its field; rules without one are
            // absent from the result. An unresolvable key throws, and the finally block disposes
            // the reader in either case.
            IDataReader reader = DBUtils.ExecuteReader(ctx, sql, CommandType.Text);
            try
            {
                while (reader.Read())
                {
                    string fieldKey = DBReaderUtils.GetString(reader, "FSPECIFICKEY");
                    if (!string.IsNullOrWhiteSpace(fieldKey))
                    {
                        string id = DBReaderUtils.GetString(reader, "FRULEID");
                        Field field = info.GetField(fieldKey);
                        if (field == null)
                        {
                            throw new KDException("FieldNotFound", "can not find specific field by key. key = " + fieldKey, true);
                        }
                        dic.Add(id, field);
                    }
                }
                reader.Close();
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
            return dic;
        }
        #endregion
        #endregion
    }
}
