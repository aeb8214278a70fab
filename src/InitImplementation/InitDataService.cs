/*
 * Reads the template fields already mapped for an import object from T_BAS_INITIMPORTOBJECT, and
 * loads or saves a per-user field mapping configuration through UserParameterService. Load and
 * save both upper-case the form id and use the same parameter key, so a saved mapping is found
 * again whatever the case of the id passed in.
 */
using Kingdee.BOS.Contracts.InitImplementation;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core.InitImplementation
{
    public class InitDataService : IInitDataService
    {
        /// <summary>
        /// Shared parameter key for load and save; changing it would leave mappings saved under the
        /// old key unreachable.
        /// </summary>
        private static readonly string InitDataImportParaKey = "InitDataQuickImport";

        /// <summary>
        /// 获取初始化模板中已经映射过的字段
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="strObjectID"></param>
        /// <returns></returns>
        public DynamicObjectCollection GetInitDataTemplateKeys(Context ctx, string strObjectID)
        {
            List<SqlParam> paramList = new List<SqlParam>();
            // The object id is bound as a parameter. The result has one row per FTEMPLATEFIELD
            // recorded for it and is empty when there are none.
            paramList.Add(new SqlParam("@FOBJECTID", KDDbType.String, strObjectID));
            string strSql = "SELECT FTEMPLATEFIELD FROM T_BAS_INITIMPORTOBJECT WHERE FOBJECTID =@FOBJECTID";
            return DBUtils.ExecuteDynamicObject(ctx,strSql,null,null,CommandType.Text,paramList.ToArray());
        }

        /// <summary>
        /// 加载已保存的初始化数据映射配置信息
        /// </summary>
        /// <param name="strObjectID"></param>
        /// <returns></returns> 
        public string LoadInitDataFieldMapConfig(Context ctx,string strObjectID)
        {
            // A null, empty or blank id returns null without consulting the service.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(strObjectID))
            {
                return null;
            }

            UserParameterService userParameterService = new UserParameterService();
            // Reads the current context user's entry, whereas saving takes the user id as an
            // argument.
            return userParameterService.Load(ctx, strObjectID.ToUpperInvariant(), ctx.UserId, InitDataImportParaKey);
        }
    
        /// <summary>
        /// 保存初始化数据映射配置信息
        /// </summary>
        /// <param name="formId">业务对象Id</param>
        /// <param name="userId">用户Id</param>
        /// <param name="mappingInfo">映射配置json字符串</param>
        /// <returns></returns>
        public bool SaveInitDataFieldMapConfig(Context ctx, string formId, long userId, string mappingInfo)
        {
            // A blank form id returns false and nothing is saved.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(formId))
            {
                return false;
            }

            UserParameterService userParameterService = new UserParameterService();
            // Returns the service's own success flag.
            bool result = userParameterService.Save(ctx, formId.ToUpperInvariant(), userId, mappingInfo,InitDataImportParaKey, true);
            return result;
        }

    }
}
