#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Transactions;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Core.Objects;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Newtonsoft.Json;

#endregion Using Directives

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    /// <summary>
    /// 动态根窗体元数据进行扩展的插件
    /// </summary>
    public partial class FormMetaServicePlugIn : AbstractMetadtaServicePlugIn
    {
        /// <summary>
        /// 获取字段 RefPropertieyKeys
        /// </summary>
        /// <param name="formMetaData">窗体元数据</param>
        /// <param name="fieldsByFormId">基础资料类型字段集合</param>
        /// <param name="refFormMetaData">基础资料窗体元数据</param>
        private void CreateFieldRefPropertieyKeys(FormMetadata formMetaData, List<ILookUpField> fieldsByFormId, FormMetadata refFormMetaData)
        {
            BusinessInfo mainInfo = formMetaData.BusinessInfo;
            BusinessInfo mainRefBaseInfo = refFormMetaData.BusinessInfo;
            // The result is delivered only by mutating the lookup fields; on this early return
            // their existing NumberProperty, NameProperty and RefProperties are left untouched.
            if (mainInfo == null || fieldsByFormId == null || fieldsByFormId.Count == 0 || mainRefBaseInfo == null)
            {
                return;
            }
            // The referenced form supplies the number and name keys and the ElementType that
            // decide the number and name properties below.
            Form refBaseForm = mainRefBaseInfo.GetForm();
            BaseDataFieldRefProperty numberProperty = null;
            BaseDataFieldRefProperty nameProperty = null;
            // A single collection is filled while looping over every lookup field and then
            // assigned by reference to all of them, so each field ends up with the union of
            // properties needed by any field in the batch.
            BaseDataFieldRefPropertyCollection refProperties = new BaseDataFieldRefPropertyCollection();
            //基础资料的编号字段，直接添加
            if (!string.IsNullOrEmpty(refBaseForm.NumberFieldKey))
            {
                Field numberField = mainRefBaseInfo.GetField(refBaseForm.NumberFieldKey);
                if (numberField != null)
                {
                    // Number and name properties are built with an empty entry name; only the
                    // properties added to refProperties carry their entity's EntryName.
                    numberProperty = new BaseDataFieldRefProperty(refBaseForm.NumberFieldKey, string.Empty, numberField.PropertyName);
                    numberProperty.DatabaseType = numberField.DatabaseType;
                }
            }
            //基础资料的名称字段，直接添加
            if (!string.IsNullOrEmpty(refBaseForm.NameFieldKey))
            {
                Field nameField = mainRefBaseInfo.GetField(refBaseForm.NameFieldKey);
                if (nameField != null)
                {
                    nameProperty = new BaseDataFieldRefProperty(refBaseForm.NameFieldKey, string.Empty, nameField.PropertyName);
                    nameProperty.DatabaseType = nameField.DatabaseType;
                }
            }
            //对单据类型进行特殊处理
            if (refBaseForm.ElementType == 100)
            {
                // When ElementType is 100, the bill-number field overrides both properties and the
                // same instance serves as number and name; if no BillNoField exists, the values
                // found above stay.
                BillNoField billNoField = mainRefBaseInfo.GetFieldList().FirstOrDefault(item => item is BillNoField) as BillNoField;
                if (billNoField != null)
                {
                    numberProperty = new BaseDataFieldRefProperty(billNoField.Key, billNoField.PropertyName);
                    nameProperty = numberProperty;
                }
            }
            //循环关联键
            foreach (ILookUpField lookUpField in fieldsByFormId)
            {
                // The Field view supplies the Key that links this lookup to property fields,
                // flex-group fields and _dicNeedProperty entries below.
                Field field = lookUpField as Field;
                //查找的关联字段
                if ((lookUpField.RefPropertyKeys != null) && (lookUpField.RefPropertyKeys.Count > (0)))
                {
                    foreach (RefPropertyElement item in lookUpField.RefPropertyKeys)
                    {
                        // Keys that do not exist in the referenced form are skipped silently;
                        // found ones also get their element Name overwritten with the referenced
                        // field's name.
                        var refField = mainRefBaseInfo.GetField(item.Key);
                        if (refField != null)
                        {
                            item.Name = refField.Name;
                            // Only the _dicNeedProperty branch further down checks whether a key
                            // is already present; every other branch adds without that check.
                            refProperties.Add(new BaseDataFieldRefProperty(refField.Key, refField.Entity.EntryName, refField.PropertyName));
                        }
                    }
                }
                //主窗体的属性字段
                var persField = mainInfo.GetFieldList().Where(p => p is BasePropertyField && StringUtils.EqualsIgnoreCase(p.ControlFieldKey, field.Key));
                // These are the main form's property fields whose ControlFieldKey matches this
                // lookup's key, ignoring case.
                foreach (BasePropertyField basePersField in persField)
                {
                    // The source field and its appearance come from the referenced form by
                    // SrcDisplayFieldName, while the property field's own appearance comes from
                    // the main form's layout by its own key.
                    Field srcPerField = mainRefBaseInfo.GetField(basePersField.SrcDisplayFieldName);
                    FieldAppearance refPersFieldAppearance = refFormMetaData.GetLayoutInfo().GetFieldAppearance(basePersField.SrcDisplayFieldName);
                    var persFieldAppearance = formMetaData.GetLayoutInfo().GetFieldAppearance(basePersField.Key);
                    // An unknown source field skips the property field silently; once the source
                    // field exists, a missing source appearance or a
                    // non-BasePropertyFieldAppearance on the main side throws KDException.
                    if (srcPerField != null)
                    {
                        if (refPersFieldAppearance == null)
                        {
                            throw new KDException(string.Empty, string.Format(ResManager.LoadKDString("基础资料属关联Key[{0}]元数据异常：字段外观不存在", "002002030031768", SubSystemType.BOS), basePersField.SrcDisplayFieldName));
                        }
                        if (!(persFieldAppearance is BasePropertyFieldAppearance))
                        {
                            throw new KDException(string.Empty, string.Format(ResManager.LoadKDString("基础资料属性Key[{0}]元数据异常：字段外观不存在或者类型不对，请检查元数据", "002002030034634", SubSystemType.BOS), basePersField.Key));
                        }
                        // The property field gets clones rather than the referenced form's own
                        // field and appearance objects.
                        basePersField.SourceField = (Field)srcPerField.Clone();
                        BasePropertyFieldAppearance basePersFieldAppearance = (BasePropertyFieldAppearance)persFieldAppearance;
                        basePersFieldAppearance.SourceFieldAppearance = (FieldAppearance)refPersFieldAppearance.Clone();
                        //运行期间处理图片的默认大小
                        if (formMetaData.RunTime)
                        {
                            // At runtime only, an image source field passes its width and height
                            // to a header-level property field whose DefaultSizeGetType is 0;
                            // property fields on an EntryEntity keep their own size.
                            if ((srcPerField is ImageField) || (srcPerField is ImageFileServerField))
                            {
                                if ((basePersField.DefaultSizeGetType == 0 && !(basePersField.Entity is EntryEntity)))
                                {
                                    basePersFieldAppearance.Width = basePersFieldAppearance.SourceFieldAppearance.Width;
                                    basePersFieldAppearance.Height = basePersFieldAppearance.SourceFieldAppearance.Height;
                                }
                            }
                        }
                        //取基础资料的属性
                        refProperties.Add(new BaseDataFieldRefProperty(srcPerField.Key, srcPerField.Entity.EntryName, srcPerField.PropertyName));
                    }
                }
                //关联树形核算项目
                var srcFlexGroupFields = mainInfo.GetFieldList().Where(p => p is RelatedFlexGroupField && StringUtils.EqualsIgnoreCase(((RelatedFlexGroupField)p).RelatedBaseDataFlexGroupField, field.Key));
                // These are flex-group fields on the main form whose RelatedBaseDataFlexGroupField
                // names this lookup; each contributes its link field from the referenced form when
                // that key resolves.
                foreach (RelatedFlexGroupField srcFlexGroupField in srcFlexGroupFields)
                {
                    //源核算项目链接字段
                    if (!string.IsNullOrEmpty(srcFlexGroupField.RelatedBDFlexGroupLinkField))
                    {
                        Field relatedFlexGroupField = mainRefBaseInfo.GetField(srcFlexGroupField.RelatedBDFlexGroupLinkField);
                        if (relatedFlexGroupField != null)
                        {
                            refProperties.Add(new BaseDataFieldRefProperty(relatedFlexGroupField.Key, relatedFlexGroupField.Entity.EntryName, relatedFlexGroupField.PropertyName));
                        }
                    }
                }
                // Controller must-load keys, the special display field and _dicNeedProperty
                // entries apply only to BaseDataField lookups.
                if (field is BaseDataField)
                {
                    //获取数据字段的Controller
                    BaseDataField baseDataField = (BaseDataField)field;
                    //取固定需要加载的字段
                    List<string> mustLoadFields = baseDataField.Controller.GetMustLoadFieldsKey();
                    //如果有 需要载入的
                    if (mustLoadFields != null && mustLoadFields.Count > 0)
                    {
                        //进行遍历
                        foreach (string fieldKey in mustLoadFields)
                        {
                            // Must-load keys come from the field's Controller; keys absent from
                            // the referenced form are skipped.
                            var loadField = mainRefBaseInfo.GetField(fieldKey);
                            //取出每一个字段
                            if (loadField != null)
                            {
                                //添加到ref里面
                                refProperties.Add(new BaseDataFieldRefProperty(loadField.Key, loadField.Entity.EntryName, loadField.PropertyName));
                            }
                        }
                    }
                    //存在特殊要求引用的展示属性
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(baseDataField.SrcFormDisplayFieldKey) && !StringUtils.EqualsIgnoreCase(refBaseForm.NumberFieldKey, baseDataField.SrcFormDisplayFieldKey) && !StringUtils.EqualsIgnoreCase(refBaseForm.NameFieldKey, baseDataField.SrcFormDisplayFieldKey))
                    {
                        // The display field is added only when it differs, ignoring case, from
                        // both the number and name keys, since those are already carried by
                        // NumberProperty and NameProperty.
                        Field srcDisplayField = mainRefBaseInfo.GetField(baseDataField.SrcFormDisplayFieldKey);
                        if (srcDisplayField != null)
                        {
                            refProperties.Add(new BaseDataFieldRefProperty(srcDisplayField.Key, srcDisplayField.Entity.EntryName, srcDisplayField.PropertyName));
                        }
                    }
                    // The first _dicNeedProperty entry whose key matches this field, ignoring
                    // case, is used; with no match FirstOrDefault yields null, the pattern fails
                    // and the step is skipped.
                    if (_dicNeedProperty.Where(p => StringUtils.EqualsIgnoreCase(p.Key, field.Key)).Select(p => p.Value).FirstOrDefault() is List<string> listNeedPropery)
                    {
                        foreach (string needPropery in listNeedPropery)
                        {
                            // Example: with number key FNumber and the list [FNumber, FX, FX],
                            // FNumber is skipped and FX is added once, because of the name/number
                            // check and the existing-key check.
                            Field refField = mainRefBaseInfo.GetField(needPropery);
                            if (refField != null && !StringUtils.EqualsIgnoreCase(refField.Key, refBaseForm.NameFieldKey) && !StringUtils.EqualsIgnoreCase(refField.Key, refBaseForm.NumberFieldKey))
                            {
                                if (refProperties.Where(p => StringUtils.EqualsIgnoreCase(p.Key, refField.Key)).Count() == 0)
                                {
                                    refProperties.Add(new BaseDataFieldRefProperty(refField.Key, refField.Entity.EntryName, refField.PropertyName));
                                }
                            }
                        }
                    }


                }
            }
            //循环设定值
            foreach (ILookUpField lookUpField in fieldsByFormId)
            {
                // Every lookup field receives the same instances; number or name stays null when
                // its key did not resolve and the ElementType 100 branch did not apply.
                lookUpField.NumberProperty = numberProperty;
                lookUpField.NameProperty = nameProperty;
                lookUpField.RefProperties = refProperties;
            }
        }

        /// <summary>
        /// 根据特殊字段信息创建一个简化的业务对象类型
        /// </summary>
        /// <param name="lookUpObject">特殊字段信息</param>
        /// <returns>简化的业务对象类型</returns>
        private BusinessInfo CreateSimpleBaseDataInfo(LookUpObject lookUpObject)
        {
            //创建一个新的业务对象类型
            BusinessInfo bizInfo = new BusinessInfo();
            //创建一个默认的窗体
            Form fakeForm = new Form("_BILL");
            // The number and name keys are set to the raw column names, so GetField on those keys
            // finds the fields created below, whose keys are the same names.
            fakeForm.Id = lookUpObject.FormId;
            fakeForm.PkFieldName = lookUpObject.PkFieldName;
            fakeForm.PkFieldType = lookUpObject.PkFieldType;
            fakeForm.NumberFieldKey = lookUpObject.NumberFieldName;
            fakeForm.NameFieldKey = lookUpObject.NameFieldName;
            fakeForm.MasterPKFieldName = lookUpObject.MasterIdFieldName;
            //添加到业务对象类型里面
            bizInfo.Add(fakeForm);
            //创建一个单据头实体
            HeadEntity fakeHeadEntity = new HeadEntity("FBillHead");
            // The head entity's EntryName is the lookup form id, so reference properties built
            // from these fields use that id as their entry name.
            fakeHeadEntity.TableName = lookUpObject.TableName;
            fakeHeadEntity.EntryName = fakeForm.Id;
            //添加单据头实体到业务对象类型里面
            bizInfo.Add(fakeHeadEntity);
            //如果存在编号字段
            if (!string.IsNullOrWhiteSpace(lookUpObject.NumberFieldName))
            {
                //创建一个默认的编号字段
                TextField fakeNumberField = new TextField(lookUpObject.NumberFieldName);
                // Key and FieldName are both the column name, the PropertyName is fixed to Number,
                // and the field is attached to the head entity by its key FBillHead.
                fakeNumberField.FieldName = lookUpObject.NumberFieldName;
                fakeNumberField.PropertyName = "Number";
                fakeNumberField.EntityKey = "FBillHead";
                //添加到业务对象类型里面
                bizInfo.Add(fakeNumberField);
            }
            //如果存在名称字段
            if (!string.IsNullOrWhiteSpace(lookUpObject.NameFieldName) && !StringUtils.EqualsIgnoreCase(lookUpObject.NameFieldName, lookUpObject.NumberFieldName))
            {
                //创建一个默认的名称字段
                Field fakeNameField;
                // When the name column equals the number column, ignoring case, no separate name
                // field is made, so that key exists only once. A NameFieldIsLocale of 1 gives a
                // multi-language field; any other value gives plain text.
                if (lookUpObject.NameFieldIsLocale == 1)
                {
                    fakeNameField = new MultiLangTextField(lookUpObject.NameFieldName);
                }
                else
                {
                    fakeNameField = new TextField(lookUpObject.NameFieldName);
                }
                fakeNameField.FieldName = lookUpObject.NameFieldName;
                fakeNameField.PropertyName = "Name";
                fakeNameField.EntityKey = "FBillHead";
                //添加到业务对象类型里面
                bizInfo.Add(fakeNameField);
            }
            //返回
            return bizInfo;
        }

        /// <summary>
        /// 创建简化的动态对象类型
        /// </summary>
        /// <param name="refBaseInfo">动态对象所属的元数据类型</param>
        /// <param name="info">业务对象元数据</param>
        private void CreateSimpleRefDynamicObjectType(BusinessInfo refBaseInfo, BusinessInfo info)
        {
            //声明一个基础资料存放字段的变量
            List<BaseDataField> baseDataFields = new List<BaseDataField>();
            //遍历所有的字段
            for (int index = 0; index < (refBaseInfo.Elements.Count); index = index + 1)
            {
                // Base-data fields are collected in Elements order before any of them is
                // processed.
                Element element = refBaseInfo.Elements[index];
                if (element is BaseDataField)
                {
                    baseDataFields.Add((BaseDataField)element);
                }
            }
            //遍历所有的基础资料字段
            foreach (BaseDataField baseDataField in baseDataFields)
            {
                //特别用途的外链信息不为NULL
                if (baseDataField.LookUpObject != null)
                {
                    //先动态创建一个特殊用途的业务对象类型
                    BusinessInfo info2 = CreateSimpleBaseDataInfo(baseDataField.LookUpObject);
                    // For a group field the head entity, which is entity 0 because it was the only
                    // entity added, takes the group's own table name instead of the lookup table.
                    if (baseDataField is GroupField)
                    {
                        info2.GetEntity(0).TableName = ((GroupField)baseDataField).TableName;
                        var groupField = baseDataField as GroupField;
                        if (groupField.FullPathEnable)
                        {
                            // FFullParentPath is added only when full path is enabled and some
                            // property field in info is controlled by a base-data field whose
                            // LookUpObject form id equals refBaseInfo's form id and uses the
                            // FullParentPath display type, ignoring case.
                            var persFields = info.GetFieldList().OfType<BasePropertyField>();
                            var psln = persFields.Where(a => a.ControlField is BaseDataField && (a.ControlField as BaseDataField).LookUpObject != null && (a.ControlField as BaseDataField).LookUpObject.FormId == refBaseInfo.GetForm().Id).ToList();
                            if (psln.Any(a => StringUtils.EqualsIgnoreCase(a.SrcBaseDataDisplayType, "FullParentPath")))
                            {
                                MultiLangTextField FullParentPathField = new MultiLangTextField("FFullParentPath");
                                FullParentPathField.FieldName = "FFullParentPath";
                                FullParentPathField.PropertyName = "FullParentPath";
                                FullParentPathField.EntityKey = "FBillHead";
                                info2.Add(FullParentPathField);
                            }
                        }
                    }
                    //动态设置数据来源表

                    if (baseDataField is ItemClassField)
                    {
                        // The control field is resolved in refBaseInfo; only when it is an
                        // ItemClassTypeField is ReplaceSourTable called and the head table
                        // switched to the control's ViewName, otherwise the lookup table stays.
                        ItemClassTypeField control = refBaseInfo.GetField((baseDataField as ItemClassField).ControlFieldKey) as ItemClassTypeField;
                        if (control != null)
                        {
                            ((ItemClassField)baseDataField).ReplaceSourTable(refBaseInfo);
                            info2.GetEntity(0).TableName = control.ViewName;
                        }
                    }
                    //配置字段
                    baseDataField.RefFormDynamicObjectType = info2.GetDynamicObjectType();
                    // Both types are taken after info2 is complete. The DTO type is prefixed with
                    // the main form's id and uses the main info's DTO namespaces.
                    baseDataField.RefDTOType = info2.BuildDTOTypeWithPrefix(info.GetForm().Id, info.DTONS, info.DTOServiceNS);
                    //构造动态对象类型的扩展名称
                    BuildSimpleRefDataTypeExtendName(info2, baseDataField.RefFormDynamicObjectType);
                }
            }
        }

        /// <summary>
        /// 构造简化的基础资料动态对象类型的扩展名称
        /// </summary>
        /// <param name="info">基础资料的元数据类型</param>
        /// <param name="dt">动态对象类型</param>
        private void BuildSimpleRefDataTypeExtendName(BusinessInfo info, Kingdee.BOS.Orm.Metadata.DataEntity.DynamicObjectType dt)
        {
            //使用 StringBuilder
            StringBuilder sb = new StringBuilder();
            //处理所有的字段
            var fields = info.GetFieldList().OrderBy(p => p.Key).Select(p => p.Key);
            // Keys are sorted with the default string comparer and joined without separators; for
            // a type named T with fields FNumber and FName the extended name becomes
            // T.FNameFNumber, so metadata with the same field set gets the same name.
            foreach (var f in fields)
            {
                sb.Append(f);
            }
            //构造新的名称
            dt.ExtendName = string.Format("{0}.{1}", dt.Name, sb.ToString());
        }
    }
}
