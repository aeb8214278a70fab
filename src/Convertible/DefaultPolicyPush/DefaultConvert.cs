/*
 * Two conversion steps for pushing bills from a source form to a target form. MappingMainOrgAction
 * passes the target entity set through to its output and gives each header entity a main
 * organization: the configured default, or the mapped source organization when that value is
 * positive. For whichever organization applies, it checks the chosen target bill type against the
 * data rules on bill types and throws when the type is excluded. ValidatePermissionAction keeps
 * only push results whose organization the user holds a fixed permission item for, and throws when
 * none remain. Both steps read the "ValidatePermission" option, and when it is true both skip
 * their data-rule checks.
 */
using Kingdee.BOS.App.Core.Convertible.DefaultPolicyPush;
using Kingdee.BOS.App.Core.Convertible.GetSourceFieldValue;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Objects;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyPush
{
    /// <summary>
    /// 主组织映射动作
    /// </summary>
    public sealed class MappingMainOrgAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        [InputProperty]
        public Context Context { get; set; }

        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }

        /// <summary>
        /// Default main organization ID, written to every header entity before any mapping is
        /// applied.
        /// </summary>
        [InputProperty]
        public long TargetMainOrgID { get; set; }

        [InputProperty]
        public ExtendedDataEntitySet PushTargetExtendedDataEntities { get; set; }

        /// <summary>
        /// 字段换名KEY对应PROPERTY字典
        /// </summary>
        [InputProperty]
        public Dictionary<string, string> DicFieldAlias { get; set; }

        /// <summary>
        /// Receives the same set object as PushTargetExtendedDataEntities, so changes made here act
        /// on the input set.
        /// </summary>
        [OutputProperty]
        public ExtendedDataEntitySet TargetExtendedDataEntities { get; set; }

        [InputProperty]
        public string TargetBillTypeId { get; set; }

        /// <summary>
        /// 操作选项
        /// </summary>
        [InputProperty]
        public OperateOption Option { get; set; }

        public override void Do()
        {
            //将转换字段赋给输出字段 解决属性中只给了一个支持P有转换的问题，一旦输出属性有属性了，则会将DataEntities清空
            TargetExtendedDataEntities = PushTargetExtendedDataEntities;

            var targetOrgField = default(OrgField);

            // The org field comes back through the out parameter. When it is null the method
            // returns, and the input entities have already been passed through unchanged.
            var targetOrgFieldMap = ConvertHelper.GetMainOrgMap(TargetBusinessInfo, Configuration, out targetOrgField);
            //如果下推单没有主组织，不做处理
            if (targetOrgField == null)
                return;

            // Only header-level entities get a main organization.
            var targetDataEntities = TargetExtendedDataEntities.FindByEntityKey("FBillHead");
            bool isValidateDataRulePermission = false;
            // If the option is absent, TryGetVariableValue leaves the flag false, so the data-rule
            // checks run.
            Option.TryGetVariableValue<bool>("ValidatePermission", out isValidateDataRulePermission);//reason:发票套打时目标单的主组织和源单一致
            foreach (var targetDataEntity in targetDataEntities)
            {
                var isSetTaget = false;
                // The default is set first, so the entity still has an organization when there is
                // no mapping or the source value is null or not positive.
                targetOrgField.RefIDDynamicProperty.SetValue(targetDataEntity.DataEntity, TargetMainOrgID);
                if (targetOrgFieldMap != null && !string.IsNullOrWhiteSpace(targetOrgFieldMap.SourceFieldKey))
                {
                    // Source rows are stored on the entity under ConvSourceExtKey. The "as" cast
                    // yields null if they are not a List<DynamicObject>.
                    var sourceOrgFieldMap = targetDataEntity[ConvertHelper.ConvSourceExtKey];

                    //reason:289042，根据映射取得的主组织ID可能在系统中是不存在的，导致带出组织（带出主组织对应的BOS组织）一直异常，因此增加存在性判断和抛错提示，解决问题
                    AutoMode autoModeParams = new AutoMode
                    {
                        DataObjects = sourceOrgFieldMap as List<DynamicObject>,
                        //源单映射字段KEY基本都带有数据层和实体层，如：FBillHead.realOrg，但是动态对象属性都是基础属性名称，因此需要先换名
                        PropertyName = DicFieldAlias[targetOrgFieldMap.SourceFieldKey]
                    };

                    var sourceOrgFieldValue = autoModeParams.SoureValue();

                    // A null or non-positive value, such as 0, keeps the default set above.
                    if ((sourceOrgFieldValue != null) && (Convert.ToInt64(sourceOrgFieldValue) > 0))
                    {
                        // 如果取到主组织和设置的主组织不同，需要检查数据权限
                        if (Convert.ToInt64(sourceOrgFieldValue) != TargetMainOrgID && !isValidateDataRulePermission)
                        {
                            // Marks that the bill type was already checked against the source
                            // organization, so the check against the default organization below is
                            // skipped.
                            isSetTaget = true;
                            bool bExistDataRuleFilter = false;
                            List<DynamicObject> lstTarBillType = GetBillTypeByDataRule(TargetBusinessInfo.GetForm().Id, Convert.ToInt64(sourceOrgFieldValue), out bExistDataRuleFilter);
                            // Throws only when a data-rule filter exists, a target bill type ID is
                            // given, and that ID is missing from the allowed list. If the filter
                            // exists but the list comes back empty, no ID matches, so this throws.
                            if (bExistDataRuleFilter && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(TargetBillTypeId) && null != lstTarBillType && !lstTarBillType.Any(p => p["Id"].ToString().Equals(TargetBillTypeId)))
                            {
                                var message = ResManager.LoadKDString("不符合下推条件", "002002030001807", SubSystemType.BOS);
                                throw new KDExceptionValidate("convert", message, ResManager.LoadKDString("所选单据类型由于数据授权，不允许下推", "002002000003398", SubSystemType.BOS));
                            }
                        }

                        // Overwrites the default even when the value equals TargetMainOrgID or the
                        // validation flag is set. For example, with a default of 100 and a source
                        // value of 200, the entity ends with 200, after bill types were checked
                        // for organization 200.
                        targetOrgField.RefIDDynamicProperty.SetValue(targetDataEntity.DataEntity, sourceOrgFieldValue);
                    }
                }

                // Reached when the source organization was absent, equal to the default, or not
                // checked. In those cases the bill type is checked against TargetMainOrgID
                // instead.
                if (!isSetTaget && !isValidateDataRulePermission)//reason:发票套打时目标单的主组织和源单一致
                {
                    bool bDtorExistDataRuleFilter = false;
                    List<DynamicObject> lstDftTarBillType = GetBillTypeByDataRule(TargetBusinessInfo.GetForm().Id, TargetMainOrgID, out bDtorExistDataRuleFilter);
                    if (bDtorExistDataRuleFilter && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(TargetBillTypeId) && null != lstDftTarBillType && !lstDftTarBillType.Any(p => p["Id"].ToString().Equals(TargetBillTypeId)))
                    {
                        var message = ResManager.LoadKDString("不符合下推条件", "002002030001807", SubSystemType.BOS);
                        throw new KDExceptionValidate("convert", message, ResManager.LoadKDString("所选单据类型由于数据授权，不允许下推", "002002000003398", SubSystemType.BOS));
                    }
                }
            }
        }
        /// <summary>
        /// Returns the bill types for the given form that pass the current user's data-rule filter
        /// for the organization. The out flag tells callers whether any filter applied at all.
        /// </summary>
        private List<DynamicObject> GetBillTypeByDataRule(string fromid, long mainorgid, out bool bExistDataRuleFilter)
        {
            bExistDataRuleFilter = false;
            List<DynamicObject> lstBillType = new List<DynamicObject>();
            DataRuleFilterParamenter fpara = new DataRuleFilterParamenter("BOS_BillType");
            fpara.ParentFormId = fromid;
            fpara.IsLookUp = true;
            // A zero organization leaves OrgId unset on the filter parameter.
            if (mainorgid != 0)
            {
                fpara.OrgId = mainorgid;
            }
            DataRuleFilterObject datruleFilter = ServiceFactory.GetPermissionService(Context).LoadDataRuleFilter(Context, fpara); //获取数据过滤权限              
            // With no filter string, the method returns an empty list and a false flag, which
            // callers treat as allowed.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(datruleFilter.FilterString))
            {
                bExistDataRuleFilter = true;
                FormMetadata billTypeMeta = ServiceFactory.GetMetaDataService(Context).Load(Context, "BOS_BillType", true) as FormMetadata;
                if (billTypeMeta != null)
                {
                    QueryBuilderParemeter queryParam = new QueryBuilderParemeter();
                    queryParam.FormId = "BOS_BillType";
                    // Restricts rows to the given form ID, with single quotes doubled, and adds
                    // the data-rule filter.
                    queryParam.FilterClauseWihtKey = " FBILLFORMID = '" + (fromid ?? string.Empty).Replace("'", "''") + "' AND " + datruleFilter.FilterString;
                    DynamicObject[] dOData = ServiceFactory.GetViewService(Context).Load(Context, billTypeMeta.BusinessInfo.GetDynamicObjectType(), queryParam);
                    lstBillType = dOData.ToList();
                }
            }
            return lstBillType;
        }
    }

    /// <summary>
    /// 验证下推权限
    /// </summary>
    public sealed class ValidatePermissionAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        /// <summary>
        /// 上下文
        /// </summary>
        [InputProperty]
        public Context Context { get; set; }

        /// <summary>
        /// 源业务对象
        /// </summary>
        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        /// <summary>
        /// 目标业务对象
        /// </summary>
        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }

        /// <summary>
        /// 单据转换插件代理
        /// </summary>
        [InputProperty]
        public ConvertPlugInProxy EventProxy { get; set; }

        /// <summary>
        /// 目标数据区的数据实体集合
        /// </summary>
        [InputProperty]
        public ExtendedDataEntitySet TargetExtendedDataEntities { get; set; }

        /// <summary>
        /// 操作选项
        /// </summary>
        [InputProperty]
        public OperateOption Option { get; set; }

        /// <summary>
        /// 动态对象集合
        /// </summary>
        [InputProperty, OutputProperty]
        public IEnumerable<object> PushResult { get; set; }

        public override void Do()
        {
            // 界面传入进来的是不判断数据权限
            bool isValidateDataRulePermission = false;
            // A true flag, passed in from the interface, skips the whole permission filter.
            Option.TryGetVariableValue<bool>("ValidatePermission", out isValidateDataRulePermission);
            if (isValidateDataRulePermission)
            {
                return;
            }

            // 单据不启用使用权限
            if (TargetBusinessInfo.GetForm().SupportPermissionControl == (int)SupportFunctionStatus.N)
            {
                return;
            }

            OrgField orgField = TargetBusinessInfo.MainOrgField;
            // Multiple-main-business-object forms use their create-organization field, when one is
            // configured, in place of the main organization field.
            if (TargetBusinessInfo.GetForm().ElementType == (int)BOSEnums.Enu_ElementType.ElementType_MultipleMainBO && !string.IsNullOrWhiteSpace(TargetBusinessInfo.GetForm().CreateOrgFieldKey))
            {
                // The "as" cast gives null if the key does not name an org field, and the method
                // then returns at the null check below.
                orgField = TargetBusinessInfo.GetField(TargetBusinessInfo.GetForm().CreateOrgFieldKey) as OrgField;
            }

            if (orgField == null)
            {
                return;
            }

            // 需要判断是否具有新增权限
            BusinessObject businessObj = new BusinessObject();
            businessObj.Id = TargetBusinessInfo.GetForm().Id;
            var permissionServ = ServiceHelper.GetService<IPermissionService>();
            // Gets the IDs of the organizations in which the user holds the permission item
            // identified by this fixed ID for the target form.
            var orgIds = permissionServ.GetPermissionOrg(this.Context, businessObj, "fce8b1aca2144beeb3c6655eaf78bc34");
            // The query is lazy, so it runs again at Count and on each later enumeration. Each
            // element must be a DynamicObject, and its organization reference ID is converted to
            // long before the lookup.
            var filterPushResults = from DynamicObject obj in PushResult where orgIds.Contains(Convert.ToInt64(orgField.RefIDDynamicProperty.GetValue(obj))) select obj;

            // An empty PushResult also leads to this exception.
            if (filterPushResults.Count() == 0)
            {
                throw new KDException("###", string.Format(ResManager.LoadKDString("没有“{0}”的新增权限。",
                    "002002030013297"
                    , SubSystemType.BOS),
                    TargetBusinessInfo.GetForm().Name));
            }
            else
            {
                // Results from organizations without the permission are dropped, and only the
                // remaining objects are passed on.
                PushResult = filterPushResults;
            }
        }
    }
}
