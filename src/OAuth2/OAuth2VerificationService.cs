/*
 * Stores, rotates and looks up access/refresh token rows for users in T_SEC_LOGINOAUTHACCESSTOKEN
 * through parameterized SQL run by DBUtils. SaveOAuthInfo inserts a row with a sequence-generated
 * id. RefreshAccessToken swaps the token pair on the row matching both old tokens and returns the
 * new pair. GetOAuthInfo reads the newest row for an access token. The three methods share no
 * state beyond that table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.OAuth2;

namespace Kingdee.BOS.App.Core.OAuth2
{
    public class OAuth2VerificationService : Contracts.OAuth2.IOAuth2VerificationService
    {
        public int SaveOAuthInfo(Context ctx, OAuthInfo model)
        {
            string strSql = $@"INSERT INTO T_SEC_LOGINOAUTHACCESSTOKEN(FID,FUSERID,FACCESSTOKEN,FEXPIRESDATE,FREFRESHTOKEN,FLASTREFRESHDATE,FCREATEDATE) VALUES(@FID,@FUSERID,@FACCESSTOKEN,@FEXPIRESDATE,@FREFRESHTOKEN,@FLASTREFRESHDATE,@FCREATEDATE)
 ";
              // Asks the sequence for exactly one new id for this table, and First takes it.
              long lngId = new DBService().GetSequenceInt64(ctx, "T_SEC_LOGINOAUTHACCESSTOKEN", 1).First();
            var lstParams = new List<SqlParam>
            {
                new SqlParam("@FID",KDDbType.Int64,lngId),
                new SqlParam("@FUSERID",KDDbType.Int64,model.userid),
                new SqlParam("@FACCESSTOKEN",KDDbType.String,model.accesstoken),
                new SqlParam("@FEXPIRESDATE",KDDbType.DateTime,model.expiresdate),
                new SqlParam("@FREFRESHTOKEN",KDDbType.String,model.refreshtoken),
                new SqlParam("@FLASTREFRESHDATE",KDDbType.DateTime,System.DateTime.Now),
                new SqlParam("@FCREATEDATE",KDDbType.DateTime,System.DateTime.Now)
            };
            // Returns the affected row count, which is 1 when the insert succeeds.
            return DBUtils.Execute(ctx, strSql, lstParams);
        }

        public OAuthInfo RefreshAccessToken(Kingdee.BOS.Context ctx, string accesstoken, string refreshtoken)
        {
            OAuthInfo oauthInfo = null;

            var newAccessToken = Guid.NewGuid().ToString();
            var newRefreshToken = Guid.NewGuid().ToString();
            // The default lifetime is 60 days. A non-empty apioauth2validity setting replaces it
            // in whole days, so "30" gives now plus 30 days. A non-numeric value makes int.Parse
            // throw before any update runs.
            DateTime newExpiresdate = System.DateTime.Now.AddDays(60);
            if (!string.IsNullOrEmpty(KDConfiguration.Current.GetAppSettingItemValue("apioauth2validity")))
            {
                var validity = int.Parse(KDConfiguration.Current.GetAppSettingItemValue("apioauth2validity"));
                newExpiresdate = System.DateTime.Now.AddDays(validity);
            }
            // Both old tokens must match, so a mismatched or already-rotated pair updates no row.
            string strSql = $@"UPDATE T_SEC_LOGINOAUTHACCESSTOKEN SET FACCESSTOKEN=@NEWFACCESSTOKEN,FEXPIRESDATE=@FEXPIRESDATE, FREFRESHTOKEN=@NEWFREFRESHTOKEN,FLASTREFRESHDATE=@FLASTREFRESHDATE WHERE FACCESSTOKEN=@FACCESSTOKEN AND FREFRESHTOKEN=@FREFRESHTOKEN
";
            var lstParams = new List<SqlParam>
            {
                new SqlParam("@FACCESSTOKEN",KDDbType.String,accesstoken),
                new SqlParam("@FREFRESHTOKEN",KDDbType.String,refreshtoken),
                new SqlParam("@FEXPIRESDATE",KDDbType.DateTime,newExpiresdate),
                new SqlParam("@NEWFACCESSTOKEN",KDDbType.String,newAccessToken),
                new SqlParam("@NEWFREFRESHTOKEN",KDDbType.String,newRefreshToken),
                new SqlParam("@FLASTREFRESHDATE",KDDbType.DateTime,System.DateTime.Now)
            };
              var effectRowCount = DBUtils.Execute(ctx, strSql, lstParams);
            // When no row matched, null is returned. On success only the two tokens and the expiry
            // are filled in, and userid is left unset.
            if (effectRowCount > 0)
            {
                oauthInfo = new OAuthInfo();
                oauthInfo.accesstoken = newAccessToken;
                oauthInfo.refreshtoken = newRefreshToken;
                oauthInfo.expiresdate = newExpiresdate;
            }
            return oauthInfo;
        }

        public OAuthInfo GetOAuthInfo(Context ctx, string accesstoken)
        {
            // The result is never null. If no row matches, its fields keep their defaults, so
            // callers must check a field such as accesstoken.
            var oauthInfo = new OAuthInfo();
            // If several rows share the token, ordering by creation date descending picks the
            // newest.
            string strSql = $@" SELECT top 1 FUSERID,FACCESSTOKEN,FEXPIRESDATE,FREFRESHTOKEN,FLASTREFRESHDATE,FCREATEDATE FROM T_SEC_LOGINOAUTHACCESSTOKEN WHERE FACCESSTOKEN=@FACCESSTOKEN ORDER BY FCREATEDATE DESC";
            var lstParams = new List<SqlParam>
            {
                new SqlParam("@FACCESSTOKEN",KDDbType.String,accesstoken),
            };
              var drReader = DBUtils.ExecuteReader(ctx, strSql, lstParams);
            using (drReader)
            {
                while (drReader.Read())
                {
                    // Each column is parsed from its string form, so a NULL column value, read as
                    // an empty string, makes Parse throw.
                    oauthInfo.userid = long.Parse(drReader["FUSERID"].ToString());
                    oauthInfo.accesstoken = drReader["FACCESSTOKEN"].ToString();
                    oauthInfo.expiresdate = System.DateTime.Parse(drReader["FEXPIRESDATE"].ToString());
                    oauthInfo.refreshtoken = drReader["FREFRESHTOKEN"].ToString();
                    oauthInfo.lastrefreshdate = System.DateTime.Parse(drReader["FLASTREFRESHDATE"].ToString());
                    oauthInfo.createdate = System.DateTime.Parse(drReader["FCREATEDATE"].ToString());
                }
            }
            return oauthInfo;
        }
    }
}
