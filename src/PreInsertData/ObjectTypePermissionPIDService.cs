/*
 * Builds and writes the object-type permission record for a form. Generate does nothing on the
 * multi-language pass. Otherwise it clears a permission allocation cache and reuses the FID of any
 * existing t_SEC_ObjectTypePermission row for the form, or makes a new sequential GUID. It also
 * resolves the data-rule form's first entity table and packs the form's permission settings.
 * ExecuteUpdate replaces the stored row by deleting the object type's rows and inserting one fresh
 * row, except for the permission-object and permission-item forms.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.PreInsertData
{

    public class ObjectTypePermissionPIDService : AbstractInsertDataService
    {
        #region --- MetaData
        /// <summary>
        /// 元数据对象
        /// </summary>
        public FormMetadata MetaData = new FormMetadata ();

        #endregion  
        
       
        /// <summary>
        /// 生成预置数据
        /// </summary>
        /// <param name="ctx">上下文</param>
		/// <param name="metaData">元数据对象</param>
        /// <param name="iLocaleId">本地区版本代码</param>
        public override IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId)
        {
            // Returning null on the multi-language pass means the record is produced once per form
            // rather than once per locale.
            if (IsGenerateMultiLanguageObject(iLocaleId))
            {
                //不再保存该实体的多语言数据or该实体只执行一次
                return null;
            }
            // Clears the cache entry for this database under the permission allocation proxy key
            // before the permission data is rebuilt.
            CacheUtil.ClearCache(ctx.DBId,"Kingdee.BOS.App.Security.Permission.Batch.PermissionAllocateProxy");

            Form form = metaData.BusinessInfo.GetForm();
            string id = string.Empty;
            string dataRuleTableNameNew = "";
            string sql = string.Format("SELECT FID FROM {0} WHERE FOBJECTTYPEID =@FOBJECTTYPEID", "t_SEC_ObjectTypePermission");
            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FOBJECTTYPEID", System.Data.DbType.AnsiString, form.Id));
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, pars))
            {
                if (reader.Read())
                {
                    // Only the first row's FID is read; when no row exists, id stays empty and a
                    // new GUID is used below.
                    id = reader.GetString("FID");
                }
                reader.Close();
            }
            // Without a data-rule object the table name stays empty; with one, the table of that
            // form's entity at index 0 is used.
            if (!StringUtils.IsEmpty(form.DataRuleObject))
            {
                FormMetadata bill = GetFormMetadata(ctx, form.DataRuleObject);
                dataRuleTableNameNew = bill.BusinessInfo.GetEntity(0).TableName;
            }
            ObjectTypePermission preobjtypePermission = new ObjectTypePermission()
            {
                Id = !StringUtils.IsEmpty(id) ? id : SequentialGuid.NewGuid().ToString().Replace("-", ""), //这个使用GUID也是为了便于测试 更新时不会跟原数据冲突
                PermissionObjectId = string.IsNullOrEmpty(form.PermissionObjectId) ? "" : form.PermissionObjectId,
                ObjecttypeId = form.Id,
                PermissionControl = form.SupportPermissionControl,
                DataRuleFormId = form.DataRuleObject,
                DataRuleTableName = dataRuleTableNameNew,
                FieldControl = metaData.GetLayoutInfo().GetFormAppearance().FieldPermissionControl,
                Visible = form.PermissionConfig.Visible,
            };
            
            return CreateListPreDataStruct(preobjtypePermission);
        }

        private Kingdee.BOS.Core.Metadata.FormMetadata GetFormMetadata(Context ctx, string strFormId)
        {
            // Loads metadata afresh on every call, with no caching.
            MetadataXmlReader metaReader = new MetadataXmlReader(ctx);
            FormMetadata creditBusinessInfo = (FormMetadata)metaReader.Load(strFormId, true);

            return creditBusinessInfo;
        }
        /// <summary>
        /// 执行加载
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="data">要更新的基础资料数据</param>
        public override List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData)
        {
            // Data of any other type, or null, returns _results without touching the database.
            ObjectTypePermission objtypePermission = data as ObjectTypePermission;
            if (objtypePermission == null)
            {
                return _results;
            }
            if (!string.IsNullOrEmpty(MetaData.FirstNonExtendObjectID))
            {
                objtypePermission.ObjecttypeId = MetaData.FirstNonExtendObjectID;
            }
            //权限功能点  权限项目不修改对象类型权限
            if (StringUtils.EqualsIgnoreCase(objtypePermission.ObjecttypeId, FormIdConst.SEC_PermissionObject)
                || StringUtils.EqualsIgnoreCase(objtypePermission.ObjecttypeId, FormIdConst.SEC_PermissionItem))
            {
                return _results;
            }
            //先删除该对象类型已有的权限数据
            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FOBJECTTYPEID", System.Data.DbType.AnsiString, objtypePermission.ObjecttypeId));
            // Every existing row for the object type is removed, so after the insert exactly one
            // row remains for it.
            DBUtils.Execute(ctx, string.Format("DELETE FROM {0} WHERE FOBJECTTYPEID=@FOBJECTTYPEID", "t_SEC_ObjectTypePermission"), sqlParams);
            sqlParams.Clear();
            // A blank permission object id is stored as a single space.
            sqlParams.Add(new SqlParam("@FPERMISSIONOBJECTID", System.Data.DbType.AnsiString, StringUtils.IsEmpty(objtypePermission.PermissionObjectId) ? " " : objtypePermission.PermissionObjectId));
            sqlParams.Add(new SqlParam("@FOBJECTTYPEID", System.Data.DbType.AnsiString, objtypePermission.ObjecttypeId));
            // FID here is a new GUID in hyphenated string form; the Id carried in the data is not
            // written.
            sqlParams.Add(new SqlParam("@FID", System.Data.DbType.AnsiString, SequentialGuid.NewGuid().ToString()));
            sqlParams.Add(new SqlParam("@FPERMISSIONCONTROL", System.Data.DbType.AnsiString, objtypePermission.PermissionControl));
            sqlParams.Add(new SqlParam("@FDATARULEFORMID", System.Data.DbType.AnsiString, objtypePermission.DataRuleFormId));
            sqlParams.Add(new SqlParam("@FDataRuleTableName", System.Data.DbType.AnsiString, objtypePermission.DataRuleTableName));
            // Visible is passed as Int32, while the other settings go as strings.
            sqlParams.Add(new SqlParam("@FVisible", System.Data.DbType.Int32, objtypePermission.Visible));
            sqlParams.Add(new SqlParam("@FFIELDCONTROL", System.Data.DbType.AnsiString, objtypePermission.FieldControl));
            string sql = string.Format(" INSERT INTO {0}" +
                          "(FPERMISSIONOBJECTID,FOBJECTTYPEID,FID,FPERMISSIONCONTROL,FDATARULEFORMID,FDataRuleTableName,FVisible,FFIELDCONTROL)" +
                          " VALUES(@FPERMISSIONOBJECTID,@FOBJECTTYPEID,@FID,@FPERMISSIONCONTROL,@FDATARULEFORMID,@FDataRuleTableName,@FVisible,@FFIELDCONTROL)", "t_SEC_ObjectTypePermission");

            DBUtils.Execute(ctx, sql, sqlParams);
            return _results;
        }
    }
}
