/*
 * Saves and removes real-time warning execution records across four tables: a result header, its
 * language rows, one detail row per rule and each detail's language rows. RecordRTWarnExeRst looks
 * up the header by bill number. It then takes either an insert path, which draws fresh keys from
 * the database sequence, or an update path, which merges details by rule id. The two
 * DeleteExecution overloads turn bill numbers into header ids and read the detail ids before the
 * detail rows are removed. They then delete the matching rows in all four tables. Every database
 * call goes through the Context given at construction. Caller-supplied bill numbers and rule ids
 * placed in SQL text pass through EscapeSql, while written values are sent as typed parameters.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.RealTimeWarn;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.RealTimeWarn.Writer
{
    /// <summary>
    /// 预警执行结果 写入类
    /// </summary>
    public class WarnExecuteWriter
    {
        /// <summary>
        /// 上下文
        /// </summary>
        protected Context Context { get; set; }

        /// <summary>
        /// Stores the context used by every query and batch in this class; the constructor does no
        /// database work itself.
        /// </summary>
        public WarnExecuteWriter(Context ctx)
        {
            this.Context = ctx;
        }

        /// <summary>
        /// 删除预警执行记录(执行结果和执行明细)
        /// </summary>
        /// <param name="solutionNoList">编号列表</param>
        public void DeleteExecution(List<string> solutionNoList)
        {
            // A null or empty list returns before any query, so nothing is read or deleted.
            if (solutionNoList == null || solutionNoList.Count == 0)
            {
                return;
            }

            List<string> executionIdList = new List<string>();
            // Each bill number is escaped, quoted and joined into one IN list; for example ["A1",
            // "B'2"] becomes 'A1','B''2'.
            string noStrParam = string.Join(",", solutionNoList.Select(p => "'" + EscapeSql(p) + "'").ToArray());
            // 查询预警执行结果标识
            string executionIdSql = $"SELECT FID FROM T_BAS_RTWARNEXERESULT WHERE FBILLNO IN ({noStrParam})";
            // Collects the header ids of all matching results; ids read as null or empty are
            // skipped so they never enter the later IN lists.
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, executionIdSql))
            {
                while (reader.Read())
                {
                    string fid = reader.GetString("FID");
                    if (!ObjectUtils.IsNullOrEmpty(fid))
                    {
                        executionIdList.Add(fid);
                    }
                }
            }

            // 查询预警执行结果明细标识
            List<string> exeDetailIdList = new List<string>();
            // Built before the count check but used only inside the blocks guarded by
            // executionIdList.Count > 0, so an empty IN () is never sent.
            string executionIdStr = string.Join(",", executionIdList.Select(p => "'" + p + "'").ToArray());
            // The detail ids must be read now, while the detail rows still exist, because the
            // detail language table is keyed by FDETAILID rather than by the header id and is
            // cleared last.
            if (executionIdList.Count > 0)
            {
                string exeDetailSql = $"SELECT FDETAILID FROM T_BAS_RTWARNEXEDETAIL WHERE FID IN ({executionIdStr})";
                using (IDataReader reader = DBUtils.ExecuteReader(this.Context, exeDetailSql))
                {
                    while (reader.Read())
                    {
                        string fDetailId = reader.GetString("FDETAILID");
                        if (!ObjectUtils.IsNullOrEmpty(fDetailId))
                        {
                            exeDetailIdList.Add(fDetailId);
                        }
                    }
                }
            }

            if (executionIdList.Count > 0)
            {
                List<string> sqlList = new List<string>();
                // The header, header language and detail tables all carry FID, so one IN list of
                // header ids serves all three deletes.
                string exeResultSql = $"DELETE FROM T_BAS_RTWARNEXERESULT WHERE FID IN ({executionIdStr});";
                string exeResultLangSql = $"DELETE FROM T_BAS_RTWARNEXERESULT_L WHERE FID IN ({executionIdStr});";
                string exeResultDetailSql = $"DELETE FROM T_BAS_RTWARNEXEDETAIL WHERE FID IN ({executionIdStr});";

                sqlList.Add(exeResultSql);
                sqlList.Add(exeResultLangSql);
                sqlList.Add(exeResultDetailSql);

                // These three deletes go in one batch call; the detail language delete below is a
                // separate call run afterwards.
                DBService dbservice = new DBService();
                dbservice.ExecuteBatch(this.Context, sqlList);
            }

            // Uses the ids gathered before the detail rows were deleted; skipped when no matching
            // result had any detail.
            if (exeDetailIdList.Count > 0)
            {
                string exeDetailStr = string.Join(",", exeDetailIdList.Select(p => "'" + p + "'").ToArray());
                string detailLangSql = $"DELETE FROM T_BAS_RTWARNEXEDETAIL_L WHERE FDETAILID IN ({exeDetailStr});";
                DBUtils.Execute(this.Context, detailLangSql);
            }
        }

        /// <summary>
        /// 删除预警执行记录(执行结果和执行明细)
        /// </summary>
        /// <param name="solutionNo">编号</param>
        public void DeleteExecution(string solutionNo)
        {
            // Null, empty or whitespace-only bill numbers return without touching the database.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(solutionNo))
            {
                return;
            }

            //删除预警执行记录(执行结果和执行明细),分为三步：
            //①根据编号，查询预警执行结果内码
            List<string> sqlList = new List<string>();
            // Stays empty when no header matches; the three header-keyed deletes are then skipped
            // by the check further down.
            string executionId = string.Empty;
            string executionIdSql = $"SELECT FID FROM T_BAS_RTWARNEXERESULT WHERE FBILLNO='{EscapeSql(solutionNo)}'";
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, executionIdSql))
            {
                // Unlike RecordRTWarnExeRst, this loop does not stop at the first row, so when
                // several headers share the bill number only the id of the last row read is kept.
                while (reader.Read())
                {
                    executionId = reader.GetString("FID");
                }
            }

            //②根据预警执行结果内码，查询预警执行明细内码
            List<string> exeDetailIdList = new List<string>();
            // Detail ids are read before any delete is queued, because the detail language rows
            // can only be found through them.
            string exeDetailSql = $"SELECT FDETAILID FROM T_BAS_RTWARNEXEDETAIL WHERE FID='{executionId}'";
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, exeDetailSql))
            {
                while (reader.Read())
                {
                    string fDetailId = reader.GetString("FDETAILID");
                    if (!ObjectUtils.IsNullOrEmpty(fDetailId))
                    {
                        exeDetailIdList.Add(fDetailId);
                    }
                }
            }

            //③拼接删除预警执行结果、预警执行明细、预警执行结果语言表、预警执行明细语言表的sql
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(executionId))
            {
                string exeResultSql = $"DELETE FROM T_BAS_RTWARNEXERESULT WHERE FID='{executionId}';";
                string exeResultLangSql = $"DELETE FROM T_BAS_RTWARNEXERESULT_L WHERE FID='{executionId}';";
                string exeResultDetailSql = $"DELETE FROM T_BAS_RTWARNEXEDETAIL WHERE FID='{executionId}';";
                sqlList.Add(exeResultSql);
                sqlList.Add(exeResultLangSql);
                sqlList.Add(exeResultDetailSql);
            }

            // At most four statements end up in the list: three keyed by the header id and one IN
            // list of detail ids, passed to ExecuteBatch in that order.
            if (exeDetailIdList.Count > 0)
            {
                string exedetailStr = string.Join(",", exeDetailIdList.Select(p => "'" + p + "'").ToArray());
                string detailLangSql = $"DELETE FROM T_BAS_RTWARNEXEDETAIL_L WHERE FDETAILID IN ({exedetailStr});";
                sqlList.Add(detailLangSql);
            }

            // Unlike the list overload, all deletes here go in a single batch call; when neither a
            // header nor a detail was found, the list passed is empty.
            DBService dbservice = new DBService();
            dbservice.ExecuteBatch(this.Context, sqlList);
        }


        /// <summary>
        /// Inserts or updates the stored execution result for warnExecuteRst.BillNo; the bill
        /// number is the lookup key, so a second call with the same bill number updates the first
        /// record instead of adding another.
        /// </summary>
        public void RecordRTWarnExeRst(WarnExecuteResult warnExecuteRst)
        {
            //①根据单据编号，查询预警执行结果
            string executionIdSql = $"SELECT FID FROM T_BAS_RTWARNEXERESULT WHERE FBILLNO='{EscapeSql(warnExecuteRst.BillNo)}'";
            string executionId = string.Empty;
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, executionIdSql))
            {
                while (reader.Read())
                {
                    executionId = reader.GetString("FID");
                    break; // 理论上只会有一条数据，查到则直接跳出
                }
            }

            //执行记录的标识为空，说明无执行记录，使用insert语句直接入库
            if (ObjectUtils.IsNullOrEmpty(executionId))
            {
                //获取执行结果的内码
                var dbService = ServiceFactory.GetDBService(this.Context);
                // A new header id is drawn from the database sequence only when no record exists;
                // InsertExeResult uses that id as FID for the header, header language and detail
                // rows.
                string exeResultFid = dbService.GetSequenceString(1).First();
                InsertExeResult(warnExecuteRst, exeResultFid);
            }
            //已存在执行记录，使用update语句更新(执行结果、执行明细)
            else
            {
                // The existing id is passed on so every update and any newly added detail row is
                // tied to the record already stored.
                UpdateExeResult(warnExecuteRst, executionId);
            }
        }

        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="warnExecuteRst">预警执行结果实体</param>
        private void InsertExeResult(WarnExecuteResult warnExecuteRst, string fid)
        {
            // Statements are collected here and run together in one ExecuteBatch call at the end,
            // so nothing is written until all parameters are built.
            List<SqlObject> sqlList = new List<SqlObject>();

            //插入预警执行结果表
            string exeResultSql = "INSERT INTO T_BAS_RTWARNEXERESULT (FID,FBILLNO,FOBJECTTYPEID,FEXECUTETIME,FEXECUTESTATUS,FEXECUTOR) VALUES (@FID,@FBILLNO,@FOBJECTTYPEID,@FEXECUTETIME,@FEXECUTESTATUS,@FEXECUTOR)";
            // Values go in as typed parameters rather than text, so the bill number and other
            // fields need no escaping here; Executor is written as Int32 and ExecuteTime as
            // DateTime.
            List<SqlParam> exeResultPara = new List<SqlParam>
            {
                new SqlParam("@FID", KDDbType.AnsiString, fid),
                new SqlParam("@FBILLNO", KDDbType.AnsiString, warnExecuteRst.BillNo),
                new SqlParam("@FOBJECTTYPEID", KDDbType.AnsiString, warnExecuteRst.ObjectTypeId),
                new SqlParam("@FEXECUTETIME", KDDbType.DateTime, warnExecuteRst.ExecuteTime),
                new SqlParam("@FEXECUTESTATUS", KDDbType.AnsiString, warnExecuteRst.ExecuteStatus),
                new SqlParam("@FEXECUTOR", KDDbType.Int32, warnExecuteRst.Executor)
            };

            IDBService dbservice = ServiceFactory.GetDBService(this.Context);
            // The language row gets its own key from the sequence and links back through FID; only
            // one language row is written, for the current user's locale (LCID).
            string exeResultLangFid = dbservice.GetSequenceString(1).First();
            string exeResultLangSql = @"INSERT INTO T_BAS_RTWARNEXERESULT_L (FPKID,FID,FNAME,FLOCALEID,FEXECUTEINFO) 
                                        VALUES (@FPKID,@FID,@FNAME,@FLOCALEID,@FEXECUTEINFO)";
            List<SqlParam> exeResultLangPara = new List<SqlParam>
            {
                new SqlParam("@FPKID", KDDbType.AnsiString, exeResultLangFid),
                new SqlParam("@FID", KDDbType.AnsiString, fid),
                new SqlParam("@FNAME", KDDbType.AnsiString, warnExecuteRst.Name),
                new SqlParam("@FLOCALEID", KDDbType.Int32, this.Context.UserLocale.LCID),
                new SqlParam("@FEXECUTEINFO", KDDbType.AnsiString, ObjectUtils.GetString(warnExecuteRst.ExecuteInfo))
            };

            //插入预警执行明细表
            foreach (var detail in warnExecuteRst.ExecuteResultDetail)
            {
                // Each detail draws two sequence values, one for the detail row and one for its
                // language row; a result with three details therefore draws six here, plus one for
                // the header language row and one for the header id drawn by the caller.
                string exeDetailFid = dbservice.GetSequenceString(1).First();
                string exeDetailSql = @"INSERT INTO T_BAS_RTWARNEXEDETAIL (FDETAILID,FID,FRULEID,FMESSAGECHANNEL,FWARNLEVEL,FSENDSTATUS) 
                                        VALUES (@FDETAILID,@FID,@FRULEID,@FMESSAGECHANNEL,@FWARNLEVEL,@FSENDSTATUS)";

                List<SqlParam> exeDetailPara = new List<SqlParam>
                {
                    new SqlParam("@FDETAILID", KDDbType.AnsiString, exeDetailFid),
                    new SqlParam("@FID", KDDbType.AnsiString, fid),
                    new SqlParam("@FRULEID", KDDbType.AnsiString, detail.RuleId),
                    new SqlParam("@FMESSAGECHANNEL", KDDbType.AnsiString, detail.MessageChannel),
                    new SqlParam("@FWARNLEVEL", KDDbType.AnsiString, detail.WarnLevel),
                    new SqlParam("@FSENDSTATUS", KDDbType.AnsiString, detail.SendStatus),
                };

                //插入预警执行明细语言表
                string exeDetailLangFid = dbservice.GetSequenceString(1).First();
                string exeDetailLangSql = @"INSERT INTO T_BAS_RTWARNEXEDETAIL_L (FPKID,FDETAILID,FDESCRIPTION,FLOCALEID) 
                                            VALUES (@FPKID,@FDETAILID,@FDESCRIPTION,@FLOCALEID) ";
                List<SqlParam> exeDetailLangPara = new List<SqlParam>
                {
                    new SqlParam("@FPKID", KDDbType.AnsiString, exeDetailLangFid),
                    new SqlParam("@FDETAILID", KDDbType.AnsiString, exeDetailFid),
                    new SqlParam("@FDESCRIPTION", KDDbType.AnsiString, detail.Description),
                    new SqlParam("@FLOCALEID", KDDbType.Int32, this.Context.UserLocale.LCID)
                };

                // The detail pair is queued in loop order, ahead of the header statements added
                // after the loop.
                sqlList.Add(new SqlObject(exeDetailSql, exeDetailPara));
                sqlList.Add(new SqlObject(exeDetailLangSql, exeDetailLangPara));
            }

            // The header and header language inserts are appended last, so in the batch they
            // follow all detail inserts.
            sqlList.Add(new SqlObject(exeResultSql, exeResultPara));
            sqlList.Add(new SqlObject(exeResultLangSql, exeResultLangPara));

            // Passes SqlObject statements with parameters to DBUtils.ExecuteBatch, unlike the
            // deletes, which pass plain SQL strings.
            DBUtils.ExecuteBatch(this.Context, sqlList);
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="warnExecuteRst">预警执行结果实体</param>
        private void UpdateExeResult(WarnExecuteResult warnExecuteRst, string executionId)
        {
            // Merges the incoming result into the stored one: the header and header language rows
            // are updated, and each detail is matched by rule id and either updated or inserted;
            // stored details whose rule id is absent from ExecuteResultDetail are left as they
            // are.
            List<SqlObject> sqlList = new List<SqlObject>();
            //更新预警执行结果表
            string exeResultSql = @"UPDATE T_BAS_RTWARNEXERESULT SET FBILLNO=@FBILLNO,FOBJECTTYPEID=@FOBJECTTYPEID,
                                    FEXECUTETIME=@FEXECUTETIME,FEXECUTESTATUS=@FEXECUTESTATUS,FEXECUTOR=@FEXECUTOR WHERE FID=@FID";
            // FBILLNO is written as well; when reached from RecordRTWarnExeRst it receives the
            // bill number the record was found by.
            List<SqlParam> exeResultPara = new List<SqlParam>
            {
                new SqlParam("@FBILLNO", KDDbType.AnsiString, warnExecuteRst.BillNo),
                new SqlParam("@FOBJECTTYPEID", KDDbType.AnsiString, warnExecuteRst.ObjectTypeId),
                new SqlParam("@FEXECUTETIME", KDDbType.DateTime, warnExecuteRst.ExecuteTime),
                new SqlParam("@FEXECUTESTATUS", KDDbType.AnsiString, warnExecuteRst.ExecuteStatus),
                new SqlParam("@FEXECUTOR", KDDbType.Int32, warnExecuteRst.Executor),
                new SqlParam("@FID", KDDbType.AnsiString, executionId)
            };

            //更新预警执行结果语言表
            string exeResultLangSql = @"UPDATE T_BAS_RTWARNEXERESULT_L  SET FNAME=@FNAME,FEXECUTEINFO=@FEXECUTEINFO 
                                        WHERE FID=@FID AND FLOCALEID=@FLOCALEID";
            // Only the language row for the current user's locale is targeted; if no row exists
            // for that locale, the UPDATE matches nothing and no row is created.
            List<SqlParam> exeResultLangPara = new List<SqlParam>
            {
                new SqlParam("@FNAME", KDDbType.AnsiString, warnExecuteRst.Name),
                new SqlParam("@FEXECUTEINFO", KDDbType.AnsiString, ObjectUtils.GetString(warnExecuteRst.ExecuteInfo)),
                new SqlParam("@FID", KDDbType.AnsiString, executionId),
                new SqlParam("@FLOCALEID", KDDbType.Int32, this.Context.UserLocale.LCID)
            };

            //更新预警执行明细表
            foreach (var detail in warnExecuteRst.ExecuteResultDetail)
            {
                // One lookup query per detail runs at once, outside the batch, against the rows
                // stored before this call; the rule id is escaped because it is placed in the SQL
                // text.
                string sqlExecutionDetail = $"SELECT FDETAILID FROM T_BAS_RTWARNEXEDETAIL WHERE FID='{executionId}' AND FRULEID='{EscapeSql(detail.RuleId)}'";
                string exeDetailId = string.Empty;
                using (IDataReader reader = DBUtils.ExecuteReader(this.Context, sqlExecutionDetail))
                {
                    while (reader.Read())
                    {
                        exeDetailId = reader.GetString("FDETAILID");
                        break; // 理论上只会有一条数据，查到则直接跳出
                    }
                }

                //执行明细为空则新增预警执行结果明细
                if (ObjectUtils.IsNullOrEmpty(exeDetailId))
                {
                    // This insert branch mirrors InsertExeResult for a single detail, using the
                    // existing executionId as FID and two fresh sequence values.
                    var dbService = ServiceFactory.GetDBService(this.Context);
                    string exeDetailFid = dbService.GetSequenceString(1).First();
                    string exeDetailSql = @"INSERT INTO T_BAS_RTWARNEXEDETAIL (FDETAILID,FID,FRULEID,FMESSAGECHANNEL,FWARNLEVEL,FSENDSTATUS) 
                                            VALUES (@FDETAILID,@FID,@FRULEID,@FMESSAGECHANNEL,@FWARNLEVEL,@FSENDSTATUS) ";
                    List<SqlParam> exeDetailPara = new List<SqlParam>
                    {
                        new SqlParam("@FDETAILID", KDDbType.AnsiString, exeDetailFid),
                        new SqlParam("@FID", KDDbType.AnsiString, executionId),
                        new SqlParam("@FRULEID", KDDbType.AnsiString, detail.RuleId),
                        new SqlParam("@FMESSAGECHANNEL", KDDbType.AnsiString, detail.MessageChannel),
                        new SqlParam("@FWARNLEVEL", KDDbType.AnsiString, detail.WarnLevel),
                        new SqlParam("@FSENDSTATUS", KDDbType.AnsiString, detail.SendStatus),
                    };

                    //插入预警执行明细语言表
                    string exeDetailLangFid = dbService.GetSequenceString(1).First();
                    string exeDetailLangSql = @"INSERT INTO T_BAS_RTWARNEXEDETAIL_L (FPKID,FDETAILID,FDESCRIPTION,FLOCALEID) 
                                                VALUES (@FPKID,@FDETAILID,@FDESCRIPTION,@FLOCALEID) ";
                    List<SqlParam> exeDetailLangPara = new List<SqlParam>
                    {
                        new SqlParam("@FPKID", KDDbType.AnsiString, exeDetailLangFid),
                        new SqlParam("@FDETAILID", KDDbType.AnsiString, exeDetailFid),
                        new SqlParam("@FDESCRIPTION", KDDbType.AnsiString, detail.Description),
                        new SqlParam("@FLOCALEID", KDDbType.Int32, this.Context.UserLocale.LCID)
                    };

                    sqlList.Add(new SqlObject(exeDetailSql, exeDetailPara));
                    sqlList.Add(new SqlObject(exeDetailLangSql, exeDetailLangPara));
                }
                else //更新执行结果明细
                {
                    // Rows are matched by header id and rule id, not by the detail id just read;
                    // FID and FRULEID themselves are not changed.
                    string exeDetailSql = "UPDATE T_BAS_RTWARNEXEDETAIL SET FMESSAGECHANNEL=@FMESSAGECHANNEL,FWARNLEVEL=@FWARNLEVEL,FSENDSTATUS=@FSENDSTATUS WHERE FID=@FID AND FRULEID=@FRULEID";
                    List<SqlParam> exeDetailPara = new List<SqlParam>
                    {
                        new SqlParam("@FMESSAGECHANNEL", KDDbType.AnsiString, detail.MessageChannel),
                        new SqlParam("@FWARNLEVEL", KDDbType.AnsiString, detail.WarnLevel),
                        new SqlParam("@FSENDSTATUS", KDDbType.AnsiString, detail.SendStatus),
                        new SqlParam("@FID", KDDbType.AnsiString, executionId),
                        new SqlParam("@FRULEID", KDDbType.AnsiString, detail.RuleId)
                    };

                    // The description update uses the detail id found above and the current
                    // locale, so descriptions stored for other locales stay unchanged, and no row
                    // is created for a locale that has none.
                    string exeDetailLangSql = "UPDATE T_BAS_RTWARNEXEDETAIL_L SET FDESCRIPTION=@FDESCRIPTION WHERE FDETAILID=@FDETAILID AND FLOCALEID=@FLOCALEID";
                    List<SqlParam> exeDetailLangPara = new List<SqlParam>
                    {
                        new SqlParam("@FDESCRIPTION", KDDbType.AnsiString, detail.Description),
                        new SqlParam("@FDETAILID", KDDbType.AnsiString, exeDetailId),
                        new SqlParam("@FLOCALEID", KDDbType.Int32, this.Context.UserLocale.LCID)
                    };
                    // Appended in loop order, so each detail's update pair stays together in the
                    // batch.
                    sqlList.Add(new SqlObject(exeDetailSql, exeDetailPara));
                    sqlList.Add(new SqlObject(exeDetailLangSql, exeDetailLangPara));
                }
            }

            // Header statements go last, after all detail statements, as in InsertExeResult.
            sqlList.Add(new SqlObject(exeResultSql, exeResultPara));
            sqlList.Add(new SqlObject(exeResultLangSql, exeResultLangPara));

            // All queued inserts and updates run in this one call; the per-detail lookups above
            // have already run by then.
            DBUtils.ExecuteBatch(this.Context, sqlList);
        }

        /// <summary>
        /// 转义sql字符串中的单引号
        /// </summary>
        private static string EscapeSql(object value)
        {
            // Doubles every single quote so the value can sit inside a quoted SQL literal, e.g.
            // a'b becomes a''b; null returns null, and any other object is converted with ToString
            // first.
            return value == null ? null : value.ToString().Replace("'", "''");
        }
    }
}
