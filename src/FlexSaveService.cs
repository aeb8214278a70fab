/*
 * Resolves the flex data values held on document rows to database ids. For each chosen field on
 * each row it builds a key from the dimension values and looks up an existing record with a
 * parameterized query over the enabled dimensions. A match has its id written back to the row; an
 * unmatched value has a copy queued for insertion. The public entry points pick the fields,
 * BatchSaveFlexObject walks every row inside a new transaction scope, and
 * GetFlexObjectsOfDataEntities does the per-row work. SaveFlexObjects then assigns keys, saves the
 * new records grouped by type and writes each new id onto the rows that queued it. Caches created
 * per batch are shared across all rows, so repeated values are looked up once.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Transactions;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 分录中辅助资料处理的类
    /// </summary>
    public class FlexSaveService
    {
        /// <summary>
        /// Supplies the database type, sequence numbers and query execution for every lookup and
        /// save.
        /// </summary>
        private Context _ctx;

        /// <summary>
        /// 操作编码，为"TempSave"（暂存）时不校验辅助资料字段的必录
        /// </summary>
        private string _oper;

        /// <summary>
        /// The operation code is compared case-sensitively with "TempSave" in FlexFieldValidate, so
        /// any other value enforces required fields.
        /// </summary>
        public FlexSaveService(Context ctx, string oper)
        {
            this._ctx = ctx;
            this._oper = oper;
        }

        /// <summary>
        /// 保存以固定列方式显示的辅助资料
        /// </summary>
        /// <param name="info"></param>
        /// <param name="dataEntities"></param>
        public void SaveFlexFixedColumn(BusinessInfo info, DynamicObject[] dataEntities)
        {
            // Only entries with at least one qualifying field are added, so a document without any
            // leaves this empty and BatchSaveFlexObject returns before opening a transaction.
            Dictionary<Entity, List<Field>> dictFlexEntitys = new Dictionary<Entity, List<Field>>();
            List<Field> lstFlexEntitys;

            foreach (Entity entry in info.Entrys)
            {
                // Passing true keeps only fields displayed as a drop-down menu.
                lstFlexEntitys = GetFlexEntitys(entry, true);
                if (lstFlexEntitys.Count > 0)
                {
                    // 描述了实体 与 辅助资料字段的关系
                    dictFlexEntitys.Add(entry, lstFlexEntitys);
                }
            }

            BatchSaveFlexObject(info, dictFlexEntitys, dataEntities);
        }

        /// <summary>
        /// 批量保存实体中的辅助资料
        /// </summary>
        /// <param name="info"></param>
        /// <param name="entity"></param>
        /// <param name="dataEntities"></param>
        public void BatchSaveEntityFlexObject(BusinessInfo info, Entity entity, DynamicObject[] dataEntities)
        {
            // Uses the default isFixColSave of false, so fields of every display format qualify. A
            // non-entry entity yields an empty list and nothing is saved.
            List<Field> list = GetFlexEntitys(entity);
            if (list.Count > 0)
            {
                // key是单据体信息；value是单据体中辅助资料字段
                Dictionary<Entity, List<Field>> dictFlexEntitys = new Dictionary<Entity, List<Field>>();
                dictFlexEntitys.Add(entity, list);

                BatchSaveFlexObject(info, dictFlexEntitys, dataEntities);
            }
        }

        /// <summary>
        /// 获取单据体中的辅助资料字段
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="isFixColSave">是否固定列保存辅助资料</param>
        /// <returns></returns>
        private List<Field> GetFlexEntitys(Entity entity, bool isFixColSave = false)
        {
            List<Field> list = new List<Field>();

            // 只处理单据体的辅助资料
            if (!(entity is EntryEntity))
            {
                // Header entities and any other non-entry entity contribute no fields.
                return list;
            }

            // 遍历所有字段
            foreach (Field field in entity.Fields)
            {
                // 是辅助资料类型，并且指定了辅助资料类型
                if (field is RelatedFlexGroupField && ((RelatedFlexGroupField)field).BDFlexType != null)
                {
                    // In fixed-column mode a field with any display format other than DropDownMenu
                    // is skipped, even though it has a flex type.
                    if (isFixColSave && ((RelatedFlexGroupField)field).FlexDisplayFormat != Kingdee.BOS.Core.Metadata.FlexType.Format.DropDownMenu)
                    {
                        continue;
                    }
                    RelatedFlexGroupField curField = (RelatedFlexGroupField)field;

                    // A new service and a fresh enabled-dimension query are made for each
                    // qualifying field. The field is kept only when that query returns at least
                    // one enabled dimension, so a null or empty result drops it.
                    FlexService flexService = new FlexService();

                    //获取启用的维度信息
                    List<DynamicObject> objList = flexService.GetInUseFlexItemInfo(this._ctx, curField.BDFlexType.FormId);
                    if (objList != null && objList.Count > 0)
                    {
                        list.Add(field);
                    }
                }
            }
            // Fields keep their order in entity.Fields.
            return list;
        }

        /// <summary>
        /// 批量保存单据头或者单据体中的辅助资料
        /// </summary>
        /// <param name="info"></param>
        /// <param name="dictFlexEntitys"></param>
        /// <param name="dataEntities"></param>
        private void BatchSaveFlexObject(BusinessInfo info, Dictionary<Entity, List<Field>> dictFlexEntitys, DynamicObject[] dataEntities)
        {
            // An empty map means there is nothing to resolve, and no transaction scope is opened.
            if (dictFlexEntitys.Count == 0) return;

            // 启用的维度信息缓存
            Dictionary<string, List<DynamicObject>> cacheInUseFlexItemInfo = new Dictionary<string, List<DynamicObject>>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, FlexDataObject> dictFlexDatas;
            Dictionary<string, long> cacheIds;
            // On Oracle, DM and KDM the key dictionaries compare case-sensitively. On other
            // databases they ignore case, so keys differing only in letter case share one pending
            // record and one cached id.
            if (this._ctx.DatabaseType == DatabaseType.Oracle || this._ctx.DatabaseType == DatabaseType.DM || this._ctx.DatabaseType == DatabaseType.KDM)
            {
                dictFlexDatas = new Dictionary<string, FlexDataObject>();
                cacheIds = new Dictionary<string, long>();
            }
            else
            {
                dictFlexDatas = new Dictionary<string, FlexDataObject>(StringComparer.OrdinalIgnoreCase);
                cacheIds = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            }

            // Lookups, inserts and write-back all run inside this new scope. Complete is reached
            // only after SaveFlexObjects returns, so an exception from any row leaves the scope
            // uncompleted.
            using (var tran = new KDTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // dictFlexDatas spans every document in the batch, so equal new values on
                // different documents become a single inserted record.
                foreach (DynamicObject dataEntity in dataEntities)
                {
                    foreach (var item in dictFlexEntitys)
                    {
                        Entity entity = item.Key;
                        List<Field> fields = item.Value;
                        DynamicObjectCollection rowColls = null;

                        // 如果是子单据体的辅助资料
                        if (entity is SubEntryEntity)
                        {
                            // Sub-entry rows are reached through the parent entry collection of
                            // the document and then through each parent row's own sub-entry
                            // collection.
                            DynamicObjectCollection mainEntryColls = (DynamicObjectCollection)dataEntity[((SubEntryEntity)entity).ParentEntity.EntryName];
                            foreach (DynamicObject mainEntryColl in mainEntryColls)
                            {
                                rowColls = (DynamicObjectCollection)mainEntryColl[entity.EntryName];
                                foreach (DynamicObject row in rowColls)
                                {
                                    GetFlexObjectsOfDataEntities(info, dictFlexDatas, fields, row, cacheInUseFlexItemInfo, cacheIds);
                                }
                            }
                        }
                        else
                        {
                            if (entity is EntryEntity)
                            {
                                rowColls = (DynamicObjectCollection)dataEntity[entity.EntryName];
                            }
                            // 如果是单据头的辅助资料
                            else if (entity is HeadEntity)
                            {
                                // The document itself is wrapped as a one-item collection so the
                                // header can go through the same row loop as entries.
                                rowColls = new DynamicObjectCollection(entity.DynamicObjectType);
                                rowColls.Add(dataEntity);
                            }
                            else
                            {
                                // Entities that are neither entries nor headers are skipped.
                                continue;
                            }

                            // 遍历行，收集每行的辅助资料
                            foreach (DynamicObject row in rowColls)
                            {
                                GetFlexObjectsOfDataEntities(info, dictFlexDatas, fields, row, cacheInUseFlexItemInfo, cacheIds);
                            }
                        }
                    }
                }
                // 保存辅助资料
                SaveFlexObjects(dictFlexDatas);

                // Marks the scope as successful only after every row has been processed and every
                // new record saved.
                tran.Complete();
            }
        }

        /// <summary>
        /// 收集一行数据中的辅助资料：已存在的直接回写Id，不存在的放入待保存集合
        /// </summary>
        /// <param name="info"></param>
        /// <param name="dictFlexDatas">待保存的辅助资料，key是维度值拼接的字符串</param>
        /// <param name="list">辅助资料字段</param>
        /// <param name="rowObj">行数据</param>
        /// <param name="cacheInUseFlexItemInfo">启用的维度信息缓存，key是辅助资料的FormId</param>
        /// <param name="cacheIds">已查询到的辅助资料Id缓存</param>
        private void GetFlexObjectsOfDataEntities(BusinessInfo info, Dictionary<string, FlexDataObject> dictFlexDatas, List<Field> list, DynamicObject rowObj, Dictionary<string, List<DynamicObject>> cacheInUseFlexItemInfo, Dictionary<string, long> cacheIds)
        {
            DynamicObject flexObj;

            DynamicObjectType dynamicObjectType;
            StringBuilder sb;
            string key;
            long id;
            FlexDataObject flexDataObj;
            DynamicObjectType flexDynamicObjectType;

            DynamicObject objFlexData;

            List<string> properyNames;
            DynamicObjectCollection flexRowColls;
            // Each field in the list is a RelatedFlexGroupField, because GetFlexEntitys adds no
            // other kind. The required check runs before the relevance check, so a missing
            // required value throws even on a row PropertyEnabled would skip.
            foreach (RelatedFlexGroupField field in list)
            {
                //拿到行对象的辅助资料对象
                flexObj = (DynamicObject)rowObj[field.PropertyName];

                //校验必录项
                if (FlexFieldValidate(field, flexObj) == false)
                    continue;

                //判断是否需要处理该辅助资料
                if (PropertyEnabled(info, rowObj, field) == false)
                    continue;

                // flexObj is non-null here because FlexFieldValidate returns true only for a
                // present object.
                dynamicObjectType = flexObj.DynamicObjectType;

                // The key starts with the flex FormId so equal values under different flex types
                // never share an entry. For example, a flex object whose value properties are 1001
                // and a blank text, under form "BD_FLEXSITEMDETAILV", gives
                // "BD_FLEXSITEMDETAILV||1001|| ".
                sb = new StringBuilder(field.BDFlexType.FormId);
                // 维度值都为空则Id置0
                if (this.FlexValToString(sb, flexObj))
                {
                    // When every dimension is blank, both the row's reference id and the flex
                    // object's Id become 0, and there is no lookup or insert.
                    rowObj[field.RefIDDynamicProperty] = 0;
                    flexObj["Id"] = 0;
                    continue;
                }
                // This key identifies the pending insert, whereas GetFlexDataId caches by filter
                // text and parameter values instead.
                key = sb.ToString();

                // 从数据库中获取已有的辅助资料的Id
                id = this.GetFlexDataId(this._ctx, flexObj, field.BDFlexType.FormId, cacheInUseFlexItemInfo, cacheIds);
                // A result of 0 means enabled dimensions exist but no record matched, so the value
                // is queued. A result of -1 means nothing to resolve, and the row is left as it
                // is.
                if (id == 0)
                {
                    // Rows with the same key reuse one pending record, so they all receive the
                    // same new id after saving.
                    if (dictFlexDatas.TryGetValue(key, out flexDataObj) == false)
                    {
                        // The first row that meets a new key creates the pending record that later
                        // rows attach to.
                        flexDataObj = new FlexDataObject();
                        flexDataObj.Key = key;
                        // 复制一个不带Id的辅助资料对象
                        flexDynamicObjectType = dynamicObjectType;
                        // The copy takes every property except Id, so it goes to SaveFlexObjects
                        // without an Id for AutoSetPrimaryKey to set.
                        objFlexData = flexDynamicObjectType.CreateInstance() as DynamicObject;
                        foreach (DynamicProperty property in flexDynamicObjectType.Properties)
                        {
                            if (property.Name != "Id")
                            {
                                objFlexData[property] = flexObj[property];
                            }
                        }
                        // The row's own flex object keeps its Id until write-back sets it from
                        // this copy.
                        flexDataObj.FlexData = objFlexData;

                        // Later rows find this entry by key rather than creating another record.
                        dictFlexDatas.Add(key, flexDataObj);
                    }

                    // 记录需要回写的单据体及字段属性名
                    if (flexDataObj.EntryFieldpropertyNames.TryGetValue(field.EntityKey, out properyNames) == false)
                    {
                        // Property names are grouped by the field's EntityKey. Write-back sets
                        // every name listed for an entity on every row stored for that entity.
                        properyNames = new List<string>();
                        flexDataObj.EntryFieldpropertyNames.Add(field.EntityKey, properyNames);
                    }
                    // A name is appended each time a row uses it, so the list can hold repeats.
                    properyNames.Add(field.PropertyName);

                    // 记录需要回写的行
                    if (flexDataObj.EntryRowColls.TryGetValue(field.EntityKey, out flexRowColls) == false)
                    {
                        // Rows are grouped by the same EntityKey used for the property names,
                        // which lets write-back pair them.
                        flexRowColls = new DynamicObjectCollection(dynamicObjectType);
                        flexDataObj.EntryRowColls.Add(field.EntityKey, flexRowColls);
                    }
                    // The row is kept by reference, so setting ids on it later changes the
                    // document being saved.
                    flexRowColls.Add(rowObj);
                }
                else if (id != -1)
                {
                    // 已存在的辅助资料，回写Id
                    flexObj["Id"] = id;
                    // The row's reference id is read back from the flex object, so both hold the
                    // same found id.
                    rowObj[field.RefIDDynamicProperty] = flexObj["Id"];
                }
            }
        }

        /// <summary>
        /// 保存辅助资料，同时回写业务数据中的辅助资料的主键
        /// </summary>
        /// <param name="dictFlexDatas"></param>
        private void SaveFlexObjects(Dictionary<string, FlexDataObject> dictFlexDatas)
        {
            // Nothing is saved when no unmatched values were queued.
            if (ListUtils.IsEmpty<KeyValuePair<string, FlexDataObject>>(dictFlexDatas))
            {
                return;
            }
            // New records are grouped by object type so each type gets one key assignment and one
            // save call.
            Dictionary<DynamicObjectType, List<DynamicObject>> dictDataEntities = new Dictionary<DynamicObjectType, List<DynamicObject>>();
            DynamicObject flexData;
            List<DynamicObject> datas;

            foreach (FlexDataObject flexDataObj in dictFlexDatas.Values)
            {
                flexData = flexDataObj.FlexData;
                // Records without a type are left out of the save, and their rows still receive
                // whatever Id the record holds at write-back.
                if (flexData.DynamicObjectType == null)
                {
                    continue;
                }

                // 按类型分组
                if (dictDataEntities.TryGetValue(flexData.DynamicObjectType, out datas) == false)
                {
                    // Creates the group the first time a type appears.
                    datas = new List<DynamicObject>();
                    dictDataEntities[flexData.DynamicObjectType] = datas;
                }
                datas.Add(flexData);
            }

            // The sequence reader supplies the primary keys that write-back later reads from
            // FlexData["Id"].
            SequenceReader sequenceReader = new SequenceReader(this._ctx);
            BusinessDataService businessDataService = new BusinessDataService();
            try
            {
                foreach (var item in dictDataEntities)
                {
                    // Keys must be assigned before Save, because the ids are written onto the rows
                    // only after all saves finish.
                    sequenceReader.AutoSetPrimaryKey(item.Value.ToArray(), item.Key);
                    // Each call saves one type's whole array, not one record at a time.
                    businessDataService.Save(this._ctx, item.Value.ToArray(), null);
                }
            }
            catch (Kingdee.BOS.KDExceptionDatabase ex)
            {
                // The inner exception is rethrown in place of the platform's database wrapper.
                var dbEx = (DbException)ex.InnerException;
                throw dbEx;
            }

            // 辅助资料的ID回写
            foreach (FlexDataObject flexDataObj in dictFlexDatas.Values)
            {
                // Runs only after every group saved without an exception, so each FlexData now
                // carries its assigned Id.
                foreach (KeyValuePair<string, List<string>> pairs in flexDataObj.EntryFieldpropertyNames)
                {
                    //获取单据体的行数据集合
                    DynamicObjectCollection entryRows = flexDataObj.EntryRowColls[pairs.Key];
                    // EntryRowColls and EntryFieldpropertyNames are filled together in
                    // GetFlexObjectsOfDataEntities, so every entity key found here also has a row
                    // collection.
                    foreach (DynamicObject row in entryRows)
                    {
                        foreach (string propertyName in pairs.Value)
                        {
                            // 拼接辅助资料ID属性
                            string idPropery = (propertyName + "_Id");
                            // The reference id is addressed here by the name propertyName plus
                            // "_Id", while the lookup path writes it through
                            // field.RefIDDynamicProperty. The nested flex object's Id is set to
                            // the same value.
                            row[idPropery] = flexDataObj.FlexData["Id"];
                            ((DynamicObject)row[propertyName])["Id"] = flexDataObj.FlexData["Id"];
                        }
                    }
                }
            }
        }

        #region 判断是否需要处理辅助资料
        /// <summary>
        /// 辅助属性：只有关联的物料启用了辅助属性时才需要处理
        /// </summary>
        /// <param name="info"></param>
        /// <param name="rowObj"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private bool PropertyEnabled(BusinessInfo info, DynamicObject rowObj, RelatedFlexGroupField field)
        {
            // Every flex type except BD_FLEXSITEMDETAILV is always processed.
            bool enabled = true;

            if (field.BDFlexType.FormId == "BD_FLEXSITEMDETAILV")
            {
                // For this form the default flips to skipped, and the row is processed only when
                // the related material proves otherwise.
                enabled = false;

                string relatedBaseDataFlexGroupField = field.RelatedBaseDataFlexGroupField;
                // The related field key is looked up across the whole business info, so it may
                // belong to a different entity than the row.
                BaseDataField baseDataField = (BaseDataField)info.GetField(relatedBaseDataFlexGroupField);

                //当前行没有该字段时从父对象取值
                DynamicObject material;
                // When the row type lacks the material property but has a parent, the material is
                // read from the parent. For example, a sub-entry row can take the material held on
                // its entry row.
                if (!rowObj.DynamicObjectType.Properties.Contains(baseDataField.PropertyName) && rowObj.Parent != null)
                {
                    material = baseDataField.DynamicProperty.GetValue((DynamicObject)rowObj.Parent) as DynamicObject;
                }
                else
                {
                    // Also reached when the row has no parent, so the property is then read from
                    // the row itself.
                    material = baseDataField.DynamicProperty.GetValue(rowObj) as DynamicObject;
                }

                DynamicProperty materialAuxPtyProperty;
                // A null material, or one without a MaterialAuxPty property, leaves enabled false,
                // so the row's flex value is neither looked up nor saved.
                if (material != null && material.DynamicObjectType.Properties.TryGetValue("MaterialAuxPty", out materialAuxPtyProperty))
                {
                    DynamicObjectCollection objColletion = (DynamicObjectCollection)material["MaterialAuxPty"];
                    // An empty MaterialAuxPty collection also counts as disabled.
                    if (objColletion.Count > 0)
                    {
                        enabled = true;
                    }
                }
            }
            // Returns true for non-BD_FLEXSITEMDETAILV forms, and otherwise only when the material
            // has at least one auxiliary property entry.
            return enabled;
        }
        #endregion

        #region 辅助资料的必录项校验
        /// <summary>
        /// 校验必录项，暂存操作不进行校验
        /// </summary>
        /// <param name="field">字段</param>
        /// <param name="flexObj">辅助资料数据</param>
        /// <returns>辅助资料有值时返回true</returns>
        private bool FlexFieldValidate(RelatedFlexGroupField field, DynamicObject flexObj)
        {
            // A temporary save never throws and only skips rows where the flex object is missing.
            if ("TempSave".Equals(this._oper))
            {
                return flexObj != null;
            }
            // A missing object on an optional field returns false, so the field is skipped for
            // this row without touching its ids.
            if (flexObj == null)
            {
                if (field.IsMustInput())
                {
                    // The message is built from the field's name and key, and throwing aborts the
                    // whole batch.
                    throw new KDException("FlexSaveSevice", string.Format(ResManager.LoadKDString("{0}[{1}]值不能为空", "002002030039592", SubSystemType.BOS, new object[0]), field.Name, field.Key));
                }
                return false;
            }
            // Reached only with a non-null flex object, so the caller can read it safely.
            return true;
        }
        #endregion

        #region 将辅助资料的维度值拼接成字符串
        /// <summary>
        /// 将辅助资料的各维度值以"||"拼接，并判断是否全部为空
        /// </summary>
        /// <param name="sb">字符串拼接器</param>
        /// <param name="obj">辅助资料数据</param>
        /// <returns>维度值是否都为空</returns>
        private bool FlexValToString(StringBuilder sb, DynamicObject obj)
        {
            // Stays true until a dimension yields a value that is not just whitespace.
            bool isEmpty = true;
            string val;
            foreach (DynamicProperty dynamicProperty in obj.DynamicObjectType.Properties)
            {
                // Id and every property ending in "_Id" are left out, so the key is built only
                // from value properties, in declaration order.
                if (dynamicProperty.Name != "Id" && !dynamicProperty.Name.EndsWith("_Id"))
                {
                    //基础资料类型取主键值
                    if (dynamicProperty.GetValue(obj) is DynamicObject)
                    {
                        // A referenced object contributes its primary key, and a null key
                        // contributes an empty string.
                        object pkValue = Kingdee.BOS.Orm.OrmUtils.GetPrimaryKeyValue((DynamicObject)dynamicProperty.GetValue(obj), true);
                        val = pkValue == null ? "" : Convert.ToString(pkValue);
                    }
                    else
                    {
                        // Null or blank scalars become a single space, which keeps the separators
                        // even while the dimension still counts as empty.
                        val = ObjectUtils.IsNullOrEmptyOrWhiteSpace(obj[dynamicProperty.Name]) ? " " : Convert.ToString(obj[dynamicProperty.Name]);
                    }
                    // " " and "" both count as empty, so a row of blank texts and unset references
                    // returns true. For example, "||1001|| " returns false because of 1001.
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        isEmpty = false;
                    }
                    // 以||拼接的辅助资料的字符串
                    sb.Append("||").Append(val);
                }
            }
            // Returns true when all value properties are blank. The caller then zeroes the ids
            // instead of looking them up.
            return isEmpty;
        }
        #endregion

        #region 获取辅助资料的ID
        /// <summary>
        /// 获取辅助资料ID
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="obj">辅助资料数据</param>
        /// <param name="flexDataFormId">辅助资料的FormId，如BD_FLEXSITEMDETAILV</param>
        /// <param name="cacheInUseFlexItemInfo">启用的维度信息缓存</param>
        /// <param name="cacheIds">已查询到的辅助资料Id缓存</param>
        /// <returns>找到时返回Id，未找到返回0，无需处理返回-1</returns>
        private long GetFlexDataId(Context ctx, DynamicObject obj, string flexDataFormId, Dictionary<string, List<DynamicObject>> cacheInUseFlexItemInfo, Dictionary<string, long> cacheIds)
        {
            // -1 is the result for "nothing to resolve": no enabled dimensions, a null object or
            // an empty filter.
            long result = -1;
            List<DynamicObject> objList = null;
            // Enabled dimensions are cached per FormId, ignoring case, for the whole batch.
            if (cacheInUseFlexItemInfo.ContainsKey(flexDataFormId))
            {
                objList = cacheInUseFlexItemInfo[flexDataFormId];
            }
            else
            {
                // The result is cached even when null or empty, so a form without enabled
                // dimensions is queried once per batch.
                objList = new FlexService().GetInUseFlexItemInfo(ctx, flexDataFormId);
                cacheInUseFlexItemInfo[flexDataFormId] = objList;
            }

            // With no enabled dimensions or no object the row is left untouched.
            if (ListUtils.IsEmpty(objList) || obj == null)
            {
                return result;
            }

            List<SqlParam> sqlParams = new List<SqlParam>();
            // sqlParams is filled in step with the filter text, so their order matches the
            // parameter names in the filter.
            string flexDataFilter = GetFlexDataFilter(obj, objList, ref sqlParams);

            // A filter with no clauses, for example when every FFlexNumber is one character, means
            // no lookup.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(flexDataFilter))
            {
                return result;
            }

            // 缓存的key：FormId + 过滤条件 + 参数值
            string pkValue = string.Join(",", sqlParams.Select(p => p.Value));
            // The cache key joins the uppercased FormId, the filter text and the comma-joined
            // parameter values. For example, "BD_FLEXSITEMDETAILV-|- and FF01 = @FF01_1 -|-1001".
            // Two rows with equal values and the same blanks produce the same key.
            string flexwithNoPkValue = flexDataFormId.ToUpperInvariant() + "-|-" + flexDataFilter + "-|-" + pkValue;
            // A hit skips the database query entirely.
            if (cacheIds.ContainsKey(flexwithNoPkValue))
            {
                result = cacheIds[flexwithNoPkValue];
            }
            else
            {
                // Runs the query built by GetFlexDataFilter and GetFlexDataByFilter for this form.
                result = GetFlexDataByFilter(ctx, flexDataFormId, flexDataFilter, sqlParams);
                // Only found ids are cached, so a missing value is queried again for each row.
                // Duplicate inserts are avoided by dictFlexDatas, not by this cache.
                if (result > 0)
                {
                    cacheIds[flexwithNoPkValue] = result;
                }
            }
            // Returns a cached or queried id; GetFlexObjectsOfDataEntities queues the value when
            // the result is 0.
            return result;
        }

        /// <summary>
        /// 根据启用的维度构造辅助资料的查询条件及参数
        /// </summary>
        /// <param name="obj">辅助资料数据</param>
        /// <param name="objList">启用的维度信息</param> 
        /// <param name="sqlParams">Sql查询参数</param> 
        /// <returns>如：" and F01 = @F01_1  and F02 = @F02_2  and F03 is null "</returns>
        private string GetFlexDataFilter(DynamicObject obj, List<DynamicObject> objList, ref List<SqlParam> sqlParams )
        {
            // Each enabled dimension appends a line starting with " and", so the text can follow
            // "where 1=1" directly.
            StringBuilder sb_filter = new StringBuilder();

            // The dimensions are visited in the order returned by the enabled-dimension query, and
            // that order sets the parameter name suffixes.
            foreach (DynamicObject item in objList)
            {
                // The column name is FFlexNumber and the property name is that value without its
                // first character. For example, "FF01" maps to property "F01", and the parameter
                // for the first dimension is "@FF01_1".
                string field = item["FFlexNumber"].ToString().Substring(1);
                // A one-character FFlexNumber yields an empty property name, and that dimension is
                // ignored.
                if (string.IsNullOrEmpty(field))
                {
                    continue;
                }
                // Enabled dimensions must all exist on the flex object's type; a missing one
                // throws a business exception telling the user to save and reopen.
                if (!obj.DynamicObjectType.Properties.ContainsKey(field))
                {
                    string errMsg = string.Format(ResManager.LoadKDString("维度定义已经发生了变更，无法继续操作。\r\n请【保存】或【暂存】并关闭当前单据，再重新打开。\r\n属性名：{0}。", "002002030033931", SubSystemType.BOS), (field));
                    throw new KDBusinessException("101", errMsg);
                }
                string mappingProperty = "";
                string paramValue = "";
                // 拼接SQL参数名，如 "@F01_1"
                string paraName = string.Format("@{0}_{1}", item["FFlexNumber"], (objList.IndexOf(item) + 1));
                // Value types 0 and 3 compare the column with the reference id property as a
                // string. A missing or empty id becomes "0", so unset dimensions match 0.
                if (Convert.ToInt32(item["FValueType"]) == 0 || Convert.ToInt32(item["FValueType"]) == 3)
                {
                    mappingProperty = field + "_Id";
                    if (obj[mappingProperty] != null && !ObjectUtils.IsNullOrEmpty(obj[mappingProperty].ToString()))
                    {
                        paramValue = obj[mappingProperty].ToString();
                    }
                    else
                    {
                        paramValue = "0";
                    }
                    
                    sb_filter.AppendLine(" and " + item["FFlexNumber"] + " = " + paraName + " ");
                    sqlParams.Add(new SqlParam(paraName, KDDbType.String, paramValue));
                }
                else if (Convert.ToInt32(item["FValueType"]) == 1)
                {
                    // Value type 1 binds the id only when it is not blank. Otherwise the clause
                    // matches a column holding either an empty string or a single space.
                    mappingProperty = field + "_Id";
                    if (obj[mappingProperty] != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(obj[mappingProperty].ToString()))
                    {
                        sb_filter.AppendLine(" and " + item["FFlexNumber"] + " = " + paraName + " ");
                        sqlParams.Add(new SqlParam(paraName, KDDbType.String, obj[mappingProperty]));
                    }
                    else
                    {
                        sb_filter.AppendLine(" and (" + item["FFlexNumber"] + " = '' ");
                        sb_filter.AppendLine(" or " + item["FFlexNumber"] + " = ' ') ");
                    }
                }
                // 自定义数据类型
                else
                {
                    // Custom data types are read from the property itself, not from an "_Id"
                    // property.
                    mappingProperty = field;
                    var customType = item["FCustomDataType"].ToString();
                    // Types 1 and 5 are numeric, and an empty value is sent as "0", so an unset
                    // number matches stored zero.
                    if (customType == "1" || customType == "5")
                    {
                        //数值
                        if (obj[mappingProperty] != null && !ObjectUtils.IsNullOrEmpty(obj[mappingProperty].ToString()))
                        {
                            paramValue = obj[mappingProperty].ToString();
                        }
                        else
                        {
                            paramValue = "0";
                        }
                        
                        sb_filter.AppendLine(" and " + item["FFlexNumber"] +" = " + paraName +" ");
                        // Type 1 binds as Int64 and type 5 as Decimal, from the same string value.
                        KDDbType kDDbType = customType == "1" ? KDDbType.Int64 : KDDbType.Decimal;
                        sqlParams.Add(new SqlParam(paraName, kDDbType, paramValue));
                    }
                    else if (customType == "2")
                    {
                        //文本
                        if (obj[mappingProperty] != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(obj[mappingProperty].ToString()))
                        {
                            // This clause is appended without a line break, and the next clause
                            // starts with " and", so the two stay separated.
                            sb_filter.AppendFormat(" AND {0} = {1}", item["FFlexNumber"], paraName);
                            sqlParams.Add(new SqlParam(paraName, KDDbType.String, (obj[mappingProperty].ToString()))); 
                        }
                        else
                        {
                            // A blank text matches either an empty string or a single space, the
                            // same as value type 1.
                            sb_filter.AppendLine(" and (" + item["FFlexNumber"] + " = '' ");
                            sb_filter.AppendLine(" or " + item["FFlexNumber"] + " = ' ') ");
                        }
                    }
                    else if (customType == "3" || customType == "6")
                    {
                        //时间
                        if (obj[mappingProperty] == null || obj[mappingProperty].ToString() == "")
                        {
                            // An empty date becomes an IS NULL clause and adds no parameter.
                            sb_filter.AppendLine(" and " + item["FFlexNumber"] + " is null ");
                        }
                        else
                        {
                            sb_filter.AppendLine(" and " + item["FFlexNumber"] + " = " + paraName + " ");
                            // The date value is bound as DateTime directly from the property.
                            sqlParams.Add(new SqlParam(paraName, KDDbType.DateTime, obj[mappingProperty]));
                        }
                    }
                    else if (customType == "4")
                    {
                        //布尔
                        int bt;
                        // Only the text "false", in any case, maps to 0. Null, "True" or any other
                        // value maps to 1.
                        if (obj[mappingProperty] != null && Kingdee.BOS.Util.StringUtils.EqualsIgnoreCase(obj[mappingProperty].ToString(), "false"))
                        {
                            bt = 0;
                        }
                        else
                        {
                            bt = 1;
                        }
                        sb_filter.AppendLine(" and " + item["FFlexNumber"] + " = " + paraName + " ");
                        sqlParams.Add(new SqlParam(paraName, KDDbType.Int32, bt));
                    }
                    else
                    {
                        // An unrecognized custom type adds no real condition, so that dimension
                        // does not narrow the match.
                        sb_filter.AppendLine(" and 1=1 ");
                    }
                }
            }
            // Every enabled dimension appended either a clause or nothing, so an empty string
            // means no lookup is possible.
            return sb_filter.ToString();
        }

        /// <summary>
        /// 查询辅助资料的ID
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="flexDataFormId">辅助资料的业务对象</param>
        /// <param name="filter">查询条件</param>
        /// <param name="sqlParams">SQL参数</param>
        /// <returns></returns>
        private long GetFlexDataByFilter(Context ctx, string flexDataFormId, string filter, List<SqlParam> sqlParams)
        {
            StringBuilder sb_sql = new StringBuilder();
            // The table is chosen from four known FormIds, and each query starts with "where 1=1"
            // so the filter's leading " and" joins cleanly.
            if (flexDataFormId == "BD_FLEXITEMDETAILV")
            {
                sb_sql.AppendFormat("Select FID from T_BD_FLEXITEMDETAILV where 1=1 ");
            }
            else if (flexDataFormId == "BD_FLEXSITEMDETAILV")
            {
                sb_sql.AppendFormat("Select FID from T_BD_FLEXSITEMDETAILV where 1=1 ");
            }
            else if (flexDataFormId == "BD_FLEXVALUESDETAIL")
            {
                sb_sql.AppendFormat("Select FID from T_BAS_FLEXVALUESDETAIL where 1=1 ");
            }
            else if (flexDataFormId == "HR_JS_FlexGradeItemDetail")
            {
                sb_sql.AppendFormat("Select FID from T_JS_FlexGradeItemDetail where 1=1 ");
            }
            // The filter lines are appended as they were built; all values are passed as
            // parameters.
            sb_sql.AppendLine(filter);
            // Ordering by FID makes the scalar read return the smallest matching id when several
            // records have the same values.
            sb_sql.AppendFormat(" Order By FID");
            long result = Kingdee.BOS.App.Data.DBUtils.ExecuteScalar<long>(ctx, sb_sql.ToString(), 0, sqlParams.ToArray());
            return result;
        }
        #endregion
    }

    /// <summary>
    /// 用于辅助资料保存
    /// </summary>
    internal class FlexDataObject
    {
        public long Id;

        /// <summary>
        /// 辅助资料数据对象
        /// </summary>
        public DynamicObject FlexData;

        /// <summary>
        /// 维度值拼接的Key
        /// </summary>
        public string Key;

        /// <summary>
        /// 单据体标识和属性名集合
        /// </summary>
        public Dictionary<string, List<string>> EntryFieldpropertyNames = new Dictionary<string, List<string>>();
        /// <summary>
        /// 单据体标识和行数据集合
        /// </summary>
        public Dictionary<string, DynamicObjectCollection> EntryRowColls = new Dictionary<string, DynamicObjectCollection>();
    }
}
