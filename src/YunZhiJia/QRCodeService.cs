/*
 * Keeps YunZhiJia QR code login state in the T_BAS_QRCODE table, keyed by token. GetQRCode gets a
 * new code from QRCodeHelper and inserts a row for it. QRCodeCallback later stores the ticket
 * returned for that token, and GetQRCodeTicket lets a caller poll by token until the ticket is
 * there. Expiry travels as milliseconds since the Unix epoch and is stored as a local DateTime.
 * Every public method also purges rows that expired more than three days earlier.
 */
using System;
using System.Data;

using Kingdee.BOS;
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.YunzhijiaAccess;
using Kingdee.BOS.Core.YunZhiJia;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Collections.Generic;
using Kingdee.XT.Open;

namespace Kingdee.BOS.App.Core.YunZhiJia
{
    public class QRCodeService : IQRCodeService
    {
        public QRResult<QRCoderResult> GetQRCode(Context ctx, QRCodeInfo codeinfo)
        {
            QRCoderResult qrResult = new QRCoderResult();
            QRResult<QRCoderResult> result = new QRResult<QRCoderResult>();
            // The helper's result replaces the new object. Only successful data is saved, and a
            // failed insert is logged but does not change what is returned.
            result =  QRCodeHelper.GetQRCode(codeinfo);
            if(result.success)
                InsertQRCode(ctx, result.data);

            // Purging runs whether or not a code was obtained, so stale rows are cleared on every
            // request.
            DeleteQRCode(ctx);
            return result;
        }



        public bool QRCodeCallback(Context ctx, string ticket, string token)
        {
            NormalResult res = new NormalResult();
            // The token needs a row from GetQRCode. An unknown token, or one whose lookup threw,
            // is logged and answered with false.
            QRCoderResult codeResult = SelectQRCode(ctx, token);
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(codeResult))
            {
                codeResult.ticket = ticket;
                // Rewrites the row by token with the expiry and URL just read, so only the ticket
                // changes. The true result reflects that the token was found, not the outcome of
                // the update.
                UpdateQRCode(ctx, codeResult);
            }
            else
            {
                Logger.Info("QRCodeService.QRCodeCallback", ResManager.LoadKDString("获取数据库中二维码信息失败", "002002030035076", SubSystemType.BOS, new object[0]));
                return false;
            }
            DeleteQRCode(ctx);
            return true;
        }





        public QRResult<QRCoderResult> GetQRCodeTicket(Context ctx, string token)
        {
            QRResult<QRCoderResult> res = new QRResult<QRCoderResult>();
            QRCoderResult result = new QRCoderResult();
            result = SelectQRCode(ctx, token);

            // The row is read before the purge, so a token removed here still returns its data in
            // this call but reports 89001 on the next poll.
            DeleteQRCode(ctx);
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(result))
            {
                res.success = false;
                res.errorCode = "89001";
                res.error = ResManager.LoadKDString("无法通过token获取到数据", "002002030035074", SubSystemType.BOS, new object[0]);
            }
            else
            {
                // 89002 means the token exists but no callback has stored a ticket yet. The caller
                // can keep polling, and data still carries the URL and expiry.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(result.ticket))
                {
                    res.success = false;
                    res.errorCode = "89002";
                    res.error = ResManager.LoadKDString("还没有获取到返回的ticket信息！", "002002030035075", SubSystemType.BOS, new object[0]);
                }
                else
                {
                    // Once a ticket is handed out, its row is removed, so a second poll with the
                    // same token gets 89001.
                    DeleteQRCodeByToken(ctx, token);
                    res.errorCode = "89000";
                    res.success = true;
                }
                res.data = result;
            }

            return res;
        }

        private QRCoderResult SelectQRCode(Context ctx, string token)
        {
            QRCoderResult qrResult = null;
            try
            {
                // Epoch in local time. Subtracting it from the stored local expiry reverses the
                // conversion done in InsertQRCode and UpdateQRCode; for example, a stored time one
                // second past it yields 1000.
                DateTime epochTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                string sql = "SELECT FTOKEN,FTICKET,FEXPIRETIME,FQRCODEURL from  T_BAS_QRCODE where FTOKEN=@FTOKEN ";
                SqlParam value = new SqlParam("@FTOKEN", KDDbType.String, token);
                using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sql, new SqlParam[] { value }))
                {
                    // Only the first row for the token is read. If no row exists, the result stays
                    // null.
                    if (dataReader.Read())
                    {
                        qrResult = new QRCoderResult();
                        qrResult.token = DBReaderUtils.GetString(dataReader, "FTOKEN");
                        qrResult.ticket = DBReaderUtils.GetString(dataReader, "FTICKET");
                        DateTime expireTime =DBReaderUtils.GetDateTime(dataReader, "FEXPIRETIME");
                        qrResult.expiretime = (long)(expireTime - epochTime).TotalMilliseconds;
                        qrResult.url = DBReaderUtils.GetString(dataReader, "FQRCODEURL");

                    }
                }
            }
            catch(Exception ex)
            {
                // After an exception, whatever qrResult holds is returned. It is null unless the
                // row had started being copied.
                Logger.Info("QRCodeService.SelectQRCode", qrResult == null ? string.Empty : qrResult.url);
                Logger.Error("QRCodeService.SelectQRCode ex", ex.Message, ex);
            }
            return qrResult;
        }

        private bool InsertQRCode(Context ctx, QRCoderResult qrcode)
        {
            try
            {
                DateTime epochTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));

                // Turns the millisecond count into a local DateTime; for example, an expiretime of
                // 60000 becomes one minute past the epoch.
                DateTime expireTime = epochTime.AddMilliseconds((double)qrcode.expiretime);
                string sql = "INSERT INTO T_BAS_QRCODE(FID,FTOKEN,FTICKET,FEXPIRETIME,FQRCODEURL) VALUES(@FID,@FTOKEN,@FTICKET,@FEXPIRETIME,@FQRCODEURL)";
                List<SqlParam> param = new List<SqlParam>();
                int[] array = ServiceFactory.GetDBService(ctx).GetSequenceInt32(ctx, "T_BAS_QRCODE", 1);
                param.Add(new SqlParam("@FID", KDDbType.Int32, array[0]));
                param.Add(new SqlParam("@FTOKEN", KDDbType.String, qrcode.token));
                param.Add(new SqlParam("@FTICKET", KDDbType.String, qrcode.ticket));
                param.Add(new SqlParam("@FEXPIRETIME", KDDbType.DateTime, expireTime));
                param.Add(new SqlParam("@FQRCODEURL", KDDbType.String, qrcode.url));
                // Any affected-row count above -1 counts as success. Exceptions are logged and
                // return false.
                return DBUtils.Execute(ctx, sql, param) > -1;
            }
            catch (Exception ex)
            {
                Logger.Info("QRCodeService.SaveQRCode", qrcode == null ? string.Empty : qrcode.url);
                Logger.Error("QRCodeService.SaveQRCode ex", ex.Message, ex);
                return false;
            }
        }
        private bool UpdateQRCode(Context ctx, QRCoderResult qrcode)
        {
            try
            {
                DateTime epochTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                DateTime expireTime = epochTime.AddMilliseconds((double)qrcode.expiretime);
                // Matches by token, so an unknown token updates zero rows and still reports
                // success.
                string sql = "UPDATE T_BAS_QRCODE SET FTICKET=@FTICKET,FEXPIRETIME=@FEXPIRETIME,FQRCODEURL=@FQRCODEURL WHERE FTOKEN=@FTOKEN";
                List<SqlParam> param = new List<SqlParam>();
                param.Add(new SqlParam("@FTOKEN", KDDbType.String, qrcode.token));
                param.Add(new SqlParam("@FTICKET", KDDbType.String, qrcode.ticket));
                param.Add(new SqlParam("@FEXPIRETIME", KDDbType.DateTime, expireTime));
                param.Add(new SqlParam("@FQRCODEURL", KDDbType.String, qrcode.url));
                return DBUtils.Execute(ctx, sql, param) > -1;
            }
            catch (Exception ex)
            {
                Logger.Info("QRCodeService.UpdateQRCode", qrcode == null ? string.Empty : qrcode.url);
                Logger.Error("QRCodeService.UpdateQRCode ex", ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// 用于过期二维码数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private bool DeleteQRCode(Context ctx)
        {
            try
            {
                string sql = "delete from T_BAS_QRCODE where FEXPIRETIME<@TIMENOW";
                List<SqlParam> param = new List<SqlParam>();
                // The cut-off is three days before now, so a row that expired four days ago is
                // deleted and one that expired yesterday stays.
                param.Add(new SqlParam("@TIMENOW", KDDbType.DateTime, DateTime.Now.AddDays(-3)));

                return DBUtils.Execute(ctx, sql, param) > -1;
            }
            catch (Exception ex)
            {
                Logger.Error("QRCodeService.DeleteQRCode ex", ex.Message, ex);
                return false;
            }
        }
        /// <summary>
        /// 用于删除已授权的二维码
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private bool DeleteQRCodeByToken(Context ctx,string token)
        {
            try
            {
                string sql = "delete from T_BAS_QRCODE where FTOKEN=@FTOKEN";
                List<SqlParam> param = new List<SqlParam>();
                param.Add(new SqlParam("@FTOKEN", KDDbType.String, token));

                return DBUtils.Execute(ctx, sql, param) > -1;
            }
            catch (Exception ex)
            {
                Logger.Error("QRCodeService.DeleteQRCodeByToken ex", ex.Message, ex);
                return false;
            }
        }

    }
}
