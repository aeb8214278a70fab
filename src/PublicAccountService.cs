/*
 * Stores and reads the account key and id of public accounts held in T_BAS_PUBLICACCOUNT,
 * decrypting the key on the way out. Reads go through GetPlaintext, which prefers the encrypted
 * column FACCOUNTKEYENCRP and falls back to the plaintext FACCOUNTKEY when that column is empty or
 * a single space. EncryptAccountKey migrates rows that still have only a plaintext key by
 * encrypting it with the CVP setting "BAS_BaseDataEncryptId" and writing the cipher in one batch,
 * and QueryOrCreateBaseSecretKey makes sure that setting exists. The other members clear all
 * accounts, list the subscribed user ids of an account, and report whether account 100 is
 * authorized.
 */
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.App;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.Cvp;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Holds no fields; each method takes the Context and resolves the services it needs on every
    /// call.
    /// </summary>
    public class PublicAccountService : IPublicAccountService
    {
        /// <summary>
        /// 根据ID获取公众号实体
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="id">公众号内码</param>
        /// <returns>公众号实体，accountkey 为明文</returns>
        public DynamicObject GetPublicAccountByID(Context ctx, long id)
        {
            // The form metadata supplies the dynamic object type that the view service needs to
            // load the record; the id array holds one key, so only the first loaded object is
            // used.
            var dataObj = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BOS_PublicAccount", true) as FormMetadata;

            var dynamicObj = ServiceHelper.GetService<IViewService>().Load(ctx, new List<object>() { id }.ToArray(), dataObj.BusinessInfo.GetDynamicObjectType()).FirstOrDefault();
            // Returns null when no record has this id, so callers such as
            // GetBusinessApprovalPublicAcct must check for it.
            if (null == dynamicObj)
                return dynamicObj;

            // ACCOUNTKEY may hold an older plaintext key; GetPlaintext returns it only when
            // AccountKeyEncrp is blank, and otherwise decrypts the cipher.
            string key = ObjectUtils.GetString(dynamicObj["ACCOUNTKEY"]);
            // 密钥密文
            string encrypKey = ObjectUtils.GetString(dynamicObj["AccountKeyEncrp"]);
            string secretKey = GetPlaintext(ctx, key, encrypKey);

            // Only the returned in-memory object receives the plaintext; nothing here writes it
            // back to the database.
            dynamicObj["ACCOUNTKEY"] = secretKey;

            return dynamicObj;
        }


        /// <summary>
       /// 根据accountid获取公众号实体accountkey
       /// </summary>
       /// <param name="ctx">上下文</param>
       /// <param name="Accountid">公众号 account id</param>
       /// <returns>公众号 account key 明文</returns>
        public string GetAccountKeyByID(Context ctx, string Accountid)
        {
            // Both columns are read so that the same plaintext-or-cipher rule as in
            // GetPublicAccountByID applies.
            string strSQL = " SELECT FACCOUNTKEY, FACCOUNTKEYENCRP FROM T_BAS_PUBLICACCOUNT WHERE FACCOUNTID=@FACCOUNTID";
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FACCOUNTID", KDDbType.String, Accountid ?? string.Empty));
            string key = "";
            string encrypKey = "";
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, strSQL, paramList))
            {
                // Only the first matching row is read. With no match both values stay empty, and
                // GetPlaintext then returns the empty key.
                if (dataReader.Read())
                {
                    // A NULL plaintext column comes back as DBNull, whose ToString gives an empty
                    // string.
                    key = dataReader.GetValue(0).ToString();
                    encrypKey = ObjectUtils.GetString(dataReader.GetValue(1));
                }
                dataReader.Close();
            }

            // 根据密文解密出原始数据
            string secretKey = GetPlaintext(ctx, key, encrypKey);
            return secretKey;
        }
        /// <summary>
        /// 清空公众号 account key、account id 及状态
        /// </summary>
        /// <param name="ctx">上下文</param>
        public void UpdateAccountKey(Context ctx)
        {
            // Has no WHERE clause, so every account row loses its key, id and status, not just
            // one. The encrypted key column is cleared as well.
            string sql= "UPDATE T_BAS_PUBLICACCOUNT SET FACCOUNTKEY='' , FACCOUNTKEYENCRP=' ' , FACCOUNTID='' ,FSTATUS=0";

            DBUtils.Execute(ctx, sql);
        }
        /// <summary>
        /// 根据公众帐号获取推送人员ID列表
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="Accountid">公众号 account id</param>
        /// <returns>推送人员ID列表，出错时为 null</returns>
        public List<int> GetPubFidByID(Context ctx,string Accountid)
        {
            try
            {
                // The left join yields one row with a null user id for an account that has no rows
                // in T_MOB_PUBSSB, so such an account gives an empty list rather than null.
                string strSQL = " SELECT b.Fuserid FROM T_BAS_PUBLICACCOUNT a left join T_MOB_PUBSSB b on a.FID=b.FID WHERE a.FACCOUNTID=@FACCOUNTID";
                List<SqlParam> paramList = new List<SqlParam>();
                paramList.Add(new SqlParam("@FACCOUNTID", KDDbType.String, Accountid ?? string.Empty));
                List<int> PubFids = new List<int>();
                using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, strSQL, paramList))
                {
                    while (dataReader.Read())
                    {
                        // Blank values map to -1 and are dropped, and a stored id of -1 is dropped
                        // the same way. A value that is not an integer makes int.Parse throw, and
                        // the catch below turns that into null.
                        int int_temp = ObjectUtils.IsNullOrEmptyOrWhiteSpace(dataReader.GetValue(0)) ? -1 : int.Parse(dataReader.GetValue(0).ToString());
                        if (int_temp != -1)
                        {
                            PubFids.Add(int_temp);
                        }
                    }
                    dataReader.Close();
                }
                return PubFids;
            }
            catch (Exception e)
            {
                Logger.Error("BOS GetPubFidByID",e.Message, e);
                // Callers must tell a null result (query or parse failure) apart from an empty
                // list (no subscribers).
                return null;
            }
        }

        /// <summary>
        /// 获取业务审批公众号是否开通
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns>是否已授权、account id、account key</returns>
        public Tuple<bool, string, string> GetBusinessApprovalPublicAcct(Context ctx)
        {
            // Goes through the service locator rather than this instance, so the key it gets back
            // has already been decrypted by GetPublicAccountByID; the record id 100 is fixed.
            DynamicObject publicAcct = ServiceHelper.GetService<IPublicAccountService>().GetPublicAccountByID(ctx, 100);//默认为100
            
            if (publicAcct == null)
            {
                return new Tuple<bool, string, string>(false, string.Empty, string.Empty);
            }
            //如果key和id不为空则已授权
            if (!StringUtils.IsEmpty(ObjectUtils.GetString(publicAcct["ACCOUNTKEY"])) && !StringUtils.IsEmpty(ObjectUtils.GetString(publicAcct["AccountID"])))
            {
                // Example: AccountID "abc" with decrypted key "k1" gives (true, "abc", "k1"); if
                // either value is empty the result is (false, "", "").
                return new Tuple<bool, string, string>(true, ObjectUtils.GetString(publicAcct["AccountID"]), ObjectUtils.GetString(publicAcct["ACCOUNTKEY"]));
            }
            return new Tuple<bool, string, string>(false, string.Empty, string.Empty);
        }

        /// <summary>
        /// 查询基础数据密级ID是否存在，若不存在则创建密级ID
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns>密级ID是否存在或创建成功</returns>
        public bool QueryOrCreateBaseSecretKey(Context ctx)
        {
            var cvpService = ServiceFactory.GetService<ICvpService>(ctx);
            // This is the same setting name that EnCvp in EncryptDataAndParseSql and DeCvp in
            // GetPlaintext use.
            bool querySecretKey = cvpService.IsCvpSettingExists(ctx, "BAS_BaseDataEncryptId");

            if (querySecretKey)
            {
                return querySecretKey;
            }

            // Returns whatever CreateCvpSetting reports, so false means the setting neither
            // existed nor was created.
            var createSecretKey = cvpService.CreateCvpSetting(ctx, PassportConst.GetBASCvpSettion());

            return createSecretKey;
        }

        /// <summary>
        /// 加密历史公众号 accont key 明文数据，并存在历史数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns>影响行数</returns>
        public int EncryptAccountKey(Context ctx)
        {
            var cvpService = ServiceFactory.GetService<ICvpService>(ctx);

            // 查询存在明文未加密公众号 account key 数据，转械对象格式
            DynamicObjectCollection dycObject = GetNotEncryptData(ctx);

            // No rows need migrating, so no batch is run.
            if (dycObject.Count == 0)
            {
                return 0;
            }

            // 返回拼接好的 sql 数据列表，供事务更新使用
            List<SqlObject> sqlParams = EncryptDataAndParseSql(ctx, dycObject, cvpService);

            // 公众号 account key 历史数据进行加密存储
            DBUtils.ExecuteBatch(ctx, sqlParams);

            // The count is the number of update statements built, one per row found, not a row
            // count reported by the database; three unencrypted rows give 3.
            return sqlParams.Count;
        }

        /// <summary>
        /// 查询存在明文未加密公众号 account key 数据，转械对象格式
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns>转械对象数据</returns>
        private DynamicObjectCollection GetNotEncryptData(Context ctx)
        {
            // 查询存在明文未加密公众号 account key 数据
            string strSql = "SELECT FID, FACCOUNTKEY FROM T_BAS_PUBLICACCOUNT WHERE FACCOUNTKEY IS NOT NULL AND FACCOUNTKEY !='' and FACCOUNTKEY !=' ' and (FACCOUNTKEYENCRP = '' or FACCOUNTKEYENCRP = ' ')";

            // 将查询的数据转械对象格式
            return DBUtils.ExecuteDynamicObject(ctx, strSql);
        }

        /// <summary>
        /// 加密公众号 account key 明文数据并拼接 sql
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="data">公众号数据</param>
        /// <param name="cvpService">加密服务</param>
        /// <returns>拼接好的 sql 数据列表</returns>
        private List<SqlObject> EncryptDataAndParseSql(Context ctx, DynamicObjectCollection data, ICvpService cvpService)
        {
            List<SqlObject> sqlParams = new List<SqlObject>();

            // 定义公众号 account key 加密存储语句
            string currSql = @"update T_BAS_PUBLICACCOUNT set FACCOUNTKEYENCRP=@FACCOUNTKEYENCRP where FID = @FID";

            // Each row gets its own parameter list and SqlObject, and all of them share the same
            // statement text.
            foreach (var obj in data)
            {
                List<SqlParam> paramsData = new List<SqlParam>();

                // 加密公众号 account key 历史明文数据
                string cipherText = cvpService.EnCvp(ctx, "BAS_BaseDataEncryptId", ObjectUtils.GetString(obj["FACCOUNTKEY"]));

                // 定义公众号 account key 加密语句参数
                paramsData.Add(new SqlParam("@FACCOUNTKEYENCRP", KDDbType.String, cipherText)); 
                // Only the cipher column is set; the plaintext FACCOUNTKEY stays as it was, and
                // later reads ignore it because the cipher column is no longer blank.
                paramsData.Add(new SqlParam("@FID", KDDbType.Int64, obj["FID"]));

                // 拼接公众号 account key 历史数据进行加密更新的 sql 语句
                SqlObject sqlObj = new SqlObject(currSql, paramsData);
                sqlParams.Add(sqlObj);
            }

            return sqlParams;
        }

        /// <summary>
        /// 获取公众号 acont key 明文
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="historyStoragePlaintext">可能存在的历史明文</param>
        /// <param name="ciphertext">密文</param>
        /// <returns>公众号 account key 明文</returns>
        public string GetPlaintext(Context ctx, string historyStoragePlaintext, string ciphertext)
        {
            // 密文不存在时使用历史明文
            if (string.IsNullOrEmpty(ciphertext) || ciphertext == @" ")
            {
                // Example: ciphertext " " with plaintext "k1" returns "k1" without calling the CVP
                // service; ciphertext "" with plaintext "" returns "".
                return historyStoragePlaintext;
            }

            // The service is resolved only when a cipher is present.
            var cvpService = ServiceFactory.GetService<ICvpService>(ctx);

            // 使用密文解密出公众号 account key 明文
            string plaintext = cvpService.DeCvp(ctx, "BAS_BaseDataEncryptId", ciphertext);

            return plaintext;
        }
    }
}
