/*
 * Builds, from a form's metadata, a table of which other business objects the form's fields
 * reference, and stores it in T_META_OBJECTTYPEREF. Generate collects three kinds of field into
 * one ObjectTypeRefTable keyed by the form id: base data lookups, flex item group fields and item
 * class fields. A detail the table already contains is skipped. ExecuteUpdate later receives that
 * table and replaces the form's existing rows in one batch, deleting first and then inserting one
 * row per detail. It then clears the cached base-data reference entries of each referenced object.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Util;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.PreInsertData
{
    /// <summary>
    /// 要设置界面DFD引用关系表的预加载数据服务
    /// </summary>
    public class ObjectTypeRefTablePIDService : AbstractInsertDataService
    {
        /// <summary>
        /// 生成业务对象(IDataEntityObject)的预加载数据对象(IPreInsert)
        /// </summary>
        public override IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId)
        {
            // When IsGenerateMultiLanguageObject reports true for the locale, nothing is built and
            // null is returned instead of an empty sequence.
            if (IsGenerateMultiLanguageObject(iLocaleId))
            {
                //暂不支持生成多语言
                return null;
            }
            ObjectTypeRefTable objectTypeRefTable = new ObjectTypeRefTable();
            // One variable is shared by all three loops, and each iteration assigns a fresh
            // instance to it before the duplicate check.
            ObjectTypeRefDetail objectTypeRefDetail = null;

            // The form id is the owner key, and ExecuteUpdate deletes and reinserts rows by this
            // value.
            objectTypeRefTable.ObjectTypeId = metaData.BusinessInfo.GetForm().Id;

            // 构建基础资料字段的引用关系表
            List<BaseDataField> listBaseFields = (from p in metaData.BusinessInfo.Elements where p is BaseDataField && !(p is ItemClassField) && ((BaseDataField)p).LookUpObject != null && !((BaseDataField)p).LookUpObject.FormId.IsNullOrEmpty() select (BaseDataField)p).ToList();
            // Item class fields are kept out of this loop even though they are base data fields,
            // because the third loop collects them through their control field. Lookups without a
            // form id are dropped by the query as well.
            foreach (BaseDataField baseField in listBaseFields)
            {
                objectTypeRefDetail = new ObjectTypeRefDetail
                {
                    RefObjectTypeId = baseField.LookUpObject.FormId,
                    FieldName = baseField.FieldName,
                    TableName = baseField.TableName
                };

                // A detail the table already reports as contained is skipped, so repeated
                // references add at most one entry.
                if (!objectTypeRefTable.ContainRefDetail(objectTypeRefDetail))
                {
                    objectTypeRefTable.items.Add(objectTypeRefDetail);
                }
            }

            // 构建核算项目字段的引用关系表
            List<RelatedFlexGroupField> listFlexItemFields = (from p in metaData.BusinessInfo.Elements where p is RelatedFlexGroupField && !((RelatedFlexGroupField)p).RelatedBDFlexItemLinkField.IsNullOrEmpty() select (RelatedFlexGroupField)p).ToList();
            foreach (RelatedFlexGroupField flexField in listFlexItemFields)
            {
                // For flex group fields, the referenced object id is the
                // RelatedBDFlexItemLinkField value itself, not the form id of a lookup object.
                objectTypeRefDetail = new ObjectTypeRefDetail
                {
                    RefObjectTypeId = flexField.RelatedBDFlexItemLinkField,
                    FieldName = flexField.FieldName,
                    TableName = flexField.TableName
                };

                if (!objectTypeRefTable.ContainRefDetail(objectTypeRefDetail))
                {
                    objectTypeRefTable.items.Add(objectTypeRefDetail);
                }
            }

            // Only item class fields that name a control field are taken, and their referenced
            // objects come from that control field's RefBaseDataList.
            List<ItemClassField> listItemClassFields = (from p in metaData.BusinessInfo.Elements where p is ItemClassField && !((ItemClassField)p).ControlFieldKey.IsNullOrEmptyOrWhiteSpace() select (ItemClassField)p).ToList();
            foreach (ItemClassField itemClassField in listItemClassFields)
            {
                // The control field must be an ItemClassTypeField with a non-empty list, or the
                // field adds nothing. One field can yield several details, one per non-blank form
                // id, all sharing its FieldName and TableName. For example, a list of three forms,
                // one of them with a blank FormId, gives two details.
                var itemClassTypeField = itemClassField.ControlField as ItemClassTypeField;
                if (itemClassTypeField != null && itemClassTypeField.RefBaseDataList != null && itemClassTypeField.RefBaseDataList.Count > 0)
                {
                    foreach (var item in itemClassTypeField.RefBaseDataList)
                    {
                        string formId = item.FormId;
                        if (!formId.IsNullOrEmptyOrWhiteSpace())
                        {
                            objectTypeRefDetail = new ObjectTypeRefDetail
                            {
                                RefObjectTypeId = formId,
                                FieldName = itemClassField.FieldName,
                                TableName = itemClassField.TableName
                            };
                            if (!objectTypeRefTable.ContainRefDetail(objectTypeRefDetail))
                            {
                                objectTypeRefTable.items.Add(objectTypeRefDetail);
                            }
                        }
                    }
                }
            }

            // The single table is wrapped into the sequence form that the base service returns.
            return CreateListPreDataStruct(objectTypeRefTable);
        }

        public override List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData)
        {
            List<ExecuteResult> results = new List<ExecuteResult>();

            ObjectTypeRefTable objectRefTable = data as ObjectTypeRefTable;
            List<SqlObject> lstSqlObjects = new List<SqlObject>();

            //删除目标单据现有的引用关系
            string objecttyperefSql = "DELETE FROM T_META_OBJECTTYPEREF WHERE FOBJECTTYPEID=@FObjectTypeId";
            // The delete goes first in the batch, so the form's reference rows are replaced as a
            // whole rather than merged. A reference removed from the metadata therefore disappears
            // from the table.
            SqlObject sqlObj = new SqlObject(objecttyperefSql, new SqlParam("@FObjectTypeId", KDDbType.AnsiString, objectRefTable.ObjectTypeId));
            lstSqlObjects.Add(sqlObj);

            //写入引用关系
            foreach (var item in objectRefTable.items)
            {
                // Details that fail BuildObjectTypeRefTable's checks add no statement, so the
                // batch may hold only the delete.
                BuildObjectTypeRefTable(item, objectRefTable.ObjectTypeId, lstSqlObjects);
            }

            DBUtils.ExecuteBatch(ctx, lstSqlObjects);

            //清空缓存--清除设置时引用的对象的分录的缓存信息
            MetaDataService service = new MetaDataService();
            string strVersion = "";
            foreach (var item in objectRefTable.items)
            {
                // The cache key includes the referenced form's current metadata version, so the
                // version is fetched for each item to rebuild the exact key in BaseDataService's
                // cache region. For example, version v of form F gives the key
                // CacheBaseDataRefItem_v_F.
                strVersion = service.GetFormMetaDataVerion(ctx, item.RefObjectTypeId);
                CacheUtil.ClearCache(ctx.DBId, typeof(BaseDataService).FullName, string.Format("CacheBaseDataRefItem_{0}_{1}", strVersion, item.RefObjectTypeId));
            }

            return results;
        }

        /// <summary>
        /// 构造写入界面DFD依赖关系
        /// </summary>
        /// <param name="detail">界面DFD依赖关系单个数据</param>
        /// <param name="formid">当前表单标识</param>
        private void BuildObjectTypeRefTable(ObjectTypeRefDetail detail, string formid, List<SqlObject> lstSqlObjects)
        {
            // A row is written only when the detail exists and the form id, referenced object id
            // and table name are all present. Otherwise the method returns without adding anything
            // to the batch.
            if (detail == null)
            {
                return;
            }
            if (formid.IsNullOrEmpty() || detail.RefObjectTypeId.IsNullOrEmpty())
            {
                return;
            }
            if (detail.TableName.IsEmpty())
            {
                return;
            }

            List<SqlParam> lstSqlParams = new List<SqlParam>();
            lstSqlParams.Add(new SqlParam("@FObjectTypeId", KDDbType.AnsiString, formid));
            lstSqlParams.Add(new SqlParam("@FRefObjectTypeId", KDDbType.AnsiString, detail.RefObjectTypeId));
            lstSqlParams.Add(new SqlParam("@FTableName", KDDbType.AnsiString, detail.TableName.IsEmpty() ? " " : detail.TableName));
            // An empty field name is stored as a single space rather than an empty string.
            lstSqlParams.Add(new SqlParam("@FFieldName", KDDbType.AnsiString, detail.FieldName.IsEmpty() ? " " : detail.FieldName));

            // The insert names no columns, so the parameters must follow the table's column order:
            // object id, referenced object id, table name, field name.
            lstSqlObjects.Add(new SqlObject("INSERT INTO T_META_OBJECTTYPEREF VALUES(@FObjectTypeId,@FRefObjectTypeId,@FTableName,@FFieldName)", lstSqlParams));
        }
    }
}
