/*
 * Records bulk field edits and tracks whether their owner has seen them. SaveBatchEditLog writes
 * one header row and one row per edited record under a new batch ID inside a transaction, and
 * returns that ID. SetBactchEditLogHasRead changes the header's FHasRead from '0', set on insert,
 * to '1'. GetUnreadBactchEditLog returns the oldest header still at '0' for a given modifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BaseData;
using Kingdee.BOS.Contracts.BaseData;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core.BaseData
{
    public class BatchEditService : IBatchEditService
    {
        /// <summary>
        /// 保存批量修改日志
        /// </summary>
        /// <param name="context"></param>
        /// <param name="batch">批量修改记录</param>
        /// <param name="details">批量修改明细</param>
        /// <returns>成功返回批量修改单号，否则返回null</returns>
        public string SaveBatchEditLog(Kingdee.BOS.Context context, BatchEdit batch, List<BatchEditDetail> details)
        {
            // A Required scope joins an ambient transaction if one exists. The header and all
            // detail rows commit together only when Complete is reached.
            using (var scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                try
                {
                    //保存批量修改记录
                    var batchID = Guid.NewGuid().ToString("N");
                    var sql = "insert into T_BAS_BatchEdit(FBatchID, FFormName, FFormID, FFieldName, FFieldKey, FMODIFIERID, FMODIFYDATE, FHasRead)" +
                              "values(@BatchID, @FormName, @FormID, @FieldName, @FieldKey, @ModifierID, @ModifyDate, '0');";
                    var paramList = new List<SqlParam>()
                    {
                        new SqlParam("@BatchID", KDDbType.AnsiString, batchID),
                        new SqlParam("@FormName", KDDbType.String, batch.FormName),
                        new SqlParam("@FormID", KDDbType.AnsiString, batch.FormID),
                        new SqlParam("@FieldName", KDDbType.String, batch.FieldName),
                        new SqlParam("@FieldKey", KDDbType.AnsiString, batch.FieldKey),
                        new SqlParam("@ModifierID", KDDbType.Int64, batch.ModifierID),
                        new SqlParam("@ModifyDate", KDDbType.DateTime, batch.ModifyDate),
                    };
                    DBUtils.Execute(context, sql, paramList);
                    //保存批量修改明细
                    foreach (var detail in details)
                    {
                        sql = "insert into T_BAS_BatchEditDetail(FID, FBatchID, FDataNumber, FDataID, FResult, FMessage)" +
                              "values(@ID, @BatchID, @DataNumber, @DataID, @Result, @Message);";
                        var detailParamList = new List<SqlParam>()
                        {
                            new SqlParam("@ID", KDDbType.AnsiString, Guid.NewGuid().ToString("N")),
                            new SqlParam("@BatchID", KDDbType.AnsiString, batchID),
                            new SqlParam("@DataNumber", KDDbType.String, string.Format("{0}", detail.DataNumber)),
                            new SqlParam("@DataID", KDDbType.String, string.Format("{0}", detail.DataID)),
                            new SqlParam("@Result", KDDbType.AnsiString, detail.Result ? "1" : "0"),
                            new SqlParam("@Message", KDDbType.String, string.Format("{0}", detail.Message)),
                        };
                        DBUtils.Execute(context, sql, detailParamList);
                    }
                    scope.Complete();
                    return batchID;
                }
                catch (Exception ex)
                {
                    // Any insert failure disposes the scope without calling Complete, so the work
                    // rolls back and the caller gets null instead of an exception.
                    Logger.Error("BOS", "Batch edit save log exception", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// 将批量修改标记为已读
        /// </summary>
        /// <param name="context"></param>
        /// <param name="batchID">批量修改ID</param>
        /// <returns></returns>
        public bool SetBactchEditLogHasRead(Kingdee.BOS.Context context, string batchID)
        {
            string sql = "update T_BAS_BatchEdit set FHasRead = '1' where FBatchID = @BatchID";
            var paramList = new List<SqlParam>()
            {
                new SqlParam("@BatchID", KDDbType.AnsiString, batchID ?? string.Empty),
            };
            return DBUtils.Execute(context, sql, paramList) > 0; 
        }

        /// <summary>
        /// 获取最早的一条未读的批量修改记录
        /// </summary>
        /// <param name="context"></param>
        /// <param name="userID"></param>
        /// <returns>成功返回批量修改记录ID，未找到返回null</returns>
        public string GetUnreadBactchEditLog(Kingdee.BOS.Context context, long userID)
        {
            // userID is a long, so formatting it into the SQL yields only digits. Ascending
            // FMODIFYDATE puts the earliest unread batch first, and the scalar read takes the
            // first row's FBatchID.
            string sql = string.Format("select FBatchID from T_BAS_BatchEdit where FHasRead = '0' and FMODIFIERID = {0} order by FMODIFYDATE;", userID);
            return DBUtils.ExecuteScalar<string>(context, sql, "");
        }
    }
}
