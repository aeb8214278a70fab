/*
 * Works out, for a document conversion rule and the source rows a user selected, which business
 * organization the generated target document should default to and which organizations may be
 * offered for it. Each public path loads the target form's metadata, finds the default convert
 * policy's field map onto the target's main organization field, and then reads the mapped source
 * field. It reads that field through ExecQuery, which limits a query to the selected primary keys
 * by joining a table-valued parameter. For the optional-org list it intersects the user's
 * permitted organizations with those allowed by the org field's function setting. It can also
 * widen the list through business-relation filters when source rows carry only a business-org
 * value.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Resource;
using Kingdee.BOS.KDThread;

namespace Kingdee.BOS.App.Core.Convertible
{
    #region ConvertDataService 单据转换业务数据服务
    /// <summary>
    /// 单据转换业务数据服务
    /// </summary>
    class ConvertDataService : AppServerObject
    {
        #region 构造函数
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="ctx"></param>
        internal ConvertDataService(Context ctx)
            : base(ctx)
        {

        }
        #endregion

        #region GetDefaultOrgId 获取转换后单据的默认业务组织
        /// <summary>
        /// 获取当前选中数据的默认业务组织
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="selectedRows"></param>
        /// <returns></returns>
        internal long GetDefaultOrgId(ConvertRuleElement rule, ListSelectedRowCollection selectedRows)
        {
            // Converts the collection to an array and passes it to the array overload, so both
            // overloads behave the same.
            return this.GetDefaultOrgId(rule, selectedRows.ToArray());
        }

        /// <summary>
        /// 获取当前选中数据的默认业务组织
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="selectedRows"></param>
        /// <returns></returns>
        internal long GetDefaultOrgId(ConvertRuleElement rule, ListSelectedRow[] selectedRows)
        {
            // Target metadata is always loaded here, because the main organization field decides
            // whether there is anything to default at all.
            MetadataXmlReader reader = new MetadataXmlReader(this.Context);
            BusinessInfo targetInfo = ((FormMetadata)reader.Load(rule.TargetFormId, true, true)).BusinessInfo;
            // 目标单未设计主业务组织
            if (targetInfo.MainOrgField == null)
            {
                return 0;
            }
            // Only the first DefaultConvertPolicyElement among the rule's policies is used, and
            // within it only the first field map whose target is the main org field.
            DefaultConvertPolicyElement defaultConvert = rule.Policies.Where(t => (t as DefaultConvertPolicyElement) != null).FirstOrDefault() as DefaultConvertPolicyElement;
            FieldMapElement orgFieldMap = defaultConvert.FieldMaps.Where(t => t.TargetFieldKey == targetInfo.MainOrgField.Key).FirstOrDefault() as FieldMapElement;
            // 业务组织字段为空
            if (orgFieldMap == null)
            {
                return 0;
            }
            string sourceFieldKey = orgFieldMap.SourceFieldKey;
            if (string.IsNullOrWhiteSpace(sourceFieldKey))
            {
                return 0;
            }

            // Source metadata is loaded only after a usable mapping exists, which saves a metadata
            // load when the method returns 0 early.
            BusinessInfo sourceInfo = ((FormMetadata)reader.Load(rule.SourceFormId, true, true)).BusinessInfo;
            Field sourceField = sourceInfo.GetField(sourceFieldKey);
            QueryBuilderParemeter paramterer = new QueryBuilderParemeter();

            //源单组织不为空
            paramterer.FilterClauseWihtKey = string.Format(" {0} is not null ", sourceFieldKey);
            // The "is not null" filter drops rows whose organization is unset, so the first row
            // returned already carries a value.
            DynamicObjectCollection dycs = this.ExecQuery(selectedRows, sourceFieldKey, sourceInfo, sourceField, paramterer);
            if (dycs == null || dycs.Count == 0)
            {
                return 0;
            }
            // Only the first returned row counts; when the selected rows hold different
            // organizations, the rest are ignored.
            return Convert.ToInt64(dycs[0][sourceFieldKey]);
        }
        #endregion

        #region GetTargetOptionalOrgs 获取转换后单据的可选业务组织
        /// <summary>
        /// 获取转换后单据的可选业务组织
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        internal GetTargetOptionalOrgsResult GetTargetOptionalOrgs(GetTargetOptionalOrgsArgs args)
        {
            // The reader is used only when the arguments do not already carry target or source
            // metadata.
            MetadataXmlReader reader = new MetadataXmlReader(this.Context);
            GetTargetOptionalOrgsResult result = new GetTargetOptionalOrgsResult();
            ConvertRuleElement rule = args.Rule;

            //目标单的业务信息
            BusinessInfo targetInfo = args.TrgBusinessInfo;
            if (targetInfo == null)
            {
                targetInfo = ((FormMetadata)reader.Load(rule.TargetFormId, true, true)).BusinessInfo;
            }
            // Without a main org field neither flag is meaningful, so OrgIds stays empty and the
            // org control is hidden.
            if (targetInfo.MainOrgField == null)
            {
                result.WithMainOrg = false;
                result.ShowTargetOrgControl = false;
                return result;
            }
            result.WithMainOrg = true;

            #region 目标单可选业务组织
            //查询用户有权限的业务组织
            //然后校验业务组织功能
            HashSet<long> validOrgIds = this.GetVaildOrgIds(targetInfo);
            #endregion

            #region 源单含主业务组织时
            //源单的业务信息
            BusinessInfo sourceInfo = args.SrcBusinessInfo;
            if (sourceInfo == null)
            {
                sourceInfo = ((FormMetadata)reader.Load(rule.SourceFormId, true, true)).BusinessInfo;
            }
            //源单主业务组织字段
            OrgField sourceMainOrgField = null;

            // Uses the same policy and map lookup as GetDefaultOrgId. A mapped source field that
            // is not an OrgField is treated as if no mapping existed.
            DefaultConvertPolicyElement defaultConvert = rule.Policies.Where(t => (t as DefaultConvertPolicyElement) != null).FirstOrDefault() as DefaultConvertPolicyElement;
            FieldMapElement mainOrgFieldMap = defaultConvert.FieldMaps.Where(t => t.TargetFieldKey == targetInfo.MainOrgField.Key).FirstOrDefault() as FieldMapElement;
            if (mainOrgFieldMap != null)
            {
                sourceMainOrgField = sourceInfo.GetField(mainOrgFieldMap.SourceFieldKey) as OrgField;
            }
            //源单没有设计主业务组织字段，则显示目标单可选业务组织
            if (sourceMainOrgField == null)
            {
                // With no source org to derive from, the user picks from every organization that
                // passed the permission and function checks.
                result.ShowTargetOrgControl = true;
                result.OrgIds.AddRange(validOrgIds);
                return result;
            }

            // CheckSrcOrgIsEmpty fills both sets: orgFldIds with org values found directly on
            // rows, bizOrgIds with business-org values of rows that have no org value.
            HashSet<long> orgFldIds = new HashSet<long>();
            HashSet<long> bizOrgIds = new HashSet<long>();

            //校验业务组织是否为空
            if (this.CheckSrcOrgIsEmpty(sourceInfo, sourceMainOrgField, args.SelectedRows.ToArray(), ref orgFldIds, ref bizOrgIds))
            {
                // At least one row has neither value, so the full valid list is offered as when no
                // source field exists.
                result.ShowTargetOrgControl = true;
                result.OrgIds.AddRange(validOrgIds);
                return result;
            }
            // An empty bizOrgIds means every row had its own org value. Those values are returned
            // as they are, not intersected with validOrgIds, and the control is hidden.
            if (bizOrgIds.Count == 0)
            {
                result.ShowTargetOrgControl = false;
                result.OrgIds.AddRange(orgFldIds);
            }
            else
            {
                //根据业务关系检查目标单主业务组织是否存在
                result.ShowTargetOrgControl = true;
                // Adds the organizations reachable through each business org's relation filter to
                // the org values already collected, and the union is offered.
                this.LoadOrgIdsByBizRelation(sourceInfo, sourceMainOrgField, bizOrgIds, ref orgFldIds);
                result.OrgIds.AddRange(orgFldIds);
            }


            return result;
            #endregion
        }
        #endregion


        #region ExecQuery 执行业务查询
        /// <summary>
        /// 根据主键查询转换过来的数据
        /// </summary>
        /// <returns></returns>
        #region 根据主键查询转换过来的数据
        private DynamicObjectCollection ExecQuery(ListSelectedRow[] selectedRows, string sourceFieldKey, BusinessInfo sourceInfo, Field sourceField, QueryBuilderParemeter QueryBuilderParemeter,bool isCreate = false)
        {
            // Returns null for no rows; every caller treats null the same as an empty result.
            if (selectedRows == null || selectedRows.Count() == 0)
            {
                return null;
            }
            Form sourceForm = sourceInfo.GetForm();
            QueryBuilderParemeter.BusinessInfo = sourceInfo;
            QueryBuilderParemeter.FormId = sourceForm.Id;
            // The form's primary key is always selected, together with the mapped field added
            // further down.
            QueryBuilderParemeter.SelectItems.Add(new SelectorItemInfo(sourceForm.PkFieldName));
            string fieldKey = string.Empty;


            // The int table type is the default; code 2 and the varchar table type are used
            // together whenever keys are strings, so the SQL text and the parameter stay in step.
            KDDbType pkDbType = KDDbType.udt_inttable;
            int pkDbTypeBySql = 1;
            // Only the first selected row is checked. If it carries an entry key and the field
            // lives on an entry entity, entry keys of all rows are used; otherwise header keys are
            // used.
            string[] allSelectedRows;
            //取单据体主键
            if (!string.IsNullOrWhiteSpace(selectedRows.FirstOrDefault().EntryPrimaryKeyValue)
                && sourceField.Entity != null
                && sourceField.Entity is EntryEntity)
            {
                // For example, entity key "FEntity" with entry key field "FEntryID" gives the join
                // key "FEntity_FEntryID".
                fieldKey = string.Format("{0}_{1}", sourceField.Entity.Key, sourceField.Entity.EntryPkFieldName);
                allSelectedRows = selectedRows.Select(p => p.EntryPrimaryKeyValue).ToArray();

                QueryBuilderParemeter.SelectItems.Add(new SelectorItemInfo(fieldKey));
                if (sourceField.Entity.PkFieldType == typeof(string))
                {
                    pkDbTypeBySql = 2;
                    pkDbType = KDDbType.udt_varchartable;
                }
            }
            else
            {
                fieldKey = sourceInfo.GetForm().PkFieldName;
                allSelectedRows = selectedRows.Select(p => p.PrimaryKeyValue).ToArray();

                // The header primary key type is checked through the form's EnumPkFieldType, while
                // the entry case above compares the entity's CLR key type.
                if (sourceInfo.GetForm().PkFieldType == EnumPkFieldType.String)
                {
                    pkDbTypeBySql = 2;
                    pkDbType = KDDbType.udt_varchartable;
                }
            }
            //去重
            var pkValues = allSelectedRows.Distinct().ToArray();

            // Builds SQL that reads the @PKValue table parameter with a cardinality hint sized to
            // the key count. It is joined as alias "sp" on its FId column to fieldKey, so only the
            // selected rows are returned.
            string sql = StringUtils.GetSqlWithCardinality(pkValues.Length, "@PKValue", pkDbTypeBySql, true);
            ExtJoinTableDescription extJoin = new ExtJoinTableDescription()
            {
                TableName = sql,
                TableNameAs = "sp",
                FieldName = "FId",
                ScourceKey = fieldKey
            };

            // When isCreate is set, CreateItems expands the key into select items, which lets a
            // dotted key such as "A.B" be queried; otherwise the key is added as a single item.
            if(isCreate)
            {
                List<SelectorItemInfo> fieldItems = SelectorItemInfo.CreateItems(sourceFieldKey);
                QueryBuilderParemeter.SelectItems.AddRange(fieldItems);
            }
            else
            {
                QueryBuilderParemeter.SelectItems.Add(new SelectorItemInfo(sourceFieldKey));
            }

            // The join and the parameter are added to the caller's QueryBuilderParemeter, so a
            // filter or select items set by the caller stay in effect.
            QueryBuilderParemeter.ExtJoinTables.Add(extJoin);
            QueryBuilderParemeter.SqlParams.Add(new SqlParam("@PKValue", pkDbType, pkValues));

            QueryService qs = new QueryService();
            return qs.GetDynamicObjectCollection(this.Context, QueryBuilderParemeter);
        }
        #endregion

        #endregion


        #region IsOrgMapValueEmpty 是否有符合条件的业务组织是否为空
        /// <summary>
        /// 是否都满足 存在符合条件的业务组织 某组织字段不为空
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="selectedRows"></param>
        /// <returns></returns>
        internal bool IsOrgMapValueEmpty(ConvertRuleElement rule, ListSelectedRowCollection selectedRows)
        {
            // Array conversion only; the logic is in the overload below.
            return this.IsOrgMapValueEmpty(rule, selectedRows.ToArray());
        }

        /// <summary>
        /// 是否都满足 存在符合条件的业务组织 某组织字段不为空
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="selectedRows"></param>
        /// <returns></returns>
        internal bool IsOrgMapValueEmpty(ConvertRuleElement rule, ListSelectedRow[] selectedRows)
        {
            MetadataXmlReader reader = new MetadataXmlReader(this.Context);
            // The result is inverted in meaning: false when the target has no main org field,
            // because there is then no organization that could be missing.
            BusinessInfo targetInfo = ((FormMetadata)reader.Load(rule.TargetFormId, true, true)).BusinessInfo;
            // 若目标单据没有设计 业务组织字段
            if (targetInfo.MainOrgField == null)
            {
                // 直接返回false
                return false;
            }

            DefaultConvertPolicyElement defaultConvert = rule.Policies.Where(t => (t as DefaultConvertPolicyElement) != null).FirstOrDefault() as DefaultConvertPolicyElement;
            FieldMapElement orgFieldMap = defaultConvert.FieldMaps.Where(t => t.TargetFieldKey == targetInfo.MainOrgField.Key).FirstOrDefault() as FieldMapElement;
            // No mapping or a blank source key means the org would stay empty, so true is returned
            // without querying.
            if (orgFieldMap == null)
            {
                return true;
            }
            // 对应的源单字段标识
            // 若 对应的源单字段标识 为空
            string sourceFieldKey = orgFieldMap.SourceFieldKey;
            if (string.IsNullOrWhiteSpace(sourceFieldKey))
            {
                // 直接返回true;
                return true;
            }
            // 获取 源单标准
            BusinessInfo sourceInfo = ((FormMetadata)reader.Load(rule.SourceFormId, true, true)).BusinessInfo;
            // 对应的源单字段标识 可用 "." 分隔多级， 只取第一个
            string[] tmpSourceKeys = sourceFieldKey.Split('.');
            // For a dotted key, only the segment before the first "." must name a field on the
            // source form; the rest is resolved by the query expansion.
            Field sourceField = sourceInfo.GetField(tmpSourceKeys[0]);
            if (sourceField != null)
            {
                QueryBuilderParemeter paramterer = new QueryBuilderParemeter();
                // isCreate is passed as true so that dotted keys are expanded into select items.
                DynamicObjectCollection dycs = this.ExecQuery(selectedRows, sourceFieldKey, sourceInfo, sourceField, paramterer, true);
                // Result columns of an expanded key use "_" in place of ".", e.g. "FOrgId.FNumber"
                // is read as "FOrgId_FNumber".
                sourceFieldKey = sourceFieldKey.Replace(".", "_");
                //无记录，或首条记录的源单组织为空
                if (dycs == null || dycs.Count == 0 || ObjectUtils.IsNullOrEmptyOrWhiteSpace(dycs[0][sourceFieldKey]) || ObjectUtils.Object2String(dycs[0][sourceFieldKey]) == "0")
                {
                    return true;
                }
            }
            else
            {
                // A missing root field means the rule points at a field the source form no longer
                // has, so conversion stops with a localized message instead of returning a result.
                var msg = string.Format(ResManager.LoadKDString("单据转换字段映射中的源单字段（key:{0}）已经不存在，请修改配置", "00215132030033489", SubSystemType.BOS, new object[0]), tmpSourceKeys[0]);
                throw new KDException("", msg);
            }
            return false;
        }
        #endregion


        #region GetVaildOrgIds 获取有效业务组织identity
        /// <summary>
        /// Example: permitted orgs {1,2,3} and function orgs {2,3,4} give {2,3}. Null function orgs
        /// mean no restriction, so {1,2,3} is returned.
        /// </summary>
        private HashSet<long> GetVaildOrgIds(BusinessInfo info)
        {
            // 取用户当前事务 拥有 "使用" 权限的 业务组织 identity
            List<long> permissionOrgIds = GetPermissionOrgIds(info);

            // 取 业务对象有效的业务组织 identity
            HashSet<long> validOrgIds = GetFuncOrgIds(info.MainOrgField);

            // 求 permissionOrgIds 与 validOrgIds 的交集
            HashSet<long> vaildOrgIds = new HashSet<long>();
            // A null permission list yields an empty set, so no target organization is offered.
            if (permissionOrgIds != null)
            {
                foreach (long orgId in permissionOrgIds)
                {
                    // 没有 可选业务组织列表，默认表单可选业务组织为 全部用户权限业务组织
                    if (validOrgIds == null)
                    {
                        vaildOrgIds.Add(orgId);
                    }
                    // 有 可选业务组织列表
                    else
                    {
                        // 若用户有权限的组织 在 可选业务组织列表 中
                        if (validOrgIds.Contains(orgId))
                        {
                            vaildOrgIds.Add(orgId);
                        }
                    }
                }
            }

            // 返回 符合条件的业务组织
            return vaildOrgIds;
        }

        private List<long> GetPermissionOrgIds(BusinessInfo businessInfo)
        {
            IPermissionService service = ServiceHelper.GetService<IPermissionService>();
            // 若 当前对象支持权限控制
            if (businessInfo.GetForm().SupportPermissionControl == 1)
            {
                BusinessObject businessObj = new BusinessObject() { Id = businessInfo.GetForm().Id };
                // 返回用户当前事务 拥有 "使用" 权限的 业务组织 identity
                return service.GetPermissionOrg(this.Context, businessObj, "fce8b1aca2144beeb3c6655eaf78bc34");
            }
            else
            {
                return service.GetUserOrg(this.Context).Select(t => t.Id).ToList();
            }
        }

        /// <summary>
        /// Null here means "no restriction" to GetVaildOrgIds. An empty set would instead reject
        /// every organization, so the two must stay distinct.
        /// </summary>
        private HashSet<long> GetFuncOrgIds(OrgField orgFld)
        {
            if (orgFld == null)
            {
                // 主业务组织没有设置适用组织
                return null;
            }
            if (string.IsNullOrWhiteSpace(orgFld.OrgFuncs))
            {
                // 主业务组织没有设置适用组织
                return null;
            }
            HashSet<long> validOrgIds = new HashSet<long>();
            // 获取 功能 identity 对应的 组织 identity
            string orgFuncIdentity = orgFld.OrgFuncs;
            // 接口取业务组织功能下的组织
            IOrganizationService orgService = ServiceHelper.GetService<IOrganizationService>();
            // OrgFuncs is passed to the service as stored, without being split or parsed here.
            long[] funcOrgIds = orgService.GetOrgIdsByFuncId(this.Context, orgFuncIdentity);
            foreach (var orgId in funcOrgIds)
            {
                validOrgIds.Add(orgId);
            }
            return validOrgIds;
        }
        #endregion


        #region 取数据时校验业务组织是否为空
        /// <summary>
        /// Returns true when the query finds no rows or any row lacks both an org value and a
        /// business-org value. Example: rows (org 100), (org 0, biz org 5), (org 100) give
        /// orgFldIds {100}, bizOrgIds {5} and false.
        /// </summary>
        private bool CheckSrcOrgIsEmpty(BusinessInfo sourceInfo, OrgField sourceOrgField, ListSelectedRow[] selectedRows, ref HashSet<long> orgFldIds, ref HashSet<long> bizOrgIds)
        {
            // 取源单 业务组织 对应的 组织标识字段 ， 若 没有组织标识字段，则为 null
            OrgField bizOrgField = sourceOrgField.GetBizOrgField(sourceInfo);
            QueryBuilderParemeter qbp = new QueryBuilderParemeter();
            // 将 组织标识字段 加入 查询列 中
            if (bizOrgField != null)
            {
                // The business-org column is selected only when the org field defines one, so it
                // is read only under that same condition below.
                qbp.SelectItems.Add(new SelectorItemInfo(bizOrgField.Key));
            }

            // 查询 源单数据的 业务组织标识 、业务组织 字段值  
            DynamicObjectCollection dycs = this.ExecQuery(selectedRows, sourceOrgField.Key, sourceInfo, sourceOrgField, qbp);
            // No matching rows is reported as empty, which makes the caller offer the full valid
            // list.
            if (dycs == null || dycs.Count == 0)
            {
                return true;
            }

            // A value above zero counts as set; zero or below falls through to the business-org
            // check.
            foreach (var dyc in dycs)
            {
                // 业务组织字段有值
                long orgValue = Convert.ToInt64(dyc[sourceOrgField.Key]);
                if (orgValue > 0)
                {
                    if (!orgFldIds.Contains(orgValue))
                    {
                        orgFldIds.Add(orgValue);
                    }
                }
                // 业务组织字段无值
                else
                {
                    // Stops at the first row that has no org value and no business-org field to
                    // fall back on; sets filled so far are left partly populated.
                    if (bizOrgField == null)
                    {
                        return true;
                    }
                    else
                    {
                        long bizOrgValue = Convert.ToInt64(dyc[bizOrgField.Key]);
                        if (bizOrgValue == 0)
                        {
                            return true;
                        }
                        else
                        {
                            if (!bizOrgIds.Contains(bizOrgValue))
                            {
                                bizOrgIds.Add(bizOrgValue);
                            }
                        }
                    }
                }
            }

            // Every row had either an org value or a non-zero business-org value.
            return false;
        }
        #endregion

        #region LoadOrgIdsByBizRelation 根据业务关系加载业务组织
        /// <summary>
        /// Runs one query per business-org id against the org field's lookup form and adds each
        /// returned primary key to orgFldIds.
        /// </summary>
        private void LoadOrgIdsByBizRelation(BusinessInfo sourceInfo, OrgField sourceOrgField, HashSet<long> bizOrgIds, ref HashSet<long> orgFldIds)
        {
            IOrganizationService orgService = ServiceHelper.GetService<IOrganizationService>();
            QueryService qs = new QueryService();

            // One parameter object is reused for every query; only the filter changes per business
            // org.
            QueryBuilderParemeter qbp = new QueryBuilderParemeter();
            // 需要数据权限  RequiresDataPermission = true
            qbp.RequiresDataPermission = true;
            // 查询组织数据
            qbp.FormId = sourceOrgField.LookUpObject.FormId;
            // The primary key is the only select item, so column 0 of each result row holds the
            // organization id.
            qbp.SelectItems.Add(new SelectorItemInfo(sourceOrgField.LookUpObject.PkFieldName));
            // 过滤 已审核  IsShowApproved = true,
            qbp.IsShowApproved = true;
            // 过滤 使用状态  IsShowUsed = true, 
            qbp.IsShowUsed = true;
            // 源单信息  ParentFormId   
            qbp.ParentFormId = sourceInfo.GetForm().Id;
            // 是否是帮助/资料表  IsLookUp = true 
            qbp.IsLookUp = true;

            // 按每个业务组织标识 加入 业务关系 过滤控制
            foreach (long bizOrgId in bizOrgIds)
            {
                // 业务关系条件
                string bizRelationFilter = orgService.GetOrgFilter(this.Context, sourceOrgField, sourceInfo, bizOrgId, "fce8b1aca2144beeb3c6655eaf78bc34");

                // The filter is replaced, not combined, so each query applies only the relation
                // filter of the current business org.
                qbp.FilterClauseWihtKey = bizRelationFilter;

                DynamicObjectCollection dycs = qs.GetDynamicObjectCollection(this.Context, qbp);

                foreach (DynamicObject dyc in dycs)
                {
                    // HashSet.Add already ignores duplicates; the Contains check does not change
                    // the result.
                    long orgIdentity= Convert.ToInt64(dyc[0]);
                    if (!orgFldIds.Contains(orgIdentity))
                    {
                        orgFldIds.Add(orgIdentity);
                    }
                }
            }
        }
        #endregion
    }
    #endregion
}
