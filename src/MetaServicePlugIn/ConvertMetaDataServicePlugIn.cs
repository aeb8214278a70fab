/*
 * Exports and imports localized names for a conversion flow, checks the flow before it is saved,
 * and rebuilds a lookup table once the save has happened. Export and import walk the same tree
 * (the flow, its bills, its paths, each path's rules and each rule's policies) and build keys with
 * the same format, so names exported for one locale can be loaded back onto a flow with matching
 * ids. Before saving, Validate rejects an empty flow, bills whose form ids are absent from
 * T_META_OBJECTTYPE, and non-inherited paths whose source/target pair already has a flow id; a
 * failure cancels the save and adds an error row. After saving, lookup rows for the old flow id
 * are deleted and one row is inserted per non-inherited rule.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Core.Convertible;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.MetaServicePlugIn
{
    public class ConvertMetaDataServicePlugIn : AbstractMetadtaServicePlugIn
    {
        public ConvertMetaDataServicePlugIn(Kingdee.BOS.Context ctx, DomainModel domainModel) : base(ctx, domainModel) { }

        public override void OnGetMetadataResource(GetMetadataResourceArgs e)
        {
            // Metadata is cast directly, so a metadata object that is not a ConvertMetaData throws
            // InvalidCastException here.
            e.ResourceData = GetResourceData(((ConvertMetaData)this.Metadata).Flow, e.LocaleId);
        }

        public override void OnLoadMetadataResource(OnLoadMetadataResourceArgs e)
        {
            this.LoadResource(((ConvertMetaData)this.Metadata).Flow, e.Resource, e.LocaleId);
        }

        private ResourceData GetResourceData(ConvertFlowElement el, int localeId)
        {
            ResourceData resource = new ResourceData();
            // The leading digit marks depth in the tree: "0" for the flow, "1" for bills and
            // paths, "2" for rules and "3" for policies. Bills and paths share "1" and are kept
            // apart only by the suffix: a bill with id B1 gives "1.B1.BillName", and a path with
            // the same id gives "1.B1.PathName".
            resource.AddItem(new ResItem { Name = GetResKey("0", "Convert", "FlowName"), Value = el.Name[localeId] });
            foreach (ConvertBillElement bill in el.Bills)
            {
                resource.AddItem(new ResItem { Name = GetResKey("1", bill.Id, "BillName"), Value = bill.Name[localeId] });
            }
            foreach (ConvertPathElement path in el.Paths)
            {
                resource.AddItem(new ResItem { Name = GetResKey("1", path.Id, "PathName"), Value = path.Name[localeId] });
                foreach (ConvertRuleElement rule in path.Rules)
                {
                    resource.AddItem(new ResItem { Name = GetResKey("2", rule.Id, "RuleName"), Value = rule.Name[localeId] });
                    foreach (ConvertPolicyElement policyEl in rule.Policies)
                    {
                        resource.AddItem(new ResItem { Name = GetResKey("3", policyEl.Id, "PolicyName"), Value = policyEl.Name[localeId] });
                    }
                }
            }
            return resource;
        }

        /// <summary>
        /// 加载资源
        /// </summary>
        /// <param name="flow">转换流程</param>
        /// <param name="resource">资源数据</param>
        /// <param name="localeId">语言标识</param>
        private void LoadResource(ConvertFlowElement flow, ResourceData resource, int localeId)
        {
            string key = GetResKey("0", "Convert", "FlowName");
            // Each name for the locale is overwritten with whatever GetResourceValue returns for
            // the key. The keys must stay identical to those in GetResourceData, or a round trip
            // will not restore the same text.
            flow.Name[localeId] = resource.GetResourceValue(key);
            foreach (ConvertBillElement bill in flow.Bills)
            {
                key = GetResKey("1", bill.Id, "BillName");
                bill.Name[localeId] = resource.GetResourceValue(key);
            }
            foreach (ConvertPathElement path in flow.Paths)
            {
                key = GetResKey("1", path.Id, "PathName");
                path.Name[localeId] = resource.GetResourceValue(key);
                foreach (ConvertRuleElement rule in path.Rules)
                {
                    key = GetResKey("2", rule.Id, "RuleName");
                    rule.Name[localeId] = resource.GetResourceValue(key);
                    foreach (ConvertPolicyElement policyEl in rule.Policies)
                    {
                        key = GetResKey("3", policyEl.Id, "PolicyName");
                        policyEl.Name[localeId] = resource.GetResourceValue(key);
                    }
                }
            }
        }

        /// <summary>
        /// 获取资源项标识。
        /// </summary>
        /// <param name="typeId">类型标识。</param>
        /// <param name="className">类名。</param>
        /// <param name="propertyName">属性名</param>
        /// <returns>资源项标识。</returns>
        private string GetResKey(string typeId, string className, string propertyName)
        {
            // For example, ("2", "R7", "RuleName") becomes "2.R7.RuleName".
            return string.Format("{0}.{1}.{2}", typeId, className, propertyName);
        }

        /// <summary>
        /// 会在数据库组件执行保存操作之前发生，允许对保存的数据做进一步修改
        /// </summary>
        /// <param name="eventArgs">保存前事件参数</param>
        public override void BeforeSave(BeforeSaveMetadataArgs eventArgs)
        {
            base.BeforeSave(eventArgs);
            // The bool returned by Validate is discarded. The caller learns the outcome only
            // through eventArgs.Cancel and CheckResultes.
            this.Validate(eventArgs);
        }
        /// <summary>
        /// 保存动态数据到数据库之后触发
        /// </summary>
        /// <param name="eventArgs"></param>
        public override void AfterSave(EventArgs eventArgs)
        {
            base.AfterSave(eventArgs);
            ConvertMetaData en = this.Metadata as ConvertMetaData;
            // The lookup rebuild runs after base.AfterSave has finished.
            this.UpdateConvertLookup(en);
        }
        /// <summary>
        /// 单据转换流程验证
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        private bool Validate(BeforeSaveMetadataArgs eventArgs)
        {
            bool result = true;
            string msg = "";
            try
            {
                ConvertMetaData convertData = this.Metadata as ConvertMetaData;
                ConvertFlowElement flow = convertData.Flow;
                // The list has one entry per bill, and duplicates are kept. ToList never returns
                // null, so the check below comes down to a count of zero.
                List<string> formids = flow.Bills.Select(o => o.FormID).ToList();

                //单据转换流程不能是空的
                if (formids == null || formids.Count() <= 0)
                {
                    msg = ResManager.LoadKDString("单据转换流程是空的，没有任何元素！", "002002030001975", SubSystemType.MD);
                    result = false;
                    return result;
                }

                //验证流程模型中的单据在目标帐套是否全部存在
                List<string> noExists = this.CheckNoExists(formids);
                // The save fails if any bill's form id has no T_META_OBJECTTYPE row. Only the
                // first check that fails is reported, because each failing branch returns at once.
                if (noExists != null && noExists.Count > 0)
                {
                    msg = ResManager.LoadKDString("目标帐套找不到单据转换流程中的单据！", "002002030001978", SubSystemType.MD);
                    result = false;
                    return result;
                }

                //验证目标帐套是否存在相同的转换连线
                var convertDataService = new ConvertMetaDataService(this.Context);
                foreach (ConvertPathElement path in flow.Paths)
                {
                    if (!path.IsInheritElement)
                    {
                        // A non-empty flow id for the same source and target form pair stops the
                        // save at the first such path. Inherited paths are not checked.
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(convertDataService.GetConvertFlowID(path.SourceFormId, path.TargetFormId, convertData.OldId)))
                        {
                            msg = ResManager.LoadKDString("目标帐套存在相同的单据转换连线！", "002002030001981", SubSystemType.MD);
                            result = false;
                            return result;
                        }
                    }
                }
            }
            finally
            {
                // The finally block runs on every return inside the try, which is why each failing
                // branch sets msg and result before returning. If the try throws, result is still
                // true, so no cancel or error row is added and the exception propagates.
                if (!result)
                {
                    eventArgs.Cancel = !result;
                    PropertyCheckResultRow row = new PropertyCheckResultRow(PropertyCheckResultRow.CheckResultType.Error, msg);
                    // The collection is created only if it is missing, so this row is added
                    // alongside any rows already placed there.
                    eventArgs.CheckResultes = eventArgs.CheckResultes == null ? new PropertyCheckResult() : eventArgs.CheckResultes;
                    eventArgs.CheckResultes.Add(row);
                }
            }

            return result;
        }

        /// <summary>
        /// 判断给定的objectids在在对象类型库中的记录是否存在
        /// </summary>
        /// <param name="objectIds"></param>
        /// <returns>不在存在的ID</returns>
        private List<string> CheckNoExists(List<string> objectIds)
        {
            List<SqlParam> paramList = new List<SqlParam>();
            for (int i = 0; i < objectIds.Count; i++)
            {
                // Each id is bound as its own named parameter. For example, ids ["A","B"] give
                // @FID0 and @FID1, and the clause IN (@FID0,@FID1).
                paramList.Add(new SqlParam("@FID" + i, DbType.AnsiString, objectIds[i]));
            }
            string concatObjectIds = string.Join(",", objectIds.Select((p, i) => "@FID" + i).ToArray());
            string strSql = string.Format("SELECT FID FROM {0} WHERE FID IN ({1})",
                "T_META_OBJECTTYPE", concatObjectIds);
            List<string> noExistObjects = DBUtils.ExecuteDynamicObject(this.Context, strSql, null, null, CommandType.Text, paramList.ToArray()).Select(o => o["FID"].ToString()).ToList();
            if (noExistObjects != null)
            {
                // The ids found by the query are subtracted from the input. For input
                // ["A","B","B"] where the query finds only A, the result is ["B","B"], so
                // duplicates of a missing id are kept.
                noExistObjects = objectIds.Where(o => !noExistObjects.Contains(o)).ToList();
            }
            else
            {
                noExistObjects = objectIds;
            }
            return noExistObjects;
        }

        /// <summary>
        /// 更新转换关系表
        /// </summary>
        private void UpdateConvertLookup(ConvertMetaData metaData)
        {
            ConvertFlowElement flow = metaData.Flow;
            string sql = string.Empty;
            // Old rows are deleted only when OldId is not blank. Without an OldId, nothing is
            // deleted and the rows below are only inserted.
            if (!string.IsNullOrWhiteSpace(metaData.OldId))
            {
                sql = "DELETE FROM {0} WHERE FFLOWID = @FFLOWID";
                sql = string.Format(sql, "T_META_CONVERTLOOKUP");
                DBUtils.Execute(this.Context, sql, new SqlParam("@FFLOWID", DbType.AnsiString, metaData.OldId));             
            }
            // The same SQL text is executed once per qualifying rule. The deletion above matches
            // on OldId, while these inserts write flow.Id into FFLOWID.
            sql = string.Format("INSERT INTO {0}(FFLOWID,FRULEID,FSOURCEFORMID,FTARGETFORMID,FSTATUS,FISDEFAULT)", "T_META_CONVERTLOOKUP")
                + " VALUES (@FFLOWID,@FRULEID,@FSOURCEFORMID,@FTARGETFORMID,@FSTATUS,@FISDEFAULT)";
            List<SqlParam> iParam = new List<SqlParam>();
            foreach (ConvertPathElement path in flow.Paths)
            {
                foreach (ConvertRuleElement rule in path.Rules)
                {
                    // Inherited rules get no lookup row.
                    if (!rule.IsInheritElement)
                    {
                        // One parameter list is reused across iterations, so it is cleared before
                        // each insert to keep the names from being added twice.
                        iParam.Clear();
                        iParam.Add(new SqlParam("@FFLOWID", DbType.AnsiString, flow.Id));
                        iParam.Add(new SqlParam("@FRULEID", DbType.AnsiString, rule.Id));
                        iParam.Add(new SqlParam("@FSOURCEFORMID", DbType.AnsiString, path.SourceFormId));
                        iParam.Add(new SqlParam("@FTARGETFORMID", DbType.AnsiString, path.TargetFormId));
                        // Status and IsDefault are stored as the strings "1" or "0".
                        iParam.Add(new SqlParam("@FSTATUS", DbType.String, rule.Status ? "1" : "0"));
                        iParam.Add(new SqlParam("@FISDEFAULT", DbType.String, rule.IsDefault ? "1" : "0"));
                        DBUtils.Execute(this.Context, sql, iParam);
                    }
                }
            }
        }
    }
}
