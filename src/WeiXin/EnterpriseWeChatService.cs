/*
 * Reads the enterprise WeChat configuration stored as JSON in T_MOB_USERCONFIG and returns it as
 * an EnterpriseWeChatConfig.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Objects.WeiXin;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.WeiXin
{
    public class EnterpriseWeChatService
    {
        public EnterpriseWeChatConfig GetWeChatConfig(Context ctx)
        {
            StringBuilder sqlStr = new StringBuilder();
            List<SqlParam> paramList = new List<SqlParam>();
            // The row is found by a fixed key together with user id -1. Top 1 keeps a single row
            // even if several match.
            paramList.Add(new SqlParam("@key", KDDbType.String, "3998387c-fa31-456a-bb9a-187e39d0b2e7"));
            paramList.Add(new SqlParam("@userid", KDDbType.Decimal, -1));
            sqlStr.AppendLine("Select Top 1 FID,FUSERID,FKEY, FVALUE from T_MOB_USERCONFIG where Fkey = @key and Fuserid = @userid");
            // Runs as plain text with no entity type, so each row comes back as a loosely typed
            // object read by column name.
            DynamicObjectCollection dynamicObjectCollection = DBUtils.ExecuteDynamicObject(ctx, sqlStr.ToString(), (IDataEntityType)null, (IDictionary<string, System.Type>)null, CommandType.Text, paramList.ToArray());
           
            if (dynamicObjectCollection != null && dynamicObjectCollection.Count > 0)
            {
                // Returns null both when no row exists and when FVALUE cannot be read or
                // deserialized, so callers cannot tell the two cases apart.
                try
                {
                    Kingdee.BOS.Orm.DataEntity.DynamicObject mobUserConfigData = dynamicObjectCollection.FirstOrDefault();
                    string msg = Convert.ToString(mobUserConfigData["FVALUE"]);
                    EnterpriseWeChatConfig model = KDObjectConverter.DeserializeObject<EnterpriseWeChatConfig>(msg);
                    return model;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
