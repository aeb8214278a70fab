/*
 * Builds SQL filter strings that limit which organizations a form's organization field may offer,
 * and reads cross-organization allocation records for base data. GetOrgFilter is the hub: it ANDs
 * an organization-function clause, a business-relation clause, a base-data control-policy clause
 * and a permission clause, then caches the result in a region named after the class.
 * GetCreateOrgFilter, GetOrgs and GetCreateOrg all go through it, and GetCreateOrg caches its
 * loaded organizations in the same region, so ClearOrgFilterCache drops both. The allocation
 * lookups query an allocation table directly, and GetAllocatedDestInfo first stages its input rows
 * in a session temp table. The remaining methods set the context's multi-organization flag, remove
 * user role mappings and submit background allocation tasks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.Organizations;
using Kingdee.BOS.Computing;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Computing;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 组织管理服务
    /// </summary>
    public partial class OrganizationService : IOrganizationService, IComputeTaskExecutor, IScheduleService
    {
        #region IOrganizationService 成员
        /// <summary>
        /// (跨组织业务建议)
        /// 获取所有已进行跨组织分配的单据（限制在列表传入的id范围）:FormId是用户在表单上选择的表单标识
        /// </summary>
        /// <returns></returns>
        public object[] GetAllocatedRecord(Context ctx, BusinessInfo info, object[] pkIds)
        {
            string tableName = info.GetForm().AllocateTableName;
            string fromId = info.GetForm().Id;
            // A form that names no allocation table of its own falls back to the shared
            // T_ORG_BASEDATAALLOCATEENTRY table.
            if (string.IsNullOrWhiteSpace(tableName))
            {
                tableName = "T_ORG_BASEDATAALLOCATEENTRY";
            }
            // The form id is passed as a parameter, but the ids are written into a quoted IN list
            // with single quotes doubled. For example, ids 1001 and 1002 give FSourceId in
            // ('1001','1002').
            string sql = string.Format(
                "SELECT DISTINCT FSourceId FROM {0} WHERE FFormId=@FFormId and FSourceId in ('{1}')", tableName,
                string.Join("','", pkIds.Select(id => Convert.ToString(id).Replace("'", "''"))));
            // Only the first column is read, as a string, so the result holds distinct source ids
            // as strings whatever the key type.
            object[] retvalue =
                DBUtils.ExecuteEnumerable(ctx, sql, CommandType.Text,
                    new SqlParam("@FFormId", KDDbType.String, fromId)).Select(obj => obj.GetString(0)).ToArray();
            return retvalue;
        }

        /// <summary>
        /// Returns those ids from pkIds whose row has a create org different from its use org and a
        /// primary key equal to its master key.
        /// </summary>
        public object[] HasBeenCreateOrgRecord(Context ctx, BusinessInfo info, object[] pkIds)
        {
            List<object> result = new List<object>();
            string tableName = info.RootTable.Entity.TableName;
            Form form = info.GetForm();
            string pkName = form.PkFieldName;
            string useOrgIdName = form.MasterPKFieldName;
            string createOrgKey = form.CreateOrgFieldKey;
            string useOrgKey = form.UseOrgFieldKey;
            EnumPkFieldType pkType = form.PkFieldType;

            // If the form lacks a master key, a create-org field or a use-org field, or if pkIds
            // is empty, the method returns an empty array without querying.
            if (string.IsNullOrWhiteSpace(useOrgIdName))
            {
                return result.ToArray();
            }
            if (string.IsNullOrWhiteSpace(createOrgKey))
            {
                return result.ToArray();
            }
            if (string.IsNullOrWhiteSpace(useOrgKey))
            {
                return result.ToArray();
            }
            if (pkIds.Length == 0)
            {
                return result.ToArray();
            }
            //保存的时候create org 一定有值的. 因此这里不必再责任取默认值了
            string createOrgName = info.GetField(createOrgKey).FieldName;
            string useOrgName = info.GetField(useOrgKey).FieldName;

            // The code "1" goes with the Int64 id array and "2" with the string id array, so the
            // cardinality helper's type and the @IDS parameter type always match.
            string sqlPkParam = "1";
            SqlParam idsparam = new SqlParam("@IDS", KDDbType.Int64Array, pkIds); ;
            if (pkType == EnumPkFieldType.String)
            {
                sqlPkParam = "2";
                idsparam = new SqlParam("@IDS", KDDbType.StringArray, pkIds);
            }
            // The helper receives the distinct id count and returns derived-table text; its alias
            // b is tied to the row's key in the EXISTS clause. For example, three distinct integer
            // ids call it with (3, "@IDS", 1).
            string withSql = StringUtils.GetSqlWithCardinality(pkIds.Distinct().Count(), "@IDS", int.Parse(sqlPkParam));

            // Placeholders: {0} is the create-org column, {1} the use-org column, {2} the key, {3}
            // the master key and {4} the table.
            var sql = string.Format(" SELECT {2} FROM {4} WHERE {0} <> {1} AND {2} = {3} " +
                                    " AND  EXISTS (" + withSql + "  WHERE b.FID={4}.{2}) ",
                createOrgName, useOrgName, pkName, useOrgIdName, tableName, sqlPkParam);
            using (var reader = DBUtils.ExecuteReader(ctx, sql, idsparam))
            {
                while (reader.Read())
                {
                    // A null first column becomes an empty string, and any other value goes
                    // through ToString, so numeric keys come back as strings.
                    result.Add((reader[0] == null) ? "" : reader[0].ToString());
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Builds an empty in-memory table whose three columns match, by name and order, the
        /// session temp table and the INSERT parameters used by GetAllocatedDestInfo.
        /// </summary>
        private DataTable PrepareDataTable(string tableName)
        {
            DataTable retValue = new DataTable(tableName);
            DataColumn columns = new DataColumn();
            columns.DataType = Type.GetType("System.String");
            columns.ColumnName = "FFORMID";
            retValue.Columns.Add(columns);
            DataColumn columns2 = new DataColumn();
            columns2.DataType = Type.GetType("System.String");
            columns2.ColumnName = "FSOURCEID";
            retValue.Columns.Add(columns2);
            DataColumn columns3 = new DataColumn();
            columns3.DataType = Type.GetType("System.Int64");
            columns3.ColumnName = "FDESTORGID";
            retValue.Columns.Add(columns3);
            return retValue;
        }

        /// <summary>
        /// 获取基础资料对应的已下发数据：指定基础资料指定数据对指定组织的分配记录，返回分配的目标组织Id
        /// </summary>
        public DynamicObjectCollection GetAllocatedDestInfo(Context ctx,
            List<AllocateSourceInfo> sourceInfos, bool isMasterId = true)
        {
            DynamicObjectCollection retvalue;
            string allocateTable;
            // Creating the temp table, filling it and querying it all happen inside this one
            // SessionScope.
            using (new SessionScope())
            {
                // Creates a session table from the TM_ORG_ACROSSORGBD template. The name it
                // returns, not the template name, is used by every statement below.
                allocateTable = DBUtils.CreateSessionTemplateTable(ctx, "TM_ORG_ACROSSORGBD", "(FFORMID VARCHAR(36), FSOURCEID VARCHAR(36), FDESTORGID INT)");
                const string tableName = "T_ORG_BASEDATAALLOCATEENTRY";
                DataTable dt = PrepareDataTable(allocateTable);
                dt.BeginLoadData();
                // Each source info becomes one row of form id, source id and destination org id,
                // in the same column order that PrepareDataTable sets up.
                foreach (var info in sourceInfos)
                {
                    object[] objlist = new object[3] { info.FormId, info.SourceId, info.DestOrgId };
                    dt.LoadDataRow(objlist, true);
                }
                dt.EndLoadData();

                var sqlStr = string.Format(
                    "INSERT INTO {0} (FFORMID, FSOURCEID, FDESTORGID) VALUES (@FFORMID, @FSOURCEID, @FDESTORGID)",
                    allocateTable);

                // Bulk inserts the staged rows; the parameter names match the DataTable column
                // names.
                DBUtils.BulkInserts(ctx, sqlStr, string.Empty, dt);

                // Base query: allocation records whose form, source and destination org all match
                // a staged row. FSDESTID repeats FDESTID so that every union branch returns the
                // same five columns.
                var sql = string.Format(
                    "SELECT DISTINCT T0.FFORMID, T0.FSOURCEID, T0.FDESTID, T0.FDESTORGID, T0.FDESTID AS FSDESTID " +
                    "FROM {0} T0, {1} T1 WHERE T0.FFORMID = T1.FFORMID and T0.FSourceId = T1.FSourceId " +
                    "and T0.FDestOrgId = T1.FDestOrgId", tableName, allocateTable);
                // When isMasterId is false, the staged source ids are treated as destination ids
                // of allocated copies. Two branches self-join the allocation table on form and
                // source, match B.FDESTID to the staged id, and return sibling rows A whose
                // destination org, or whose source org, equals the staged org, with B.FDESTID as
                // FSDESTID. Only the first branch is DISTINCT; UNION ALL keeps duplicates across
                // branches.
                if (!isMasterId)
                {
                    sql = string.Format(
                        "{1} UNION ALL SELECT A.FFORMID,A.FSOURCEID,A.FDESTID,A.FDESTORGID,B.FDESTID AS FSDESTID " +
                        "FROM {0} A INNER JOIN {0} B ON A.FSOURCEID=B.FSOURCEID AND A.FFORMID=B.FFORMID " +
                        "INNER JOIN {2} C ON B.FFORMID = C.FFORMID AND B.FDESTID = C.FSourceId AND A.FDestOrgId = C.FDestOrgId " +
                        "UNION ALL SELECT A.FFORMID,A.FSOURCEID,A.FDESTID,A.FDESTORGID,B.FDESTID AS FSDESTID " +
                        "FROM {0} A INNER JOIN {0} B ON A.FSOURCEID=B.FSOURCEID AND A.FFORMID=B.FFORMID " +
                        "INNER JOIN {2} C ON B.FFORMID = C.FFORMID AND B.FDESTID = C.FSourceId AND A.FSOURCEORGID = C.FDestOrgId",
                        tableName, sql, allocateTable);
                }
                retvalue = DBUtils.ExecuteDynamicObject(ctx, sql);
            }
            return retvalue;


        }

        /// <summary>
        /// True when the business-relation type has at least one relation entry. Convert.ToInt64
        /// throws if brTypeId is not numeric.
        /// </summary>
        private bool HasOrgBussiness(Context ctx, string brTypeId)
        {
            SqlParam Params = new SqlParam("@FBRTypeID", DbType.Int64, Convert.ToInt64(brTypeId));
            string sql =
                string.Format("SELECT top 1 1 FROM T_ORG_BIZRELATION t1 \r\n                    join T_ORG_BIZRELATIONENTRY t2 on t1.FBizRelationID=t2.FBizRelationID \r\n" +
                "                    WHERE  t1.FBRTypeID = @FBRTypeID",
                    brTypeId);
            bool result = false;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, Params))
            {
                if (reader.Read())
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// 获取当前上下文下可用的组织（主业务组织）
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns></returns>
        public DynamicObject[] GetOrgs(Context ctx, OrgField orgField, BusinessInfo business,long lngRefOrgId, string strPermissionItemId = "fce8b1aca2144beeb3c6655eaf78bc34")
        {
            // Gets the filter through GetOrgFilter, then loads only the primary key of the
            // matching ORG_Organizations rows. Caching happens inside GetOrgFilter.
            IMetaDataService mdService = ServiceHelper.GetService<IMetaDataService>();

            List<SelectorItemInfo> lstItems = new List<SelectorItemInfo>();
            var result = GetOrgFilter(ctx, orgField, business, lngRefOrgId, strPermissionItemId);

            FormMetadata orgMeta = (FormMetadata)mdService.Load(ctx, "ORG_Organizations", true);
            BusinessInfo orgInfo = orgMeta.BusinessInfo;
            lstItems.Add(new SelectorItemInfo(orgInfo.GetForm().PkFieldName));          

            IViewService service = ServiceHelper.GetService<IViewService>();
            DynamicObject[] lstrelas = service.Load(ctx, orgInfo, lstItems, OQLFilter.CreateHeadEntityFilter(result));
            return lstrelas;
        }

        public DynamicObject[] GetCreateOrg(Context ctx, string fromId, string strPermissionItemId = "fce8b1aca2144beeb3c6655eaf78bc34")
        {
            // The cache key is user, form and permission item. It shares a region with
            // GetOrgFilter's entries, so ClearOrgFilterCache invalidates both.
            string cacheKey = ctx.UserId + ":" + fromId + ":" + strPermissionItemId;
            var r = CacheUtil.GetCache(ctx.DBId, this.GetRegion(), cacheKey);
            if (r != null)
            {
                return r as DynamicObject[];
            }

            var result = string.Empty;
            
            IMetaDataService mdService = ServiceHelper.GetService<IMetaDataService>();

            FormMetadata formMeta = (FormMetadata)mdService.Load(ctx, fromId, true);
            BusinessInfo business = formMeta.BusinessInfo;
            
            List<SelectorItemInfo> lstItems = new List<SelectorItemInfo>();
            var tmpOrgField = string.Empty;
            // Element type 400 forms use their create-org field; other forms use the main org
            // field. If neither gives a key, the filter stays an empty string.
            if (business.GetForm().ElementType == 400)
            {
                tmpOrgField = business.GetForm().CreateOrgFieldKey;
            }
            else if (business.MainOrgField != null)
            {
                tmpOrgField = business.MainOrgField.Key;
            }
            if (!Kingdee.BOS.Util.ObjectUtils.IsNullOrEmptyOrWhiteSpace(tmpOrgField))
            {
                // An explicit cast, so a field that is not an OrgField throws
                // InvalidCastException.
                OrgField orgField = (OrgField)business.GetField(tmpOrgField);
                result = GetCreateOrgFilter(business, ctx, orgField, strPermissionItemId);
            }

            FormMetadata orgMeta = (FormMetadata)mdService.Load(ctx, "ORG_Organizations", true);
            BusinessInfo orgInfo = orgMeta.BusinessInfo;
            // Unlike GetOrgs, this load returns number and name as well as the primary key.
            lstItems.Add(new SelectorItemInfo(orgInfo.GetForm().PkFieldName));
            lstItems.Add(new SelectorItemInfo(orgInfo.GetForm().NumberFieldKey));
            lstItems.Add(new SelectorItemInfo(orgInfo.GetForm().NameFieldKey));

            IViewService service = ServiceHelper.GetService<IViewService>();
            var serviceResult = service.Load(ctx, orgInfo, lstItems, OQLFilter.CreateHeadEntityFilter(result));
            // Stores the loaded rows, so later calls skip the metadata loads and the query until
            // the region is cleared.
            CacheUtil.SetCache(ctx.DBId, this.GetRegion(), cacheKey, serviceResult);

            return serviceResult;
        }

        /// <summary>
        /// 获取管控组织的Filter
        /// </summary>
        /// <param name="business"></param>
        /// <param name="ctx"></param>
        /// <param name="orgField"></param>
        /// <param name="strPermissionItemId"></param>
        /// <returns></returns>
        public string GetCreateOrgFilter(BusinessInfo business, Context ctx, 
            OrgField orgField, string strPermissionItemId = "fce8b1aca2144beeb3c6655eaf78bc34")
        {
            // Passes reference org 0. For a field with an applicable business relation,
            // GetOrgBussinessFilter therefore returns "1=0" and the filter matches no
            // organization.
            return GetOrgFilter(ctx, orgField, business, 0, strPermissionItemId);
        }

        private string GetRegion()
        {
            // The region is the runtime type's full name, so a derived class caches in a separate
            // region.
            return this.GetType().FullName;
        }

        /// <summary>
        /// 清除使用组织的过滤条件缓存
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public void ClearOrgFilterCache(Context ctx)
        {
            // Clears the whole region for this database, which removes filter strings and
            // GetCreateOrg results for every user.
            CacheUtil.ClearCache(ctx.DBId, this.GetRegion());
        }
        /// <summary>
        /// 获取组织的过滤条件表达式. 默认使用当前BOS上下文用户进行单据权限判断.
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="orgField">组织字段</param>
        /// <param name="business">单据元数据业务信息对象</param>
        /// <param name="lngRefOrgId">需要关联的业务组织</param>
        /// <param name="strPermissionItemId">单据权限点id</param>
        /// <returns></returns>
        public string GetOrgFilter(Context ctx, OrgField orgField, 
            BusinessInfo business, long lngRefOrgId, string strPermissionItemId = "fce8b1aca2144beeb3c6655eaf78bc34")
        {
            // A null field returns an empty filter and nothing is cached.
            if (orgField == null)
            {
                return string.Empty;
            }
            // Each distinct reference org or permission item gets its own cache entry. For
            // example, user 5 on form F, field Org, reference 0 and item P gives "5:F:Org:0:P".
            var cacheKey = ctx.UserId + ":" + ((AbstractElement)business.GetForm()).Id 
                           + ":" + ((AbstractElement)orgField).Key + ":" + lngRefOrgId + ":" + strPermissionItemId;

            var r = CacheUtil.GetCache(ctx.DBId, this.GetRegion(), cacheKey);

            if (r != null)
            {
                return r.ToString();
            }
            // The clause order is: functions, then business relation, then control policy, then
            // status, then permission. JoinFilterString combines each pair with AND.
            string strOrgFilter = GetOrgFuncFilter(orgField);
            string filterBussiness = GetOrgBussinessFilter(ctx, business, orgField, lngRefOrgId);
            strOrgFilter = StringUtils.JoinFilterString(strOrgFilter, filterBussiness, "AND");

            // 基础资料，取控制策略
            if (business.GetForm().ElementType == 400)
            {
                var filterBasedata = GetBaseDataControlPolicy(business, ctx, orgField);
                strOrgFilter = StringUtils.JoinFilterString(strOrgFilter, filterBasedata, "AND");
            }

            // 是主业务组织、创建组织或指定了管控组织
            if (orgField.IsMainOrgField() ||
                (business.GetForm().CreateOrgFieldKey != null &&
                business.GetForm().CreateOrgFieldKey.Equals(orgField.Key)) ||
                !string.IsNullOrWhiteSpace(orgField.OrgPermissionItem))
            {
                // 指定管控组织的优先级应该优于单据权限的优先级
                // 组织字段指定了管控权限点为空时，先使用参数权限点进行控制
                if (!string.IsNullOrWhiteSpace(orgField.OrgPermissionItem))
                {
                    // The field's own permission item replaces the argument. The cache key was
                    // already built from the argument, so it still uses that value.
                    strPermissionItemId = orgField.OrgPermissionItem;
                }
                // Status and permission clauses apply only to the main org field, the create-org
                // field or fields with their own permission item; other org fields get only the
                // function, relation and policy clauses.
                strOrgFilter = StringUtils.JoinFilterString(strOrgFilter,
                    " FForbidStatus='A' and FDocumentStatus = 'C' ", "AND");
                strOrgFilter = StringUtils.JoinFilterString(strOrgFilter,
                    GetOrgPermissionFilter(ctx, business, orgField, strPermissionItemId), "AND");
            }

            // The result is cached even when it is empty.
            CacheUtil.SetCache(ctx.DBId, this.GetRegion(), cacheKey, strOrgFilter);

            return strOrgFilter;
        }

        /// <summary>
        /// Returns an empty string when the field has no relation type, the type is "0", the type
        /// has no entries, or the field is the main org field. Because of short-circuiting,
        /// HasOrgBussiness queries only after the first two checks pass.
        /// </summary>
        private string GetOrgBussinessFilter(Context ctx, BusinessInfo business, OrgField orgField, long lngRefOrgId)
        {
            string result = "";
            string strBRTypeId = orgField.OrgBizRel;
            if (string.IsNullOrWhiteSpace(strBRTypeId) || strBRTypeId == "0" ||
                !HasOrgBussiness(ctx, strBRTypeId) || orgField.IsMainOrgField())
            {
                return "";
            }
            string strBRFieldKey = orgField.OrgBizRelField;
            string strBRWayType = orgField.OrgBizRelWay;
            if (string.IsNullOrWhiteSpace(strBRFieldKey))
            {
                // With no relation field configured on the org field, the form's main org field
                // key is used instead.
                strBRFieldKey = business.MainOrgField.Key;
            }
            if (!string.IsNullOrWhiteSpace(strBRFieldKey))
            {
                // With a relation in force, a zero reference org yields "1=0", which matches no
                // row. The field then offers nothing until a reference org is supplied.
                if (lngRefOrgId == 0)
                {
                    return "1=0";
                }
                long lngDefOrgId = lngRefOrgId;
                StringBuilder sbFilter = new StringBuilder();
                // Way "2" selects organizations whose entries name the reference org as
                // FRelationOrgID. Any other way selects the FRelationOrgID values listed under the
                // reference org. Both always OR in the reference org itself.
                if (strBRWayType == "2")
                {
                    sbFilter.Append("(");
                    sbFilter.AppendLine("FOrgID in (SELECT t2.FOrgID FROM T_ORG_BIZRELATION t1 ");
                    sbFilter.AppendLine("join T_ORG_BIZRELATIONENTRY t2 on t1.FBizRelationID=t2.FBizRelationID ");
                    sbFilter.AppendLine(string.Format("WHERE t2.FRelationOrgID = {0} and t1.FBRTypeID = {1} )",
                        lngDefOrgId.ToString(), strBRTypeId));
                    sbFilter.Append(string.Format(" OR FOrgID = {0}", lngDefOrgId.ToString()));
                    sbFilter.Append(")");
                }
                else
                {
                    // Example: reference 100, type 7 and way "1" give (FOrgID in (SELECT
                    // t2.FRelationOrgID ... WHERE t2.FOrgID= 100 and t1.FBRTypeID = 7 ) OR FOrgID
                    // = 100).
                    sbFilter.Append("(");
                    sbFilter.AppendLine("FOrgID in (SELECT t2.FRelationOrgID FROM T_ORG_BIZRELATION t1 ");
                    sbFilter.AppendLine("join T_ORG_BIZRELATIONENTRY t2 on t1.FBizRelationID=t2.FBizRelationID ");
                    sbFilter.AppendLine(string.Format("WHERE t2.FOrgID= {0} and t1.FBRTypeID = {1} )",
                        lngDefOrgId.ToString(), strBRTypeId));
                    sbFilter.Append(string.Format(" OR FOrgID = {0}",
                        lngDefOrgId.ToString()));
                    sbFilter.Append(")");
                }

                result = sbFilter.ToString();
            }
            return result;
        }

        /// <summary>
        /// 界面维护过滤策略
        /// </summary>
        /// <param name="business"></param>
        /// <param name="ctx"></param> 
        /// <param name="orgField">基础资料单据必须选择对应的管控组织</param>
        /// <returns></returns>
        private string GetBaseDataControlPolicy(BusinessInfo business, Context ctx, OrgField orgField)
        {
            // Here only the list's count matters. The clause itself selects create orgs from
            // T_ORG_BDCtrlPolicy for this form id.
            List<long> orgIdList = GetBDPolicyCreateOrg(ctx, business.GetForm().Id);
            StringBuilder strOrgFilter = new StringBuilder();

            // The create-org key is compared case-insensitively. Any other field, or a form with
            // no policy create orgs, gets an empty string.
            if (business.GetForm().CreateOrgFieldKey != null && 
                string.Equals(business.GetForm().CreateOrgFieldKey, orgField.Key, StringComparison.OrdinalIgnoreCase)
                && orgIdList.Count > 0)
            {
                strOrgFilter.Append("(");
                strOrgFilter.Append(" FOrgID in ( ");
                strOrgFilter.Append(" SELECT t1.FCREATEORGID FROM T_ORG_BDCtrlPolicy t1 where t1.FBASEDATATYPEID = '" 
                    + business.GetForm().Id +"' ");
                strOrgFilter.Append(" ) ");
                strOrgFilter.Append(" ) ");
            }

            return strOrgFilter.ToString();
        }

        private string GetOrgPermissionFilter(Context ctx, BusinessInfo business, OrgField orgField,
            string strPermissionItemId)
        {
            string result = "";
            // Returns an empty string when there is no permission item, the form has no permission
            // object, or the element type is not 400, 100 or 500.
            if (StringUtils.IsEmpty(strPermissionItemId))
            {
                return "";
            }
            if (StringUtils.IsEmpty(business.GetForm().PermissionObjectId))
            {
                return result;
            }
            int iElementType = business.GetForm().ElementType;
            if (iElementType != 400 &&
                 iElementType != 100 &&
                 iElementType != 500)
            {
                return result;
            }
            IPermissionService permissionSvr = ServiceHelper.GetService<IPermissionService>();
            List<UserType> utypes = permissionSvr.AbtainUserType(ctx);
            // Only the first user type is checked; a super user gets no permission clause.
            if (utypes[0] == UserType.Super)
            {
                return "";//超级用户配置使用组织，不需要额外判断管控范围
            }
            //获取权限对象
            BusinessObject permObj = new BusinessObject();
            permObj.Id = business.GetForm().Id;
            // Forms with SupportPermissionControl 0 are limited to the user's organizations
            // instead of the organizations granted for the permission item.
            if (business.GetForm().SupportPermissionControl == 0)
            {
                var userOrgInfo = permissionSvr.GetUserOrg(ctx);
                List<long> permOrgs = userOrgInfo.Select(p => p.Id).ToList();
                if (permOrgs.Count > 0)
                {
                    result = $"FOrgID in({String.Join(",", permOrgs)})";
                }
                else
                {
                    // With no organizations, "FOrgID =-1" is used instead of an empty IN list,
                    // which would not be valid SQL.
                    result = "FOrgID =-1";
                }
                return result;
            }
            // Other forms use the organizations the permission service grants for this form and
            // permission item. For example, orgs 1 and 2 give "FOrgID in(1,2)".
            List<long> permissionOrgs = permissionSvr.GetPermissionOrg(ctx,
                permObj, strPermissionItemId);
            if (permissionOrgs.Count > 0)
            {
                result = $"FOrgID in({ String.Join(",", permissionOrgs)})";
            }
            else
            {
                result = "FOrgID =-1";
            }
            return result;
        }

        private string GetOrgFuncFilter(OrgField orgField)
        {
            // With no configured functions, the field adds no function clause.
            if (StringUtils.IsEmpty(orgField.OrgFuncs))
            {
                return "";
            }
            // Each comma-separated function id becomes a substring LIKE test. With more than one,
            // they are ORed inside parentheses so the outer AND joins keep precedence; "1,2" gives
            // ( FOrgFunctions like '%1%' OR FOrgFunctions like '%2%' ).
            string[] arrFunctions = orgField.OrgFuncs.Split(',');
            List<string> lstFuncWhere = new List<string>();
            foreach (string funcId in arrFunctions)
            {
                lstFuncWhere.Add(string.Format(" FOrgFunctions like '%{0}%'", funcId));
            }
            if (lstFuncWhere.Count > 1)
            {
                return " ( " + String.Join(" OR ", lstFuncWhere) + " ) ";
            }
            return String.Join(" OR ", lstFuncWhere);
        }

        /// <summary>
        /// 功能说明：根据功能ID获取组织ID，多个功能通过逗号分隔
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="funcId"></param>
        /// <returns></returns>
        public long[] GetOrgIdsByFuncId(Context ctx, string funcId)
        {
            // With no funcId, the ids of all organizations are returned.
            string sql = "SELECT FORGID FROM T_ORG_ORGANIZATIONS";
            if (!string.IsNullOrWhiteSpace(funcId))
            {
                // Quotes are doubled before the split. The join then chains the ids, so "a,b"
                // gives WHERE FORGFUNCTIONS like '%a%' OR FORGFUNCTIONS like '%b%'.
                string[] funcList = funcId.Replace("'", "''").Split(',');
                sql += string.Format(" WHERE FORGFUNCTIONS like '%{0}%'", string.Join("%' OR FORGFUNCTIONS like '%", funcList));
            }
            List<long> resultList = new List<long>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    resultList.Add(DBReaderUtils.GetValue<long>(reader, "FORGID"));
                }
            }
            return resultList.ToArray();
        }

 

        /// <summary>
        ///  清理t_sec_userrolemap角色对应的用户 清理组织启动后原角色下多余人员。
        /// </summary>
        /// <param name="ctx"></param>
        public void ClearUserOrgRole(Context ctx)
        {
            // A mapping row is deleted when its entity has a user-org row whose org also holds a
            // role mapped to that entity. The outer row is matched only on FENTITYID, so every
            // mapping of such an entity is removed, not just the matched role.
            DBUtils.Execute(ctx,
    string.Format(@"delete from {0} WHERE EXISTS(select 1 from t_sec_userOrg t2 inner join T_SEC_USERROLEMAP T3 on T3.FENTITYID = T2.FENTITYID inner join T_SEC_ROLEORG T4 on T4.FRoleId = T3.FRoleId and T4.FOrgId = T2.FOrgId where {0}.FENTITYID=t2.FENTITYID)",
        "t_sec_userrolemap"));
        }

        #endregion IOrganizationService 成员

 

        #region IComputeTaskExecutor
        /// <summary>
        /// 设置上下文是否打开多组织
        /// </summary>
        /// <param name="ctx"></param>
        public void SetContextMultiOrgProperty(Context ctx)
        {
            //执行这个方法的时候需要接口里往ctx设置多组织值
            //执行SaveMultiOrgParam方法时需要判断，缓存数据可能还没清空，需要读数据库获取值，导致ctx还没设置的问题
            ISystemParameterService svr = new SystemParameterService();
            // Organization 0 and the other zero arguments select the system-level
            // Org_StartMultiOrg parameter set.
            var multiOrgParam = svr.Load(ctx, 0, 0, "Org_StartMultiOrg", 0, true);
            // A missing parameter object leaves IsMultiOrg false.
            ctx.IsMultiOrg = multiOrgParam != null && Convert.ToBoolean(multiOrgParam["StartMultiOrg"]);
        }

        /// <summary>
        /// 方案保存时触发自动分配
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="solutionDObj"></param>
        public void ExcuteAutoAllocateSolution(Context ctx, DynamicObject solutionDObj)
        {
            string solutionName = (string)(solutionDObj["LName"] as LocaleValue);
            // Submits with the solutionType constant, so the task title uses the "方案" text
            // together with the solution's localized name.
            SubmitBackAppTest(ctx, solutionDObj, solutionName, solutionType);
        }

        /// <summary>
        /// 跨组织分配后台任务提交
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="dObj"></param>
        /// <param name="name"></param>
        /// <param name="autoAllocateType"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        private string SubmitBackAppTest(Context ctx, object dObj, string name, string autoAllocateType, string paras = "")
        {
            IBackAppService backAppSvr = ServiceFactory.GetService<IBackAppService>(ctx);
            // ExecutorType names this class, which implements IComputeTaskExecutor. The task
            // carries the caller's context and user id.
            BackAppTask backAppTask = new BackAppTask()
            {
                ComputeId = Guid.Empty.ToString(),
                BOSContext = ctx,
                OriginatorId = ctx.UserId,
                ExecutorType = typeof(OrganizationService)
            };
            string typeString = string.Empty;
            // Solution and plan share one title template and differ only in the inserted type
            // word. Copy-org titles use only the name, and any other type gets the generic
            // sync-allocation title.
            switch (autoAllocateType)
            {
                case solutionType:
                    typeString = ResManager.LoadKDString("方案", "002002030028786", SubSystemType.BOS);
                    backAppTask.Title = string.Format(ResManager.LoadKDString("基础资料自动分配{1}:{0}", "002002030028788", SubSystemType.BOS), name, typeString);
                    break;
                case planType:
                    typeString = ResManager.LoadKDString("计划", "002002030028787", SubSystemType.BOS);
                    backAppTask.Title = string.Format(ResManager.LoadKDString("基础资料自动分配{1}:{0}", "002002030028788", SubSystemType.BOS), name, typeString);
                    break;
                case allocateAfterCopyOrg:
                    backAppTask.Title = string.Format(ResManager.LoadKDString("复制组织{0}后自动分配", "002002030029026", SubSystemType.BOS), name);
                    break;
                default:
                    backAppTask.Title = ResManager.LoadKDString("同步分配数据", "002002030033839", SubSystemType.BOS);
                    break;
            }
            // The executor receives the allocation type, the source object and the extra paras
            // string through Properties. These are serialized before submission.
            backAppTask.Properties = new Dictionary<string, object> {
                { "AutoAllocateType", autoAllocateType },
                { "AutoAllocate", dObj},
                { "paras", paras}
            };
            backAppTask.Status = ComputeStatus.atWaiting;
            backAppTask.Priority = ComputePriority.Normal;
            backAppTask.SerializeProperties(false);
            backAppSvr.SubmitTask(ctx, backAppTask);
            // Returns the ComputeId held after SubmitTask; it was set to the empty Guid when the
            // task was created.
            return backAppTask.ComputeId;
        }
        #endregion 
    }
}
