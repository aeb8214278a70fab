/*
 * Prepares form metadata for a metadata service plug-in. It gathers lookup and group fields,
 * attaches lookup objects, loads shared enums for combo fields and builds enums from private combo
 * definitions. It also adds form groups and reads or writes the form's function-interface record.
 * CollectSummaryFieldKeys records an entry only when the matching lookup field already has a
 * LookUpObject, such as one assigned by SetLookUpObject. CreateFuncInterfaces reads the function
 * interfaces through a metadata cache tied to a version string, and UpdateFuncInterfaces merges
 * the form's items into the stored record and saves it.
 */
namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Kingdee.BOS;
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.Core;
    using Kingdee.BOS.Core.DynamicForm.Operation;
    using Kingdee.BOS.Core.Log;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.Metadata.ControlElement;
    using Kingdee.BOS.Core.Metadata.EntityElement;
    using Kingdee.BOS.Core.Metadata.FieldElement;
    using Kingdee.BOS.Core.Metadata.FormElement;
    using Kingdee.BOS.Core.Metadata.ServicePlugIn;
    using Kingdee.BOS.Log;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Util;

    /// <summary>
    /// PaaS平台元数据写入操作插件
    /// </summary>
    public partial class FormMetaServicePlugIn : AbstractMetadtaServicePlugIn
    {
        /// <summary>
        /// 初始化时汇总字段
        /// </summary>
        private void CollectSummaryFieldKeys(List<ILookUpField> lookUpFields, FilterSummaryAppearance filterSummaryApp)
        {
            // An appearance with a null or empty field list produces no summary entries.
            if (filterSummaryApp.FieldList != null && filterSummaryApp.FieldList.Count > 0)
            {
                // One metadata service instance serves every referenced form load in the loop.
                var metaService = new MetaDataService();
                foreach (var field in filterSummaryApp.FieldList)
                {
                    // Only base-property fields are considered. Each one names its controlling
                    // field through ControlFieldKey, which is looked up among the same
                    // appearance's fields.
                    if (field is BasePropertyField)
                    {
                        var basefield = field as BasePropertyField;
                        var controlField = filterSummaryApp.FieldList.FirstOrDefault(p => p.Key.Equals(basefield.ControlFieldKey));
                        // 基础资料字段
                        if (controlField != null)
                        {
                            // 关联的摘要字段
                            var realfield = field as BasePropertyField;
                            // 基础资料字段
                            var controlfield = controlField as ILookUpField;
                            // The controlling field must be a lookup field with a non-empty
                            // LookUpObjectID and a lookup type other than 401 or 402, the same
                            // filter AddLookUpField applies. Its ID must also match an entry in
                            // lookUpFields.
                            if (controlfield != null && !string.IsNullOrEmpty(controlfield.LookUpObjectID) && (controlfield.LookUpType != 401) && (controlfield.LookUpType != 402) && lookUpFields.Any(p => p.LookUpObjectID.Equals(controlfield.LookUpObjectID)))
                            {
                                // When several collected lookup fields share the ID, only the
                                // first one's LookUpObject is consulted.
                                var lookupobj = lookUpFields.FirstOrDefault(p => p.LookUpObjectID.Equals(controlfield.LookUpObjectID));
                                // The lookup object must already be assigned and must name a
                                // non-blank form; otherwise the field is skipped without error.
                                if (lookupobj.LookUpObject != null
                                    && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(lookupobj.LookUpObject.FormId))
                                {
                                    // The referenced form's metadata is loaded so that its group
                                    // fields become the candidates for the display field.
                                    var refFormMetaData = metaService.Load(this.Context, lookupobj.LookUpObject.FormId, true) as FormMetadata;
                                    var refFieldList = refFormMetaData.BusinessInfo.GetFieldList().Where(p => p is Kingdee.BOS.Core.Metadata.FieldElement.GroupField).ToList();
                                    if (refFieldList != null)
                                    {
                                        // 单据头引用了分组字段
                                        if (refFieldList.Any(p => p.Key.Equals(realfield.SrcDisplayFieldName)))
                                        {
                                            var groupField = refFieldList.FirstOrDefault(p => p.Key.Equals(realfield.SrcDisplayFieldName)) as GroupField;
                                            // The tuple pairs the display field, its controlling
                                            // lookup field and the matched group field. The method
                                            // does not check SummaryFieldInfos for an existing
                                            // entry before adding.
                                            filterSummaryApp.SummaryFieldInfos.Add(new Tuple<BasePropertyField, ILookUpField, GroupField>(realfield, controlfield, groupField));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 设置查找字段的查找对象
        /// </summary>
        private void SetLookUpObject(List<ILookUpField> lookUpFields, Dictionary<string, LookUpObject> lookUpObjects)
        {
            // Fields with a null ID, or whose ID has no entry in the dictionary, keep whatever
            // LookUpObject they already had; nothing is cleared.
            foreach (var lookupField in lookUpFields)
            {
                if (lookupField.LookUpObjectID != null)
                {
                    LookUpObject lookUpObject;
                    var key = lookupField.LookUpObjectID;
                    // TryGetValue skips missing keys instead of throwing, and key matching follows
                    // the dictionary's own comparer.
                    if (lookUpObjects.TryGetValue(key, out lookUpObject))
                    {
                        lookupField.LookUpObject = lookUpObject;
                    }
                }
            }
        }


        #region 辅助方法
        /// <summary>
        /// Appends qualifying fields from one field list to the two accumulator lists, so repeated
        /// calls over several field lists build one combined set. Contains keeps each field from
        /// being added twice, and a field that is both a lookup field and a group field lands in
        /// both lists.
        /// </summary>
        private static void AddLookUpField(List<Kingdee.BOS.Core.Metadata.FieldElement.ILookUpField> lookUpFields, List<Kingdee.BOS.Core.Metadata.FieldElement.GroupField> listGroupField, List<Field> fieldList)
        {
            foreach (var field in fieldList)
            {
                // Lookup fields need a non-empty object ID and a lookup type other than 401 or
                // 402.
                if (field is Kingdee.BOS.Core.Metadata.FieldElement.ILookUpField && !string.IsNullOrEmpty(((Kingdee.BOS.Core.Metadata.FieldElement.ILookUpField)field).LookUpObjectID) && ((Kingdee.BOS.Core.Metadata.FieldElement.ILookUpField)field).LookUpType != 401 && ((Kingdee.BOS.Core.Metadata.FieldElement.ILookUpField)field).LookUpType != 402 && !lookUpFields.Contains((Kingdee.BOS.Core.Metadata.FieldElement.ILookUpField)field))
                {
                    lookUpFields.Add((Kingdee.BOS.Core.Metadata.FieldElement.ILookUpField)field);
                }
                if (field is Kingdee.BOS.Core.Metadata.FieldElement.GroupField && !listGroupField.Contains((Kingdee.BOS.Core.Metadata.FieldElement.GroupField)field))
                {
                    listGroupField.Add((Kingdee.BOS.Core.Metadata.FieldElement.GroupField)field);
                }
            }
        }

        /// <summary>
        /// 数据层元数据创建枚举
        /// </summary>
        private void CreateEnumObjects(FormMetadata formMetadata, List<Kingdee.BOS.Core.Metadata.FieldElement.ComboField> comboFields)
        {
            // Mutates the caller's comboFields list. For element type 500 with mode subtype 502,
            // it first appends combo fields from the filter grids, then loads shared enums in one
            // batch, then builds enums for private combo fields.
            var formObj = formMetadata.BusinessInfo.GetForm();
            //替换高级筛选为新的UI组件过滤面板，这种场景仍然需要返回下拉列表的枚举
            if (formObj.ElementType == 500 && formObj.ModeTypeSubId == 502)
            {
                var filterGridAppear = (Kingdee.BOS.Core.Metadata.ControlElement.FilterGridAppearance)formMetadata.GetLayoutInfoByKey("_Default").GetAppearance(Kingdee.BOS.Core.CommonFilter.CommonFilterConst.ControlKey_FilterGrid);
                //此处关系说明：
                //1、FilterGridAppearance可以说是绝对高级筛选的对象，必须存在，但是FieldList可以为空
                //2、BatchFilterGridAppearance可以不存在,正因为如此，免登{没权限}的时候需要从高级筛选里取下拉字段才能实现下拉列表的刷新
                //3、归结到底，如果有权限的话FilterGridAppearance的字段集合无论是否可见，都是和BatchFilterGridAppearance的字段集合一模一样的
                //4、如果免登下面这种情况下要获取高级筛选的下拉字段
                if (filterGridAppear != null)
                {
                    // Only entries whose Field is a ComboField are taken.
                    var filterGridFields = new List<Kingdee.BOS.Core.Metadata.FieldElement.ComboField>(
                        filterGridAppear.FieldList.Where(p => p.Field is ComboField).Select(p => (ComboField)(p.Field)));
                    if (filterGridFields.Count > 0)
                    {
                        comboFields.AddRange(filterGridFields);
                    }
                }

                // The same combo field may be appended from both grids or may already be in the
                // list. Such duplicates only cause the same enum to be assigned to that field more
                // than once.
                var batchFilterGridAppearance = (BatchFilterGridAppearance)formMetadata.GetLayoutInfoByKey("_Default").GetAppearance(Kingdee.BOS.Core.CommonFilter.CommonFilterConst.ControlKey_BatchFilterGrid);
                if (batchFilterGridAppearance != null)
                {
                    var gridFields = batchFilterGridAppearance.FieldList.Where(f => f.Field is ComboField).Select(f => (ComboField)(f.Field));
                    comboFields.AddRange(gridFields);
                }
            }

            // Collects distinct enum type keys, deduplicated with ordinal string comparison.
            var enumKeyList = new List<string>();
            foreach (var field in comboFields)
            {
                // Private combo fields are left out here because they get their enum from their
                // own definition in SetPrivateEnumObject.
                if (!StringUtils.IsEmpty(field.EnumType) && !enumKeyList.Contains(field.EnumType) && !(field is Kingdee.BOS.Core.Metadata.FieldElement.PrivateComboField))
                {
                    enumKeyList.Add(field.EnumType);
                }
            }

            if (enumKeyList.Count > 0)
            {
                var enumDataReader = new BusinessDataReader(this.Context);
                // All keys are fetched in a single cached batch load rather than one query per
                // enum type.
                var enumObjects = enumDataReader.LoadWithCache(enumKeyList.ToArray(), EnumObject.EnumObjectType);

                foreach (var enumObject in enumObjects)
                {
                    // Matching against each loaded enum's Id property is case-insensitive. Every
                    // combo field sharing that enum type, including duplicates, receives the same
                    // enum object.
                    var buildedFields = comboFields.FindAll(field => StringUtils.EqualsIgnoreCase(field.EnumType, EnumObject.IdProperty.GetValue(enumObject).ToString()));

                    foreach (var field in buildedFields)
                    {
                        field.EnumObject = enumObject;
                    }
                }
            }

            // This step runs even when no shared enum keys were found, so private combo fields are
            // handled regardless.
            var privateComboFields = comboFields.FindAll(f => f is Kingdee.BOS.Core.Metadata.FieldElement.PrivateComboField).ToList();
            this.SetPrivateEnumObject(privateComboFields);
        }

        /// <summary>
        /// 设置私有枚举类型
        /// </summary>
        /// <param name="comboFields">The combo fields.</param>
        private void SetPrivateEnumObject(List<Kingdee.BOS.Core.Metadata.FieldElement.ComboField> comboFields)
        {
            // Each element is cast with as to PrivateComboField, so the caller is expected to pass
            // only private combo fields. Each field gets its own new EnumObject, and a field with
            // a null PrivateEnumType keeps its existing EnumObject.
            foreach (Kingdee.BOS.Core.Metadata.FieldElement.ComboField comboField in comboFields)
            {
                Kingdee.BOS.Core.Metadata.FieldElement.PrivateComboField priComboField = comboField as Kingdee.BOS.Core.Metadata.FieldElement.PrivateComboField;
                EnumObject enumObject = new EnumObject();
                if (priComboField.PrivateEnumType != null)
                {
                    enumObject.Id = priComboField.PrivateEnumType.EnumTypeId;
                    enumObject.Name = priComboField.PrivateEnumType.EnumTypeName;
                    // Items are copied in source order, carrying caption, id, invalid flag,
                    // sequence and value into ordinary enum items.
                    foreach (Kingdee.BOS.Core.Metadata.FieldElement.PrivateEnumItem privateEmuItem in priComboField.PrivateEnumType.EnumItems)
                    {
                        var enumItem = new EnumItem();
                        enumItem.Caption = privateEmuItem.Caption;
                        enumItem.EnumId = privateEmuItem.Id;
                        enumItem.Invalid = privateEmuItem.Invalid;
                        enumItem.Seq = privateEmuItem.Seq;
                        enumItem.Value = privateEmuItem.Value;
                        enumObject.Items.Add(enumItem);
                    }
                    comboField.EnumObject = enumObject;
                }
            }
        }
        #endregion

        /// <summary>
        /// 生成分组字段
        /// </summary>
        /// <param name="businessinfo">The businessinfo.</param>
        /// <param name="form">The form.</param>
        /// <param name="listGroupField">The list group field.</param>
        private void CreateFormGroup(BusinessInfo businessinfo, Form form, List<GroupField> listGroupField)
        {
            // Appends a form group for each collected group field, then for each base data field
            // whose SupportGroup equals 1. A null group is skipped, and FormGroups is not checked
            // for existing entries, so calling this twice adds the groups twice.
            if (listGroupField != null && listGroupField.Count > 0)
            {
                foreach (var field in listGroupField)
                {
                    var fg = field.GetFormGroup();
                    if (fg != null)
                    {
                        form.FormGroups.Add(fg);
                    }
                }
            }

            // The base data fields are read from the business info's full field list, not from the
            // listGroupField parameter.
            var baseGroupFields = new List<BaseDataField>(businessinfo.GetFieldList().Where(p => p is BaseDataField && ((BaseDataField)p).SupportGroup == 1).Select(p => (BaseDataField)p));
            if (baseGroupFields != null && baseGroupFields.Count > 0)
            {
                foreach (var field in baseGroupFields)
                {
                    var fg = field.GetFormGroup();
                    if (fg != null)
                    {
                        form.FormGroups.Add(fg);
                    }
                }
            }
        }
        
        /// <summary>
        /// 获取单据功能接口
        /// </summary>
        /// <param name="metaVer"></param>
        /// <param name="sourceObjectForm"></param>
        private void CreateFuncInterfaces(string metaVer, Form sourceObjectForm)
        {
            // The cache entry is a two-element list holding the metadata version string at index 0
            // and the ObjectFuncInterfaces at index 1.
            List<object> dataList = null;
            ObjectFuncInterfaces funcInterfaces = null;
            string currentVersion = string.Empty;

            // The cache key is the form id plus a fixed suffix, so each form has one entry.
            string cachekey = sourceObjectForm.Id + ".ObjectFuncInterfaces";
            Kingdee.BOS.Cache.IKCacheManager cacheManager = Kingdee.BOS.Cache.KCacheManagerFactory.Instance.GetMetadataCacheManager(this.Context);
            if (cacheManager != null)
            {
                try
                {
                    dataList = cacheManager.Get(cachekey) as List<object>;
                    if (dataList != null)
                    {
                        currentVersion = (string)dataList[0];
                        funcInterfaces = (ObjectFuncInterfaces)dataList[1];
                    }
                }
                catch
                {
                    // Any failure reading or casting the cached entry is treated as a cache miss.
                    funcInterfaces = null;
                }

                // The cache is used only when the cached version equals metaVer. For example, a
                // cached "v1" against a requested "v2" misses, so the record is reloaded and the
                // cache entry overwritten.
                if (funcInterfaces != null && string.Equals(metaVer, currentVersion))
                {
                    sourceObjectForm.FuncInterfaces = funcInterfaces;
                    return;
                }
            }

            var enumDataReader = new BusinessDataReader(this.Context);
            // Loads the stored record keyed by the form id. A null result is still assigned to the
            // form and cached, but the null check above means it is never served from the cache.
            funcInterfaces = (ObjectFuncInterfaces)enumDataReader.LoadSingle(sourceObjectForm.Id, OrmUtils.GetDataEntityType(typeof(ObjectFuncInterfaces)));
            enumDataReader = null;

            sourceObjectForm.FuncInterfaces = funcInterfaces;

            //缓存
            if (cacheManager != null)
            {
                dataList = new List<object>();
                dataList.Add(metaVer);
                dataList.Add(funcInterfaces);
                // Entries expire three hours after being written.
                cacheManager.Put(cachekey, dataList, TimeSpan.FromHours(3));
            }
        }

        /// <summary>
        /// 单据功能接口：暂定在界面元数据插件里面实现，因为值供列表界面加载
        /// </summary>
        /// <param name="metadata"></param>
        private void UpdateFuncInterfaces(FormMetadata metadata)
        {
            string oldId = metadata.OldId;
            // A non-blank OldId means the stored record under the old id is deleted before the
            // current one is written.
            bool delFlag = string.IsNullOrWhiteSpace(oldId) ? false : true;
            if (delFlag == true)
            {
                // The id is passed as a parameter rather than formatted into the SQL text.
                string sql = string.Format("DELETE FROM {0} WHERE FID = @FID", "T_META_ObjectFuncInterface");
                var paramList = new List<SqlParam> { new SqlParam("@FID", KDDbType.String, oldId) };
                DBUtils.Execute(this.Context, sql, paramList);
            }

            Form sourceObjForm = metadata.BusinessInfo.GetForm();

            // When the form carries no function interfaces, nothing is saved, although the old-id
            // delete above has already run.
            if (sourceObjForm.FuncInterfaces != null)
            {
                var enumDataReader = new BusinessDataReader(this.Context);
                ObjectFuncInterfaces funcInterfaces = (ObjectFuncInterfaces)enumDataReader.LoadSingle(sourceObjForm.Id, OrmUtils.GetDataEntityType(typeof(ObjectFuncInterfaces)));
                enumDataReader = null;
                // When no stored record exists, a new one is created with its primary key set to
                // the form id.
                if (funcInterfaces == null)
                {
                    var funcDataType = OrmUtils.GetDataEntityType(typeof(ObjectFuncInterfaces));
                    funcInterfaces = (ObjectFuncInterfaces)funcDataType.CreateInstance();
                    funcDataType.PrimaryKey.SetValue(funcInterfaces, sourceObjForm.Id);
                }

                foreach (var item in sourceObjForm.FuncInterfaces.Items)
                {
                    // Merging only adds: stored items absent from the form are kept, and
                    // object.Equals tolerates null FuncIds. For example, stored {A,B} plus form
                    // {B,C} saves {A,B,C}.
                    if (funcInterfaces.Items.Any(p => object.Equals(p.FuncId, item.FuncId)))
                    {
                        continue;
                    }
                    ObjectFuncInterfaceItem funcItem = new ObjectFuncInterfaceItem();
                    funcItem.FuncId = item.FuncId;
                    // Each new item gets a fresh sequential GUID as its entry id.
                    funcItem.EntryId = SequentialGuid.NewGuid().ToString();
                    funcInterfaces.Items.Add(funcItem);
                }

                sourceObjForm.FuncInterfaces = null;
                // The form's interfaces are replaced with the merged record so that the saved
                // object and the form agree.
                sourceObjForm.FuncInterfaces = funcInterfaces;

                var writer = new BusinessDataWriter(this.Context);
                writer.Save(OrmUtils.GetDataEntityType(typeof(ObjectFuncInterfaces)), new object[] { sourceObjForm.FuncInterfaces });
            }
        }

        /// <summary>
        /// 获取业务对象表单元数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private FormMetadata GetFormMetadata(string id)
        {
            // The direct cast throws if the loaded object is not a FormMetadata, while a null
            // result passes through as null.
            var xmlReader = new MetadataXmlReader(this.Context);
            return (FormMetadata)xmlReader.Load(id, true);
        }
    }
}
