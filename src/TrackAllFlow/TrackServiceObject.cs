/*
 * Finds the business-flow instances that a bill takes part in, and the instances reachable from
 * them. The public overloads of LoadInstancesByCrossEntityIdArgs load a bill and collect its head,
 * entry and sub-entry ids. Entities of the form's link set that the loaded data did not supply are
 * filled in by query, and the result is one argument object per link entity.
 * GetInstanceByCrossEntity loads instances for one such argument and can widen the result round by
 * round through the tables its route nodes touch. In each round the matching bills are queried
 * again, instances with the same master are merged into one tree, and branches that do not reach
 * the queried rows are pruned. Form metadata and table definitions are cached on the object, and
 * the entity-key list and removed-node list are shared state across these calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.BusinessFlow.ServiceArgs;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.TrackAllFlow
{
    /// <summary>
    /// Holds one context and per-instance caches, so one object should serve one logical query; the
    /// caches and lists are not cleared between public calls.
    /// </summary>
    public class TrackServiceObject: Kingdee.BOS.AppServer.AppServerObject
    {
        private readonly Kingdee.BOS.Context _context;
        private readonly List<RouteTreeNode> _researchedNodes = new List<RouteTreeNode>();
        /// <summary>
        /// Records "FormId_EntityKey" pairs already used as select columns in GetInstances; it is
        /// never cleared, so an entity recorded in one round is not selected again in later rounds
        /// or calls on the same object.
        /// </summary>
        private readonly List<string> _lstEntityKey = new List<string>();
        /// <summary>
        /// Nodes pruned from the instance currently being processed; RemoveJointlessNodes clears it
        /// before each instance, RemoveJointlessChildNodes fills it, and HandlerLeftNodes reads it.
        /// </summary>
        private readonly List<RouteTreeNode> _removeedNodes = new List<RouteTreeNode>();
        /// <summary>
        /// Cache of table definitions keyed by table number; only non-null results are stored, so
        /// an unknown table number is looked up again on every request.
        /// </summary>
        private readonly Dictionary<string, TableDefine> _dctTableDefine = new Dictionary<string, TableDefine>();
        /// <summary>
        /// Cache of business info keyed by form id; only forms whose metadata loaded are stored.
        /// </summary>
        private readonly ConcurrentDictionary<string, BusinessInfo> _businessInfoDict = new ConcurrentDictionary<string, BusinessInfo>();

        public TrackServiceObject(Kingdee.BOS.Context context) : base(context)
        {
            this._context = context;
        }

        /// <summary>
        /// 查实例时，通过当前交叉实体id查交叉实体关联的实例
        /// </summary>
        /// <returns></returns>
        public List<LoadInstancesByCrossEntityIdArgs> LoadInstancesByCrossEntityIdArgs(string formId, string pkValue)
        {
            var allCrossIdArgs = new List<LoadInstancesByCrossEntityIdArgs>();
            // Every early exit returns the same empty list, so callers never receive null; a blank
            // form id, a missing form or a missing bill all give zero arguments.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(formId) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(pkValue))
            {
                return allCrossIdArgs;
            }
            var businessInfo = LoadBusinessInfo(formId);
            if (businessInfo == null)
            {
                return allCrossIdArgs;
            }
            // Loads the whole bill with all its entry collections, which GetLinkIds then walks in
            // memory.
            var viewObj = new ViewService().LoadSingle(_context, pkValue, businessInfo, null);

            if (viewObj == null)
            {
                return allCrossIdArgs;
            }
            allCrossIdArgs = LoadInstancesByCrossEntityIdArgs(businessInfo, viewObj);
            return allCrossIdArgs;
        }

        /// <summary>
        /// 获取ID信息集合
        /// </summary>
        /// <param name="info"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        private Dictionary<string, List<Tuple<long, long>>> GetLinkIds(BusinessInfo info, DynamicObject obj)
        {
            // Keys are upper-cased entity keys; each tuple is (bill head id, row id of that
            // entity). For bill 1001 the head entry becomes HEAD -> [(1001, 1001)].
            var linkIds = new Dictionary<string, List<Tuple<long, long>>>();
            //表头id
            var headEntity = info.Entrys.FirstOrDefault(entity => entity is HeadEntity);
            var masterId = Convert.ToInt64(obj["Id"]);
            var idlist = new List<Tuple<long, long>>();
            idlist.Add(new Tuple<long, long>(masterId, masterId));
            // If the form has no HeadEntity, no head key is added, and GetAllLinkEntityIds then
            // returns without querying.
            if (headEntity != null)
            {
                linkIds.Add(headEntity.Key.ToUpperInvariant(), idlist);
            }
            //分录及明细id
            foreach (var entity in info.Entrys)
            {
                //去除表头表头
                if (entity is HeadEntity || entity is SubHeadEntity)
                {
                    continue;
                }

                var idList = new List<Tuple<long, long>>();
                var ids = new List<long>();
                var isSubEntity = false;
                var fieldName = entity.DynamicProperty.Name;
                // Sub-entry rows are stored inside each row of their parent entry, so the parent's
                // collection is read first and each parent row's nested collection is read
                // afterwards.
                if (entity is SubEntryEntity subEntity)    //子实体以主实体为最终取值
                {
                    isSubEntity = true;
                    // This break ends the whole entity loop, so any entities after a nested
                    // sub-entry in Entrys are not collected from the loaded data.
                    if(subEntity.ParentEntity is SubEntryEntity){ break; }  //不支持嵌套子实体
                    fieldName = subEntity.ParentEntity.DynamicObjectType.Name;
                }
                var objColl = obj[fieldName] as DynamicObjectCollection;
                // Entities whose collection is absent or empty are left out here and may be filled
                // in later by query.
                if (objColl == null || objColl.Count <= 0)
                {
                    continue;
                }
                foreach (DynamicObject dynamicObj in objColl)
                {
                    if (isSubEntity)
                    {
                        if (dynamicObj[entity.DynamicProperty.Name] is DynamicObjectCollection subColl)
                        {
                            foreach (DynamicObject subItem in subColl)
                            {
                                var id = subItem["Id"];
                                if (id == null)
                                {
                                    continue;
                                }
                                var pkId = Convert.ToInt64(id);
                                // Zero ids and repeats within the same entity are skipped; for
                                // entry rows with Id 5, 0, 5, 7 under bill 1001 the list becomes
                                // [(1001,5),(1001,7)].
                                if (pkId != 0 && !ids.Contains(pkId))
                                {
                                    ids.Add(pkId);
                                    //tuple内数据: 第一个是顶层id, 第二个是当前实体id
                                    idList.Add(new Tuple<long, long>(Convert.ToInt64(obj["Id"]), pkId));
                                }
                            }
                        }
                    }
                    else
                    {
                        var value = dynamicObj["Id"];
                        if (value == null)
                        {
                            continue;
                        }
                        var pkId = Convert.ToInt64(value);
                        if (pkId != 0 && !ids.Contains(pkId))
                        {
                            ids.Add(pkId);
                            idList.Add(new Tuple<long, long>(Convert.ToInt64(obj["Id"]), pkId));
                        }
                    }
                }
                // Entities with no usable ids are not added to the map, which lets
                // GetAllLinkEntityIds see them as still missing and query them.
                if (ids.Count <= 0)
                {
                    continue;
                }
                linkIds.Add(entity.Key.ToUpperInvariant(), idList);
            }
            return linkIds;
        }

        /// <summary>
        /// 获取全部关联实体的实例对象，包括一对一表、一对多表
        /// </summary>
        /// <param name="businessInfo"></param>
        /// <param name="headEntity"></param>
        /// <param name="linkEntities"></param>
        /// <param name="allEntityIds"></param>
        private void GetAllLinkEntityIds(BusinessInfo businessInfo, Entity headEntity, List<Entity> linkEntities,
           Dictionary<string, List<Tuple<long, long>>> allEntityIds)
        {
            // Requires the head entry produced by GetLinkIds; without head ids there is nothing to
            // filter the entry query on.
            if (businessInfo == null || !allEntityIds.TryGetValue(headEntity.Key.ToUpperInvariant(), out var headList))
            {
                return;
            }
            //单据对象
            var form = businessInfo.GetForm();
            if (form == null)
            {
                return;
            }

            //获取单据头主键
            var billIds = new List<long>();
            // Only the head tuples' first item is used; GetLinkIds gives exactly one here, the
            // loaded bill's id.
            foreach (var tuple in headList)
            {
                billIds.Add(tuple.Item1);
            }
            //遍历分录
            foreach (var item in linkEntities)
            {
                if (item is HeadEntity || item is SubHeadEntity)
                {
                    continue;
                }
                var key = item.Key.ToUpperInvariant();
                // Entities already gathered from the loaded object are not queried again; only
                // link entities the loaded data did not supply cost a database round trip.
                if (allEntityIds.Keys.Contains(key))
                {
                    continue;
                }
                var idList = new List<Tuple<long, long>>();
                var parameter = new Kingdee.BOS.Core.SqlBuilder.QueryBuilderParemeter();
                parameter.FormId = form.Id;
                //单据头ID
                parameter.FilterClauseWihtKey = this.BuildEntityFilter(businessInfo, billIds);
                parameter.BusinessInfo = businessInfo;
                //查询单据头ID和明细id
                parameter.SelectItems = new List<SelectorItemInfo>();
                parameter.SelectItems.Add(new SelectorItemInfo(form.PkFieldName));
                // The selected columns are the head primary key and then the entry's alias
                // "{Key}_{EntryPkFieldName}". The loop below reads them by position, row[0] as
                // head id and row[1] as row id, so this select order must stay.
                parameter.SelectItems.Add(new SelectorItemInfo($"{item.Key}_{item.EntryPkFieldName}"));
                var retobj = new QueryService().GetDynamicObjectCollection(base.Context, parameter);
                foreach (var row in retobj)
                {
                    var headId = Convert.ToInt64(row[0]);
                    var pkId = Convert.ToInt64(row[1]);
                    idList.Add(new Tuple<long, long>(headId, pkId));
                }
                // An entity whose query returns no rows is not added, so it produces no argument
                // object later.
                if (idList.Count > 0)
                {
                    allEntityIds.Add(key, idList);
                }
            }
        }

        /// <summary>
        /// 构建单据头条件
        /// </summary>
        /// <param name="businessInfo"></param>
        /// <param name="billIds"></param>
        /// <returns></returns>
        private string BuildEntityFilter(BusinessInfo businessInfo, List<long> billIds)
        {
            //单据头主键字段
            var pkFieldName = businessInfo.GetForm().PkFieldName;
            // With no key field or no ids, it returns an always-false predicate, so the query
            // returns no rows instead of running unfiltered.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(pkFieldName) || billIds == null || billIds.Count < 1)
            {
                return " 1 != 1 ";
            }
            // For ids [1001, 1002] and key FID this yields " FID IN (1001,1002) "; ids are longs,
            // so the values are inlined directly into the SQL text.
            var filter = $" {pkFieldName} IN ({string.Join<long>(",", billIds)}) ";
            return filter;
        }

        /// <summary>
        /// 查实例时，通过当前交叉实体id查交叉实体关联的实例
        /// </summary>
        /// <returns></returns>
        public List<LoadInstancesByCrossEntityIdArgs> LoadInstancesByCrossEntityIdArgs(BusinessInfo info,
             DynamicObject data)
        {
            var allCrossIdArgs = new List<LoadInstancesByCrossEntityIdArgs>();
            if (info == null || data == null)
            {
                return allCrossIdArgs;
            }
            // Every argument object produced below carries this same form id and differs only in
            // entity key and ids.
            var formId = info.GetForm().Id;
            //表头
            var headEntityMd = info.Entrys.FirstOrDefault(entity => entity is HeadEntity);
            //关联实体
            var linkEntities = this.GetLinkEntitys(info);
            //头，明细ID集合
            var allEntityIds = this.GetLinkIds(info, data);
            //获取单据头和关联的明细ID信息
            this.GetAllLinkEntityIds(info, headEntityMd, linkEntities, allEntityIds);
            // Produces one argument object per link entity that has at least one id. Keys are
            // upper-cased, so they match the map built by GetLinkIds and GetAllLinkEntityIds.
            foreach (var item in linkEntities)
            {
                List<long> ids = new List<long>();
                string key = item.Key.ToUpperInvariant();
                allEntityIds.TryGetValue(key, out List<Tuple<long, long>> filterIds);
                if (filterIds == null || filterIds.Count < 1)
                {
                    continue;
                }
                foreach (var id in filterIds)
                {
                    ids.Add(id.Item2);
                }
                // Only the row ids (Item2) are passed on, with duplicates removed; the head ids
                // are dropped here.
                long[] entityIds = ids.Distinct().ToArray();
                if (ObjectUtils.IsNullOrEmpty(key) || entityIds.Length < 0)
                {
                    continue;
                }
                var processArgs = new LoadInstancesByCrossEntityIdArgs(formId, key, entityIds);
                // Asks the flow service to load by master id, as LoadInstancesByEntryIds does for
                // the expanded search.
                processArgs.LoadByMasterId = true;
                allCrossIdArgs.Add(processArgs);
            }
            return allCrossIdArgs;
        }

        /// <summary>
        /// 根据传入入的实体和id，获取相关联的实例对象
        /// </summary>
        /// <returns></returns>
        public List<BusinessFlowInstance> GetInstanceByCrossEntity(LoadInstancesByCrossEntityIdArgs args)
        {
            var allInstances = new List<BusinessFlowInstance>();
            // Returns an empty list, never null, when context or arguments are missing or no
            // instance is found.
            if (_context == null || args == null)
            {
                return allInstances;
            }
            var instances = new BusinessFlowDataService().LoadInstancesByEntityId(_context, args);
            if (instances == null || instances.Count < 1)
            {
                return allInstances;
            }
            var entityInstances = instances.ToList();
            // The list is widened in place when cross-entity search is enabled. The range is
            // copied into allInstances afterwards, so the added instances are included.
            this.ChangeEntityQuery(args.EnableCrossEntity, ref entityInstances);
            allInstances.AddRange(entityInstances);

            // Fills FirstFormId from the first node's table number through the cached table
            // definitions. An unknown table gives an empty string, which stops later lookups
            // because the field is then no longer null.
            foreach (var instance in entityInstances)
            {
                if (instance.FirstNode != null && instance.FirstNode.Id != null && instance.FirstFormId == null)
                {
                    instance.FirstFormId = this.LoadRouteNodeFormId(instance.FirstNode.Id.Tbl);
                }
            }
            return allInstances;
        }

        /// <summary>
        /// 获取相关联的分录列表
        /// </summary>
        /// <param name="info"></param>
        internal List<Entity> GetLinkEntitys(BusinessInfo info)
        {
            var form = info.GetForm();
            var linkEntities = new List<Entity>();
            // A form without a link set, or with no link entities, yields an empty list.
            if (form.LinkSet != null && form.LinkSet.LinkEntitys != null)
            {
                info.GetForm().LinkSet.LinkEntitys.ForEach(linkEntity =>
                {
                    // Each link entity names its parent entity by key; keys that the business info
                    // cannot resolve are dropped.
                    var key = linkEntity.ParentEntityKey;
                    var entity = info.GetEntity(key);
                    if (entity != null)
                    {
                        linkEntities.Add(entity);
                    }
                });
            }
            return linkEntities;
        }

        /// <summary>
        /// 加载业务信息
        /// </summary>
        /// <param name="formId"></param>
        /// <returns></returns>
        private BusinessInfo LoadBusinessInfo(string formId)
        {
            // Serves repeated forms from the cache; the public caller has already rejected a blank
            // form id.
            if (_businessInfoDict.TryGetValue(formId, out var businessInfo))
            {
                return businessInfo;
            }
            var metadata = GetFormMetadata(formId);
            if (metadata == null)
            {
                return null;
            }
            businessInfo = metadata.BusinessInfo;
            // Only stores a form's business info when its metadata loaded; a missing form is
            // looked up again on the next call.
            _businessInfoDict[formId] = businessInfo;
            return businessInfo;
        }

        /// <summary>
        /// 加载表单元数据
        /// </summary>
        /// <param name="formId"></param>
        /// <returns></returns>
        private FormMetadata GetFormMetadata(string formId)
        {
            // The cast yields null when the loaded metadata is not form metadata, and
            // LoadBusinessInfo treats that as a missing form.
            var metadata = new MetaDataService().Load(_context, formId, true) as FormMetadata;
            return metadata;
        }

        /// <summary>
        /// 取节点对应的表单Id
        /// </summary>
        /// <param name="tableNumber"></param>
        /// <returns></returns>
        private string LoadRouteNodeFormId(string tableNumber)
        {
            var tableDefine = this.GetTableDefine(tableNumber);
            if(tableDefine != null)
            {
                return tableDefine.FormId;
            }
            // An empty string, not null, is returned for an unknown table so callers can assign it
            // directly.
            return String.Empty;
        }

        /// <summary>
        /// 加载单据编号
        /// </summary>
        /// <param name="tableNumber"></param>
        /// <returns></returns>
        private TableDefine GetTableDefine(string tableNumber)
        {
            if (_dctTableDefine.TryGetValue(tableNumber, out TableDefine tableDefine))
            {
                return tableDefine;
            }
            // Only a found definition is cached, so a missing one is looked up again on each
            // request.
            tableDefine = new BusinessFlowMetadataService().LoadTableDefine(_context, tableNumber);
            if(tableDefine != null)
            {
                _dctTableDefine[tableNumber] = tableDefine;
            }
            return tableDefine;
        }

        /// <summary>
        /// 转换查询实体
        /// </summary>
        /// <param name="enableCrossEntity"></param>
        /// <param name="entityInstances"></param>
        private void ChangeEntityQuery(bool enableCrossEntity, ref List<BusinessFlowInstance> entityInstances)
        {
            // Nothing is done unless the caller enabled cross-entity search and there is at least
            // one instance to start from.
            if (entityInstances.Count == 0)
            {
                return;
            }
            if (!enableCrossEntity) //是否转换查询实体
            {
                return;
            }
            // childInstancens is the frontier of each breadth-first round. It starts with the
            // caller's instances and is replaced by the instances newly found in each round.
            var childInstancens = new List<BusinessFlowInstance>();
            // Instance ids already expanded and node CIds already queried persist across rounds,
            // so each instance is expanded once and each node id is queried once; this is what
            // ends the loop.
            var reachedInstIds = new HashSet<string>(); //遍历过的流程实例
            var accessedCIds = new HashSet<string>();   //已查询的节点
            foreach (var entityInstance in entityInstances)
            {
                childInstancens.Add(entityInstance);
            }
            // The loop stops once a round finds no instance id that has not been seen yet.
            while (childInstancens.Count > 0)
            {
                //流程实例数据集合
                var dicTbNameIds = new Dictionary<string, List<long>>();
                foreach (var instance in childInstancens)
                {
                    if (reachedInstIds.Contains(instance.Id))
                    {
                        continue;
                    }
                    reachedInstIds.Add(instance.Id);
                    var routes = new List<RouteTreeNode>();
                    // Routes start from the root plus the nodes returned by SearchLastNodes, then
                    // receive every descendant from GetAllChilds.
                    routes.Add(instance.FirstNode);
                    instance.FirstNode.SearchLastNodes(ref routes);
                    //因为掺在中间的实体実例可能是返写实体，只有发起过变更才会产生返写实例，这些实体查询不会查出返写实例
                    List<RouteTreeNode> allChilds = this.GetAllChilds(instance.FirstNode);
                    // Adding each descendant covers sibling branches below intermediate nodes; the
                    // Contains check keeps a node from being listed twice.
                    foreach (var child in allChilds)  //假如从叶子找中间实体因为掺在中间的实体実例可能有多个分支，这些分支是兄弟关系，会被漏掉
                    {
                        if (!routes.Contains(child))
                        {
                            routes.Add(child);
                        }
                    }
                    foreach (var node in routes)
                    {
                        //查询表单业务类型实体
                        //20180622,新增转换节点流程实例不为空条件
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(node.Id.Tbl) && !accessedCIds.Contains(node.Id.CId))
                        {
                            List<long> ids;
                            //加载表单编码对应的实体信息
                            if (dicTbNameIds.ContainsKey(node.Id.Tbl))
                            {
                                ids = dicTbNameIds[node.Id.Tbl];
                            }
                            else
                            {
                                ids = new List<long>();
                            }
                            ids.Add(node.Id.EId);
                            dicTbNameIds[node.Id.Tbl] = ids;
                            accessedCIds.Add(node.Id.CId);
                        }
                    }
                }
                // Clearing before the query means only instances returned by this round can enter
                // the next one.
                childInstancens.Clear();
                //加载转换后的流程实例
                var mergedInstances = this.GetInstances(dicTbNameIds);
                //已经遍历过的流程实例不再入重
                childInstancens = mergedInstances.Where(p => !reachedInstIds.Contains(p.Id)).DistinctBy(x => x.Id).ToList();
                entityInstances.AddRange(childInstancens);
            }
        }

        /// <summary>
        /// 获取所有子节点
        /// </summary>
        /// <param name="rootNode"></param>
        /// <returns></returns>
        private List<RouteTreeNode> GetAllChilds(RouteTreeNode rootNode)
        {
            // Returns all descendants of the node in depth-first pre-order, without the node
            // itself; a node without children yields an empty list.
            List<RouteTreeNode> childs = new List<RouteTreeNode>();
            foreach (var child in rootNode.ChildNodes)
            {
                childs.Add(child);
                var allChilds = this.GetAllChilds(child);
                childs.AddRange(allChilds);
            }
            return childs;
        }

        /// <summary>
        /// 通过实体，加载ID下的流程实例
        /// </summary>
        /// <param name="dicTbNameIds"></param>
        /// <returns></returns>
        private List<BusinessFlowInstance> GetInstances(Dictionary<string, List<long>> dicTbNameIds)
        {
            var instances = new List<BusinessFlowInstance>();
            //表单ID与单据编号
            var dicFormIds = new Dictionary<string, string>();
            // Each table number is handled on its own: its form is resolved, the bills holding the
            // ids are queried, and the flow instances of each selected entity are loaded.
            foreach (var item in dicTbNameIds)
            {
                // The entity-to-column map is reset for each table, so columns of one form never
                // mix into another form's query.
                dicFormIds.Clear();
                //单据编码
                var tableDefine = new BusinessFlowMetadataService().LoadTableDefine(_context, item.Key);
                if (tableDefine != null)
                {
                    //单据对象
                    if (!(new MetaDataService().Load(_context, tableDefine.FormId, true) is FormMetadata form))
                    {
                        continue;
                    }
                    var businessInfo = form.BusinessInfo;
                    //流程实例基线实体，基线实体的主键对应的是流程实例的关联ID，如果预收时点单据头实体为基线实体，则取预收单头的一组数据进行查询
                    var baseEntity = businessInfo.GetEntity(tableDefine.EntityKey);
                    _lstEntityKey.Add(tableDefine.FormId + "_" + baseEntity.Key);
                    var fldValues = GetFilterCondition(businessInfo, baseEntity, item.Value);
                    var pkFldName = businessInfo.GetForm().PkFieldName;
                    // Entrys[0] is treated as the head here and mapped to the primary key column,
                    // so head ids come back as (headId, headId) tuples.
                    dicFormIds[businessInfo.Entrys[0].Key] = pkFldName;

                    var parameter = new Kingdee.BOS.Core.SqlBuilder.QueryBuilderParemeter();
                    parameter.FormId = businessInfo.GetForm().Id;
                    parameter.FilterClauseWihtKey = fldValues.Item1;
                    parameter.SelectItems.Add(new SelectorItemInfo(pkFldName));
                    foreach (var entity in businessInfo.Entrys)
                    {
                        // Other entry entities are added as columns only if they have their own
                        // table definition and were not recorded before. Recording them in
                        // _lstEntityKey keeps later tables and rounds from selecting them again.
                        if (entity is EntryEntity && entity.Key != baseEntity.Key)  //明细
                        {
                            //20180830,增加判断条件，同一单据编码下，实体是中间表 - 返回NULL
                            var newTableDefine = new BusinessFlowMetadataService().LoadTableDefine(_context, tableDefine.FormId, entity.Key, false);
                            if (newTableDefine != null && !_lstEntityKey.Contains(tableDefine.FormId + "_" + entity.Key))
                            {
                                //包含实体主表和子表
                                var pkFldAliasName = entity.Key + "_" + entity.EntryPkFieldName;
                                dicFormIds[entity.Key] = pkFldAliasName;
                                parameter.SelectItems.Add(new SelectorItemInfo(pkFldAliasName));
                                _lstEntityKey.Add(tableDefine.FormId + "_" + entity.Key);
                            }
                        }
                    }
                    DynamicObjectCollection dynamicObjCol;
                    // Item2 is only set when more than 20 ids need a table-valued parameter;
                    // otherwise the filter text is self-contained.
                    if (fldValues.Item2 == null)
                    {
                        dynamicObjCol = new QueryService().GetDynamicObjectCollection(_context, parameter);
                    }
                    else
                    {
                        dynamicObjCol = new QueryService().GetDynamicObjectCollection(_context, parameter, new List<SqlParam>() { fldValues.Item2 });
                    }
                    var dicIds = new Dictionary<string, List<Tuple<long, long>>>();  //int标识实体，key：表单头id，value：实体id
                    // For each mapped entity, every result row gives a (head id, value) pair. Zero
                    // values and repeated pairs are skipped, e.g. row FID 1001 with entry id 5
                    // gives head [(1001,1001)] and entry [(1001,5)].
                    foreach (var row in dicFormIds)
                    {
                        var idList = new List<Tuple<long, long>>();
                        //key:单据头, v:单据明细信息(ID, Entry)
                        dicIds[row.Key] = idList;
                        foreach (DynamicObject lineData in dynamicObjCol)
                        {
                            var headId = ObjectUtils.Object2Int64(lineData[pkFldName], 0);
                            var detailfldValues = ObjectUtils.Object2Int64(lineData[row.Value], 0);
                            if (detailfldValues != 0)
                            {
                                Tuple<long, long> ids = Tuple.Create<long, long>(headId, detailfldValues);
                                if (!idList.Contains(ids))
                                {
                                    idList.Add(ids);
                                }
                            }
                        }
                    }
                    // Head ids come from the Entrys[0] list, which is unique per head, and are
                    // what LoadAllInstances uses for a head entity.
                    var headIds = dicIds[businessInfo.Entrys[0].Key].Select(x => x.Item1).ToList();
                    var lst = this.LoadAllInstances(dicIds, headIds, businessInfo);
                    instances.AddRange(lst);
                }
            }
            return instances;
        }

        /// <summary>
        /// 获取SqlParam对象，用于处理单据头或分录id个数超过20的情况
        /// </summary>
        /// <param name="businessInfo"></param>
        /// <param name="entity"></param>
        /// <param name="entityIds"></param>
        private Tuple<string, SqlParam> GetFilterCondition(BusinessInfo businessInfo, Entity entity, List<long> entityIds)
        {
            string fldName;
            SqlParam parameter = null;
            // A head entity is filtered on the form's primary key; any other entity uses its
            // "{Key}_{EntryPkFieldName}" alias, the same alias used for select columns.
            if (this.IsHeadEntity(entity))   //表头
            {
                fldName = businessInfo.GetForm().PkFieldName;
            }
            else
            {
                fldName = entity.Key + "_" + entity.EntryPkFieldName;
            }
            // Duplicates are removed first, so the count decides the filter shape on distinct ids;
            // callers in this document always pass at least one id.
            long[] entryIds = entityIds.Distinct().ToArray();
            //范围条件
            var count = entryIds.Length;
            string filter;
            // One id gives equality, up to 20 give an inline IN list, e.g. [5, 7] gives "
            // FEntity_FEntryID IN (5,7) ", and more than 20 switch to a table-valued parameter.
            if (count == 1)
            {
                filter = $" {fldName} = {entryIds[0]} ";
            }
            else if (count <= 20)
            {
                //IN 查询
                filter = $" {fldName} IN ({string.Join<long>(",", entryIds)}) ";
            }
            else
            {
                string parameterName = "@FID";
                // The cardinality SQL and the SqlParam must share the parameter name "@FID" so the
                // query binds the id table.
                string cardinalitySql = Kingdee.BOS.Util.StringUtils.GetSqlWithCardinality(count, parameterName, 1, false);
                filter = $" EXISTS ( {cardinalitySql} WHERE b.FID = {fldName} ))";
                // The distinct ids are passed as an integer table parameter instead of being
                // written into the SQL.
                parameter = new SqlParam(parameterName, KDDbType.udt_inttable, entryIds);
            }
            return Tuple.Create(filter, parameter);
        }

        /// <summary>
        /// 加载所有流程实例
        /// </summary>
        /// <param name="allEntityIds"></param>
        /// <param name="billIds"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        private List<BusinessFlowInstance> LoadAllInstances(Dictionary<string, List<Tuple<long, long>>> allEntityIds, List<long> billIds, BusinessInfo info)
        {
            //返回结果
            var result = new List<BusinessFlowInstance>();
            var formId = info.GetForm().Id;
            // Each entity in the map is resolved by its key against the same business info, so the
            // keys must be entity keys of this form.
            foreach (var linkIds in allEntityIds)
            {
                var entity = info.GetEntity(linkIds.Key);
                //加载分录实体对应的流程实例
                var entryIds = new List<long>();
                // A head entity is searched by the bill head ids; an entry or sub-entry is
                // searched by its own row ids.
                if (this.IsHeadEntity(entity))
                {   //是表头字段
                    entryIds.AddRange(billIds);
                }
                else
                {   //是分录或者子分录
                    linkIds.Value.ForEach(t => entryIds.Add(t.Item2));
                }
                //获取流程实例列表
                var instances = this.LoadInstancesByEntryIds(formId, entity.Key, entryIds.ToArray());
                //移除对当前分录无意义的分支节点
                var newInstances = RemoveJointlessNodes(formId, entity.Key, entryIds.ToArray(), instances);
                result.AddRange(newInstances);
            }
            return result;
        }

        /// <summary>
        /// 判断是单据头实体
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private bool IsHeadEntity(Kingdee.BOS.Core.Metadata.EntityElement.Entity entity)
        {
            return entity is HeadEntity || entity is SubHeadEntity;
        }

        /// <summary>
        /// 根据分录加载流程实例
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="entityKey"></param>
        /// <param name="entityIds"></param>
        private List<BusinessFlowInstance> LoadInstancesByEntryIds(string formId, string entityKey, long[] entityIds)
        {
            // Loads by master id, so sub-instances come back with their masters and can be merged.
            var args = new LoadInstancesByEntityIdArgs(formId, entityKey, entityIds);
            args.LoadByMasterId = true;
            var instances = new BusinessFlowDataService().LoadInstancesByEntityId(_context, args);
            // No instances gives an empty list instead of null, which RemoveJointlessNodes also
            // accepts.
            if (instances == null || instances.Count == 0)
            {
                return new List<BusinessFlowInstance>();
            }
            var instanceList = MergeInstances(instances);
            return instanceList;
        }

        /// <summary>
        /// 合并流程实例
        /// </summary>
        /// <param name="instances"></param>
        private List<BusinessFlowInstance> MergeInstances(BusinessFlowInstanceCollection instances)
        {
            var lstResults = new List<BusinessFlowInstance>();
            var instGroups = new Dictionary<string, List<BusinessFlowInstance>>();

            //对一张流程进行分组
            foreach (var item in instances)
            {
                // Instances are grouped by MasterId, so each group holds one flow's main instance
                // and its sub-instances.
                if (!instGroups.TryGetValue(item.MasterId, out List<BusinessFlowInstance> instList))
                {
                    instList = new List<BusinessFlowInstance>();
                    instGroups[item.MasterId] = instList;
                }
                instList.Add(item);
            }
            //合并每一组实例
            foreach (var item in instGroups)
            {
                var instGroup = item.Value;
                var instance = this.JoinGroupRouteTree(instGroup);
                // Groups whose main instance is missing, or whose main has no first node, produce
                // null and are dropped.
                if (instance != null)
                {
                    lstResults.Add(instance);
                }
            }
            return lstResults;
        }

        /// <summary>
        /// 拼接左右节点信息
        /// </summary>
        /// <param name="groupInstances"></param>
        /// <returns></returns>
        private BusinessFlowInstance JoinGroupRouteTree(List<BusinessFlowInstance> groupInstances)
        {
            // The instance whose Id equals its MasterId, compared ignoring case, is the result. If
            // several match, the last one wins, and a group without one returns null.
            BusinessFlowInstance instance = null;
            for (int i = 0; i < groupInstances.Count; i++)
            {
                var childInstance = groupInstances[i];
                var childInstanceNode = childInstance.FirstNode;
                if (childInstanceNode == null)
                {
                    continue;
                }
                if (StringUtils.EqualsIgnoreCase(childInstance.Id, childInstance.MasterId))
                {
                    //主流程
                    instance = childInstance;
                    continue;
                }
                // Each sub-instance's tree is grafted into every other instance of the group,
                // including other sub-instances, not only the main one.
                for (int j = 0; j < groupInstances.Count; j++)
                {
                    if (j == i)
                    {
                        continue;
                    }
                    var parentInstance = groupInstances[j];
                    var parentInstanceNode = parentInstance.FirstNode;
                    if (parentInstanceNode == null)
                    {
                        continue;
                    }
                    this.JoinRouteTreeNode(childInstanceNode, parentInstanceNode);
                }
            }
            return instance;
        }

        /// <summary>
        /// 将child根节点挂到parent树形相应的节点之下
        /// </summary>
        /// <param name="childInstanceNode"></param>
        /// <param name="parentInstanceNode"></param>
        private void JoinRouteTreeNode(RouteTreeNode childInstanceNode, RouteTreeNode parentInstanceNode)
        {
            var searchedNodes = new List<RouteTreeNode>();
            // Finds the nodes in the parent tree that carry the same id as the child tree's root;
            // grafting happens below each of them.
            parentInstanceNode.SearchChildNodes(childInstanceNode.Id, ref searchedNodes);
            foreach (var item in searchedNodes)
            {
                foreach (var childInstNode in childInstanceNode.ChildNodes)
                {
                    // A child is attached only when no node with the same CId is already below the
                    // match, so repeated joins do not duplicate branches.
                    var parentInstNode = item.ChildNodes.FirstOrDefault(node => StringUtils.EqualsIgnoreCase(node.Id.CId, childInstNode.Id.CId));
                    if (parentInstNode == null)
                    {
                        item.ChildNodes.Add(childInstNode);
                        // Node objects are attached, not copied; when several matches receive the
                        // same child, ParentNode ends up pointing to the last one.
                        childInstNode.ParentNode = item;
                    }
                }
            }
        }

        /// <summary>
        /// 移除对当先分录没有意义的节点
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="entityKey"></param>
        /// <param name="entityIds"></param>
        /// <param name="instances"></param>
        private List<BusinessFlowInstance> RemoveJointlessNodes(string formId, string entityKey, long[] entityIds, List<BusinessFlowInstance> instances)
        {
            var newList = new List<BusinessFlowInstance>();
            if (instances == null || instances.Count == 0)
            {
                return newList;
            }
            // The target table number comes from the form and entity; with no definition it is an
            // empty string.
            var tableNumber = this.LoadTableNumber(formId, entityKey);
            foreach (var instance in instances)
            {
                // Instances with no root or with a root that has no children are dropped, not kept
                // unchanged.
                if (instance.FirstNode == null || instance.FirstNode.ChildNodes.Count == 0)
                {
                    continue;
                }
                //移除无意义的子节点
                _removeedNodes.Clear();
                var b = this.RemoveJointlessChildNodes(instance.FirstNode, tableNumber, entityIds);
                // When no branch reaches the target rows, the whole instance is left out of the
                // result.
                if (!b)
                {
                    continue;
                }
                if (_removeedNodes.Any())
                {
                    // Pruning removes nodes from their parent's lists as it goes; this second pass
                    // also strips them from any other ChildNodes or AllChildNodes list in the
                    // tree.
                    this.HandlerLeftNodes(instance.FirstNode);
                }
                newList.Add(instance);
            }
            return newList;
        }

        /// <summary>
        /// 处理剩下的节点，保证左右节点的个数和顺序一致
        /// </summary>
        /// <param name="parendNode"></param>
        private void HandlerLeftNodes(RouteTreeNode parendNode)
        {
            // Both lists are copied before iterating, because matching nodes are removed from the
            // originals inside the loop. Only kept nodes are descended into.
            if (parendNode.ChildNodes != null && parendNode.ChildNodes.Count > 0)
            {
                //无序集合
                var nodes = new List<RouteTreeNode>(parendNode.ChildNodes);
                foreach (var child in nodes)
                {
                    if (_removeedNodes.Contains(child))
                    {
                        parendNode.ChildNodes.Remove(child);
                    }
                    else
                    {
                        this.HandlerLeftNodes(child);
                    }
                }
            }
            if (parendNode.AllChildNodes != null && parendNode.AllChildNodes.Count > 0)
            {
                var nodes = new List<RouteTreeNode>(parendNode.AllChildNodes);
                foreach (var child in nodes)
                {
                    if (_removeedNodes.Contains(child))
                    {
                        parendNode.AllChildNodes.Remove(child);
                    }
                    else
                    {
                        this.HandlerLeftNodes(child);
                    }
                }
            }
        }

        /// <summary>
        /// 移除无意义的子流程节点
        /// </summary>
        /// <param name="parendNode"></param>
        /// <param name="tableNumber"></param>
        /// <param name="entityIds"></param>
        private bool RemoveJointlessChildNodes(RouteTreeNode parendNode, string tableNumber, long[] entityIds)
        {
            // A node on the target table whose EId is among the queried ids keeps its whole
            // subtree; recursion stops here and true is returned.
            if (StringUtils.EqualsIgnoreCase(parendNode.Id.Tbl, tableNumber) && entityIds.Contains(parendNode.Id.EId))
            {
                //表示有效的子流程节点
                _researchedNodes.Add(parendNode);
                return true;
            }
            // A leaf that does not match reports false, so its parent removes it.
            if (parendNode.ChildNodes == null || parendNode.ChildNodes.Count == 0)
            {
                return false;
            }
            //保证树的根节点的子节点个数不减少
            var nodes = new List<RouteTreeNode>(parendNode.ChildNodes);
            foreach (var child in nodes)
            {
                // Each child that reports false is removed from both ChildNodes and AllChildNodes
                // and recorded. E.g. with target T1 and ids [5], child A (T1, 5) stays while leaf
                // B (T2, 9) is removed.
                var b = this.RemoveJointlessChildNodes(child, tableNumber, entityIds);
                if (!b)
                {
                    parendNode.ChildNodes.Remove(child);
                    parendNode.AllChildNodes.Remove(child);
                    _removeedNodes.Add(child);
                }
            }
            //当前节点已经为空，则返回false
            if (parendNode.ChildNodes.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 加载单据编码
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="entityKey"></param>
        private string LoadTableNumber(string formId, string entityKey)
        {
            // Resolves the table number for a form and entity; an unknown pair gives an empty
            // string.
            var tableDefine = new BusinessFlowMetadataService().LoadTableDefine(_context, formId, entityKey);
            if (tableDefine == null)
            {
                return "";
            }
            return tableDefine.TableNumber;
        }
    }
}
