/*
 * Fills in derived form metadata and updates related database rows while form metadata is
 * processed. For flex group fields it resolves the flex type, item properties, display format,
 * layout and generated data and DTO types. It rewrites bill type and bill code rule rows from the
 * old form id to the new one. It fills the shared _dicNeedProperty map with the properties that
 * expressions reach through dotted field references. It assigns per-locale compare types to date
 * fields from the shared _dctCompareType cache, and attaches enabled network control objects to
 * form operations by operation id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using System.Collections.Concurrent;
using System.Reflection;
using Kingdee.BOS.App.Core.PreInsertData;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Orm;
using Kingdee.BOS.App.Data;
using System.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Util;


using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.App.Core.NetworkCtrl;
using Kingdee.BOS.Core.Bill;

using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    public partial class FormMetaServicePlugIn : AbstractMetadtaServicePlugIn
    {
        #region 核算维度属性处理

        /// <summary>
        /// Enriches each field implementing IRelatedFlexGroupField in place; fields whose flex type
        /// cannot be resolved are skipped. It throws a KDException when the linked flex form refers
        /// back to the form being saved. Otherwise it sets up the related business info and layout,
        /// and builds a dynamic object type and a DTO type for the field.
        /// </summary>
        private void CreateFlexFieldRefProperties(FormMetadata metaData, BusinessInfo info)
        {

            IRelatedFlexGroupField field = null;
            IRelatedFlexGroupFieldAppearance flexApp = null;
           
            List<Field> flexFieldList = info.GetFieldList().FindAll(p => p is IRelatedFlexGroupField);


            if (flexFieldList != null && flexFieldList.Count > 0)
            {

                SystemParameterService syService = new SystemParameterService();
                // Read once before the loop and looked up per field by flex form id further down.
                var dict = syService.GetFlexDimFormatType(this.Context);


                foreach (var element in flexFieldList)
                {
                    field = element as IRelatedFlexGroupField;
                    FlexService service = new FlexService();
                    // Every later step depends on this result, so a null flex type leaves the
                    // field's other properties untouched.
                    field.BDFlexType = service.GetFlexType(this.Context, field.RelatedBDFlexItemLinkField);
                    if (field.BDFlexType != null)
                    {


                        // Item properties come from the flex type's own form id, not from the link
                        // field value.
                        field.ItemPropertys = service.GetFlexItemPropertys(this.Context, field.BDFlexType.FormId);

                        //单据格式是否为空，为空则采用核算维度本身的格式
                        if (field.FlexDisplayFormat == FlexType.Format.Unknow)
                        {
                            // A field-level format other than Unknow wins over the flex type's own
                            // display format.
                            field.FlexDisplayFormat = field.BDFlexType.DisplayFormat;
                        }


                        // A form may not be used as a flex dimension of itself. The error text is
                        // chosen by the link value: BD_FLEXSITEMDETAILV gets the
                        // auxiliary-property message, any other value gets the
                        // accounting-dimension message.
                        if (service.IsExistRefSelf(this.Context, field.RelatedBDFlexItemLinkField, metaData.Id))
                        {
                            if (field.RelatedBDFlexItemLinkField.EqualsIgnoreCase("BD_FLEXSITEMDETAILV"))
                            {
                                throw new KDException("", String.Format(ResManager.LoadKDString("{0}表单包含辅助属性字段[{1}],不允许定义为辅助属性。", "002420000003983", SubSystemType.BOS), info.GetForm().Name, element.Name));
                            }
                            else
                            {
                                throw new KDException("", String.Format(ResManager.LoadKDString("{0}表单包含核算维度字段[{1}],不允许定义为核算维度。", "002420000003984", SubSystemType.BOS), info.GetForm().Name, element.Name));
                            }

                        }


                        if (!ObjectUtils.IsNullOrEmpty(field.RelatedBDFlexItemLinkField))
                        {
                            FormMetadata formMeta = GetFormMetadata(field.RelatedBDFlexItemLinkField);
                            //ref实体绑定的formMetadata元数据

                            //绑定关系有点乱，maintain关系需要维护的表和ref实体，要subentity显示，不需要提交ref实体信息
                            field.RelateFlexBusinessInfo = formMeta.BusinessInfo;

                            // Appearance is looked up by the field key. When it is missing or not
                            // an IRelatedFlexGroupFieldAppearance, the ref object type and DTO
                            // type stay unset, while the business info above is already assigned.
                            Appearance app = metaData.GetLayoutInfo().GetAppearance(element.Key);
                            if (app != null)
                            {
                                flexApp = app as IRelatedFlexGroupFieldAppearance;

                                if (flexApp != null)
                                {
                                    //设置自定义核算项web元素信息
                                    flexApp.RelateFlexLayoutInfo = formMeta.GetLayoutInfo();
                                    //设置自定义核算项数据对象
                                    var flextBuz = CreateRelateFlexDataInfo(formMeta, (RelatedFlexGroupFieldAppearance)app);
                                    // The synthetic business info becomes the field's dynamic
                                    // object type, and its DTO is built with the current form's
                                    // DTO namespaces.
                                    var flextType = flextBuz.GetDynamicObjectType();
                                    var flextDTO = flextBuz.BuildDTOTypeWithPrefix(formMeta.Id, info.DTONS, info.DTOServiceNS);
                                    // The DTO name combines the flex form id and the field key,
                                    // e.g. form id F1 and key FA give F1_FA. Two flex fields
                                    // pointing to the same flex form therefore still get distinct
                                    // DTO names.
                                    string name = formMeta.Id + "_" + element.Key;
                                    flextDTO.Name = name;
                                    ((RelatedFlexGroupField)element).RefFormDynamicObjectType = flextType;
                                    ((RelatedFlexGroupField)element).RefDTOType = flextDTO;

                                }
                            }
                        }

                        // Flex types with no entry in the format dictionary keep whatever
                        // DimFormatType the field already had.
                        if (dict.ContainsKey(field.BDFlexType.FormId))
                        {
                            field.DimFormatType = dict[field.BDFlexType.FormId];
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Builds a flat business info that mirrors the flex form's layout. It contains a _BILL
        /// form carrying the flex form's id, one head entity FBillHead, and one TextField per field
        /// appearance, whatever the original field type.
        /// </summary>
        private BusinessInfo CreateRelateFlexDataInfo(FormMetadata formMeta, RelatedFlexGroupFieldAppearance flexAp)
        {
            LayoutInfo layoutInfo = formMeta.GetLayoutInfo();
            BusinessInfo businessInfo = new BusinessInfo();



            Form form = new Form("_BILL");
            form.Id = formMeta.Id;

            businessInfo.Add(form);

            HeadEntity head = new HeadEntity("FBillHead");
            // The head entity's entry name is the flex form id.
            head.EntryName = form.Id;
            businessInfo.Add(head);

            // Ordering by Tabindex makes the generated fields follow the flex form's tab order.
            var controlList = from n in layoutInfo.GetFieldAppearances()
                              orderby n.Tabindex
                              select n;

            foreach (var p in controlList)
            {
                //创建自定义核算项数据对象实体
                string key = String.Format("{0}__{1}", flexAp.Key.ToUpperInvariant(), p.Key.ToUpperInvariant());
                TextField field = new TextField(key);
                field.FieldName = "$$" + key;
                field.PropertyName = key;
                field.EntityKey = "FBillHead";
                businessInfo.Add(field);
            }


            return businessInfo;
        }

        #endregion

        #region 保存时自动设置档案的单据类型OID和编码规则的FormID为表单FormId

        /// <summary>
        /// 更新单据类型元数据中的表单ID,如果表单无单据类型字段则删除单据类型
        /// </summary>
        private void UpdateNeedBillType()
        {
            // Dev and Krdc metadata is left alone, so neither bill types nor their form ids are
            // touched.
            if (base.Metadata.DevType == Enu_DevType.Dev || base.Metadata.DevType == Enu_DevType.Krdc)
            {
                return;
            }

            // Locale 0 runs first, then one pass per language in use, so bill type data is
            // generated and updated for each of those locales.
            UpdateNeedBillType(0);

            //替换数据类型中的表单id

            foreach (int ilocaleId in Context.UseLanguageIds)
            {
                UpdateNeedBillType(ilocaleId);
            }


            // The existence of a BillTypeField anywhere in the business info decides between
            // renaming the bill type rows and deleting them.
            var ob = from o in ((FormMetadata)base.Metadata).BusinessInfo.Elements where o is BillTypeField select o;

            //如果Form元素内无单据类型则删除
            if (ob.FirstOrDefault() != null)
            {
                #region 更新表单id
                //更新表单id
                List<SqlParam> paramters = new List<SqlParam>();
                paramters.Add(new SqlParam("@NewFormID", DbType.String, base.Metadata.Id));
                paramters.Add(new SqlParam("@OldFormID", DbType.String, base.Metadata.OldId));

                // Every T_BAS_BILLTYPE row that still points at the old form id is moved to the
                // current id. When the two ids are equal, the statement rewrites the same value.
                DBUtils.Execute(Context, "UPDATE T_BAS_BILLTYPE SET FBILLFORMID=@NewFormID WHERE FBILLFORMID = @OldFormID", paramters); 
                #endregion
            }
            else
            {
                DeleteBillType();
            }
        }

        /// <summary>
        /// 更新单据类型中的表单id
        /// </summary>
        private void UpdateNeedBillType(int ilocaleId)
        {
            NeedTypeBillPIDService service = new NeedTypeBillPIDService();

            // Pre-insert data is generated per locale from the current metadata; a null result
            // ends this pass with no update.
            IEnumerable<IPreInsertData> perInsertData = service.Generate(Context, (FormMetadata)base.Metadata, ilocaleId);

            if (perInsertData == null)
            {
                return;
            }

            foreach (var data in perInsertData)
            {
                // Only NeedTypeBill items receive the old form id before the update call; other
                // items are passed to ExecuteUpdate unchanged.
                if (data is NeedTypeBill)
                {
                    ((NeedTypeBill)data).FormOldId = base.Metadata.OldId;
                }
                service.ExecuteUpdate(Context, data, false);
            }
        }

        /// <summary>
        /// 更新编码规则中的表单id
        /// </summary>
        private void UpdateBillCodeRule()
        {
            // Only bill and basic data models carry code rules; other model types return with no
            // change.
            if (base.Metadata.ModelTypeId == ModelType.ModelType_Bill || base.Metadata.ModelTypeId == ModelType.ModelType_BasicData)
            {
                string old_formid = base.Metadata.OldId;
                string new_formid = base.Metadata.Id;

                // Without an old id there is nothing to rename from.
                if (old_formid == null)
                {
                    return;
                }

                // The comparison is ordinal and therefore case-sensitive, so changing only the
                // letter case of the form id still runs the update.
                if (!old_formid.Equals(new_formid, StringComparison.Ordinal))
                {
                    string updateSql = "UPDATE T_BAS_BILLCODERULE SET FBILLFORMID = @NewFormID WHERE FBILLFORMID = @OldFormID";
                    List<SqlParam> paramters = new List<SqlParam>()
                {
                    new SqlParam("@NewFormID",DbType.String,new_formid),
                    new SqlParam("@OldFormID",DbType.String,old_formid)
                };

                    DBUtils.Execute(Context, updateSql, paramters);
                }
            }
        }
        #endregion 

        #region 添加基础资料字段展示属性处理

        /// <summary>
        /// 为基础资料字段添加比必要显示的属性字段
        /// </summary>
        private void GetNeedPropertyForBaseField()
        {
            // Gathers into _dicNeedProperty the referenced properties from three sources:
            // condition validations on form operations, double-click actions, and field update
            // actions. Entries are keyed by the part before the dot.
            var metaData = this.Metadata as FormMetadata;

            if (metaData != null)
            {
                Form form = metaData.BusinessInfo.GetForm();
                List<FormOperation> lst = form.FormOperations;

                //定义关联的事件
                foreach (FormOperation op in lst)
                {
                    List<AbstractValidation> valiations = op.Validations;
                    if (valiations == null)
                    {
                        // A null validation list is replaced by an empty list stored back on the
                        // operation, so later readers see a non-null list.
                        valiations = op.Validations = new List<AbstractValidation>();
                    }

                    foreach (AbstractValidation valiation in valiations)
                    {
                        // Matches when the runtime type is ConditionValidation itself or one of
                        // its base types; a subclass of ConditionValidation does not match this
                        // test.
                        if (valiation.GetType().IsAssignableFrom(typeof(ConditionValidation)))
                        {
                            string express = valiation.Express;
                            //获取属性字段

                            AddNeedPropByExpress(express);


                        }
                    }
                }

                //定义双击事件
                List<FormBusinessService> doubleActions = form.ListDbClickActions;
                // Double-click actions pass no field, so their RunFL parameters add nothing in
                // AddNeedPropByTakeBaseData; only their preconditions and Set parameters
                // contribute here.
                foreach (FormBusinessService service in doubleActions)
                {
                    string precondition = service.PreCondition;
                    AddNeedPropByExpress(precondition);
                    if (service.ActionId == (long)Enu_FormBusinessServiceActionId.Set || service.ActionId == (long)Enu_FormBusinessServiceActionId.RunFL)
                    {
                        AddNeedPropByBussiness(service);
                    }
                }
                //定义相关字段更新事件

                List<Field> fields = metaData.BusinessInfo.GetFieldList();

                // Update actions pass their owning field, so RunFL assignments are recorded under
                // that field's key.
                foreach (var field in fields)
                {
                    List<FormBusinessService> updates = field.UpdateActions;

                    foreach (FormBusinessService service in updates)
                    {
                        string precondition = service.PreCondition;
                        AddNeedPropByExpress(precondition);
                        if (service.ActionId == (long)Enu_FormBusinessServiceActionId.Set || service.ActionId == (long)Enu_FormBusinessServiceActionId.RunFL)
                        {
                            AddNeedPropByBussiness(service, field);
                        }
                    }
                }


            }
        }

        /// <summary>
        /// 根据动态表单事件获取表达式字段
        /// </summary>
        /// <param name="srv"></param>
        private void AddNeedPropByBussiness(FormBusinessService srv, Field field = null)
        {

            // Strips JSON-style brackets, quotes and backslashes from Parameters. For example,
            // ["a=b.c"] becomes a=b.c before it is parsed.
            string value = srv.Parameters.Replace("[\"", "").Replace("\"]", "");
            value = value.Replace("\\", "");
            switch (srv.ActionId)
            {
                case (long)Enu_FormBusinessServiceActionId.Set:
                    // Set parameters are parsed as an ordinary expression.
                    AddNeedPropByExpress(value);
                    break;
                case (long)Enu_FormBusinessServiceActionId.RunFL:
                    // RunFL parameters are a comma-separated list of target=source pairs, each
                    // handled separately.
                    string[] strArray = value.Split(',');
                    foreach (string opt in strArray)
                    {
                        AddNeedPropByTakeBaseData(field, opt);
                    }
                    break;
                default:
                    break;
            }
        }

        private void AddNeedPropByTakeBaseData(Field field, string express)
        {
            // Only entries with exactly one '=' are used, and only when a field was given. For
            // example, fX = FMaterial.FName yields FName, stored as fname under the field's
            // lowercased key. A source with three or more dot parts yields its first part instead.
            string[] splits = express.Split('=');
            if (field != null && splits.Length == 2)
            {
                string value = splits[1].Trim();
                string[] exps = value.Split('.');
                if (exps.Length == 2)
                {
                    value = exps[1].Trim();
                }
                else
                {
                    value = exps[0].Trim();
                }

                List<string> needProp = null;
                // Keys and property names are lowercased here, while AddNeedPropByExpress stores
                // them exactly as parsed.
                if (_dicNeedProperty.ContainsKey(field.Key.ToLowerInvariant()))
                {
                    needProp = _dicNeedProperty[field.Key.ToLowerInvariant()];
                    // The Contains check keeps each property name at most once per key.
                    if (!needProp.Contains(value.ToLowerInvariant()))
                    {
                        needProp.Add(value.ToLowerInvariant());
                    }
                }
                else
                {
                    needProp = new List<string>();
                    needProp.Add(value.ToLowerInvariant());
                    _dicNeedProperty.Add(field.Key.ToLowerInvariant(), needProp);

                }
            }
        }

        /// <summary>
        /// 根据表达式解析出属性字段
        /// </summary>
        /// <param name="express"></param>
        private void AddNeedPropByExpress(string express)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(express))
                {
                    return;
                }

                // An expression without a dot cannot reference a property, so parsing is skipped.
                if (express.IndexOf(".") < 0)
                {
                    return;
                }

                // Variables come from the expression parser. For example, FMaterialId.FNumber =
                // 'x' yields FMaterialId.FNumber, which records FNumber under FMaterialId.
                string[] strArray = CalcExprParser.GetExprVariables(express);

                if (strArray == null)
                {
                    return;
                }

                strArray = (from p in strArray
                            select p.Replace("\"", "")).ToArray();
                foreach (string str in strArray)
                {
                    string[] prop = str.Split('.');
                    // Only the first two dot segments are used: A.B.C records B under A, and C is
                    // dropped.
                    if (prop.Length > 1)
                    {
                        List<string> needProp = null;
                        if (_dicNeedProperty.ContainsKey(prop[0]))
                        {
                            needProp = _dicNeedProperty[prop[0]];
                            if (!needProp.Contains(prop[1]))
                            {
                                needProp.Add(prop[1]);
                            }
                        }
                        else
                        {
                            needProp = new List<string>();
                            needProp.Add(prop[1]);
                            _dicNeedProperty.Add(prop[0], needProp);
                        }


                    }
                }
            }
            catch (Exception)
            {
            } 
        }
        #endregion

        #region 添加日期过滤方案

        private void CreateDateItems(BusinessInfo info)
        {
            // Only DateTimeField instances are considered.
            List<DateTimeField> lst = new List<DateTimeField>(info.GetFieldList().Where(p => p is DateTimeField).Select(p => (DateTimeField)p));

            List<CompareType> compareList;
            // The compare type list is cached per user locale LCID, and a cache miss loads and
            // stores it through SetCompareType.
            if (_dctCompareType.ContainsKey(Context.UserLocale.LCID))
            {
                compareList = _dctCompareType[Context.UserLocale.LCID];
            }
            else
            {
                compareList = SetCompareType();
            }

            // Without compare types no date field is changed.
            if (compareList == null || compareList.Count == 0)
            {
                return;
            }
            foreach (DateTimeField field in lst)
            {
                string[] groupids;
                // Fields with a blank ConditionType keep their current CompareTypeInfo.
                if (!field.ConditionType.IsNullOrEmptyOrWhiteSpace())
                {
                    groupids = field.ConditionType.Split(',');
                    if (groupids != null && groupids.Length > 0)
                    {
                        // Keeps the compare types whose GroupID text matches a listed id. For
                        // example, ConditionType 1,3 keeps groups 1 and 3. Ids are compared as
                        // split, without trimming, so 1, 3 would not match group 3.
                        field.CompareTypeInfo = compareList.Where(p => groupids.Contains(p.GroupID.ToString())).ToList();
                    }
                }
            }
        }

        private List<CompareType> SetCompareType()
        {
            // Writes to the shared per-locale cache happen under a lock on the dictionary itself.
            lock (_dctCompareType)
            {
                List<CompareType> compareList = CommonFilterReadercs.GetCompareType(Context, "");
                _dctCompareType[Context.UserLocale.LCID] = compareList;
                return compareList;
            }
        }

        private void LoadNetworkCtrlObjects(Form form)
        {
            // Single quotes in the form id are doubled for the SQL literal, e.g. a'b becomes a''b;
            // a null id becomes an empty string. Only type 6 objects with FStart '1' are loaded.
            string filter = string.Format(" FMetaObjectID = '{0}' and ftype={1}  and FStart = '1'  ", (form.Id ?? string.Empty).Replace("'", "''"), 6);
            var repo = new NetworkCtrlObjRepository(this.Context);
            var allNetWorks = repo.GetNetworkCtrlObjs(filter).ToList();
            if (allNetWorks == null || allNetWorks.Count == 0)
            {
                return;
            }
            Dictionary<string, NetworkCtrlObject> dict = new Dictionary<string, NetworkCtrlObject>();
            foreach (var networkobj in allNetWorks)
            {
                string opId = networkobj.OperationId;
                // When several objects share an operation id, the later one overwrites the earlier
                // in the map.
                dict[opId] = networkobj;
            }
            NetworkCtrlObject obj = null;
            foreach (FormOperation op in form.FormOperations)
            {
                obj = null;
                // Operations without a matching object keep their existing NetworkCtrlObject
                // value.
                if (dict.TryGetValue(op.Id, out obj))
                {
                    op.NetworkCtrlObject = obj;
                }
            }
            return;
        }
        #endregion 
    }
}
