/*
 * Reads and updates dynamic password card rows in T_SEC_DynamicPassword, and the card link on
 * T_SEC_USER, through parameterized SQL sent via DBUtils. The two read methods map a single row
 * into DynamicPasswordInfo, or return null when no row matches. The link between a user and a card
 * is held on both tables. UpdateBindingStatus writes the user id onto the card row, and
 * UpdateUserDynamicPassword writes the card id onto the user row; neither call touches the other
 * table.
 */
using Kingdee.BOS.Authentication.DC;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core {
    /// <summary>
    /// 动态口令卡服务
    /// </summary>
    public class DynamicPasswordCardService : IDynamicPasswordCardService {
        /// <summary>
        /// 获取动态口令数据
        /// </summary>
        /// <param name="id">T_SEC_DynamicPassword主键</param>
        public DynamicPasswordInfo GetDynamicPasswordInfo(Context ctx, int id) {
            string sql = "select FID, FSerialNumber, FSecretKey, FFORBIDSTATUS, FModifiedDate from T_SEC_DynamicPassword where FID=@FID";
            // Only the first row is mapped. The using block closes the reader before either return
            // is reached.
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FID", DbType.Int32, id))) {
                if (reader.Read()) {
                    return new DynamicPasswordInfo() {
                        SerialNumber = DBReaderUtils.GetValue<string>(reader, "FSerialNumber"),
                        SecretKey = DBReaderUtils.GetValue<string>(reader, "FSecretKey"),
                        Id = DBReaderUtils.GetValue<string>(reader, "FID"),
                        ForbidStatus = DBReaderUtils.GetValue<string>(reader, "FFORBIDSTATUS")
                    };
                }
            }

            // When no row has this id, callers get null rather than an empty object and must check
            // for it.
            return null;
        }
        /// <summary>
        /// 更新状态
        /// </summary>
        public void UpdateBindingStatus(Context ctx, int dynamicPasswordId, string bindingStatus, int userId) {
            string sql = "update T_SEC_DynamicPassword set FBINDINGSTATUS=@FBINDINGSTATUS,FUSERID=@FUSERID where FID=@FID";
            // A null bindingStatus is stored as an empty string, so this method never sets the
            // column to NULL. The user id is overwritten in the same statement.
            List<SqlParam> sqlParams = new List<SqlParam>() {
                new SqlParam("@FBINDINGSTATUS", DbType.AnsiString, bindingStatus ?? string.Empty),
                new SqlParam("@FUSERID", DbType.Int32, userId),
                new SqlParam("@FID", DbType.Int32, dynamicPasswordId)
            };
            DBUtils.Execute(ctx, sql, sqlParams);
        }

        /// <summary>
        /// 更新SecruitKey
        /// </summary>
        /// <param name="serialNumber">T_SEC_DynamicPassword唯一键</param>
        /// <param name="secretKey">密钥</param>
        public void UpdateSecretKey(Context ctx, string serialNumber, string secretKey) {
            // Matches on serial number rather than FID. FModifiedDate is stamped with the
            // application server's local clock (DateTime.Now), not UTC or the database time.
            string sql = "update T_SEC_DynamicPassword set FSecretKey=@FSecretKey,FModifiedDate=@FModifiedDate where FSerialNumber=@FSerialNumber";
            List<SqlParam> sqlParams = new List<SqlParam>() {
                new SqlParam("@FSecretKey", DbType.AnsiString, secretKey),
                new SqlParam("@FModifiedDate", DbType.DateTime, DateTime.Now),
                new SqlParam("@FSerialNumber", DbType.AnsiString, serialNumber)
            };
            DBUtils.Execute(ctx, sql, sqlParams);
        }

        /// <summary>
        /// 更新动态口令卡
        /// </summary>
        public void UpdateUserDynamicPassword(Context ctx, int userId, int dynamicPasswordCardId) {
            // Only sets the card id on the user row. The card's own FUSERID and binding status are
            // changed separately by UpdateBindingStatus.
            string sql = "update T_SEC_USER set FDYNAMICPASSWORDID=@FDYNAMICPASSWORDID where FUSERID=@FUSERID";
            List<SqlParam> sqlParams = new List<SqlParam>()
            {
                new SqlParam("@FDYNAMICPASSWORDID", DbType.Int32, dynamicPasswordCardId),
                new SqlParam("@FUSERID", DbType.Int32, userId)
            };
            DBUtils.Execute(ctx, sql, sqlParams);
        }

        /// <summary>
        /// 获取动态口令数据
        /// </summary>
        /// <param name="userId">BOS用户ID标识</param>
        public DynamicPasswordInfo GetDynamicPasswordInfoByUserId(Context ctx, int userId) {
            string sql = "SELECT FID, FSERIALNUMBER, FSECRETKEY, FBINDINGSTATUS, FFORBIDSTATUS, FMODIFIEDDATE FROM T_SEC_DYNAMICPASSWORD WHERE FUSERID=@FUSERID";
            // Looks the card up from the card side by FUSERID. If several rows share the user id,
            // only the first returned row is used, and with no ORDER BY the database decides which
            // row that is.
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FUSERID", DbType.Int32, userId))) {
                if (reader.Read()) {
                    return new DynamicPasswordInfo() {
                        SerialNumber = DBReaderUtils.GetValue<string>(reader, "FSERIALNUMBER"),
                        SecretKey = DBReaderUtils.GetValue<string>(reader, "FSECRETKEY"),
                        Id = DBReaderUtils.GetValue<string>(reader, "FID"),
                        ForbidStatus = DBReaderUtils.GetValue<string>(reader, "FFORBIDSTATUS"),
                        BindingStatus = DBReaderUtils.GetValue<string>(reader, "FBINDINGSTATUS"),
                    };
                }
            }
            return null;
        }
    }
}
