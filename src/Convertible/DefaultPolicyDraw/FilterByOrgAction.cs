/*
 * Narrows the source-bill query of a conversion to rows that match the target bill's main
 * organization. A row qualifies when its main org equals the target, or when its main org is 0 and
 * its use-org is in a set of organizations looked up separately. Do finds the target main org
 * field, the field map aimed at it and the source org field it maps from, then ANDs the result
 * onto QueryBuilderParemeter. When a use-org field exists, LoadBizOrgIds runs its own query,
 * filtered by BuildFuncOrgFilter and BuildBizOrgFilter. A missing field or map, or a zero target
 * org, leaves the query unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyDraw
{
    /// <summary>
    /// 源单主组织需要在目标单主组织维度进行过滤
    /// </summary>
    public class FilterByOrgAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        /// <summary>
        /// 当前上下文
        /// </summary>
        [InputProperty]
        public Context Context { get; set; }

        /// <summary>
        /// 源业务对象信息
        /// </summary>
        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        /// <summary>
        /// 目标业务对象信息
        /// </summary>
        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }

        /// <summary>
        /// 目标单据的主组织ID
        /// </summary>
        [InputProperty]
        public long TargetMainOrgID { get; set; }

        /// <summary>
        /// 插件代理。可以通过它获取整个转换方案的所有插件
        /// </summary>
        [InputProperty]
        public ConvertPlugInProxy EventProxy { get; set; }

        /// <summary>
        /// 输出的查询参数  
        /// </summary>
        [InputProperty]
        [OutputProperty]
        public QueryBuilderParemeter QueryBuilderParemeter { get; set; }

        /// <summary>
        /// 主方法
        /// </summary>
        public override void Do()
        {
            // 获取目标单的主组织字段
            OrgField targetOrgFld = this.TargetBusinessInfo.MainOrgField;
            // Without a main org field on the target there is nothing to compare against, so the
            // query is left as it is.
            if (targetOrgFld == null)
            {
                // 目标单据没有主组织字段，无需过滤
                return;
            }

            // A target org of 0 means none is chosen yet; filtering on 0 would drop valid rows, so
            // no filter is added.
            if (TargetMainOrgID == 0)
            {
                // 目标主组织为空，不进行过滤
                return;
            }

            // 查询源单是否存在有效主组织到目标单主组织的映射
            OrgField sourceOrgFld = null;
            // Only the first map whose target key equals the org field key, ignoring case, is
            // used; if its source field is not an OrgField the cast gives null and the next check
            // exits.
            FieldMapElement orgMap = this.Configuration.FieldMaps.Where(t => t.TargetFieldKey.EqualsIgnoreCase(targetOrgFld.Key)).FirstOrDefault();
            if (orgMap != null)
            {
                // 获取源单的主组织字段
                sourceOrgFld = this.SourceBusinessInfo.GetField(orgMap.SourceFieldKey) as OrgField;
            }
            if (sourceOrgFld == null)
            {
                // 不存在，不进行过滤
                return;
            }

            // 获取源主组织字段的使用组织字段
            OrgField sourceBizOrgFld = sourceOrgFld.GetBizOrgField(this.SourceBusinessInfo);
            // 源主组织字段过滤
            string orgFilter = string.Format(" {0} = {1} ", sourceOrgFld.Key, TargetMainOrgID);
            // Example: with TargetMainOrgID 100 and loaded ids {0, 101}, the final condition is
            // '<org> = 100' OR '<org> = 0 AND <useOrg> in (0,101)', joined by
            // StringUtils.JoinFilterString.
            string bizOrgFilter = string.Empty;
            if (sourceBizOrgFld == null)
            {
                // 没有其他使用组织，那么存储值必定为0
                bizOrgFilter = string.Format(" {0} = 0 ", sourceOrgFld.Key);
            }
            else
            {
                // 对使用组织属性再查一次表，获取满足可两个表过滤的组织ID，如果转换能够实现多表查询，则可以省略这次查询
                HashSet<long> bizOrgIds = new HashSet<long>();
                // Seeding 0 keeps rows whose use-org value is 0, and keeps the in-list from being
                // empty when the lookup returns no rows.
                bizOrgIds.Add(0);
                this.LoadBizOrgIds(sourceOrgFld, sourceBizOrgFld, ref bizOrgIds);
                bizOrgFilter = string.Format(" {0} = 0 AND {1} in ({2})", sourceOrgFld.Key, sourceBizOrgFld.Key, string.Join(",", bizOrgIds));
            }
            // 需要考虑使用组织候选项和基础资料有组织范围方案的情况
            orgFilter = StringUtils.JoinFilterString(orgFilter, bizOrgFilter, "OR");
            // The org condition is ANDed onto the filter the query already carries, so conditions
            // set by earlier units are kept.
            QueryBuilderParemeter.FilterClauseWihtKey = StringUtils.JoinFilterString(QueryBuilderParemeter.FilterClauseWihtKey, orgFilter, "AND");
        }


        /// <summary>
        /// 获取数据对应的使用组织列表
        /// </summary>
        private void LoadBizOrgIds(OrgField sourceOrgFld, OrgField sourceBizOrgFld, ref HashSet<long> bizOrgIds)
        {
            // 查询源单中的使用组织字段
            QueryService queryService = new QueryService();
            // A lookup query over the form that the source org field refers to, selecting only its
            // primary key, with data permission applied and the source form set as parent.
            QueryBuilderParemeter para = new QueryBuilderParemeter();
            para.RequiresDataPermission = true;
            para.FormId = sourceOrgFld.LookUpObject.FormId;
            para.SelectItems.Add(new SelectorItemInfo(sourceOrgFld.LookUpObject.PkFieldName));
            para.IsShowApproved = true;
            para.IsShowUsed = true;
            para.ParentFormId = SourceBusinessInfo.GetForm().Id;
            para.IsLookUp = true;

            // The function filter may be empty, in which case only the org-range filter applies.
            string functionFiter = this.BuildFuncOrgFilter(sourceBizOrgFld);
            string orgFilter = this.BuildBizOrgFilter(sourceOrgFld, sourceBizOrgFld);

            para.FilterClauseWihtKey = StringUtils.JoinFilterString(functionFiter, orgFilter, "AND");
            // This is a second database round trip per conversion, made only when the source org
            // field has a use-org field.
            DynamicObjectCollection dyc = queryService.GetDynamicObjectCollection(Context, para);
            long bizOrgID;
            foreach (DynamicObject obj in dyc)
            {
                // Column 0 is the only selected item, the primary key; the set keeps each id once.
                bizOrgID = Convert.ToInt64(obj[0]);
                if (!bizOrgIds.Contains(bizOrgID))
                {
                    bizOrgIds.Add(bizOrgID);
                }
            }
        }

        /// <summary>
        /// 根据使用组织的组织范围方案构建组织主键过滤
        /// </summary>
        private string BuildBizOrgFilter(OrgField sourceOrgFld, OrgField sourceBizOrgFld)
        {
            string orgBizRelWay = sourceBizOrgFld.OrgBizRelWay;
            string orgBizRelType = sourceBizOrgFld.OrgBizRel;
            StringBuilder sb = new StringBuilder();
            // With OrgBizRelWay "2", the query takes FRelationOrgId of relation entries whose
            // FOrgId is the target org. Any other value reverses the direction and takes FOrgID of
            // entries whose FRelationOrgId is the target. Both ask for relations of type
            // OrgBizRel.
            if (orgBizRelWay == "2")
            {
                sb.Append("(");
                sb.AppendLine("FOrgID in (SELECT t2.FRelationOrgId FROM T_ORG_BIZRELATION t1 ");
                sb.AppendLine("join T_ORG_BIZRELATIONENTRY t2 on t1.FBizRelationID=t2.FBizRelationID ");
                sb.AppendLine(string.Format("WHERE t2.FOrgId = {0} and t1.FBRTypeID = {1} )", this.TargetMainOrgID.ToString(), orgBizRelType));
                // The target org itself is always ORed in, so target 100 admits FOrgID = 100 even
                // without any relation rows.
                sb.Append(string.Format(" OR FOrgID = {0}", this.TargetMainOrgID.ToString()));
                sb.Append(")");
            }
            else
            {
                sb.Append("(");
                sb.AppendLine("FOrgID in (SELECT t2.FOrgID FROM T_ORG_BIZRELATION t1 ");
                sb.AppendLine("join T_ORG_BIZRELATIONENTRY t2 on t1.FBizRelationID=t2.FBizRelationID ");
                sb.AppendLine(string.Format("WHERE t2.FRelationOrgId= {0} and t1.FBRTypeID = {1} )", this.TargetMainOrgID.ToString(), orgBizRelType));
                sb.Append(string.Format(" OR FOrgID = {0}", this.TargetMainOrgID.ToString()));
                sb.Append(")");
            }
            return sb.ToString();
        }


        /// <summary>
        /// 根据职能范围构件过滤条件
        /// </summary>
        private string BuildFuncOrgFilter(OrgField sourceBizOrgFld)
        {
            // No function list means no function condition.
            if (StringUtils.IsEmpty(sourceBizOrgFld.OrgFuncs))
            {
                return "";
            }
            string[] funcIds = sourceBizOrgFld.OrgFuncs.Split(new[] { ',' });
            List<string> filter = new List<string>();
            foreach (string funcId in funcIds)
            {
                // Each id is matched as a substring of FOrgFunctions; for example OrgFuncs "1,2"
                // gives ( FOrgFunctions like '%1%' OR FOrgFunctions like '%2%' ).
                filter.Add(string.Format(" FOrgFunctions like '%{0}%'", funcId));
            }
            // Parentheses are added only for two or more terms, so the ORs stay grouped once this
            // string is ANDed with the org-range filter.
            if (filter.Count > 1)
            {
                return " ( " + string.Join(" OR ", filter) + " ) ";
            }
            else
            {
                return string.Join(" OR ", filter);
            }
        }

    }
}
