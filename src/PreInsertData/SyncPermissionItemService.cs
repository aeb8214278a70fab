/*
 * Finds permission items that forms derived from a base form use in their operations but have not
 * registered for their permission object, and stores them in T_SEC_PERMISSIONITEMSYN. Generate
 * reads the registered object-type/permission-item pairs for normal and list forms of the same
 * model type whose inherit path contains the base form id. It then loads each such form's metadata
 * and collects operation permission items missing from that form's list, one per permission object
 * and item. A non-empty result is kept in the static PermissionObjects cache under the base form
 * id. ExecuteUpdate inserts each triple if absent, and Clear removes FPERMISSIONSTATUS '1' rows
 * from T_SEC_FUNCPERMISSIONENTRY before the base clear.
 */
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Core.Metadata.PreInsertData.Permission;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.PreInsertData
{
    /// <summary>
    /// 同步菜单授权的权限项目
    /// </summary>
    public class SyncPermissionItemService : AbstractInsertDataService
    {
        /// <summary>
        /// Shared by all instances and keyed by base form id, and nothing in this class removes
        /// entries. Only non-empty results are stored, so a form with nothing to sync is queried
        /// again on every call.
        /// </summary>
        public static Dictionary<string, PermissionItemSync> PermissionObjects = new Dictionary<string, PermissionItemSync>();

        //初始化form 元数据 form.id, FormMetadata

        private FormMetadata GetFormMetadata(Context ctx, string id)
        {
            MetadataXmlReader reader = new MetadataXmlReader(ctx);
            // Reads the form's metadata through MetadataXmlReader and returns it as FormMetadata.
            return reader.Load(id, true, true, false, 0, false) as FormMetadata;
        }

        public override IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId)
        {
            if (IsGenerateMultiLanguageObject(iLocaleId)) return null;

            PermissionItemSync syncitem = null;
            // On a cache hit the earlier package is returned without querying, so database changes
            // after the first call are not seen.
            if (PermissionObjects.TryGetValue(metaData.Id, out syncitem))
            {
                return base.CreateListPreDataStruct(syncitem);
            }

            syncitem = new PermissionItemSync();
            syncitem.BaseObjectTypeId = metaData.Id;
            //获取系统自带权限项目
            string strSql = string.Format(@"SELECT t1.FOBJECTTYPEID,t0.FPERMISSIONITEMID FROM T_SEC_PERMISSIONOBJECTENTRY t0
                INNER JOIN T_SEC_OBJECTTYPEPERMISSION t1 on t0.FITEMID=t1.FPermissionObjectId
                INNER JOIN T_META_OBJECTTYPE t2 ON t2.fid=t1.FOBJECTTYPEID AND t1.FPERMISSIONOBJECTID<>' '
                WHERE t2.fdevtype IN({0}) AND {1} and {2} ORDER BY t1.FPERMISSIONOBJECTID",
                (int)KDMetadataType.Normal + "," + (int)KDMetadataType.List,
                string.Format("t2.FInheritPath like '%,{0},%'", metaData.Id),
                string.Format("t2.FModelTypeID = {0}", ((int)metaData.ModelTypeId).ToString()));

            // The query matches forms by inherit path: for base id X the pattern '%,X,%' keeps
            // paths that hold X between commas. Rows are grouped by object type, so (A,p1),
            // (A,p2), (B,p1) becomes {A:[p1,p2], B:[p1]}.
            Dictionary<string, List<string>> permObjIDs = new Dictionary<string, List<string>>();
            List<string> temp;
            string key;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSql))
            {
                while (reader.Read())
                {
                    key = DBReaderUtils.GetValue<string>(reader, "FOBJECTTYPEID");
                    if (permObjIDs.TryGetValue(key, out temp))
                    {
                        temp.Add(DBReaderUtils.GetValue<string>(reader, "FPERMISSIONITEMID"));
                    }
                    else
                    {
                        permObjIDs[key] = new List<string>() { DBReaderUtils.GetValue<string>(reader, "FPERMISSIONITEMID") };
                    }
                }

                reader.Close();
            }



            PermissionObject permObj = null;
            string permObjPermectIdIndex;

            // Holds permission object id + item id strings already added, so a second form that
            // shares a permission object does not add the same item again.
            List<string> createdId = new List<string>();
            foreach (KeyValuePair<string, List<string>> kvp in permObjIDs)
            {
                // Metadata is loaded once per distinct object type returned by the query.
                FormMetadata meta = GetFormMetadata(ctx, kvp.Key);
                Form form = meta.BusinessInfo.GetForm();
                //不配置权限对象
                if (StringUtils.IsEmpty(form.PermissionObjectId)) continue;
                //配置操作中其他权限项目
                foreach (FormOperation operation in FormOperation.GetFormOperations(meta))
                {
                    // Operations without a permission item, or whose item is already registered
                    // for this form, need no sync.
                    if (StringUtils.IsEmpty(operation.PermissionItemId) || kvp.Value.Contains(operation.PermissionItemId)) continue;
                    permObjPermectIdIndex = form.PermissionObjectId + operation.PermissionItemId;
                    if (createdId.Contains(permObjPermectIdIndex)) continue;
                    // permObj is set by reference for this permission object id, and the item is
                    // added to it, which groups items under their permission object.
                    syncitem.TryGetPermissionObject(form.PermissionObjectId, ref permObj);
                    permObj.items.Add(new PermissionItem() { Id = operation.PermissionItemId });
                    createdId.Add(permObjPermectIdIndex);

                }

            }


            // When nothing is missing, null is returned and nothing is cached.
            if (ListUtils.IsEmpty(syncitem.PermissionObjects))
                return null;

            PermissionObjects[metaData.Id] = syncitem;
            return base.CreateListPreDataStruct(syncitem);
        }

        public override List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData)
        {
            PermissionItemSync syncitem = data as PermissionItemSync;
            // Without items or a base form id there is nothing to key the rows on, so the base
            // _results is returned unchanged.
            if (syncitem == null || syncitem.PermissionObjects.Count == 0)
                return _results;

            if (StringUtils.IsEmpty(syncitem.BaseObjectTypeId))
                return _results;

            //插入权限同步表
            List<SqlObject> sqlList = new List<SqlObject>();

            string sql;

            foreach (PermissionObject perms in syncitem.PermissionObjects)
            {
                foreach (PermissionItem perm in perms.items)
                {
                    //插入对应的权限项目
                    sql = @"IF NOT EXISTS(SELECT 1 FROM T_SEC_PERMISSIONITEMSYN WHERE FBaseObjectTypeId=@FBaseObjectTypeId AND FPermissionObjectId=@FPermissionObjectId and FPermissionItemId=@FPermissionItemId) 
              INSERT INTO T_SEC_PERMISSIONITEMSYN(FBaseObjectTypeId,FPermissionObjectId,FPermissionItemId)  VALUES (@FNewBaseObjectTypeId,@FNewPermissionObjectId,@FNewPermissionItemId) ";
                    // The first three parameters feed the existence check and the last three the
                    // insert, with the same values. An existing triple is skipped, so reruns add
                    // no duplicates.
                    sqlList.Add(new SqlObject(sql, new List<SqlParam>()
                    {
                        new SqlParam("@FBaseObjectTypeId",KDDbType.AnsiString,syncitem.BaseObjectTypeId),
                        new SqlParam("@FPermissionObjectId",KDDbType.AnsiString,perms.Id),
                        new SqlParam("@FPermissionItemId",KDDbType.AnsiString,perm.Id),
                        new SqlParam("@FNewBaseObjectTypeId",KDDbType.AnsiString,syncitem.BaseObjectTypeId),
                        new SqlParam("@FNewPermissionObjectId",KDDbType.AnsiString,perms.Id),
                        new SqlParam("@FNewPermissionItemId",KDDbType.AnsiString,perm.Id),
                    }));
                }
            }

            DBUtils.ExecuteBatch(ctx, sqlList);
            return _results;
        }

        public override List<ExecuteResult> Clear(Context ctx)
        {
            // The delete runs before the base clear, and the status filter limits it to rows with
            // FPERMISSIONSTATUS '1'.
            DBUtils.Execute(ctx, "DELETE FROM T_SEC_FUNCPERMISSIONENTRY WHERE FPERMISSIONSTATUS ='1'");
            return base.Clear(ctx);
        }
    }
}
