/*
 * Reads and maintains bill conversion metadata: conversion rules between a source form and a
 * target form, the forms that can be pushed to or pulled from, and the business flow versions that
 * link two forms. Lookup methods query the rule and flow tables through DBUtils with the caller's
 * Context, then load full rule or flow models through the metadata reader or MetaDataService. Save
 * and delete methods change the rule tables inside KDTransactionScope blocks. A nested delete
 * joins the outer scope because both use TransactionScopeOption.Required. Extension rules point to
 * the rule they extend through FBASEOBJECTID, and several methods follow that chain to reach the
 * rule that applies.
 */
#pragma warning disable IDE0090, IDE0004
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Transactions;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Core.Convertible.DesignerMetadataService;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Core.Query;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.App.Core.Convertible
{
    #region 转换元数据服务

    /// <summary>
    /// 转换元数据服务
    /// </summary>
    internal class ConvertMetaDataService : AppServerObject
    {
        /// <summary>
        /// All queries and loads in this class use the Context handed to the base class here, so
        /// results follow that context's database and user locale.
        /// </summary>
        internal ConvertMetaDataService(Context ctx)
            : base(ctx)
        {
        }

        #region 兼容代码

        /// <summary>
        /// 获取单据转换流程头ID
        /// </summary>
        /// <param name="sourceFormID">源单标识</param>
        /// <param name="targetFormID">目标单标识</param>
        /// <param name="oldFlowId">不指定的流程头ID</param>
        [Obsolete("该方法一定作废")]
        internal string GetConvertFlowID(string sourceFormID, string targetFormID, string oldFlowId = null)
        {
            // The SQL text depends on whether a flow ID must be excluded. Both variants use named
            // parameters, so the order in which they are added does not matter to the query text.
            string sql = "";
            List<SqlParam> parameters = new List<SqlParam>();
            // Null, empty and whitespace-only oldFlowId all take this branch, so no flow is
            // excluded.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(oldFlowId))
            {
                sql = string.Format("SELECT TOP 1 FFLOWID FROM {0} WHERE FSOURCEFORMID = @FSOURCEFORMID AND FTARGETFORMID = @FTARGETFORMID", "T_META_CONVERTLOOKUP");
            }
            else
            {
                sql = string.Format("SELECT TOP 1 FFLOWID FROM {0} WHERE FSOURCEFORMID = @FSOURCEFORMID AND FTARGETFORMID = @FTARGETFORMID AND FFLOWID<>@FFLOWID ", "T_META_CONVERTLOOKUP");
                parameters.Add(new SqlParam("@FFLOWID", DbType.AnsiString, oldFlowId));
            }
            parameters.Add(new SqlParam("@FSOURCEFORMID", DbType.AnsiString, sourceFormID));
            parameters.Add(new SqlParam("@FTARGETFORMID", DbType.AnsiString, targetFormID));
            // TOP 1 with no ORDER BY returns any one matching flow when several link the same pair
            // of forms.
            object result = DBUtils.ExecuteScalar(Context, sql, parameters);
            if (result != null)
            {
                return result.ToString();
            }
            // With no matching row the caller gets an empty string, not null.
            return string.Empty;
        }

        #region 转换元信息

        /// <summary>
        /// 获取单据转换流程信息
        /// </summary>
        /// <param name="serviceArgs"></param>
        /// <returns></returns>
        internal GetConvertBusinessFlowsResult GetConvertBusinessFlows(GetConvertBusinessFlowsArgs serviceArgs)
        {
            // For operations other than push or pull, the result comes back as constructed, with
            // no bills and no source bill information.
            GetConvertBusinessFlowsResult returnData = new GetConvertBusinessFlowsResult();
            List<ConvertBillElement> targetForms = new List<ConvertBillElement>();
            if (serviceArgs.Operation == FormOperationEnum.PushToCooperation)
            {
                // Only the first selected row is read for bill type and main organization, so a
                // push call needs at least one selected row.
                this.ReadPushSourceBillInfo(serviceArgs.FormId, serviceArgs.SelectedRows[0], ref returnData);
                // Push lists only the target forms whose rules are enabled and visible, because
                // notIncludeInvisible is true.
                returnData.Bills = GetTargetForms(serviceArgs.FormId, true);
            }
            else if (serviceArgs.Operation == FormOperationEnum.PullFromCooperation)
            {
                returnData.Bills = GetSourceForms(serviceArgs.FormId, true);
            }
            return returnData;
        }

        /// <summary>
        /// Loads the form's business info, then queries the bill type and main org values of the
        /// selected bill and copies them into the result. The result is left unchanged when the
        /// form has neither field or no row matches.
        /// </summary>
        private void ReadPushSourceBillInfo(string formId, ListSelectedRow selectedRow, ref GetConvertBusinessFlowsResult returnData)
        {
            List<string> fieldParamKeyArray = new List<string>();
            MetadataXmlReader reader = new MetadataXmlReader(Context);
            FormMetadata fMeta = reader.Load(formId, true, true, false, 0, false) as FormMetadata;
            BusinessInfo info = fMeta.BusinessInfo;

            // Maps each logical column to its position in the select list. -1 means the form has
            // no such field, and later reads test for it. For example, with only an org field, Org
            // becomes 0 and BillType stays -1.
            Dictionary<string, int> selectColumnIndexs = new Dictionary<string, int>();
            string billTypeKey = "BillType";
            string mainOrgKey = "Org";
            selectColumnIndexs[billTypeKey] = -1;
            selectColumnIndexs[mainOrgKey] = -1;

            // The first BillTypeField in the field list is taken, so a form with several bill type
            // fields reports only the first one.
            BillTypeField billTypeField = info.GetFieldList().FirstOrDefault(item => item is BillTypeField) as BillTypeField;
            OrgField orgField = info.MainOrgField;

            //组装查询参数
            QueryBuilderParemeter param = new QueryBuilderParemeter();
            param.FormId = formId;
            if (billTypeField != null)
            {
                param.SelectItems.Add(new SelectorItemInfo(billTypeField.Key));
                // The index is recorded right after the add, so it matches the column order in the
                // query result.
                selectColumnIndexs[billTypeKey] = param.SelectItems.Count - 1;
            }
            if (orgField != null)
            {
                param.SelectItems.Add(new SelectorItemInfo(orgField.Key));
                selectColumnIndexs[mainOrgKey] = param.SelectItems.Count - 1;
            }
            // Neither field exists, so there is nothing to read and no query is run.
            if (param.SelectItems.Count == 0)
            {
                return;
            }
            // Passing a null entity forces a filter on the header primary key, even when the row
            // carries an entry key.
            string strFilter = this.BuildFilterReadEntityRow(info, null, selectedRow);
            param.FilterClauseWihtKey = strFilter;
            QueryService queryService = new QueryService();
            DynamicObjectCollection sourceBillFormInfo = queryService.GetDynamicObjectCollection(Context, param, null);
            if (sourceBillFormInfo != null && sourceBillFormInfo.Count > 0)
            {
                int billTypeIndex = selectColumnIndexs[billTypeKey];
                if (billTypeIndex >= 0)
                {
                    // Only the first returned row is used. Convert.ToString turns a DBNull value
                    // into an empty string.
                    returnData.SrcBillTypeId = Convert.ToString(sourceBillFormInfo[0][billTypeIndex]);
                }
                int mainOrgIndex = selectColumnIndexs[mainOrgKey];
                if (mainOrgIndex >= 0)
                {
                    // Convert.ToInt64 expects a numeric org value here; DBNull would make it
                    // throw.
                    returnData.SrcMainOrgId = Convert.ToInt64(sourceBillFormInfo[0][mainOrgIndex]);
                }
            }
        }

        /// <summary>
        /// Builds a single equality condition on the header key, or on the entry key when both an
        /// entity and an entry key value are given. The condition starts with a space so it can be
        /// placed directly into a filter clause.
        /// </summary>
        private string BuildFilterReadEntityRow(BusinessInfo info, Entity entity, ListSelectedRow selectedRow)
        {
            string keyCol = string.Empty;
            string keyVal = string.Empty;
            EnumPkFieldType pkType = info.GetForm().PkFieldType;
            if (string.IsNullOrEmpty(selectedRow.EntryPrimaryKeyValue) || entity == null)
            {
                keyCol = info.GetForm().PkFieldName;
                keyVal = selectedRow.PrimaryKeyValue;
            }
            else
            {
                // The entry key column is qualified with the entity key. For example, entity key
                // FEntity with entry key field FEntryID gives FEntity_FEntryID.
                keyCol = entity.Key + "_" + entity.EntryPkFieldName;
                keyVal = selectedRow.EntryPrimaryKeyValue;
            }
            string filter = string.Empty;
            if (pkType == EnumPkFieldType.String)
            {
                // String keys are always quoted, and each single quote is doubled. For example,
                // O'K becomes 'O''K'. A null key yields ''.
                filter = string.Format(" {0} = '{1}'", keyCol, keyVal == null ? keyVal : keyVal.Replace("'", "''"));
            }
            else
            {
                long numericKey;
                // For non-string keys, a value that parses as a 64-bit integer is written
                // unquoted. For example, "1001" gives " FID = 1001", while "abc" or an
                // out-of-range value falls back to the quoted form.
                if (long.TryParse(keyVal, NumberStyles.Integer, CultureInfo.InvariantCulture, out numericKey))
                {
                    filter = string.Format(" {0} = {1}", keyCol, numericKey.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    filter = string.Format(" {0} = '{1}'", keyCol, keyVal == null ? keyVal : keyVal.Replace("'", "''"));
                }
            }
            return filter;
        }

        /// <summary>
        /// 获取单据的目标转换单据。
        /// </summary>
        /// <param name="formId">当前单据标识。</param>
        /// <returns>目标转换单据且不包含不可见的转换单据。</returns>
        internal List<ConvertBillElement> GetConvertBills(FormOperationEnum op, string formID, bool notIncludeInvisible = false)
        {
            // Pushing and popping look forward to target forms; pulling and going back look at
            // source forms. Any other operation gets an empty list, not null.
            if (op == FormOperationEnum.PushToCooperation || op == FormOperationEnum.PopToCooperation)
            {
                return GetTargetForms(formID, notIncludeInvisible);
            }
            else if (op == FormOperationEnum.PullFromCooperation || op == FormOperationEnum.BackToCooperation)
            {
                return GetSourceForms(formID, notIncludeInvisible);
            }
            else
            {
                return new List<ConvertBillElement>();
            }
        }

        /// <summary>
        /// 获取所有流程版本(源单){源单流程版本}
        /// </summary>
        /// <returns></returns>
        internal List<FlowElement> ReadSourceLinkToMeFlows(string formId)
        {
            // Finds the flow versions that involve formId. Versions where formId is the version's
            // own object are set aside as partners, and the other flows registered against partner
            // IDs are then added. The result is every loaded flow for the collected IDs.
            List<FlowElement> flows = new List<FlowElement>();
            // The LEFT JOIN to the publish entry table can return several rows per version.
            // DISTINCT removes exact duplicates only, so the same FID may still repeat with
            // different dates, which is why duplicates are checked below.
            string sql = string.Format("SELECT DISTINCT A.FID, A.FObjectTypeId AS FThisForm, B.FObjectTypeId AS FEntryForm, C.FBeginDate, C.FEndDate FROM {0} A INNER JOIN {1} B ON (A.FID = B.FID) LEFT JOIN {2} C ON (A.FID = C.FBFVERSIONID)", "T_BF_DEFVERSIONLOOKUP", "T_BF_DEFVERSION", "T_BF_PUBLISHENTRY");
            string filterSql = " WHERE (A.FObjectTypeId = @FormId)";
            string execSql = sql + filterSql;
            List<SqlParam> sqlPara = new List<SqlParam>();
            sqlPara.Add(new SqlParam("@FormId", DbType.AnsiString, formId));
            // The columns are read by position later: 0 is FID, 1 is FThisForm and 2 is
            // FEntryForm. Reordering the SELECT would break CheckFormIsEntry and the second loop.
            var dataObj = DBUtils.ExecuteDynamicObject(Context, execSql, null, null, System.Data.CommandType.Text, sqlPara.ToArray());

            List<string> partnerFlowIds = new List<string>();
            List<string> validFlowIds = new List<string>();
            foreach (var obj in dataObj)
            {
                // Each row goes into exactly one list. Flow IDs already in either list are
                // ignored, so the first row seen for a flow decides its role.
                CheckFormIsEntry(formId, obj, ref validFlowIds, ref partnerFlowIds);
            }

            if (partnerFlowIds.Count > 0)
            {
                // Partner IDs are placed into the IN list as literals with single quotes doubled,
                // so an ID containing a quote still forms a valid literal.
                filterSql = string.Format(" WHERE A.FObjectTypeId IN ('{0}') ", string.Join("','",
                    partnerFlowIds.Select(p => p.Replace("'", "''"))));
                execSql = sql + filterSql;
                dataObj = DBUtils.ExecuteDynamicObject(Context, execSql, null, null, System.Data.CommandType.Text, sqlPara.ToArray());
                foreach (var obj in dataObj)
                {
                    // Both the flow version ID and the lookup object type ID of each row go into
                    // the valid list, each at most once. Both kinds of ID are later loaded as flow
                    // metadata.
                    string flowId = obj[0].ToString();
                    string formid = obj[1].ToString();
                    if (!validFlowIds.Contains(flowId))
                    {
                        validFlowIds.Add(flowId);
                    }

                    if (!validFlowIds.Contains(formid))
                    {
                        validFlowIds.Add(formid);
                    }
                }
            }

            MetaDataService metaService = new MetaDataService();
            foreach (var flowid in validFlowIds)
            {
                // Each collected ID is loaded through MetaDataService with model type 760 and cast
                // to BusinessFlowVersionMetadata. Its Flow is added in collection order.
                var flowMeta = metaService.LoadByModelTypeId(Context, flowid, 760, true) as BusinessFlowVersionMetadata;
                flows.Add(flowMeta.Flow);
            }
            return flows;
        }

        /// <summary>
        /// 获取所有流程版本(源单).-->(目标单)
        /// </summary>
        /// <param name="sourceFormId">源单编码标识</param>
        /// <param name="targetFormId">目标单编码标识</param>
        /// <returns>路由匹配规则，key为流程，value为源单节点到目标节点的线的集合</returns>
        internal Dictionary<FlowElement, List<LineElement>> ReadALinkToBFlows(string sourceFormId, string targetFormId)
        {
            // Starts from every flow version linked to the target form. A flow is kept only if it
            // has a target node and at least one line into it from a source-form node. Flows that
            // do not match are skipped, not reported.
            Dictionary<FlowElement, List<LineElement>> flowAndRoutes = new Dictionary<FlowElement, List<LineElement>>();
            List<FlowElement> flows = ReadSourceLinkToMeFlows(targetFormId);
            foreach (FlowElement flow in flows)
            {
                List<NodeElement> targetNodes = SearchTargetNodes(flows, flow, targetFormId);
                List<LineElement> sourceLines = new List<LineElement>();
                SearchSourceLines(flow, sourceFormId, targetNodes, out sourceLines);
                if (targetNodes == null || targetNodes.Count == 0 || sourceLines.Count == 0)
                {
                    continue;
                }
                // Dictionary.Add throws on a duplicate key. This relies on each flow element
                // appearing only once in the list returned for the target form.
                flowAndRoutes.Add(flow, sourceLines);
            }
            return flowAndRoutes;
        }

        /// <summary>
        /// 首先在本流程版本中搜索目标节点，如果未找到，再在源流程版本中搜索目标单相关节点
        /// </summary>
        /// <param name="flows">目标单所有流程版本</param>
        /// <param name="flow">当前流程版本</param>
        /// <param name="targetFormId">目标单</param>
        /// <returns></returns>
        private List<NodeElement> SearchTargetNodes(List<FlowElement> flows, FlowElement flow, string targetFormId)
        {
            // Tries the target form ID as a node key first. If that fails, it tries the IDs of the
            // flows whose ObjectTypeId equals the target form, and returns the first one that has
            // nodes in this flow.
            List<NodeElement> targetNodes = null;
            if (!flow.TryGetNode(targetFormId, out targetNodes))
            {
                var dependeds = flows.Where(p => StringUtils.EqualsIgnoreCase(p.ObjectTypeId, targetFormId));
                foreach (var item in dependeds)
                {
                    if (flow.TryGetNode(item.Id, out targetNodes))
                    {
                        return targetNodes;
                    }
                }
            }
            // When nothing matches, the caller gets whatever the last TryGetNode left in
            // targetNodes, which may be null. ReadALinkToBFlows treats null and empty the same.
            return targetNodes;
        }

        /// <summary>
        /// 找到从源单节点到目标节点的源线
        /// </summary>
        /// <param name="flow">当前流程版本</param>
        /// <param name="sourceFormId">源单</param>
        /// <param name="targetNodes">目标节点</param>
        /// <param name="sourceLines">源线</param>
        private void SearchSourceLines(FlowElement flow, string sourceFormId, List<NodeElement> targetNodes, out List<LineElement> sourceLines)
        {
            // The out list is always created first, so callers can read Count even when there are
            // no target nodes.
            sourceLines = new List<LineElement>();
            if (targetNodes == null || targetNodes.Count == 0)
            {
                return;
            }
            foreach (NodeElement node in targetNodes)
            {
                foreach (LineElement line in flow.Lines)
                {
                    NodeElement sourceNode = null;
                    // A line is kept when it ends at one of the target nodes and its source node's
                    // key equals the source form, ignoring case. Lines whose source node cannot be
                    // resolved are skipped.
                    if (line.TargetNodeId == node.NodeId && flow.TryGetNode(line.SourceNodeId, ref sourceNode) && StringUtils.EqualsIgnoreCase(sourceNode.GetKey(), sourceFormId))
                    {
                        sourceLines.Add(line);
                    }
                }
            }
        }

        /// <summary>
        /// 检查流程中单据的角色，排除是合作伙伴(分录、合作对账等)的数据
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="obj"></param>
        /// <param name="validFlowIds"></param>
        /// <param name="partnerFlowIds"></param>
        private void CheckFormIsEntry(string formId, DynamicObject obj, ref List<string> validFlowIds, ref List<string> partnerFlowIds)
        {
            // Column 0 is the flow version ID and column 2 is the version's own object type
            // (FEntryForm), matching the query in ReadSourceLinkToMeFlows.
            string flowId = obj[0].ToString();
            string thisForm = obj[2].ToString();
            if (partnerFlowIds.Contains(flowId) || validFlowIds.Contains(flowId))
            {
                return;
            }

            // If the version's own object is the queried form, the flow is a partner flow and is
            // expanded later; any other object marks the flow as directly valid.
            if (StringUtils.EqualsIgnoreCase(formId, thisForm))
            {
                partnerFlowIds.Add(flowId);
            }
            else
            {
                validFlowIds.Add(flowId);
            }
        }
        #endregion

        /// <summary>
        /// 获取转换关系
        /// </summary>
        /// <returns></returns>
        internal List<ConvertRulePath> GetAllPaths()
        {
            // Builds one path per distinct source and target pair. The localized names of both
            // forms are gathered across all locale rows of that pair.
            List<ConvertRulePath> paths = new List<ConvertRulePath>();

            // The LEFT JOINs to the name tables produce one row per combination of source locale
            // and target locale. GROUP BY removes repeated combinations but still leaves several
            // rows per pair.
            string sqlFormNames = @"SELECT A.FSOURCEFORMID,SL.FNAME SNAME,SL.FLOCALEID SLOCALEID,A.FTARGETFORMID,TL.FNAME TNAME,TL.FLOCALEID TLOCALEID
                                FROM T_META_CONVERTRULE A        
                                   LEFT JOIN T_META_OBJECTTYPE S ON A.FSOURCEFORMID = S.FID 
                                   LEFT JOIN T_META_OBJECTTYPE_L SL ON S.FID = SL.FID      
                                   LEFT JOIN T_META_OBJECTTYPE T ON A.FTARGETFORMID = T.FID 
                                   LEFT JOIN T_META_OBJECTTYPE_L TL ON T.FID = TL.FID
                                GROUP BY A.FSOURCEFORMID,SL.FNAME, SL.FLOCALEID,A.FTARGETFORMID,TL.FNAME, TL.FLOCALEID";
            var datas = DBUtils.ExecuteDynamicObject(Context, sqlFormNames);

            // Rows are grouped by the text key "source,target", so every row of a pair lands in
            // the same path object.
            foreach (var groupData in datas.GroupBy(t => t["FSOURCEFORMID"] + "," + t["FTARGETFORMID"]))
            {
                ConvertRulePath path = new ConvertRulePath();
                var firstData = groupData.First();
                path.SourceFormId = firstData["FSOURCEFORMID"].ToString();
                path.SourceFormName = new LocaleValue();
                path.TargetFormId = firstData["FTARGETFORMID"].ToString();
                path.TargetFormName = new LocaleValue();

                foreach (var data in groupData)
                {
                    // A form with no localized names has null SNAME/TNAME from the outer join. Its
                    // LocaleValue then stays empty, and no locale ID is converted.
                    if (data["SNAME"] != null)
                    {
                        int localeId = Convert.ToInt32(data["SLOCALEID"]);
                        // Setting a locale that is already present overwrites it, so repeated rows
                        // for the same locale are harmless.
                        path.SourceFormName[localeId] = data["SNAME"].ToString();
                    }

                    if (data["TNAME"] != null)
                    {
                        int localeId = Convert.ToInt32(data["TLOCALEID"]);
                        path.TargetFormName[localeId] = data["TNAME"].ToString();
                    }
                }

                paths.Add(path);
            }

            return paths;
        }

        /// <summary>
        /// 根据基础业务类型标识，获取该基础业务类型配置的转换关系
        /// </summary>
        /// <param name="sourceFormId">基础业务类型标识，例如：SAL_SaleOrder</param>
        /// <param name="targetFormId"></param>
        /// <returns>转换关系列表（包括扩展开发的）</returns>
        internal List<ConvertRuleMetaData> GetRulesByFormId(string sourceFormId, string targetFormId)
        {
            // Only rules with FDEVTYPE "0" are used as starting points. Each one is replaced by
            // the last extension in its chain, loaded without runtime data, and given mapping
            // names from the source form's field paths.
            var field = new FieldNamePathService(Context, sourceFormId);
            var list = GetConvertRuleDatas(sourceFormId, targetFormId);

            List<ConvertRuleMetaData> result = new List<ConvertRuleMetaData>();

            foreach (var item in list.Where(t => Convert.ToString(t["FDEVTYPE"]) == "0"))
            {
                // Follows FBASEOBJECTID links inside the same result set. For example, if R1
                // extends R0 and R2 extends R1, starting at R0 yields R2.
                var id = GetLastExtendId(list, item["FID"]);
                var etryset = this.GetConvertRule(id, false);
                //因为任务页面要知道映射描述，这的代码暂时是在要用不从xml，而是从model里去读字段转换名，放在这里读,一次获取并放到model，以免重复读
                field.SetMappingName(ref etryset);
                result.Add(etryset);
            }
            return result;
        }

        /// <summary>
        /// Searches the rows for one whose FBASEOBJECTID equals baseId and recurses on that row's
        /// FID. It returns baseId itself once no row extends it. Only the first extending row is
        /// followed at each step.
        /// </summary>
        private string GetLastExtendId(DynamicObjectCollection data, object baseId)
        {
            var extends = data.FirstOrDefault(t => Convert.ToString(t["FBASEOBJECTID"]).Equals(Convert.ToString(baseId)));
            if (extends == null)
            {
                return baseId.ToString();
            }

            return GetLastExtendId(data, extends["FID"]);
        }

        /// <summary>
        /// 获取单据转换关系列表。
        /// </summary>
        /// <returns>(转换关系:FID,源单标识:FSOURCEFORMID,目标单标识:FTARGETFORMID,(本地化)转换关系名称:FNAME)。</returns>
        internal DynamicObjectCollection GetRules()
        {
            // The INNER JOIN on the current user's LCID drops rules that have no name in that
            // locale.
            string sql = "select a.FTARGETFORMID, a.FSOURCEFORMID, a.FID, b.FNAME, a.FPACKAGEID from T_META_CONVERTRULE a inner join T_META_CONVERTRULE_L b on a.FID = b.FID AND B.FLOCALEID = @FLOCALEID ";

            List<SqlParam> sqlPara = new List<SqlParam>();
            sqlPara.Add(new SqlParam("@FLOCALEID", DbType.Int32, Context.UserLocale.LCID));
            return DBUtils.ExecuteDynamicObject(Context, sql, null, null,
                System.Data.CommandType.Text, sqlPara.ToArray());
        }

        /// <summary>
        /// 保存转换规则。
        /// </summary>
        /// <param name="rules">转换规则。</param>
        /// <param name="oldIds"></param>
        /// <param name="isv"></param>
        internal void SaveRules(List<ConvertRuleMetaData> rules, string[] oldIds, ISV isv)
        {
            // Same as the four-argument overload with no writer options.
            SaveRules(rules, oldIds, isv, null);
        }

        /// <summary>
        /// 保存转换规则。
        /// </summary>
        /// <param name="rules">转换规则。</param>
        /// <param name="oldIds"></param>
        /// <param name="isv"></param>
        /// <param name="option"></param>
        internal void SaveRules(List<ConvertRuleMetaData> rules, string[] oldIds, ISV isv, OperateOption option)
        {
            // Deletion of dropped rules and saving of the remaining ones run in one transaction.
            // An exception before Complete rolls back all of it.
            using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                // An old ID is deleted only if no rule in the list still carries it as OldId. For
                // example, old IDs A,B with rules whose OldId values are A and empty delete only
                // B.
                var deleteIds = oldIds.Where(o => (!rules.Any(t => t.OldId == o)));
                DeleteRules(deleteIds.ToArray());

                var writer = new MetadataXmlWriter(this.Context);
                if (option != null)
                {
                    writer.Initialize(option);
                }

                var service = new ConvertService();
                foreach (var item in rules)
                {
                    // Rules without a package are always written, and OldId is set to the new Id.
                    // The next save then recognizes them and does not delete them.
                    if (string.IsNullOrWhiteSpace(item.PackageId))
                    {
                        writer.Save(item, true);
                        item.OldId = item.Id;
                    }
                    else
                    {
                        // Rules from another ISV's package are not written. Only their version
                        // timestamps are refreshed: for extensions on the base and first
                        // non-extension rules, and for service and system rules on the rule
                        // itself.
                        if (service.IsSameIsv(Context, isv, item.PackageId))
                        {
                            writer.Save(item, true);
                            item.OldId = item.Id;
                        }
                        else
                        {
                            // The version stamp is the local DateTime.Now in ticks, taken once per
                            // rule, so all tables updated for one rule share the same value.
                            var timeStamp = DateTime.Now.Ticks;
                            if (item.DevType == Enu_DevType.EXTEND)
                            {
                                FormDBUtils.UpdateFormTypeVersion(new string[] { item.BaseObjectId }, timeStamp, Context, item.ModelTypeId, "T_META_CONVERTRULE");
                                FormDBUtils.UpdateFormTypeVersion(item.FirstNonExtendObjectID, timeStamp, Context, item.ModelTypeId, "T_META_CONVERTRULE");
                            }

                            if (item.DevType == Enu_DevType.SERVICE || item.DevType == Enu_DevType.SYSTEM)
                            {
                                FormDBUtils.UpdateFormTypeVersion(item.Id, timeStamp, Context, item.ModelTypeId, "T_META_CONVERTRULE");
                            }
                        }
                    }
                }
                scope.Complete();
            }
        }

        /// <summary>
        /// Writes a rule as an extension of its chain. If the chain already has an unpackaged
        /// extension, that extension's ID is reused. Otherwise a new sequential GUID is assigned
        /// and OldId is cleared. In both cases the package is emptied and the base is set to the
        /// chain base.
        /// </summary>
        private void SaveExtendMetadata(MetadataXmlWriter writer,
            ConvertRuleMetaData meta, ISV isv)
        {
            if (meta == null)
            {
                throw new ArgumentNullException("meta is null");
            }
            //扩展项FID移除，否则会导致同时有多个扩展被启用
            var x = this.GetExtendBaseId(meta.Id, out var newId);
            // GetExtendBaseId returns the same value in both outputs only when no unpackaged
            // extension was found, which is when a new ID is needed.
            if (newId != x)
            {
                meta.Id = newId;//将FID设置为最后一个扩展FID
                meta.OldId = newId;
            }
            else
            {
                meta.Id = SequentialGuid.NewGuid().ToString();
                meta.OldId = string.Empty;
            }
            meta.PackageId = string.Empty;
            meta.BaseObjectId = x;
            meta.DevType = Enu_DevType.EXTEND;
            meta.ISV = isv;
            writer.Save(meta, true);
        }

        /// <summary>
        /// Walks down extension rows (FDEVTYPE '2') starting from baseid. It passes through
        /// packaged extensions and stops at the first unpackaged one. For example, with A extended
        /// by packaged B and B extended by unpackaged C, it returns B and sets id to C. If nothing
        /// extends A, both are A.
        /// </summary>
        private string GetExtendBaseId(string baseid, out string id)
        {
            if (string.IsNullOrWhiteSpace(baseid))
            {
                throw new ArgumentNullException("id is null");
            }
            var sql = @"SELECT FID,FSUPPLIERNAME,FPACKAGEID FROM T_META_CONVERTRULE WHERE FDEVTYPE = '2' AND FBASEOBJECTID = @FBASEOBJECTID";
            var data = DBUtils.ExecuteDynamicObject(this.Context, sql, null, null, CommandType.Text,
                new SqlParam("@FBASEOBJECTID", DbType.AnsiString, baseid));
            // Each rule may have at most one extension row at every level; a second one raises an
            // error instead of choosing one.
            if (data.Count > 1)
            {
                throw new KDException("###", ResManager.LoadKDString("数据错误，存在多个扩展对象", "002002030007723", SubSystemType.BASE));
            }
            if (data.Count == 0)
            {
                id = baseid;
                return baseid;
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(data[0]["FPACKAGEID"]))
            {
                id = data[0]["FID"].ToString();
                return baseid;
            }
            return GetExtendBaseId(data[0]["FID"].ToString(), out id);
        }
        /// <summary>
        /// 删除转换规则。
        /// </summary>
        /// <param name="sourceFormId">原列表标识。</param>
        /// <param name="targetFormId">目标列表标识。</param>
        /// <exception cref="ArgumentException">当原列表标识为空 或 目标列表标识为空。</exception>
        internal void DeleteRules(string sourceFormId, string targetFormId)
        {
            if (string.IsNullOrWhiteSpace(sourceFormId)
                || string.IsNullOrWhiteSpace(targetFormId))
            {
                throw new KDBusinessException("###",
                    ResManager.LoadKDString("源单和目标单都不能为空！", "002002030007726", SubSystemType.BASE));
            }
            // All rules for the pair are fetched in database order, with no filtering by status or
            // type.
            var dataEnity = GetConvertRuleDataEntityForDelete(this.Context, sourceFormId, targetFormId);

            List<string> attributeValue = new List<string>();
            ConvertService service = new ConvertService();
            foreach (DynamicObject item in dataEnity)
            {
                string packageId = Convert.ToString(item["FPACKAGEID"]);
                string bid = Convert.ToString(item["FID"]);
                // The loop stops at the first rule whose package IsKingdeeIsv reports. The counts
                // then differ and the method throws before deleting anything, so the pair is
                // deleted as a whole or not at all.
                if (service.IsKingdeeIsv(Context, packageId))
                {
                    break;
                }
                attributeValue.Add(bid);
            }

            if (dataEnity.Count != attributeValue.Count)
            {
                string str = ResManager.LoadKDString("源单与目标单之间，存在预置的转换规则，不允许删除！", "002002030024364", SubSystemType.BASE);
                throw new KDBusinessException("###", str);
            }
            // When no rules exist for the pair, an empty array is passed and nothing is executed.
            DeleteRules(attributeValue.ToArray());
        }

        /// <summary>
        /// 删除转换规则。
        /// </summary>
        /// <param name="ids">转换规则ID。</param>
        internal void DeleteRules(string[] ids)
        {
            // Each ID yields two deletes, the localized name rows first and then the rule row, and
            // all of them run in one batch.
            List<SqlObject> sqlObjList = new List<SqlObject>();

            foreach (string bid in ids)
            {
                string sql = "DELETE T_META_CONVERTRULE_L WHERE FID = @FID";
                List<SqlParam> param = new List<SqlParam>();
                param.Add(new SqlParam("@FID", KDDbType.String, bid));
                sqlObjList.Add(new SqlObject(sql, param));

                sql = "DELETE T_META_CONVERTRULE WHERE FID = @FID";
                param = new List<SqlParam>();
                param.Add(new SqlParam("@FID", KDDbType.String, bid));
                sqlObjList.Add(new SqlObject(sql, param));
            }
            // An empty ID list skips both the transaction and the batch call.
            if (sqlObjList.Count > 0)
            {
                // Inside SaveRules this Required scope joins the caller's transaction, so these
                // deletes commit or roll back with the saves.
                using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required))
                {
                    DBUtils.ExecuteBatch(this.Context, sqlObjList);
                    scope.Complete();
                }
            }
        }

        /// <summary>
        /// 获取目标转换单据。
        /// </summary>
        /// <param name="sourceFormId">当前单据标识。</param>
        /// <returns>目标转换单据(FID:目标单标识 FVERSION:目标单版本)。</returns>
        internal List<ConvertBillElement> GetTargetForms(string sourceFormId, bool notIncludeInvisible = true)
        {
            if (string.IsNullOrWhiteSpace(sourceFormId))
            {
                throw new ArgumentNullException("sourceFormId");
            }

            SqlParam[] param = new SqlParam[]
            {
                new SqlParam("@FSOURCEFORMID", KDDbType.String, sourceFormId)
            };

            // The LEFT JOIN to the localized object-type view returns one row per rule per
            // language name of the target form. GetConvertForms merges these rows into one element
            // per form.
            string sql = @"SELECT   A.FID,
                                    A.FBASEOBJECTID,
                                    A.FSTATUS,
                                    A.FINVISIBLE,
                                    A.FTARGETFORMID FORMID,
                                    L.FNAME NAME,
                                    L.FLOCALEID
                                  FROM T_META_CONVERTRULE A
                                   LEFT JOIN V_META_OBJECTTYPE_L L
                                    ON A.FTARGETFORMID = L.FID
                                 WHERE A.FSOURCEFORMID = @FSOURCEFORMID ";

            return this.GetConvertForms(sql, param, notIncludeInvisible);
        }

        /// <summary>
        /// 获取源转换单据。
        /// </summary>
        /// <param name="targetFormId">当前单据标识。</param>
        /// <returns>源转换单据(FID:目标单标识 FVERSION:目标单版本)。</returns>
        private List<ConvertBillElement> GetSourceForms(string targetFormId, bool notIncludeInvisible = true)
        {
            if (string.IsNullOrWhiteSpace(targetFormId))
            {
                throw new ArgumentNullException("targetFormId");
            }

            SqlParam[] param = new SqlParam[]
            {
                new SqlParam("@FTARGETFORMID", KDDbType.String, targetFormId)
            };

            // Mirrors GetTargetForms with the direction reversed: filters on the target form and
            // names the source form as FORMID.
            string sql = @"SELECT  A.FID,
                                   A.FBASEOBJECTID,
                                   A.FSTATUS,
                                   A.FINVISIBLE,
                                  A.FSOURCEFORMID FORMID,
                                  L.FNAME NAME,
                                  L.FLOCALEID
                             FROM T_META_CONVERTRULE A
                              LEFT JOIN V_META_OBJECTTYPE_L L
                               ON A.FSOURCEFORMID = L.FID
                            WHERE A.FTARGETFORMID = @FTARGETFORMID";
            return this.GetConvertForms(sql, param, notIncludeInvisible);
        }

        /// <summary>
        /// 获取转换单据信息
        /// </summary>
        /// <param name="sql">查询</param>
        /// <param name="paramList">查询参数</param>
        /// <returns></returns>
        private List<ConvertBillElement> GetConvertForms(string sql, SqlParam[] paramList, bool notIncludeInvisible)
        {
            // Rows are sorted by name before grouping, and each group collects all rules and
            // locales of one form ID. The final list is sorted again by name, so the input order
            // does not affect the output order.
            var result = DBUtils.ExecuteDynamicObject(Context, sql, null, null, CommandType.Text, paramList.ToArray()).OrderBy(t => t["NAME"]);
            List<ConvertBillElement> list = new List<ConvertBillElement>();
            foreach (var items in result.GroupBy(t => t["FORMID"]))
            {
                // Status "1" counts as enabled and invisible "0" as visible. These literals are
                // compared with the text form of the column values.
                string invisible = "0";
                string enabledStatus = "1";
                DynamicObject[] enabledRules;

                if (notIncludeInvisible)
                {
                    // With notIncludeInvisible, a rule must be both enabled and visible; otherwise
                    // being enabled is enough.
                    enabledRules = items.Where(t => enabledStatus.Equals(Convert.ToString(t["FSTATUS"])) && invisible.Equals(Convert.ToString(t["FINVISIBLE"]))).ToArray();
                }
                else
                {
                    enabledRules = items.Where(t => enabledStatus.Equals(Convert.ToString(t["FSTATUS"]))).ToArray();
                }

                foreach (var rule in enabledRules)
                {
                    //剔除子IsV的不可见数据
                    if (!items.Any(o => Convert.ToString(o["FBASEOBJECTID"]).Equals(Convert.ToString(rule["FID"]))))
                    {
                        string formId = rule["FORMID"].ToString();

                        // Form IDs are matched ignoring case, so IDs that differ only by case
                        // share one element.
                        var bill = list.FirstOrDefault(f => StringUtils.EqualsIgnoreCase(f.FormID, formId));
                        int localeId;
                        string formName = string.Empty;

                        // If FLOCALEID is missing or cannot be parsed, localeId stays 0 and the
                        // name stays empty, so a form without translations still appears with a
                        // blank name.
                        if (Int32.TryParse(Convert.ToString(rule["FLOCALEID"]), out localeId))
                        {
                            formName = rule["NAME"] == null ? string.Empty : rule["NAME"].ToString();
                        }

                        if (bill == null)
                        {
                            bill = new ConvertBillElement() { FormID = formId, Name = new LocaleValue(formName, localeId) };
                            list.Add(bill);
                        }
                        else
                        {
                            // Each locale row of an existing form adds or overwrites that locale's
                            // name. Repeated rows for other rules of the same form just write the
                            // same names again.
                            bill.Name[localeId] = formName;
                        }
                    }
                }
            }

            return list.OrderBy(t => t.Name.ToString()).ToList();
        }

        /// <summary>
        /// 获取转换规则。
        /// </summary>
        /// <param name="sourceFormId">源单标识。</param>
        /// <param name="targetFormId">目标单标识。</param>
        /// <param name="ruleKey">值为 null 或 string.Empty, 则为默认规则；值不为 null或 string.Empty, 则为指定规则。</param>
        /// <returns>转换规则。</returns>
        internal ConvertRuleElement GetConvertRule(string sourceFormId, string targetFormId, string ruleKey)
        {
            if (string.IsNullOrWhiteSpace(sourceFormId))
            {
                throw new ApplicationException(ResManager.LoadKDString("源单业务类型为空。", "002002030001762", SubSystemType.BASE));
            }
            if (string.IsNullOrWhiteSpace(targetFormId))
            {
                throw new ApplicationException(ResManager.LoadKDString("目标单业务类型为空。", "002002030001765", SubSystemType.BASE));
            }
            var rules = this.GetConvertRules(sourceFormId, targetFormId);
            if (rules.Count == 0)
            {
                throw new ApplicationException(ResManager.LoadKDString("单据转换流程不存在，或没启动。", "002002030001768", SubSystemType.BASE));
            }

            ConvertRuleElement rule = null;
            // A blank ruleKey picks the first enabled rule marked as default. Otherwise the rule
            // whose ID matches ruleKey, ignoring case, is picked. Either way a missing match
            // throws instead of returning null.
            if (string.IsNullOrWhiteSpace(ruleKey))
            {
                rule = rules.Where(r => r.IsDefault).FirstOrDefault();
            }
            else
            {
                rule = rules.Where(r => StringUtils.EqualsIgnoreCase(r.Id, ruleKey)).FirstOrDefault();
            }

            if (rule == null)
            {
                throw new ApplicationException(ResManager.LoadKDString("转换规则不存在，或转换规则没启动。", "002002030001777", SubSystemType.BASE));
            }
            return rule;
        }

        /// <summary>
        /// 获取转换规则列表。
        /// </summary>
        /// <param name="sourceFormId">源单标识。</param>
        /// <param name="targetFormId">目标单标识。</param>
        /// <returns>转换规则列表。</returns>
        internal List<ConvertRuleElement> GetConvertRules(string sourceFormId, string targetFormId)
        {
            List<ConvertRuleElement> convertRules = new List<ConvertRuleElement>();
            // Extension rows (FDEVTYPE 2) are excluded by the query. Each remaining rule is loaded
            // with runtime data, which may include its extensions.
            var data = GetConvertRuleDataEntity(Context, sourceFormId, targetFormId);
            foreach (var item in data)
            {
                var id = item["FID"].ToString();
                ConvertRuleMetaData convertRuleMetaData = GetConvertRule(id, true);
                // Disabled rules are dropped. The form IDs of enabled rules are overwritten with
                // the values stored in the rule table.
                if (convertRuleMetaData.Rule.Status)
                {
                    convertRuleMetaData.Rule.SourceFormId = Convert.ToString(item["FSOURCEFORMID"]);
                    convertRuleMetaData.Rule.TargetFormId = Convert.ToString(item["FTARGETFORMID"]);
                    convertRules.Add(convertRuleMetaData.Rule);
                }
            }
            return convertRules;
        }

        /// <summary>
        /// 获取转换规则数据列。
        /// </summary>
        /// <param name="context">上下文。</param>
        /// <param name="sourceFormId">源单标识。</param>
        /// <param name="targetFormId">目标单标识。</param>
        /// <returns>转换规则数据列。</returns>
        internal static DynamicObjectCollection GetConvertRuleDataEntity(Context context, string sourceFormId, string targetFormId)
        {
            // The {0} placeholder is filled only after the optional conditions are added. The
            // appended text has no braces, so string.Format leaves it unchanged.
            string sql = @"SELECT t0.FID,t0.FSTATUS,t0.FSOURCEFORMID,t0.FTARGETFORMID FROM {0} t0 
                        LEFT JOIN T_META_OBJECTTYPE_E t1 ON t1.FID=t0.FID WHERE t0.FDEVTYPE <> 2 ";
            List<SqlParam> param = new List<SqlParam>();
            // Each form filter is optional. With both IDs empty, every non-extension rule is
            // returned, ordered by FSEQ and then FID.
            if (!string.IsNullOrEmpty(sourceFormId))
            {
                sql = sql + " AND t0.FSOURCEFORMID = @FSOURCEFORMID";
                param.Add(new SqlParam("@FSOURCEFORMID", KDDbType.String, sourceFormId));
            }
            if (!string.IsNullOrEmpty(targetFormId))
            {
                sql = sql + " AND t0.FTARGETFORMID = @FTARGETFORMID";
                param.Add(new SqlParam("@FTARGETFORMID", KDDbType.String, targetFormId));
            }
            sql += @"  ORDER BY t1.FSEQ, t0.FID";
            sql = string.Format(sql, "T_META_CONVERTRULE");
            return DBUtils.ExecuteDynamicObject(context, sql, null, null,
                System.Data.CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 获取转换表单编码标识。
        /// </summary>
        /// <param name="op">操作。上推：（列表）createbill；（表单）Fin_CreateBill；下推：（列表）push；（表单）Fin_Push。</param>
        /// <param name="formId">表单编码标识。</param>
        /// <returns>转换表单编码标识。</returns>
        internal ConvertFrom[] GetConvertFormIds(FormOperationEnum op, string formId)
        {
            if (string.IsNullOrWhiteSpace(formId))
            {
                throw new ArgumentNullException("formId");
            }

            // By default the rules are read in the push direction, returning target forms. Only
            // PullFromCooperation switches to the source direction; every other operation,
            // including BackToCooperation, stays on the default.
            string sql = "SELECT FID, FTARGETFORMID FORMID FROM T_META_CONVERTRULE WHERE FSTATUS = '1' AND FINVISIBLE = '0' AND FSOURCEFORMID = @FSOURCEFORMID";
            SqlParam param = new SqlParam("@FSOURCEFORMID", DbType.AnsiString, formId);
            if (op == FormOperationEnum.PullFromCooperation)
            {
                sql = "SELECT FID, FSOURCEFORMID FORMID FROM T_META_CONVERTRULE WHERE FSTATUS = '1' AND FINVISIBLE = '0' AND FTARGETFORMID = @FTARGETFORMID";
                param = new SqlParam("@FTARGETFORMID", DbType.AnsiString, formId);
            }
            var datas = DBUtils.ExecuteDynamicObject(Context, sql, null, null,
                System.Data.CommandType.Text, param);

            return datas.Select<DynamicObject, ConvertFrom>(t => new ConvertFrom() { RuleId = t["FID"].ToString(), FormId = t["FORMID"].ToString() }).ToArray();
        }

        /// <summary>
        /// Used for judge the convertRuleMetadata content is contains the id
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        internal static bool IsConvertRuleExist(Context ctx, string id)
        {
            string sql = "select count(FID) from T_META_CONVERTRULE where FID = @FID";
            // Zero is the fallback value passed to ExecuteScalar. Any positive count means the ID
            // exists.
            int nItemCount = DBUtils.ExecuteScalar<int>(ctx, sql, 0, new SqlParam("@FID", DbType.AnsiString, id));
            if (nItemCount == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 根据转换规则Id获取当前关系所有信息
        /// </summary>
        /// <param name="id">当前对象</param>
        /// <param name="runtime">当前选项是否读取扩展数据</param>
        /// <returns>转换规则列表。key--转换规则Id，value--转换规则Model</returns>
        internal ConvertRuleMetaData GetConvertRule(string id, bool runtime = true)
        {
            // Loads the rule model with model type 790; runtime controls whether extension data is
            // included. The loaded model is cast directly, so an ID of another model type fails at
            // the cast.
            MetadataXmlReader reader = new MetadataXmlReader(Context);
            ConvertRuleMetaData convert = (ConvertRuleMetaData)reader.Load(id, runtime, true, false, 790, false);
            // Mapping names are resolved against the source form recorded in the loaded rule
            // itself.
            FieldNamePathService field = new FieldNamePathService(this.Context, convert.Rule.SourceFormId);
            field.SetMappingName(ref convert);
            return convert;
        }

        /// <summary>
        /// 获取转换规则数据列。
        /// </summary>
        /// <param name="context">上下文。</param>
        /// <param name="sourceFormId">源单标识。</param>
        /// <param name="targetFormId">目标单标识。</param>
        /// <returns>转换规则数据列。</returns>
        internal static DynamicObjectCollection GetConvertRuleDataEntityForDelete(Context context, string sourceFormId, string targetFormId)
        {
            // Filters on both forms with no status or type condition, so disabled rules and
            // extension rules are returned too.
            string sql = "SELECT FID,FPACKAGEID FROM {0} WHERE FSOURCEFORMID = @FSOURCEFORMID AND FTARGETFORMID = @FTARGETFORMID";
            List<SqlParam> param = new List<SqlParam>();
            param.Add(new SqlParam("@FSOURCEFORMID", DbType.AnsiString, sourceFormId));
            param.Add(new SqlParam("@FTARGETFORMID", DbType.AnsiString, targetFormId));
            sql = string.Format(sql, "T_META_CONVERTRULE");
            return DBUtils.ExecuteDynamicObject(context, sql, null, null,
                System.Data.CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 获取转换规则
        /// </summary>
        /// <param name="sourceFormId"></param>
        /// <param name="targetFormId"></param>
        /// <returns></returns>
        internal DynamicObjectCollection GetConvertRuleDatas(string sourceFormId, string targetFormId)
        {
            var parms = new List<SqlParam>();
            // LEFT JOIN on the user's locale keeps rules without a name in that locale, with FNAME
            // null. The order by FSEQ and FID is the order in which GetRulesByFormId processes the
            // rules.
            var sql = @"SELECT A.FID,A.FDEVTYPE,A.FBASEOBJECTID,A.FPACKAGEID,A.FVERSION,L.FNAME,A.FSUPPLIERNAME 
                                FROM T_META_CONVERTRULE A 
                                    LEFT JOIN T_META_CONVERTRULE_L L ON A.FID = L.FID AND L.FLOCALEID = @FLOCALEID
                                    LEFT JOIN T_META_OBJECTTYPE_E EX ON A.FID=EX.FID 
                                WHERE A.FSOURCEFORMID = @FSOURCEFORMID AND A.FTARGETFORMID = @FTARGETFORMID
                                       ORDER BY EX.FSEQ ,A.FID ";
            parms.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, Context.UserLocale.LCID));
            parms.Add(new SqlParam("@FSOURCEFORMID", KDDbType.String, sourceFormId));
            parms.Add(new SqlParam("@FTARGETFORMID", KDDbType.String, targetFormId));
            return DBUtils.ExecuteDynamicObject(Context, sql, null, null, System.Data.CommandType.Text, parms.ToArray());
        }

        /// <summary>
        ///  更新转换规则的版本,目前主要用作缓存使用
        /// </summary>
        /// <param name="baseMeta">元数据样本</param>
        public void UpdateConvertRuleVersion(ConvertRuleMetaData baseMeta)
        {
            // The local DateTime.Now in ticks is written as the rule's version value through
            // FormDBUtils.
            var timeStamp = DateTime.Now.Ticks;
            FormDBUtils.UpdateFormTypeVersion(baseMeta.Id, timeStamp, this.Context, baseMeta.ModelTypeId, "T_META_CONVERTRULE");
        }
        #endregion 兼容代码
    }

    #endregion
}
