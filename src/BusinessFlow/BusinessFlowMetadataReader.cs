/*
 * Reads business-flow definitions, flow versions, write-back rules and per-entity table
 * definitions for the current context, using SQL queries and the platform's metadata services. The
 * flow and version loaders feed the model builders, which copy metadata fields into a designer
 * model and re-serialize the flow into kernel XML. Validation goes the other way: it deserializes
 * the kernel XML, checks that a conversion rule exists for each line, then checks sub-flow nodes
 * against enabled versions. Table definitions are served from a per-database cache, then from a
 * single-row read, and finally by inserting a new row with the next sequence number.
 * UpdateTableSeq renumbers unsequenced rows and then clears that cache entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.App.Core.Convertible;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;
using System.Data;
using Kingdee.BOS.Core.Util;
using System.Transactions;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// 工作流元数据读取器
    /// </summary>
    internal class BusinessFlowMetadataReader : AppServerObject
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="ctx"></param>
        public BusinessFlowMetadataReader(Context ctx)
            : base(ctx)
        {
        }


        /// <summary>
        /// 读取工作流图元
        /// </summary>
        /// <param name="id">工作流图元Id</param>
        /// <param name="runtime">是否发布图</param>
        /// <returns></returns>
        internal BusinessFlowMetadata ReaderMetadata(string id, bool runtime = true)
        {
            // The loader is called with a fixed model type code, and the `as` cast turns a loaded
            // object of another type into null rather than an exception.
            MetadataXmlReader reader = new MetadataXmlReader(this.Context);
            var metaXmlstr = reader.Load(id, runtime, true, false, 0x302, false) as BusinessFlowMetadata;
            return metaXmlstr;
        }

        /// <summary>
        /// 读取工作流图元
        /// </summary>
        /// <param name="id">工作流图元Id</param>
        /// <param name="runtime">是否发布图</param>
        /// <returns></returns>
        internal BusinessFlowVersionMetadata ReaderVersionMetadata(string id, bool runtime = true)
        {
            MetadataXmlReader reader = new MetadataXmlReader(this.Context);
            // Same load as ReaderMetadata but with a different model type code. GetFlowById and
            // GetDummyModel use the result without a null check.
            return reader.Load(id, runtime, true, false, 0x2f8, false) as BusinessFlowVersionMetadata;
        }

        /// <summary>
        /// 获取某个工作流的版本编号
        /// </summary>
        /// <param name="procDefId">工作流Id</param>
        /// <returns></returns>
        internal string GetVersionSerialNumber(string procDefId)
        {
            string sql = "SELECT FNVERSION FROM T_BF_DEFVERSION WHERE FPROCDEFID = @FPROCDEFID";

            // Returns every version label of the flow definition, which may include labels that
            // are not numbers.
            DynamicObjectCollection versions = DBUtils.ExecuteDynamicObject(Context, sql, null, null, CommandType.Text, new SqlParam("@FPROCDEFID", DbType.AnsiString, procDefId));

            // Labels are sorted as text, not as numbers, so the scan below starts from the
            // textually largest label. Example: labels "0002", "0010" and "abc" sort with "abc"
            // last; "abc" fails to parse, "0010" parses to 10, and the result is "0011".
            string[] versionNos = versions.Select(t => t["FNVERSION"].ToString()).OrderBy(t => t).ToArray();
            if (versionNos.Length == 0)
            {  // 选择第一个可用版本
                return "0001";
            }
            // 循环查找数字
            int numIdx = versionNos.Length - 1;
            int numV = 0;
            // The loop has an empty body. It walks backwards until a label parses, leaving its
            // value in numV and its position in numIdx.
            for (; numIdx >= 0 && !int.TryParse(versionNos[numIdx], out numV); numIdx--) ;
            if (numIdx < 0)
            {  // 选择第一个可用版本
                // Labels exist but none of them parse as an integer, so numbering restarts at the
                // first label.
                return "0001";
            }
            // PadLeft only pads and never truncates: 12 becomes "0013", while 9999 becomes
            // "10000".
            return (numV + 1).ToString().PadLeft(4, '0');
        }

        /// <summary>
        /// 验证版本号是否重复，不存在返回true，存在返回false
        /// </summary>
        /// <param name="procDefId">图</param>
        /// <param name="version">版本号</param>
        /// <returns></returns>
        internal bool ValidateVersionNo(string procDefId, string version)
        {
            // Counts rows that have both the same flow definition and the same version label.
            string sql = "SELECT COUNT(1) FROM T_BF_DEFVERSION WHERE FPROCDEFID = @FPROCDEFID AND FNVERSION = @FNVERSION";

            var sqlparams = new List<SqlParam>();
            sqlparams.Add(new SqlParam("@FPROCDEFID", DbType.AnsiString, procDefId));
            sqlparams.Add(new SqlParam("@FNVERSION", DbType.AnsiString, version));

            // The default of 0 is used when the scalar comes back empty.
            var cnt = DBUtils.ExecuteScalar<int>(Context, sql, 0, sqlparams.ToArray());

            return cnt == 0;
        }

        /// <summary>
        /// 业务流程图设计器模型校验
        /// </summary>
        /// <param name="bfModel">业务流程图模型</param>
        /// <returns></returns>
        internal string[] ValidateConvert(BusinessflowModel bfModel)
        {
            // A blank kernel XML is rejected before deserialization, so the deserializer never
            // sees empty input.
            if (string.IsNullOrWhiteSpace(bfModel.KernelXml))
            {
                throw new KDBusinessException("###", ResManager.LoadKDString("FKernelXml is null。", "002002030007645", SubSystemType.BOS));
            }
            List<string> lstMsg = new List<string>();
            DcxmlSerializer defSerializer = FlowElement.GetDcxmlSerializer();
            // The designer's kernel XML is turned back into a FlowElement, so nodes and lines can
            // be checked.
            FlowElement flow = (FlowElement)defSerializer.DeserializeFromString(bfModel.KernelXml, null);

            foreach (LineElement line in flow.Lines)
            {
                // First throws if a line refers to a node id that is missing from Nodes.
                NodeElement sourceNode = flow.Nodes.First(t => t.NodeId == line.SourceNodeId);
                NodeElement targetNode = flow.Nodes.First(t => t.NodeId == line.TargetNodeId);
                // A sub-flow as the source of a line aborts the whole validation with an exception
                // instead of adding a message. Sub-flows are allowed only as targets.
                if (sourceNode is PartnerFlowNodeElement)
                {
                    throw new KDBusinessException("###", ResManager.LoadKDString("流程节点不能为子流程。", "002002030007648", SubSystemType.BOS));
                }
                // Every other source node is cast directly to BillNodeElement, so a node of any
                // other kind throws InvalidCastException here.
                string sourceFormId = ((BillNodeElement)sourceNode).FormId;
                // A sub-flow target resolves to that flow version's entry form, so the conversion
                // rule is checked against the form the sub-flow starts with.
                string targetFormId = GetTargetFormId(targetNode);
                DynamicObjectCollection ruleData = ConvertMetaDataService.GetConvertRuleDataEntity(Context, sourceFormId, targetFormId);
                // A missing conversion rule only adds a message and the loop continues, so all
                // missing pairs are reported together.
                if (ruleData.Count == 0)
                {
                    string err = string.Format(ResManager.LoadKDString("[{0}]到[{1}]不存在转换关系,请先创建对应的单据转换规则;", "002002030022569", SubSystemType.BOS), sourceNode.DisplayName, targetNode.DisplayName);
                    lstMsg.Add(err);
                }
            }
            // 校验子流程
            List<string> valMsgs = ValidatePartnerFlowNode(flow);
            // Sub-flow messages follow the conversion messages. An empty result array means the
            // model passed.
            lstMsg.AddRange(valMsgs);

            return lstMsg.ToArray();
        }

        /// <summary>
        /// 校验子工作流节点
        /// </summary>
        /// <param name="flow"></param>
        /// <returns></returns>
        private List<string> ValidatePartnerFlowNode(FlowElement flow)
        {
            // Only sub-flow nodes with a non-blank BusinessFlowId are collected. Nodes whose id is
            // blank are not checked at all.
            List<string> msgs = new List<string>();
            // 获取所有工作流Id
            string[] flowIds = flow.Nodes.Where(t => t is PartnerFlowNodeElement && !string.IsNullOrWhiteSpace(((PartnerFlowNodeElement)t).BusinessFlowId))
                .Select(t => ((PartnerFlowNodeElement)t).BusinessFlowId).ToArray();
            // When no sub-flow is referenced, no query is run and the empty list is returned.
            if (flowIds == null || flowIds.Length == 0)
            {
                return msgs;
            }

            // A single query returns those referenced ids that pass the enabled-status filter.
            string[] enableFlowVersionIds = GetEnableVersionIds(flowIds);

            foreach (var id in flowIds)
            {
                // flowIds is not de-duplicated. Two nodes pointing at the same disabled id
                // therefore give two messages, and both name the first matching node found below.
                if (enableFlowVersionIds.FirstOrDefault(t => t == id) == null)
                {
                    var node = flow.Nodes.First(t => t is PartnerFlowNodeElement && ((PartnerFlowNodeElement)t).BusinessFlowId == id);
                    string msg = ResManager.LoadKDString("子流程[", "002002030007657", SubSystemType.BOS) + node.DisplayName + ResManager.LoadKDString("]已经被禁用,不能发布;", "002002030007660", SubSystemType.BOS);
                    msgs.Add(msg);
                }
            }
            return msgs;
        }

        /// <summary>
        /// 获取目标单据Id
        /// </summary>
        /// <param name="targetNode">目标节点</param>
        private string GetTargetFormId(NodeElement targetNode)
        {
            string id = string.Empty;
            if (targetNode is PartnerFlowNodeElement)
            {
                string flowId = ((PartnerFlowNodeElement)targetNode).BusinessFlowId;
                // The sub-flow's BusinessFlowId is looked up as a version FID in T_BF_DEFVERSION.
                id = GetFlowEntryFormId(flowId);
            }
            else
            {
                id = ((BillNodeElement)targetNode).FormId;
            }
            return id;
        }

        /// <summary>
        /// 根据工作流Id获取指定工作流的单据入口
        /// </summary>
        /// <param name="id">工作流id</param>
        /// <returns></returns>
        private string GetFlowEntryFormId(string id)
        {
            string sql = "SELECT FOBJECTTYPEID FROM T_BF_DEFVERSION WHERE FID = @FID";

            // The empty-string default is returned when no version row has this FID.
            return DBUtils.ExecuteScalar<string>(Context, sql, "", new SqlParam("@FID", DbType.AnsiString, id));
        }

        /// <summary>
        /// Looks up the display name of a business object type and returns null when no row
        /// matches. The `as` cast also yields null when Name is not a LocaleValue.
        /// </summary>
        internal LocaleValue GetFormName(string id)
        {
            var br = new BusinessDataReader(this.Context);
            // Single quotes in id are doubled so the value stays inside the literal. A null id
            // formats as nothing, which gives FId = ''.
            var dyns = br.Load("BOS_ObjectType", null, OQLFilter.CreateHeadEntityFilter(string.Format("FId = '{0}'", id == null ? id : id.Replace("'", "''"))));
            if (dyns.Length == 0)
            {
                return null;
            }
            return dyns[0]["Name"] as LocaleValue;
        }

        /// <summary>
        /// 判断流程是否被使用
        /// </summary>
        /// <param name="procDefId">流程id</param>
        /// <returns></returns>
        internal bool IsFlowUsed(string procDefId)
        {
            // Counts versions of the flow that are either referenced as a sub-flow by another
            // flow or have a publish entry.
            string sql = @"SELECT COUNT(1) FROM T_BF_DEFVERSION A 
 LEFT OUTER JOIN T_BF_DEFVERSIONLOOKUP B ON A.FID = B.FOBJECTTYPEID AND B.FNODETYPE = '1' 
 LEFT OUTER JOIN  T_BF_PUBLISHENTRY C ON A.FID = C.FBFVERSIONID 
WHERE A.FPROCDEFID = @FPROCDEFID AND (B.FOBJECTTYPEID IS NOT NULL OR C.FBFVERSIONID IS NOT NULL)
";
            // The joins count one row per lookup or publish match. A version with several
            // references counts several times, but only the test against zero is used.
            int cnt = DBUtils.ExecuteScalar<int>(Context, sql, 0, new SqlParam("FPROCDEFID", DbType.AnsiString, procDefId));

            return cnt > 0;
        }


        /// <summary>
        /// 获取被引用/发布到的流程信息
        /// </summary>
        /// <param name="flowIds">要禁用的流程ids</param>
        /// <returns></returns>
        internal DynamicObjectCollection GetUsedFlowIds(string[] flowIds)
        {
            // tmpFor is a SQL fragment from StringUtils, built for the distinct id count and the
            // array parameter @FID. It is inserted into both EXISTS clauses.
            string tmpFor = StringUtils.GetSqlWithCardinality(flowIds.Distinct().Count(), "@FID", 2, false);
            // The first branch finds versions referenced as node type '1' in the lookup table, and
            // the second finds versions that have a publish entry. UNION merges duplicate rows, so
            // a version that is both referenced and published appears once.
            string sql = @"SELECT A.FID, A.FPROCDEFID, A.FNVERSION, X.FNUMBER FROM T_BF_DEFVERSION A 
                            INNER JOIN T_BF_PROCDEF X ON A.FPROCDEFID = X.FID
                            INNER JOIN T_BF_DEFVERSIONLOOKUP B ON A.FID = B.FOBJECTTYPEID AND B.FNODETYPE = '1' 
                            WHERE exists ("+tmpFor+ @"  where b.fid = a.FPROCDEFID)
                            UNION
                            SELECT A.FID, A.FPROCDEFID, A.FNVERSION, X.FNUMBER FROM T_BF_DEFVERSION A 
                            INNER JOIN T_BF_PROCDEF X ON A.FPROCDEFID = X.FID
                            INNER JOIN  T_BF_PUBLISHENTRY C ON A.FID = C.FBFVERSIONID 
                            WHERE exists (" + tmpFor + " where b.fid = a.FPROCDEFID)";

            // The ids are de-duplicated again, so the array bound to @FID matches the count used
            // to build tmpFor.
            return DBUtils.ExecuteDynamicObject(Context, sql, null, null, CommandType.Text, new SqlParam("@FID", DbType.AnsiString, flowIds.Distinct().ToArray()));
        }

        /// <summary>
        /// 获取可用的工作流版本
        /// </summary>
        /// <param name="versionIds"></param>
        /// <returns></returns>
        private string[] GetEnableVersionIds(string[] versionIds)
        {
            string tmpFor = StringUtils.GetSqlWithCardinality(versionIds.Distinct().Count(), "@FID", 2, false);
            // A version passes only when its own FSTATUS is '0' and its flow definition's
            // FENABLESTATUS is '0'.
            string sql =@"SELECT A.FID FROM T_BF_DEFVERSION A 
                        INNER JOIN t_bf_procdef B ON a.fprocdefid = b.fid
WHERE A.FSTATUS = '0' AND B.FENABLESTATUS = '0' 
 AND EXISTS (" + tmpFor+ " where b.fid = a.FID)";

            var dyns = DBUtils.ExecuteDynamicObject(Context, sql, null, null, CommandType.Text, new SqlParam("@FID", DbType.AnsiString, versionIds.Distinct().ToArray()));

            // Only the FID column is returned, as plain strings.
            return dyns.Select(t => (string)t["FID"]).ToArray();
        }

        /// <summary>
        /// 获取工作流版本的单据入口
        /// </summary>
        /// <param name="flowVersoionId">工作流Id</param>
        /// <returns></returns>
        internal string GetFlowVersionEntryFormId(string flowVersoionId)
        {
            string sql = "SELECT FOBJECTTYPEID FROM T_BF_DEFVERSION WHERE FID = @FID";

            // The empty-string default is returned when no version row has this FID.
            return DBUtils.ExecuteScalar<string>(Context, sql, "", new SqlParam("@FID", DbType.AnsiString, flowVersoionId));
        }

        /// <summary>
        /// 获取工作流
        /// </summary>
        /// <param name="flowId">工作流Id</param>
        /// <returns></returns>
        public FlowElement GetFlowById(string flowId)
        {
            // Loads the published version metadata. A null result throws when Flow is read.
            var meta = this.ReaderVersionMetadata(flowId, true);
            var flow = meta.Flow;
            return flow;
        }

        /// <summary>
        /// 获取工作流集合
        /// </summary>
        /// <param name="ids">工作流Ids</param>
        /// <returns></returns>
        public List<FlowElement> GetFlows(string[] ids)
        {
            List<FlowElement> flows = new List<FlowElement>();
            // Loads one version per id, in input order. A duplicated id is loaded twice and
            // appears twice in the list.
            foreach (var id in ids)
            {
                flows.Add(this.GetFlowById(id));
            }
            return flows;
        }

        /// <summary>
        /// 获取回写规则
        /// </summary>
        /// <param name="ids">工作流Ids</param>
        /// <returns></returns>
        public List<WriteBackRuleElement> GetWriteBackRules(string[] ids)
        {
            List<WriteBackRuleElement> rules = new List<WriteBackRuleElement>();

            var viewService = ServiceFactory.GetViewService(Context);
            // The view service loads all ids in one call, and each result is cast to
            // WriteBackRuleModel to take its design definition.
            var resObjs = viewService.Load(Context, ids, WriteBackRuleModel.WriteBackRuleModelType);
            foreach (var resObj in resObjs)
            {
                rules.Add(((WriteBackRuleModel)resObj).DesignDefinition);
            }

            return rules;
        }

        /// <summary>
        /// 根据单据获取回写规则列表
        /// </summary>
        /// <param name="formId">单据Id</param>
        public List<WriteBackRuleElement> GetWriteBackRulesByForm(string formId)
        {
            List<WriteBackRuleElement> wbRules = new List<WriteBackRuleElement>();

            // Selects every rule that targets the form, whatever its source form.
            string sql = string.Format("SELECT FID FROM {0} WHERE FTargetFormId = @FTargetFormId", "T_BF_WRITEBACKRULE");
            var objs = DBUtils.ExecuteDynamicObject(this.Context, sql, null, null, CommandType.Text, new SqlParam("@FTargetFormId", DbType.AnsiString, formId));
            MetaDataService srv = new MetaDataService();
            foreach (var obj in objs)
            {
                // Each id is loaded with a fixed model type code. A result that is not
                // WriteBackRuleMetadata becomes null and throws when Rule is read.
                var md = srv.LoadByModelTypeId(this.Context, obj[0] as string, 780, true) as WriteBackRuleMetadata;
                wbRules.Add(md.Rule);
            }
            return wbRules;
        }

        /// <summary>
        /// 根据单据Id格式化回写规则(排除有问题的规则)
        /// </summary>
        /// <param name="tFormId">单据Id</param>
        /// <param name="sourceFormIds">源单据Id</param>
        internal List<WriteBackRuleElement> GetWriteBackRulesByFormId(string tFormId, List<string> sourceFormIds)
        {
            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FTargetFormId", DbType.AnsiString, tFormId));
            string strSource = string.Empty;
            // sourceFormIds must not be null. Its count picks the shape of the source filter.
            int sourceCount = sourceFormIds.Count;
            // One source uses equality and several use an IN list of numbered parameters. Zero
            // sources add no filter, so every rule for the target is returned. Example: ["A", "B"]
            // gives " AND FSOURCEFORMID in (@FSOURCEFORMID0,@FSOURCEFORMID1)".
            if (sourceCount == 1)
            {
                strSource = " AND FSOURCEFORMID = @FSOURCEFORMID0";
            }
            else if (sourceCount > 1)
            {
                strSource = string.Format(" AND FSOURCEFORMID in ({0})", string.Join(",", sourceFormIds.Select((t, i) => "@FSOURCEFORMID" + i)));
            }
            for (int i = 0; i < sourceCount; i++)
            {
                // Parameters are added in the same index order as the placeholders built above, so
                // each name binds to its own source form.
                sqlParams.Add(new SqlParam("@FSOURCEFORMID" + i, DbType.AnsiString, sourceFormIds[i]));
            }
            List<WriteBackRuleElement> wbRules = new List<WriteBackRuleElement>();
            string sql = string.Format("SELECT FID FROM {0} WHERE FTargetFormId = @FTargetFormId ", "T_BF_WRITEBACKRULE");
            if (strSource != string.Empty)
            {
                sql += strSource;
            }
            var objs = DBUtils.ExecuteDynamicObject(this.Context, sql, null, null, CommandType.Text, sqlParams.ToArray());
            MetaDataService srv = new MetaDataService();
            foreach (var obj in objs)
            {
                // Same metadata load as GetWriteBackRulesByForm. A non-matching type throws when
                // Rule is read.
                var md = srv.LoadByModelTypeId(this.Context, obj[0] as string, 780, true) as WriteBackRuleMetadata;
                wbRules.Add(md.Rule);
            }
            return wbRules;
        }

        /// <summary>
        /// 获取业务流程图列表
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="billTypeId"></param>
        /// <param name="onlyDefault">仅获取默认流</param>
        /// <returns></returns>
        public List<string> GetBusinessFlow(string formId, string billTypeId, bool onlyDefault = false)
        {
            List<string> lstResult = new List<string>();

            // With onlyDefault, only publish entries marked as default are kept.
            string tmpSql1 = onlyDefault ? " AND FIsDefault = '1' " : "";

            // A null begin date or end date counts as open, so the entry is active until its
            // bounds exclude the current time. Default entries come first.
            string strSql = $@"
                                        SELECT  DISTINCT T1.FBFVersionId, T1.FBillTypeId, T1.FIsDefault 
                                          FROM T_BF_PUBLISH T0 
                                          LEFT JOIN T_BF_PUBLISHENTRY T1 ON (T0.FID = T1.FID)
                                         WHERE T0.FEntryFormId = @FEntryFormId {tmpSql1} 
                                           AND ISNULL(T1.FBeginDate, getdate()) <= getdate() 
                                           AND ISNULL(T1.FEndDate, getdate()) >= getdate()
                                         ORDER BY FIsDefault Desc";

            var entries = DBUtils.ExecuteDynamicObject(this.Context, strSql, null, null, CommandType.Text, new SqlParam("@FEntryFormId", DbType.AnsiString, formId));
            foreach (var entry in entries)
            {
                // Column 0 is FBFVersionId, so the list holds version ids and not flow definition
                // ids.
                string flowId = entry[0] as string;
                string tmpBillTypeId = entry[1] as string;
                // A blank requested bill type accepts every entry, and an entry with a blank bill
                // type matches any request. Otherwise the match is exact and case-sensitive.
                // Example: for "X", entries (F1,"X"), (F2,"") and (F3,"Y") give [F1, F2] in query
                // order.
                if (string.IsNullOrWhiteSpace(billTypeId) || string.IsNullOrWhiteSpace(tmpBillTypeId) || tmpBillTypeId.Equals(billTypeId))
                {
                    lstResult.Add(flowId);
                }
            }
            return lstResult;
        }

        #region 表定义

        /// <summary>
        /// A single static type descriptor for t_BF_TableDefine, shared by every instance for
        /// data-manager reads and for new records.
        /// </summary>
        private static TableDefineType _tableDefineType = new TableDefineType("t_BF_TableDefine");

        /// <summary>
        /// The key used both to store and to clear the cached collection.
        /// </summary>
        private static string _tableDefineCacheKey = "TableDefineCollection";

        /// <summary>
        /// 获取表定义（没有会自动新增一条记录）
        /// </summary>
        /// <param name="formId">单据业务对象Id</param>
        /// <param name="entityKey">单据体Key</param>
        /// <returns></returns>
        internal TableDefine GetTableDefine(string formId, string entityKey, bool addForNotExist = true)
        {
            TableDefineCollection allTableDefines = GetTableDefineCollection();

            TableDefine result = null;

            allTableDefines.TryGetTableDefine(formId, entityKey, out result);

            if (result != null)
            {
                return result;
            }

            // On a cache miss, one row is read for the form and entity. A row found here is added
            // to the cached collection, so the next call hits the cache.
            result = ReadTableDefineFromDB(formId, entityKey);

            if (result != null)
            {
                allTableDefines.Add(result);
                return result;
            }

            // When addForNotExist is false, no form metadata is loaded and nothing is written.
            if (!addForNotExist)
            {
                return null;
            }

            MetaDataService srv = new MetaDataService();
            // The form's metadata is loaded to find the physical table behind the entity.
            FormMetadata formMeta = (FormMetadata)srv.Load(this.Context, formId, true);
            BusinessInfo busInfo = formMeta.BusinessInfo;
            Kingdee.BOS.Core.Metadata.EntityElement.Entity entity = busInfo.GetEntity(entityKey);
            string tableName = entity.TableName;
            // An entity without a table name returns null, and nothing is added or saved.
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return null;
            }

            // The Suppress scope runs the insert outside any ambient transaction, so the new row
            // commits on its own when Complete is called, whatever the caller's transaction does.
            using (KDTransactionScope outterScope = new KDTransactionScope(TransactionScopeOption.Suppress))
            {
                // The new definition is added to the cached collection before it is saved.
                result = allTableDefines.AddTableDefine(_tableDefineType, formId, entityKey, tableName);

                string sql = string.Format("Select Max(FSeq) from {0} WHERE FSeq > 0", "t_BF_TableDefine");

                // Takes the largest positive sequence, or 4999 when the scalar is empty. The first
                // record therefore gets 5000, and after a maximum of 5123 the next record gets
                // 5124.
                int maxSeq = DBUtils.ExecuteScalar<int>(this.Context, sql, 4999);

                result.Seq = maxSeq + 1;

                BusinessDataService srvBd = new BusinessDataService();
                srvBd.Save(this.Context, new DynamicObject[] { result.DataEntity });

                outterScope.Complete();
            }

            return result;
        }

        /// <summary>
        /// 获取表定义
        /// </summary>
        /// <param name="tableNumber">表单编码</param>
        /// <returns></returns>
        internal TableDefine GetTableDefine(string tableNumber)
        {
            // This lookup reads only the cached collection and never the database. It returns null
            // when the number is not found.
            TableDefineCollection allTableDefines = GetTableDefineCollection();

            TableDefine result = null;

            allTableDefines.TryGetTableDefine(tableNumber, out result);

            return result;
        }

        /// <summary>
        /// 刷新表序列号
        /// </summary>
        internal void UpdateTableSeq()
        {
            // Sequences are renumbered first and the cache cleared afterwards, so the next read
            // reloads the collection with the new values.
            DoUpdateTableSeq();

            BusinessDataService srvBd = new BusinessDataService();
            srvBd.ClearCache(this.GetType().FullName, this.Context.DBId, new List<string>() { _tableDefineCacheKey });
        }

        /// <summary>
        /// 获取单据体表编码定义
        /// </summary>
        /// <returns></returns>
        private TableDefineCollection GetTableDefineCollection()
        {
            TableDefineCollection allTableDefines = null;

            IKCacheManager cacheMgr = null;
            // The cache is partitioned by this class's full name and the database id.
            cacheMgr = KCacheManagerFactory.Instance.GetCacheManager(this.GetType().FullName, this.Context.DBId);

            if (cacheMgr != null)
            {
                try
                {
                    // Any exception from the cache read is swallowed and treated as a miss, which
                    // forces a reload from the table.
                    allTableDefines = cacheMgr.Get(_tableDefineCacheKey) as TableDefineCollection;
                }
                catch
                { //表结构已经变更
                    allTableDefines = null;
                }
            }

            if (allTableDefines != null)
            {
                return allTableDefines;
            }

            // A full table read, stored back only when a cache manager was obtained.
            allTableDefines = ReadAllTableDefine();

            if (cacheMgr != null)
            {
                cacheMgr.Put(_tableDefineCacheKey, allTableDefines, null);
            }

            return allTableDefines;
        }

        /// <summary>
        /// 读取表编码定义
        /// </summary>
        /// <returns></returns>
        private TableDefineCollection ReadAllTableDefine()
        {
            StringBuilder whereClause = new StringBuilder();
            // The always-true condition selects every row of the table.
            whereClause.Append(" 1 = 1 ");

            IDataManager dataMgr = DataManagerUtils.GetDataManager(_tableDefineType, new OLEDbDriver(this.Context), null);
            DataEntityCollectionWithSnapshot<Object> col = dataMgr.Select(whereClause.ToString(), null) as DataEntityCollectionWithSnapshot<Object>;
            List<TableDefine> allTableDefine = new List<TableDefine>(col.Count);

            foreach (var entityObj in col)
            {
                TableDefine entityIndexView = new TableDefine((DynamicObject)entityObj);
                allTableDefine.Add(entityIndexView);
            }

            TableDefineCollection result = new TableDefineCollection(allTableDefine);

            // The primary-key snapshot from the select is kept on the collection together with the
            // definitions.
            result.PkSnapshot = col.PkSnapshot;

            return result;
        }

        /// <summary>
        /// 获取单据体表编码定义
        /// </summary>
        /// <param name="formId">单据</param>
        /// <param name="entityKey">单据体</param>
        /// <returns></returns>
        private TableDefine ReadTableDefineFromDB(string formId, string entityKey)
        {
            StringBuilder whereClause = new StringBuilder();
            // Quotes in both values are doubled before they are embedded in the filter.
            whereClause.AppendFormat(" FFormId = '{0}' AND FEntityKey = '{1}' ", formId == null ? formId : formId.Replace("'", "''"), entityKey == null ? entityKey : entityKey.Replace("'", "''"));

            IDataManager dataMgr = DataManagerUtils.GetDataManager(_tableDefineType, new OLEDbDriver(this.Context), null);
            DataEntityCollectionWithSnapshot<Object> cols = dataMgr.Select(whereClause.ToString(), null) as DataEntityCollectionWithSnapshot<Object>;
            if (cols.Count == 0)
            {
                return null;
            }

            // Only the first matching row is used.
            return new TableDefine((DynamicObject)cols[0]);
        }

        /// <summary>
        /// 执行序列刷新
        /// </summary>
        private void DoUpdateTableSeq()
        {
            string sql = string.Format("Select Max(FSeq) from {0} WHERE FSeq > 0", "t_BF_TableDefine");

            // Starts from the largest positive sequence, with 4999 as the default when nothing is
            // returned.
            int maxSeq = DBUtils.ExecuteScalar<int>(this.Context, sql, 4999);

            // Rows with a null or zero FSeq are numbered by FTableId order, starting after the
            // current maximum. Example: a maximum of 5010 and unsequenced rows T1 and T2 gives
            // 5011 and 5012. Rows that already have a sequence are untouched.
            sql = @"
MERGE INTO T_BF_TableDefine A USING 
           (SELECT td.FTableId, ROW_NUMBER() OVER(ORDER BY td.FTableId) AS FSeq
              FROM T_BF_TableDefine td
             WHERE ISNULL(FSeq,0) = 0) D
            ON (A.FTableId = D.FTableId)
      WHEN MATCHED THEN UPDATE SET 
           A.FSeq = (D.FSeq + @MaxValue) ";

            List<SqlParam> lstParam = new List<SqlParam>();
            lstParam.Add(new SqlParam("@MaxValue", KDDbType.Int32, maxSeq));

            // As in GetTableDefine, the update runs outside the caller's transaction.
            using (KDTransactionScope outterScope = new KDTransactionScope(TransactionScopeOption.Suppress))
            {
                Kingdee.BOS.App.Data.DBUtils.Execute(this.Context, sql, lstParam);

                outterScope.Complete();
            }
        }

        #endregion 表定义

        internal BusinessflowModel GetModelById(string modelId)
        {
            // Builds the designer model from published metadata. Number and statuses come from the
            // metadata itself.
            var flsMeta = this.ReaderMetadata(modelId, true);
            BusinessflowModel bfModel = new BusinessflowModel();
            bfModel.Id = flsMeta.Id;
            bfModel.Name = flsMeta.Name;
            bfModel.Description = flsMeta.Description;
            bfModel.Number = flsMeta.Number;
            bfModel.ObjectTypeId = flsMeta.ObjectTypeId;
            bfModel.ObjectTypeName = this.GetFormName(flsMeta.ObjectTypeId);
            bfModel.EnableStatus = flsMeta.EnableStatus;
            bfModel.Status = flsMeta.Status;
            DcxmlSerializer defSerializer = FlowElement.GetDcxmlSerializer();
            // The flow is re-serialized, which is the reverse of the deserialization done in
            // ValidateConvert.
            bfModel.KernelXml = defSerializer.SerializeToString(flsMeta.Flow, null);
            bfModel.DesignerXml = flsMeta.DesignerXml;

            return bfModel;
        }

        internal BusinessflowModel GetDummyModel(string modelId, string versionId)
        {
            // The model's data comes from the version metadata. Its Id is set to the owning flow
            // definition, not to the version.
            var flsMeta = this.ReaderVersionMetadata(versionId, true);
            BusinessflowModel bfModel = new BusinessflowModel();
            bfModel.Id = flsMeta.ProcDefId;
            bfModel.Name = flsMeta.Name;
            bfModel.Description = flsMeta.Description;
            bfModel.ObjectTypeId = flsMeta.ObjectTypeId;
            // The name is looked up from the flow's own ObjectTypeId, while the ObjectTypeId field
            // is copied from the metadata.
            bfModel.ObjectTypeName = this.GetFormName(flsMeta.Flow.ObjectTypeId);
            SetProcDefInfo(flsMeta, bfModel);
            DcxmlSerializer defSerializer = FlowElement.GetDcxmlSerializer();
            bfModel.KernelXml = defSerializer.SerializeToString(flsMeta.Flow, null);
            bfModel.DesignerXml = flsMeta.DesignerXml;

            return bfModel;
        }

        private void SetProcDefInfo(BusinessFlowVersionMetadata tmpmeta, BusinessflowModel model)
        {
            string sql = "SELECT FNUMBER,FENABLESTATUS,FSTATUS  FROM T_BF_PROCDEF WHERE FID = @FID";

            var objs = DBUtils.ExecuteDynamicObject(Context, sql, null, null, CommandType.Text, new SqlParam("@FID", DbType.AnsiString, tmpmeta.ProcDefId));
            // A version whose flow definition row is missing stops the build with an exception
            // that names the version.
            if (objs == null || objs.Count == 0)
            {
                throw new KDException("###", string.Format(ResManager.LoadKDString("“{0}”流程图草稿不存在，请检查数据。", "002002030007663", SubSystemType.BOS), tmpmeta.Name));
            }
            model.Number = (string)objs[0]["FNUMBER"];
            // The status columns are converted with Convert.ToInt32, because their database type
            // may not be int.
            model.EnableStatus = Convert.ToInt32(objs[0]["FENABLESTATUS"]);
            model.Status = Convert.ToInt32(objs[0]["FSTATUS"]);
        }

        /// <summary>
        /// Reads the database directly, bypassing the cache, and returns the first definition for
        /// the form whatever its entity key.
        /// </summary>
        public TableDefine GetTabelDefineByFormId(string formId)
        {
            StringBuilder whereClause = new StringBuilder();
            whereClause.AppendFormat(" FFormId = '{0}' ", formId == null ? formId : formId.Replace("'", "''"));

            IDataManager dataMgr = DataManagerUtils.GetDataManager(_tableDefineType, new OLEDbDriver(this.Context), null);
            DataEntityCollectionWithSnapshot<Object> cols = dataMgr.Select(whereClause.ToString(), null) as DataEntityCollectionWithSnapshot<Object>;
            if (cols.Count == 0)
            {
                return null;
            }

            return new TableDefine((DynamicObject)cols[0]);
        }

        internal List<WriteBackRuleElement> GetWBRules(string tFormId, List<string> snapWBRuleIds, List<string> sourceFormIds)
        {
            List<WriteBackRuleElement> wbRules = new List<WriteBackRuleElement>();

            // {0} receives the source filter inside the parenthesized AND group. Because the WHERE
            // clause tests t1.FForbidStatus, only rules with a customization row marked 'A' pass
            // that group.
            String tmpSql = @"SELECT t0.FID FROM T_BF_WRITEBACKRULE t0
                        LEFT JOIN t_BF_WriteBackRuleCust t1 on t0.FID = t1.FID
                        WHERE (t0.FTargetFormId=@tFormId and t1.FForbidStatus ='A' {0}) ";
            List<SqlParam> lstSqlParam = new List<SqlParam>();
            lstSqlParam.Add(new SqlParam("@tFormId", KDDbType.AnsiString, tFormId));

            string strTmpFilter = string.Empty;

            // The helper returns the filter fragment and an optional parameter. A null result adds
            // no filter.
            var tmpFilterInfo = QueryUtil.GetFilterByPkName("t0.FSOURCEFORMID", sourceFormIds, false);

            if (tmpFilterInfo != null)
            {
                if (tmpFilterInfo.Item2 != null)
                {
                    lstSqlParam.Add(tmpFilterInfo.Item2);
                }
                strTmpFilter = " AND " + tmpFilterInfo.Item1;
            }
            // The source filter is placed inside the parentheses first. The snapshot filter is
            // then appended with OR, so snapshot ids match whatever their status or source.
            tmpSql = string.Format(tmpSql, strTmpFilter);

            strTmpFilter = string.Empty;
            tmpFilterInfo = QueryUtil.GetFilterByPkName("t0.FID", snapWBRuleIds, false);

            if (tmpFilterInfo != null)
            {
                if (tmpFilterInfo.Item2 != null)
                {
                    lstSqlParam.Add(tmpFilterInfo.Item2);
                }
                strTmpFilter = " OR " + tmpFilterInfo.Item1;
            }

            tmpSql += strTmpFilter;

            MetaDataService srv = new MetaDataService();
            var objs = DBUtils.ExecuteDynamicObject(this.Context, tmpSql, null, null, CommandType.Text, lstSqlParam.ToArray());
            foreach (var obj in objs)
            {
                var md = srv.LoadByModelTypeId(this.Context, obj["FID"] as string, 780, true) as WriteBackRuleMetadata;
                // Rules that came in through the OR branch but target another form are dropped
                // here.
                if (md.Rule.TargetFormId.EqualsIgnoreCase(tFormId))
                {
                    wbRules.Add(md.Rule);
                }
            }

            #region 快照

            // Snapshot ids not yet found are searched again among the form's other rules, without
            // the status condition.
            if (snapWBRuleIds != null && snapWBRuleIds.Count > 0)
            {
                List<string> lstRuleIds = wbRules.Select(x => x.Id).ToList();
                var lstDiffRuleIds = snapWBRuleIds.Where(x => !lstRuleIds.Contains(x)).ToList();
                if (lstDiffRuleIds.Count > 0)
                {
                    lstSqlParam.Clear();
                    lstSqlParam.Add(new SqlParam("@tFormId", KDDbType.AnsiString, tFormId));
                    // Ids already found are excluded through a quoted NOT IN list, with quotes in
                    // the ids doubled.
                    tmpSql = string.Format("SELECT FID FROM {0} WHERE FTargetFormId = @tFormId AND FID Not in ('{1}')", "T_BF_WRITEBACKRULE", string.Join("','", lstRuleIds.Select(x => x == null ? x : x.Replace("'", "''"))));
                    objs = DBUtils.ExecuteDynamicObject(this.Context, tmpSql, null, null, CommandType.Text, lstSqlParam.ToArray());
                    foreach (var obj in objs)
                    {
                        var md = srv.LoadByModelTypeId(this.Context, obj["FID"] as string, 780, true) as WriteBackRuleMetadata;
                        // Only rules named in the snapshot difference are added, so no other rule
                        // for the form is picked up.
                        if (lstDiffRuleIds.Contains(md.Rule.Id))
                        {
                            wbRules.Add(md.Rule);
                        }
                    }
                }
            }

            #endregion 快照

            return wbRules;
        }
    }
}
