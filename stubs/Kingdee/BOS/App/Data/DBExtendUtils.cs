// Stand-in for the platform's Kingdee.BOS.App.Data.DBExtendUtils: DBUtils calls that encrypt and decrypt the named columns.
// No encryption key service stands here: with nothing to encrypt the calls run as DBUtils does, else they refuse.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Data
{
    public static class DBExtendUtils
    {
        public static int Execute(Context ctx, string strSQL, SqlParam param)
        {
            return Execute(ctx, strSQL, new List<SqlParam> { param });
        }

        public static int Execute(Context ctx, string strSQL, List<SqlParam> paramList)
        {
            CheckPlain(paramList, null);
            return DBUtils.Execute(ctx, strSQL, paramList);
        }

        public static int ExecuteBatch(Context ctx, List<SqlObject> sqlObjects)
        {
            foreach (SqlObject sqlObject in sqlObjects)
            {
                CheckPlain(sqlObject.Param, null);
            }
            return DBUtils.ExecuteBatch(ctx, sqlObjects);
        }

        public static IDataReader ExecuteReader(Context ctx, string strSQL, IEnumerable<SqlParam> paramList, List<EncryptFieldInfo> encryptInfos)
        {
            CheckPlain(paramList, encryptInfos);
            return DBUtils.ExecuteReader(ctx, strSQL, paramList ?? new SqlParam[0]);
        }

        public static DynamicObjectCollection ExecuteDynamicObject(Context ctx, string strSQL, IEnumerable<EncryptFieldInfo> encryptInfos, IDataEntityType dt = null, IDictionary<string, Type> propertyTypeMaps = null, CommandType cmdType = CommandType.Text, params SqlParam[] paramList)
        {
            CheckPlain(paramList, encryptInfos);
            return DBUtils.ExecuteDynamicObject(ctx, strSQL, dt, propertyTypeMaps, cmdType, paramList);
        }

        private static void CheckPlain(IEnumerable<SqlParam> paramList, IEnumerable<EncryptFieldInfo> encryptInfos)
        {
            if ((encryptInfos != null && encryptInfos.Any()) || (paramList != null && paramList.Any(p => p != null && p.EncryptInfo != null)))
            {
                throw new NotSupportedException("stand-in: DBExtendUtils encryption");
            }
        }
    }
}
