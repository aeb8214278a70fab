using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System;
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.App.Core.DataBase
{
    /// <summary>
    /// Each call passes straight through to DBExtendUtils, which applies the field encryption and
    /// decryption for the parameterised SQL.
    /// </summary>
    public class DBEncryptService : IDBEncryptService
    {

        #region 加解密执行

        /// <summary>
        /// 执行DML
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        /// <param name="strSQL">参数化的SQL</param>
        /// <param name="param">自动补齐加密、解密后缀值参数化SQL的SqlParam的参数</param>
        /// <returns>影响的行数</returns>
        public int Execute(Context ctx, string strSQL, SqlParam param)
        {
            return DBExtendUtils.Execute(ctx, strSQL, param);
        }

        /// <summary>
        /// 执行DML
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        /// <param name="strSQL">参数化的SQL</param>
        /// <param name="paramList">自动补齐加密、解密后缀值参数化SQL的SqlParam的参数</param>
        /// <returns>影响的行数</returns>
        public int Execute(Context ctx, string strSQL, List<SqlParam> paramList)
        {
            return DBExtendUtils.Execute(ctx, strSQL, paramList);
        }

        /// <summary>
        /// 执行查询
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        /// <param name="strSQL">参数化的SQL</param>
        /// <param name="paramList">自动补齐加密、解密后缀值参数化SQL的SqlParam的参数</param>
        /// <param name="encryptInfos">加密信息</param>
        /// <returns>IDataReader</returns>
        public IDataReader ExecuteReader(Context ctx, string strSQL, List<SqlParam> paramList, List<EncryptFieldInfo> encryptInfos)
        {
            // The reader is returned to the caller, who owns it and must close it.
            return DBExtendUtils.ExecuteReader(ctx, strSQL, paramList, encryptInfos);         
        }

        /// <summary>
        /// 执行查询
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        /// <param name="strSQL">参数化的SQL</param>
        /// <param name="encryptInfos">加密信息</param>
        /// <param name="dt">数据实体类型</param>
        /// <param name="propertyTypeMaps">属性类型集合</param>
        /// <param name="cmdType">命令类型</param>
        /// <param name="paramList">自动补齐加密、解密后缀值参数化SQL的SqlParam的参数</param>
        /// <returns>DynamicObjectCollection</returns>
        public DynamicObjectCollection ExecuteDynamicObject(Context ctx, string strSQL, IEnumerable<EncryptFieldInfo> encryptInfos, IDataEntityType dt = null, IDictionary<string, Type> propertyTypeMaps = null, CommandType cmdType = CommandType.Text, params SqlParam[] paramList)
        {
            // Optional entity type, type maps and command type are forwarded unchanged, with text
            // commands as the default.
            return DBExtendUtils.ExecuteDynamicObject(ctx, strSQL, encryptInfos, dt, propertyTypeMaps, cmdType, paramList);
        }

        /// <summary>
        /// 执行带事务的SqlObject批量操作
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        /// <param name="lstSqlObj">SqlObject对象集合</param>
        /// <returns>影响的行数</returns>
        public int ExecuteBatch(Context ctx, List<SqlObject> lstSqlObj)
        {
            // The whole list runs as one transactional batch and the affected row count comes
            // back.
            return DBExtendUtils.ExecuteBatch(ctx, lstSqlObj);
        }


        #endregion
    }
}
