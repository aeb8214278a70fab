/*
 * Builds rows for T_BAS_WARNUSERMESSAGE, recording which user received a message. Each row links a
 * user id to a long light-app message id and a string warning message id under a long FID key.
 * AddMessageRecevier fills these links and stamps the creation time.
 */
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Data;

namespace Kingdee.BOS.App.Core.Warn.Data
{
    /// <summary>
    ///管理预警消息；
    /// </summary>
    public class WarnUserMessagerRepository : AbstractInt64CacheRepository
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="ctx">上下文</param>
        public WarnUserMessagerRepository(Context ctx)
            : base(ctx)
        {
        }

        public override string PKName
        {
            get { return "FID"; }
        }

        /// <summary>
        /// 创建数据表
        /// </summary>
        /// <returns></returns>
        public override DataTable CreateData()
        {
            return new DataTable()
                {
                    TableName = "T_BAS_WARNUSERMESSAGE",
                    Columns =
						{
						    new DataColumn() {ColumnName = "FID", DataType = typeof (long)},
						    new DataColumn() {ColumnName = "FUSERID", DataType = typeof (long)},
						    new DataColumn() {ColumnName = "FLAPPMSGID", DataType = typeof (long)},
							new DataColumn() {ColumnName = "FWARNMSGID", DataType = typeof (string)},
							new DataColumn() {ColumnName = "FCREATETIME", DataType = typeof (DateTime)},							
						}
                };
        }

        /// <summary>
        /// 添加接收 预警消息的 用户记录；
        /// </summary>
        /// <param name="userId">用户内码</param>
        /// <param name="msgId">轻应用消息ID</param>
        /// <param name="warnMsgId">预警消息ID</param>
        public DataRow AddMessageRecevier(long userId, long msgId, string warnMsgId)
        {
            DataRow rowData = CreateNewRow();
            rowData["FUSERID"] = userId;
            rowData["FLAPPMSGID"] = msgId;
            rowData["FWARNMSGID"] = warnMsgId;
            // DateTime.Now gives the server's local time when the row is built; this method leaves
            // FID unset.
            rowData["FCREATETIME"] = DateTime.Now;
            return rowData;
        }
    }
}
