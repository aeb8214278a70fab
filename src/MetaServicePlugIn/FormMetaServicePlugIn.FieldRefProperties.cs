/*
 * Fills lookup metadata on a form's fields. It gives item-class-type fields the lookup objects of
 * the forms they list, and it links base-quantity fields to the quantity fields that point at
 * them. For each referenced form it builds the trimmed business info, dynamic object type and DTO
 * type that lookup fields use to hold referenced data. CreateFieldRefProperties reads the
 * LookUpObjectList set by CreateItemClassTypeLookUpObject, so an item-class-type field is expanded
 * into per-base-data fields only after that lookup pass has run on it. Lookup fields are grouped
 * by referenced form id, so each form's metadata is loaded once per group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.FileServer.Core;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.ProductModel;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    /// <summary>
    /// 元数据的插件(业务类型的元数据数据库处理)
    /// 1.能够处理LookUpObject对象及其相关的业务信息
    /// 2.能够处理组织属性相关的关联属性和基础资料类型属性关联属性的数据
    /// 3.能够处理分组属性，启用层级关联属性等
    /// 4.所有面向得关联属性业务对象最好都在这里去处理
    /// ---------------------------------------------------
    /// 以上几种业务场景，能够处理重复引用关系的属性，能够处理重复引用关系的属性
    /// 支撑了所有的场景点处理
    /// </summary>
    public partial class FormMetaServicePlugIn : AbstractMetadtaServicePlugIn
    {
        #region 处理物料分类类型属性的业务对象
        /// <summary>
        /// 处理物料分类类型属性的业务对象
        /// 2013-3-7
        /// </summary>
        /// <param name="formMetadata"></param>
        private void CreateItemClassTypeLookUpObject(FormMetadata formMetadata)
        {
            // Only forms whose ModelTypeId is 500 and ModelTypeSubId is 502 go through this
            // overload; any other form returns without changes.
            if (formMetadata.ModelTypeId == 500 && formMetadata.ModelTypeSubId == 502)
            {
                List<ItemClassTypeField> fieldList = new List<ItemClassTypeField>();

                // Item-class-type fields are gathered from the filter grid and batch filter grid
                // layouts, not from the business info; a layout without one of these appearances
                // simply adds nothing.
                var filterGridAppearance = (FilterGridAppearance)formMetadata.GetLayoutInfo().GetAppearance(CommonFilterConst.ControlKey_FilterGrid);
                if (filterGridAppearance != null)
                {
                    fieldList.AddRange(filterGridAppearance.FieldList.Where(f => f.Field is ItemClassTypeField).Select(f => (ItemClassTypeField)f.Field));
                }
                var batchFilterGridAppearance = (BatchFilterGridAppearance)formMetadata.GetLayoutInfo().GetAppearance(CommonFilterConst.ControlKey_BatchFilterGrid);
                if (batchFilterGridAppearance != null)
                {
                    fieldList.AddRange(batchFilterGridAppearance.FieldList.Where(f => f.Field is ItemClassTypeField).Select(f => (ItemClassTypeField)f.Field));
                }

                // Returning here skips the database query when neither grid holds an
                // item-class-type field.
                if (fieldList.Count == 0)
                    return;

                List<string> formList = new List<string>();
                foreach (var field in fieldList)
                {
                    formList.AddRange(field.GetItemClassList());
                }
                // Fields may list no item classes at all. Two fields naming the same form only
                // repeat that id inside the IN list.
                if (formList.Count == 0)
                    return;

                LookUpObjectFilter lookUpObjFilter = new LookUpObjectFilter();
                lookUpObjFilter.IsAssistData = false;
                lookUpObjFilter.BaseDataType = 0;
                // Each form id is wrapped in single quotes with inner quotes doubled, so ids A and
                // B'C give 'A','B''C', and the filter becomes " FFormId IN ('A','B''C')".
                string lookUpIDs = string.Join(",", formList.Select(p => string.Format("'{0}'", p == null ? p : p.Replace("'", "''"))).ToArray());
                lookUpObjFilter.Filter = string.Format(" FFormId IN ({0})", lookUpIDs);
                // The first query finds the matching lookup objects by filter. Their ids are then
                // passed to GetLookUpObjects, and only the values of the dictionary it returns are
                // used below.
                List<LookUpObject> lookUpObjList = FormDBUtils.GetLookupObjects(this.Context, lookUpObjFilter);
                if (lookUpObjList == null || lookUpObjList.Count == 0)
                {
                    return;
                }
                Dictionary<string, LookUpObject> lookupObjects = FormDBUtils.GetLookUpObjects(this.Context, lookUpObjList.Select(p => p.Id).ToList());
                foreach (var field in fieldList)
                {
                    // The list is replaced rather than appended to, so running this pass again
                    // does not pile up duplicate lookup objects.
                    field.LookUpObjectList = new List<LookUpObject>();
                    List<string> fromdList = field.GetItemClassList();
                    foreach (var str in fromdList)
                    {
                        // Each listed form id is matched to a lookup object by FormId ignoring
                        // case, taking the first hit. Ids with no match are skipped, so the list
                        // can be shorter than GetItemClassList and keeps that list's order.
                        LookUpObject lookUpObj = lookupObjects.Values.Where(p => p.FormId.EqualsIgnoreCase(str)).FirstOrDefault();
                        if (lookUpObj != null)
                        {
                            field.LookUpObjectList.Add(lookUpObj);
                        }
                    }
                    // Enum items are rebuilt for the user's locale after every field's list is
                    // refilled, including when the list ended up empty.
                    field.BuildEnumItems(this.Context.UserLocale.LCID); //处理可能会出现变化的数据
                }
            }
        }

        /// <summary>
        /// 处理物料分类类型属性的业务对象
        /// </summary>
        /// <param name="info"></param>
        private void CreateItemClassTypeLookUpObject(BusinessInfo info)
        {
            // Does the same work as the FormMetadata overload, but takes the fields from the whole
            // business info and has no model type check.
            List<Field> allFieldList = info.GetFieldList();
            List<ItemClassTypeField> fieldList = new List<ItemClassTypeField>(allFieldList.Where(p => p is ItemClassTypeField).Select(p => (ItemClassTypeField)p));
            // The list is never null here; the count check is what stops the work when there are
            // no item-class-type fields.
            if (fieldList == null || fieldList.Count == 0)
            {
                return;
            }
            List<string> formList = new List<string>();
            foreach (var field in fieldList)
            {
                formList.AddRange(field.GetItemClassList());
            }
            if (formList.Count == 0)
                return;

            LookUpObjectFilter lookUpObjFilter = new LookUpObjectFilter();
            lookUpObjFilter.IsAssistData = false;
            lookUpObjFilter.BaseDataType = 0;
            string lookUpIDs = string.Join(",", formList.Select(p => string.Format("'{0}'", p == null ? p : p.Replace("'", "''"))).ToArray());
            lookUpObjFilter.Filter = string.Format(" FFormId IN ({0})", lookUpIDs);
            List<LookUpObject> lookUpObjList = FormDBUtils.GetLookupObjects(this.Context, lookUpObjFilter);
            if (lookUpObjList == null || lookUpObjList.Count == 0)
            {
                return;
            }
            Dictionary<string, LookUpObject> lookupObjects = FormDBUtils.GetLookUpObjects(this.Context, lookUpObjList.Select(p => p.Id).ToList());
            foreach (var field in fieldList)
            {
                field.LookUpObjectList = new List<LookUpObject>();
                List<string> fromdList = field.GetItemClassList();
                foreach (var str in fromdList)
                {
                    LookUpObject lookUpObj = lookupObjects.Values.Where(p => p.FormId.EqualsIgnoreCase(str)).FirstOrDefault();
                    if (lookUpObj != null)
                    {
                        field.LookUpObjectList.Add(lookUpObj);
                    }
                }
                field.BuildEnumItems(this.Context.UserLocale.LCID); //处理可能会出现变化的数据
            }
        }
        #endregion


        #region 创建和引用基本数量相关的引用数量属性
        /// <summary>
        /// 创建和引用基本数量相关的引用数量属性
        /// </summary>
        /// <param name="info">业务对象</param>
        private void CreateRefQtyFieldList(BusinessInfo info)
        {
            // Each field is sorted into one of two lists; because BaseQtyField is tested first in
            // an if/else, a field matching both types lands only in baseQtyFields.
            List<BaseQtyField> baseQtyFields = new List<BaseQtyField> { };
            List<QtyField> qtyFields = new List<QtyField> { };
            foreach (var fieldInfo in info.GetFieldList())
            {
                if (fieldInfo is BaseQtyField)
                {
                    baseQtyFields.Add(fieldInfo as BaseQtyField);
                }
                else if (fieldInfo is QtyField)
                {
                    qtyFields.Add(fieldInfo as QtyField);
                }
            }
            foreach (var baseQtyField in baseQtyFields)
            {
                // Each base quantity field gets every quantity field whose BaseQtyFieldKey equals
                // its Key, ignoring case. For example, base key FBaseQty collects fields whose
                // BaseQtyFieldKey is "fbaseqty". The property is replaced, so a base field with no
                // matches gets an empty list.
                baseQtyField.RefQtyFields = qtyFields.Where(p => baseQtyField.Key.EqualsIgnoreCase(p.BaseQtyFieldKey)).ToList();
            }
        }
        #endregion

        /// <summary>
        /// Loads the form's metadata by id on every call, then reads the rows for the given primary
        /// keys through ViewService.LoadFromCache, shaped by that form's dynamic object type.
        /// </summary>
        private DynamicObject[] LoadDynamicObjectData(string strFormId, string[] pkValues)
        {
            ViewService services = new ViewService();
            MetadataXmlReader xmlReader = new MetadataXmlReader(this.Context);
            FormMetadata fmData = (FormMetadata)xmlReader.Load(strFormId);
            return services.LoadFromCache(this.Context, pkValues, fmData.BusinessInfo.GetDynamicObjectType());
        }

        #region 创建Field字段引用属性关联关系
        /// <summary>
        /// 创建Field字段引用属性关联关系
        /// 1.注意分组分公式属性不能应用数据库加载方式
        /// 2.当时基础资料的时候，具体指定引用属性的引用关系
        /// </summary>
        /// <param name="formMetaData">形态的元数据</param>
        private void CreateFieldRefProperties(FormMetadata formMetaData)
        {
            string formId = formMetaData.Id;
            BusinessInfo info = formMetaData.BusinessInfo;
            ILookUpField lookUpField = null;

            #region 遍历基本信息的分录内容
            // Starts from every lookup field that has a LookUpObject. From each combined field,
            // only the first ILookUpField sub-field is appended, and only when its LookUpObject is
            // set.
            List<Field> fieldList = info.GetFieldList().FindAll(p => p is ILookUpField && ((ILookUpField)p).LookUpObject != null);
            List<Field> combinedFields = info.GetFieldList().Where(f => f is CombinedField).ToList();
            foreach (var field in combinedFields)
            {
                CombinedField combinedField = (CombinedField)field;
                if (combinedField.CombinedInfo != null && combinedField.CombinedInfo.Fields != null)
                {
                    Field refField = combinedField.CombinedInfo.Fields.Where(bf => bf is ILookUpField).FirstOrDefault();
                    if (refField != null && ((ILookUpField)refField).LookUpObject != null)
                    {
                        fieldList.Add(refField);
                    }
                }
            }
            #region 处理有外部引用类型属性
            if (fieldList != null && fieldList.Count > 0)
            {
                // Fields are grouped by referenced form id so each form is loaded once. The
                // dictionary uses the default case-sensitive comparer, so ids that differ only in
                // case form separate groups.
                Dictionary<string, List<ILookUpField>> keyValuePairsFormId = new Dictionary<string, List<ILookUpField>> { };
                foreach (var item in fieldList)
                {
                    //外部的属性，或自身的属性是基础资料类型
                    lookUpField = item as ILookUpField;
                    // Every field here, combined sub-fields included, has a non-null LookUpObject,
                    // so it is dereferenced here without a check.
                    string tmpFormId = lookUpField.LookUpObject.FormId;
                    // Every assistant field goes into one fixed group whatever form its
                    // LookUpObject names.
                    if (item is AssistantField)
                    {
                        tmpFormId = "BOS_ASSISTANTDATA_SELECT";
                    }
                    List<ILookUpField> currentList = null;
                    if (!keyValuePairsFormId.TryGetValue(tmpFormId, out currentList))
                    {
                        currentList = new List<ILookUpField> { };
                        keyValuePairsFormId.Add(tmpFormId, currentList);
                    }
                    currentList.Add((ILookUpField)item);
                }
                foreach (var item in keyValuePairsFormId.Keys)
                {
                    List<ILookUpField> fields = keyValuePairsFormId[item];
                    BusinessInfo refBuinessInfo = null; ;
                    FormMetadata refFormData = null;
                    // A form that references itself uses the metadata already in hand instead of
                    // loading it again; this comparison ignores case.
                    if (formId.EqualsIgnoreCase(item))
                    {
                        refFormData = formMetaData;
                        refBuinessInfo = info;
                    }
                    else
                    {
                        MetadataXmlReader xmlReader = new MetadataXmlReader(this.Context);
                        var metadata = xmlReader.Load(item, true, false);
                        xmlReader = null;
                        FormMetadata fmData = (FormMetadata)metadata;
                        refBuinessInfo = fmData.BusinessInfo;
                        refFormData = fmData;
                    }
                    // Runs for the whole group before any GetRefPropertyKeys call below, so the
                    // keys read afterwards reflect this step.
                    CreateFieldRefPropertieyKeys(formMetaData, fields, refFormData);
                    #region 提取引用唯一键属性
                    // The branch is chosen from the first field of the group only. In the
                    // GroupField branch, fields of any other type get no types set.
                    if (fields[0] is GroupField)
                    {
                        foreach (var groupLookUpField in fields)
                        {
                            if (groupLookUpField is GroupField)
                            {
                                // The first field's keys drive every field in the group, and the
                                // entry's table name is then set to this field's own table before
                                // the types are built.
                                BusinessInfo subBusinessInfo = refBuinessInfo.GetSubBusinessInfo(fields[0].GetRefPropertyKeys(), SUBBUSINESSINFOCACHEKEY);
                                subBusinessInfo.Entrys[0].TableName = ((GroupField)groupLookUpField).TableName;
                                List<Field> fldList = subBusinessInfo.Entrys[0].Fields;
                                Field fullParentPathField = fldList.FirstOrDefault(f => f.Key.EqualsIgnoreCase("FFullParentPath"));
                                // FFullParentPath is mapped to the column of the same name only
                                // when the group field enables full path.
                                if (fullParentPathField != null && ((GroupField)groupLookUpField).FullPathEnable)
                                {
                                    fullParentPathField.FieldName = "FFullParentPath";
                                }
                                // The types are built after the table name change, so each group
                                // field's types follow its own table.
                                groupLookUpField.RefFormDynamicObjectType = subBusinessInfo.GetDynamicObjectType(true);
                                groupLookUpField.RefDTOType = subBusinessInfo.BuildDTOTypeWithPrefix(formId, info.DTONS, info.DTOServiceNS);
                            }
                        }

                    }
                    else if (fields[0] is ItemClassField)
                    {
                        foreach (var itemClassLookUpField in fields)
                        {
                            BusinessInfo subBusinessInfo = refBuinessInfo.GetSubBusinessInfo(fields[0].GetRefPropertyKeys(), SUBBUSINESSINFOCACHEKEY);
                            // ControlFieldKey names the item-class-type field on this form. When
                            // that field is found, the source table is replaced and the entity
                            // reads from the type field's view; otherwise the sub business info is
                            // used as returned.
                            ItemClassTypeField icTypeField = info.GetField(((Field)itemClassLookUpField).ControlFieldKey) as ItemClassTypeField;
                            if (icTypeField != null)
                            {
                                ((ItemClassField)itemClassLookUpField).ReplaceSourTable(info);
                                subBusinessInfo.GetEntity(0).TableName = icTypeField.ViewName;
                            }
                            itemClassLookUpField.RefFormDynamicObjectType = subBusinessInfo.GetDynamicObjectType(true);
                            itemClassLookUpField.RefDTOType = subBusinessInfo.BuildDTOTypeWithPrefix(formId, info.DTONS, info.DTOServiceNS);
                        }
                    }
                    else
                    {
                        // All other lookup kinds share a single dynamic type and DTO type for the
                        // whole group, built from the first field's keys.
                        BusinessInfo reBusinessInfo = refBuinessInfo.GetSubBusinessInfo(fields[0].GetRefPropertyKeys(), SUBBUSINESSINFOCACHEKEY);

                        CreateSimpleRefDynamicObjectType(reBusinessInfo, info);

                        DynamicObjectType dynamicType = reBusinessInfo.GetDynamicObjectType(true);
                        DTOType dtoType = reBusinessInfo.BuildDTOTypeWithPrefix(formId, info.DTONS, info.DTOServiceNS);

                        // 获取基础资料的主属性控件标识及标题
                        LocaleValue numberFieldCaption = null;

                        // The caption of the referenced form's number field is copied onto each
                        // field's LookUpObject. It stays null when the form has no number field
                        // key or its layout has no appearance for that key.
                        if (!reBusinessInfo.GetForm().NumberFieldKey.IsNullOrEmptyOrWhiteSpace())
                        {
                            Appearance numberFieldAppearance = refFormData.GetLayoutInfo().GetAppearance(reBusinessInfo.GetForm().NumberFieldKey);
                            if (numberFieldAppearance != null)
                            {
                                numberFieldCaption = numberFieldAppearance.Caption;
                            }
                        }

                        foreach (var lookupField in fields)
                        {
                            lookupField.RefFormDynamicObjectType = dynamicType;
                            lookupField.RefDTOType = dtoType;
                            if (lookupField.LookUpObject != null)
                            {
                                lookupField.LookUpObject.NumberFieldCaption = numberFieldCaption;
                            }
                        }
                    }
                    #endregion 提取引用唯一键属性

                    #region 处理分类属性

                    // This section sits inside the loop over groups, so it runs once per
                    // referenced form. Only item-class-type fields whose LookUpObjectList was
                    // filled by CreateItemClassTypeLookUpObject are included.
                    var itemClassTypeFields = info.GetFieldList().FindAll(p => p is ItemClassTypeField && ((ItemClassTypeField)p).LookUpObjectList != null);

                    if (itemClassTypeFields != null && itemClassTypeFields.Count() > 0)
                    {
                        foreach (var f1 in itemClassTypeFields)
                        {
                            var itemClassTypeField = (ItemClassTypeField)f1;
                            Dictionary<string, BaseDataField> dicBaseDataFields = new Dictionary<string, BaseDataField>();
                            foreach (var refBaseData in itemClassTypeField.RefBaseDataList)
                            {
                                // Each referenced base data entry is matched to a lookup object by
                                // exact, case-sensitive FormId. Entries without a match get no
                                // field.
                                var lookUpObject = itemClassTypeField.LookUpObjectList.Where(e => e.FormId == refBaseData.FormId).FirstOrDefault();
                                if (lookUpObject != null)
                                {
                                    MetadataXmlReader xmlReader = new MetadataXmlReader(this.Context);
                                    var metadata = xmlReader.Load(refBaseData.FormId, true, false);
                                    xmlReader = null;
                                    FormMetadata fmData = (FormMetadata)metadata;
                                    // These variables are set again at the start of the next
                                    // group, so the new values only affect the steps of this
                                    // section.
                                    refBuinessInfo = fmData.BusinessInfo;
                                    refFormData = fmData;
                                    // Builds a BaseDataField for the referenced form, carrying
                                    // that entry's ref property elements and lookup object. It
                                    // then takes the same steps as an ordinary lookup field: ref
                                    // keys, sub business info, simple ref types, dynamic type and
                                    // DTO type.
                                    var baseDataField = new BaseDataField(refBaseData.FormId)
                                    {
                                        RefPropertyKeys = refBaseData.RefPropertyElements,
                                        LookUpObject = lookUpObject
                                    };

                                    CreateFieldRefPropertieyKeys(formMetaData, new List<ILookUpField> { baseDataField }, refFormData);

                                    var reBusinessInfo = refBuinessInfo.GetSubBusinessInfo(baseDataField.GetRefPropertyKeys(), SUBBUSINESSINFOCACHEKEY);
                                    CreateSimpleRefDynamicObjectType(reBusinessInfo, info);
                                    DynamicObjectType dynamicType = reBusinessInfo.GetDynamicObjectType(true);
                                    baseDataField.RefFormDynamicObjectType = dynamicType;
                                    DTOType dtoType = reBusinessInfo.BuildDTOTypeWithPrefix(formId, info.DTONS, info.DTOServiceNS);
                                    baseDataField.RefDTOType = dtoType;

                                    // Dictionary.Add throws when two entries in RefBaseDataList
                                    // resolve to the same lookup FormId, so each referenced form
                                    // may appear only once per item-class-type field.
                                    dicBaseDataFields.Add(lookUpObject.FormId, baseDataField);
                                }
                            }
                            // The map is replaced wholesale on each pass rather than merged, so
                            // DicBaseData holds only what this pass built.
                            itemClassTypeField.DicBaseData = dicBaseDataFields;
                        }
                    }

                    #endregion 处理分类属性
                }
            }
            #endregion
            #endregion 遍历基本信息的分录内容
        }
        #endregion
    }
}
