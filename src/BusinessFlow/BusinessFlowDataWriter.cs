/*
 * Switches business-flow instances to another flow-diagram version, and sends the messages defined
 * on flow lines when bills are pushed. Version switching first checks both flow ids and loads both
 * diagrams. It maps each diagram node to its form, entity and table number, then builds one task
 * per form from each instance's last nodes. It runs one UPDATE per task and then saves the
 * instances, whose status was changed while the tasks were built, so building must come before
 * saving. Pushing collects bill rows whose business-flow field holds a flow id and groups them by
 * flow. For each outgoing line that carries a message, it creates messages for each bill and each
 * receiver, then saves them all in one batch.
 */
using Kingdee.BOS.App.Core.BusinessFlow.Repositories;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.BusinessFlow.ServiceArgs;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Scripting;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using DynamicObject = Kingdee.BOS.Orm.DataEntity.DynamicObject;
using System.Linq;
using System.Text;
using MessageType = Kingdee.BOS.BusinessEntity.BusinessFlow.MessageType;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
   /// <summary>
   /// Every loader and writer below uses this.Context for metadata, database and permission calls.
   /// </summary>
   internal class BusinessFlowDataWriter : AppServerObject
   {
      public BusinessFlowDataWriter(Context ctx)
          : base(ctx)
      {

      }

      /// <summary>
      /// 版本切换
      /// </summary>
      public ChangeInstancesVersionResult ChangeInstancesVersion(ChangeInstancesVersionArgs args)
      {
         // Both ids are checked before anything is loaded, so a blank id throws a validation
         // exception and nothing is read or written.
         if (string.IsNullOrWhiteSpace(args.OldFlowId))
            throw new KDExceptionValidate("", "OldFlowId",
                ResManager.LoadKDString("旧流程图版本需要指定", "002002030007615", SubSystemType.BOS));
         if (string.IsNullOrWhiteSpace(args.NewFlowId))
            throw new KDExceptionValidate("", "NewFlowId",
                ResManager.LoadKDString("新流程图版本需要指定!", "002002030007618", SubSystemType.BOS));

         // The result collection is created up front because task building adds a header entry for
         // each instance and one entry for each last node it examines.
         var operateResult = new ChangeInstancesVersionResult();
         operateResult.OperateResult = new OperateResultCollection();
         var oldFlowElement = this.LoadFlowElement(args.OldFlowId);
         var newFlowElement = this.LoadFlowElement(args.NewFlowId);
         // A node gets an entry only when its form declares at least one link entity; nodes
         // without one can never be matched by table name later.
         var oldFlowNodeInfos = this.BuildNodeMapBusinessInfo(oldFlowElement);
         var newFlowNodeInfos = this.BuildNodeMapBusinessInfo(newFlowElement);
         // A null or empty id list gives an empty collection, so no tasks are built and no UPDATE
         // runs.
         var instances = this.LoadInstances(args.InstanceIds);
         // Building tasks also sets Status to "C" on each instance that got at least one task;
         // SaveInstances then writes that in-memory change.
         var tasks = this.BuildChangeFlowVersionTasks(oldFlowElement, newFlowElement, oldFlowNodeInfos, newFlowNodeInfos,
             instances, ref operateResult);
         // The bill tables' business-flow columns are updated first, and the instance rows are
         // saved afterwards in a separate call.
         this.ExecuteChangeFlowVersionTasks(tasks, args.OldFlowId, args.NewFlowId);
         this.SaveInstances(instances);
         return operateResult;
      }

      /// <summary>
      /// 推动流程图
      /// </summary>
      public IOperationResult PushBusinessFlow(PushBusinessFlowArgs args)
      {
         // Failure is reported only when the form has no business-flow field; otherwise IsSuccess
         // is true whatever the messages turn out to be.
         var operateResult = new OperationResult();
         #region 验证
         var messages = new List<MessageEntity>();
         var info = this.LoadBusinessInfo(args.FormId);
         // Collects every BusinessFlowField of the form across all its entities; each field later
         // contributes the rows of its own entity.
         var fields = info.GetFieldList().Where(p => p is BusinessFlowField)
             .Select(p => p as BusinessFlowField).ToList();
         if (fields.Count == 0)
         {
            operateResult.IsSuccess = false;
            operateResult.ValidationErrors.Add(new Kingdee.BOS.Core.Validation.ValidationErrorInfo("", "", 0, 0, "0",
                ResManager.LoadKDString("单据未包含业务流程字段，无法推进业务流程！", "002002030007621", SubSystemType.BOS),
                ResManager.LoadKDString("金蝶提示", "002002030007624", SubSystemType.BOS),
                Kingdee.BOS.Core.Validation.ErrorLevel.FatalError));
            return operateResult;
         }
         #endregion

         #region 数据包
         var dataObject = new DynamicObject[] { };
         // Supplied entities take precedence, and Ids are used only when DataEntities is null; an
         // empty supplied array is used as it is and not reloaded.
         if (args.DataEntities != null)
         {
            dataObject = args.DataEntities;
         }
         else
         {
            dataObject = this.LoadBillDataObject(info, args.Ids);
         }
         var extendedDataEntitySet = new ExtendedDataEntitySet();
         // Parsing lets rows of each entity be looked up by entity key in
         // BuildFlowMapDataEntities.
         extendedDataEntitySet.Parse(dataObject, info);
         #endregion
         #region 解析每个实体的推动动作
         // Only rows whose flow field holds a non-blank flow id are kept.
         var maps = BuildFlowMapDataEntities(extendedDataEntitySet, fields);

         // Grouping by FlowId means each distinct flow diagram is loaded once per push, however
         // many rows refer to it.
         foreach (var item in maps.GroupBy(item => item.FlowId))
         {
            PushOneBuinessFlow(info, args.FormId, item, ref messages);
         }
         #endregion
         // Messages from all groups are gathered first and saved in one batch; an empty list
         // returns without touching the database.
         SendMessages(messages);

         operateResult.IsSuccess = true;
         // Holds the data actually used, either the supplied entities or the ones loaded by id.
         operateResult.SuccessDataEnity = dataObject;
         return operateResult;
      }

      /// <summary>
      /// Delegates entirely to the history repository.
      /// </summary>
      public void BackUpInstance()
      {
         var repository = new BFHisDataRepository(this.Context);
         repository.BackUpBFDatas();
      }


      #region 加载数据方法

      /// <summary>
      /// 加载流程图
      /// </summary>
      private FlowElement LoadFlowElement(string flowId)
      {
         var reader = new BusinessFlowMetadataReader(this.Context);
         // Each call creates a fresh reader, so a flow id that is needed again is loaded again.
         return reader.GetFlowById(flowId);
      }


      /// <summary>
      /// 获取节点相连的连线，连线上可能含有消息元素
      /// </summary>
      /// <param name="flow">流程图</param>
      /// <param name="formId">单据ID</param>
      private List<LineElement> GetTargetLinkFromMe(FlowElement flow, string formId)
      {
         // Collects lines from every node registered under formId to each of that node's targets;
         // a form that is not in the flow yields an empty list, and so no messages.
         var list = new List<LineElement>();
         List<NodeElement> nodes = null;
         if (flow.TryGetNode(formId, out nodes))
         {
            foreach (var item in nodes)
            {
               var targetNodes = flow.GetTargetLinkFromMe(item.NodeId);
               foreach (var node in targetNodes)
               {
                  LineElement line = null;
                  // Lines are looked up by the pair of node ids, and target pairs with no line are
                  // skipped.
                  if (flow.TryGetLine(item.NodeId, node.NodeId, out line))
                  {
                     list.Add(line);
                  }
               }
            }
         }
         return list;
      }

      /// <summary>
      /// 加载节点业务数据
      /// </summary>
      /// <param name="node">节点</param>
      private BusinessInfo LoadNodeBusinessInfo(NodeElement node)
      {
         // For an ordinary node the key is the form id. For a PartnerFlowNodeElement the key is a
         // flow id, so the inner flow is loaded and its ObjectTypeId becomes the form to load.
         var formId = node.GetKey();
         //如果是子流程节点，则子流程节点 + 将其内部流程图的ObjectTypeId替换掉
         if (node is PartnerFlowNodeElement)
         {
            var innerFlow = this.LoadFlowElement(node.GetKey());
            formId = innerFlow.ObjectTypeId;
         }
         var service = new MetaDataService();
         var form = service.Load(this.Context, formId, true) as FormMetadata;
         return form.BusinessInfo;
      }

      /// <summary>
      /// 加载单据元数据
      /// </summary>
      private BusinessInfo LoadBusinessInfo(string formId)
      {
         // Same load as LoadNodeBusinessInfo, but with no partner-node substitution.
         var service = new MetaDataService();
         var form = service.Load(this.Context, formId, true) as FormMetadata;
         return form.BusinessInfo;
      }

      /// <summary>
      /// 加载单据数据包
      /// </summary>
      private DynamicObject[] LoadBillDataObject(BusinessInfo info, object[] pkValues)
      {
         var reader = new BusinessDataReader(this.Context);
         // Loading with the form's dynamic object type makes the business-flow rows of every
         // entity available to BuildFlowMapDataEntities.
         return reader.Load(pkValues, info.GetDynamicObjectType(), false);
      }

      private TableDefine LoadTableDefine(string formId, string entityKey)
      {
         // The TableNumber of this definition becomes NodeMapBusinessInfo.TableName, which
         // TryAddNewTask compares with the Tbl of an instance's last node ids.
         var reader = new BusinessFlowMetadataReader(this.Context);
         return reader.GetTableDefine(formId, entityKey, true);
      }

      #endregion

      #region 版本切换方法

      #region 构建节点节点信息

      /// <summary>
      /// 构建节点节点信息
      /// </summary>
      private List<NodeMapBusinessInfo> BuildNodeMapBusinessInfo(FlowElement flowElement)
      {
         var result = new List<NodeMapBusinessInfo>();
         foreach (var node in flowElement.Nodes)
         {
            BusinessInfo info = this.LoadNodeBusinessInfo(node);
            var link = new LinkEntity();
            var linkEntities = info.GetForm().LinkSet.LinkEntitys;
            // Only the first link entity is used, and its ParentEntityKey picks the entity whose
            // table number identifies the node.
            if (linkEntities != null && linkEntities.Count > 0)
            {
               link = linkEntities[0];
               var entity = info.GetEntity(link.ParentEntityKey);
               // Two nodes of the same form get the same table name; TryAddNewTask's
               // FirstOrDefault then picks whichever comes first in node order.
               var tableName = this.LoadTableDefine(info.GetForm().Id, entity.Key).TableNumber;
               result.Add(new NodeMapBusinessInfo()
               {
                  Node = node,
                  BusinessInfo = info,
                  Entity = entity,
                  TableName = tableName
               });
            }
         }
         return result;
      }
      #endregion
      #region 构建实例切换任务
      private List<ChangeFlowVersionTask> BuildChangeFlowVersionTasks(FlowElement oldFlowElement, FlowElement newFlowElement,
          List<NodeMapBusinessInfo> oldFlowNodeInfos, List<NodeMapBusinessInfo> newFlowNodeInfos, BusinessFlowInstanceCollection instances,
          ref ChangeInstancesVersionResult operateResult)
      {
         var tasks = new List<ChangeFlowVersionTask>();
         // Computed once for the new diagram and reused for every instance.
         var newFlowLastNodes = newFlowElement.GetLastNodes();//当前版本流程图最后节点
         foreach (var instance in instances)
         {
            // The header entry is added before the entries for the instance's last nodes, and its
            // status is set only after all of them have been tried.
            var prefixOpeResult = new OperateResult();
            prefixOpeResult.PKValue = instance.Id;
            prefixOpeResult.Name = ResManager.LoadKDString("版本切换", "002002030007627", SubSystemType.BOS);
            prefixOpeResult.Message = ResManager.LoadKDString("实例的各节点切换结果：", "002002030007630", SubSystemType.BOS);
            operateResult.OperateResult.Add(prefixOpeResult);
            //步骤1：判断旧实例是否在指定的流程图下创建
            if (!StringUtils.EqualsIgnoreCase(oldFlowElement.Id, instance.FlowId))
            {
               prefixOpeResult.Message = ResManager.LoadKDString("实例的流程图版本不一致", "002002030007633", SubSystemType.BOS);
               prefixOpeResult.SuccessStatus = false;
               continue;
            }
            //步骤2：尝试加入新任务
            var lastIds = instance.SearchLastCIds();//查询实例末尾节点
            var hasNewTask = false;
            foreach (var lastNodeId in lastIds)
            {
               if (this.TryAddNewTask(oldFlowNodeInfos, newFlowNodeInfos, newFlowLastNodes, instance, lastNodeId, ref tasks, ref operateResult))
               {
                  hasNewTask = true;
               }
            }
            // One successful last node is enough to mark the instance successful and set Status to
            // "C", even if others failed; with no last ids the instance fails.
            if (hasNewTask)
            {
               prefixOpeResult.SuccessStatus = true;
               instance.Status = "C";
            }
            else
            {
               prefixOpeResult.SuccessStatus = false;
            }
         }

         return tasks;
      }

      private bool TryAddNewTask(List<NodeMapBusinessInfo> oldFlowNodeInfos, List<NodeMapBusinessInfo> newFlowNodeInfos, List<NodeElement> newFlowLastNodes,
          BusinessFlowInstance instance, Id lastNodeId, ref List<ChangeFlowVersionTask> tasks, ref ChangeInstancesVersionResult operateResult)
      {
         #region 判断单据节点是否在旧流程图中
         // The instance's last node is matched to an old-flow node by comparing table names
         // without regard to case, and the first match wins.
         var oldNodeInfo = oldFlowNodeInfos.FirstOrDefault(item => StringUtils.EqualsIgnoreCase(lastNodeId.Tbl, item.TableName));
         //判断
         if (oldNodeInfo == null)
         {
            operateResult.OperateResult.Add(this.BuildOperateResult(instance.Id, false, ResManager.LoadKDString("当前流程图中，没有包含该单据节点，其表名为：",
                "002002030034304", SubSystemType.BOS) + lastNodeId.Tbl));
            return false;
         }
         // Example: form name "Order", entity name "Entry" and EId 1001 give "Order.Entry.1001:",
         // a prefix used in every message below.
         var entryValueStr = $"{oldNodeInfo.BusinessInfo.GetForm().Name.ToString()}.{oldNodeInfo.Entity.Name.ToString()}.{lastNodeId.EId}:";
         // Rows that entered through a partner flow node are rejected rather than switched.
         if (oldNodeInfo.Node is PartnerFlowNodeElement)
         {
            operateResult.OperateResult.Add(this.BuildOperateResult(instance.Id, false,
                ResManager.LoadKDString("子流程的入口节点，不允许切换：", "002002030007636", SubSystemType.BOS) + entryValueStr));
            return false;
         }
         #endregion

         #region 判断单据节点是否在新流程图中
         // The same table-name match, this time against the new diagram; a form that is missing
         // from it cannot be switched.
         var newNodeInfo = newFlowNodeInfos.FirstOrDefault(item => StringUtils.EqualsIgnoreCase(lastNodeId.Tbl, item.TableName));
         //判断
         if (newNodeInfo == null)
         {
            operateResult.OperateResult.Add(this.BuildOperateResult(instance.Id, false,
                ResManager.LoadKDString("新版本流程中，没有包含该单据节点：", "002002030007639", SubSystemType.BOS) + entryValueStr));
            return false;
         }
         //判断
         var lastNode = newFlowLastNodes.FirstOrDefault(item => item.NodeId == newNodeInfo.Node.NodeId);
         if (lastNode != null)
         {
            operateResult.OperateResult.Add(this.BuildOperateResult(instance.Id, false,
                ResManager.LoadKDString("新版本流程中，该单据节点属于流程终点，不需切换：", "002002030007642", SubSystemType.BOS) + entryValueStr));
            return false;
         }
         var formId = newNodeInfo.BusinessInfo.GetForm().Id;
         // Tasks are shared per form id across all instances, so rows of one form from many
         // instances end up in a single UPDATE.
         var task = tasks.FirstOrDefault(item => StringUtils.EqualsIgnoreCase(formId, item.FormId));
         if (task == null)
         {
            task = new ChangeFlowVersionTask()
            {
               FormId = formId,
               BusinessInfo = newNodeInfo.BusinessInfo,
               Entity = newNodeInfo.Entity,
               TableName = newNodeInfo.TableName
            };
            tasks.Add(task);
         }
         // EId is an entry row id of the task's entity; duplicates from different instances are
         // removed when the SQL runs.
         task.EntityIds.Add(lastNodeId.EId);
         #endregion
         operateResult.OperateResult.Add(this.BuildOperateResult(instance.Id, true, entryValueStr + ResManager.LoadKDString("成功！", "002002030002089", SubSystemType.BOS)));
         return true;
      }

      /// <summary>
      /// Uses the same operation name as the header entry, so per-node entries group with it.
      /// </summary>
      private OperateResult BuildOperateResult(object pkValue, bool success, string message)
      {
         return new OperateResult()
         {
            Name = ResManager.LoadKDString("版本切换", "002002030007627", SubSystemType.BOS),
            PKValue = pkValue,
            SuccessStatus = success,
            Message = message
         };
      }
      #endregion

      #region 执行版本切换任务
      private void ExecuteChangeFlowVersionTasks(List<ChangeFlowVersionTask> tasks, string oldFlowId, string newFlowId)
      {
         // The subquery reads the bigint array bound to @FID. The format takes the entity table,
         // the flow-field column and the entry primary-key column, with the table also qualifying
         // the key inside EXISTS.
         var inStr = StringUtils.GetSqlWithCardinality(-3, "@FID", 1, false);
         // Example with table T_X, field FBF and key FEntryID: UPDATE T_X SET FBF = @NewFlowId
         // WHERE EXISTS (selection over @FID WHERE fid = T_X.FEntryID).
         var fmtSql = " UPDATE {0} SET {1} = @NewFlowId  WHERE EXISTS ("+ inStr + " WHERE fid = {0}.{2})";
         var parameter = string.Empty;
         foreach (var task in tasks)
         {
            // Only the entity's first BusinessFlowField is updated, and a task with no such field
            // or no ids is skipped.
            var bizField = task.Entity.Fields.FirstOrDefault(item => item is BusinessFlowField) as BusinessFlowField;
            if (bizField != null && task.EntityIds.Count != 0)
            {
               // The entity's physical table name is used here, whereas task.TableName holds the
               // table number used only for matching.
               var tableName = task.Entity.TableName;
               var fieldName = bizField.FieldName;
               var pkFieldName = task.Entity.EntryPkFieldName;
               parameter = string.Format(fmtSql, tableName, fieldName, pkFieldName, task.EntityIds.Distinct().Count());
               List<SqlParam> parameters = new List<SqlParam>();
               parameters.Add(new SqlParam("@NewFlowId", DbType.AnsiString, newFlowId));
               // Ids are deduplicated and bound as one bigint array, so the statement text does
               // not grow with the number of rows.
               parameters.Add(new SqlParam("@FID", KDDbType.BigIntArray, task.EntityIds.Distinct().ToArray()));
               DBUtils.Execute(this.Context, parameter, parameters);
            }
         }
      }

      #endregion

      #region 实例的操作
      /// <summary>
      /// 加载实例
      /// </summary>
      private BusinessFlowInstanceCollection LoadInstances(IEnumerable<string> instanceIds)
      {
         // Returns an empty collection without querying when there is nothing to load.
         if (instanceIds == null || instanceIds.Count() == 0)
            return new BusinessFlowInstanceCollection();
         var builder = new StringBuilder();
         // The filter is a text IN list with single quotes doubled and null items turned into
         // empty strings. Example: ids "a" and "b'c" give " T_BF_Instance.FInstanceId IN
         // ('a','b''c')".
         builder.AppendFormat(" {0}.FInstanceId IN (", "T_BF_Instance");
         int i = 1;
         foreach (var item in instanceIds)
         {
            var safeItem = (item ?? string.Empty).Replace("'", "''");
            // The counter closes the list: every item but the last ends with a comma, and the last
            // one ends with ")".
            if (i < instanceIds.Count())
            {
               builder.Append("'" + safeItem + "',");

            }
            else
            {
               builder.Append("'" + safeItem + "')");
            }
            i++;
         }
         // These three table names must match the ones SaveInstances uses, so that loaded
         // instances are written back to the same tables.
         var instanceType = new BusinessFlowInstanceType("T_BF_Instance", "T_BF_InstanceEntry", "T_BF_InstanceAmount");
         var manager = DataManagerUtils.GetDataManager(instanceType, new OLEDbDriver(this.Context));
         var dynamicObjects = manager.Select(builder.ToString()) as DataEntityCollectionWithSnapshot<object>;
         var instances = new List<BusinessFlowInstance>(dynamicObjects.Count);
         foreach (var obj in dynamicObjects)
         {
            instances.Add(new BusinessFlowInstance(obj as DynamicObject));
         }
         // The primary-key snapshot from the select travels with the collection of wrapped
         // instances.
         return new BusinessFlowInstanceCollection(instances) { PkSnapshot = dynamicObjects.PkSnapshot };
      }

      private void SaveInstances(BusinessFlowInstanceCollection instances)
      {
         var operateOption = OperateOption.Create();
         // Rows are written in batches of at most 2000.
         operateOption.SetVariableValue("BatchSize", 2000);
         var dataEntityType = new BusinessFlowInstanceType("T_BF_Instance", "T_BF_InstanceEntry", "T_BF_InstanceAmount");
         var manager = DataManagerUtils.GetDataManager(dataEntityType, new OLEDbDriver(this.Context));
         // Only each instance's underlying DataEntity is handed to the save.
         var dynamicObjects = instances.Select(p => p.DataEntity).ToArray();
         manager.Save(dynamicObjects, null, operateOption);
      }

      #endregion
      #endregion

      #region 推动流程图方法
      /// <summary>
      /// 构建数据包中包含的流程定义信息
      /// </summary>
      private List<FlowMapDataEntity> BuildFlowMapDataEntities(ExtendedDataEntitySet dataEntitySet, List<BusinessFlowField> bfFields)
      {
         var result = new List<FlowMapDataEntity>();
         // One entry is produced per row per flow field, so a row with two flow fields can produce
         // two entries.
         foreach (var bf in bfFields)
         {
            var entity = bf.Entity;
            var entities = dataEntitySet.FindByEntityKey(entity.Key);
            foreach (var dataEntity in entities)
            {
               // The referenced id is read as a string, and a blank value means the row is not in
               // any flow.
               var id = bf.RefIDDynamicProperty.GetValue<string>(dataEntity.DataEntity);
               if (!string.IsNullOrWhiteSpace(id))
               {
                  result.Add(new FlowMapDataEntity(bf, dataEntity, id));
               }
            }
         }
         return result;
      }

      /// <summary>
      /// 解析消息接收者
      /// </summary>
      private List<long> ParseReceiverIds(MessageElement message)
      {
         // Direct user members and users expanded from roles are pooled before ids are parsed;
         // member types other than user and role are ignored.
         var userIds = new List<long>();
         var users = new List<UserMember>();
         //解析消息接收者列表
         foreach (var member in message.Receivers)
         {
            if (member is UserMember)
            {
               users.Add(member as UserMember);
            }
            else if (member is RoleMember)
            {
               users.AddRange(this.GetUserMembersByRole((member as RoleMember).RoleId));
            }
         }
         long id = 0;
         foreach (var user in users)
         {
            id = 0;
            // A UserId that is not numeric is dropped, and duplicates are removed, so a user named
            // directly and also through a role gets one id.
            if (long.TryParse(user.UserId, out id) &&
                 !userIds.Contains(id))
            {
               userIds.Add(id);
            }
         }
         return userIds;
      }

      private BOSExpressionContext CreateExpressionContext(DynamicObject activeRow, string entityKey, BusinessInfo info)
      {
         // Wrapping the row makes expression fields in the title and content resolve against that
         // row, through the bound getter and setter.
         BOSDynamicRow dynamicRow = new BOSDynamicRow(activeRow, entityKey, info);
         dynamic activeScope = new ExpandoObject();
         activeScope.ActiveInfo = info;
         activeScope.ActiveObject = dynamicRow;
         BOSExpressionContext expressionContext = new BOSExpressionContext(base.Context);
         expressionContext.BindGetField(new TryGetValueHandler(dynamicRow.TryGetMember));
         expressionContext.BindSetField(new TrySetValueHandler(dynamicRow.TrySetMember));
         return expressionContext;
      }

      /// <summary>
      /// 获取角色的用户
      /// </summary>
      private List<UserMember> GetUserMembersByRole(string roleId)
      {
         var users = new List<UserMember>();
         var permissionService = ServiceHelper.GetService<IPermissionService>();
         // The role id must parse as a long, or Convert throws.
         var role = new Role() { Id = Convert.ToInt64(roleId) };
         var infos = permissionService.GetUserInRole(this.Context, role);
         foreach (var item in infos)
         {
            // Id and UserId both carry the user's numeric id, which ParseReceiverIds parses back.
            users.Add(new UserMember()
            {
               Id = item.Id.ToString(),
               UserId = item.Id.ToString(),
            });
         }
         return users;
      }

      /// <summary>
      /// 推送一个流程图
      /// </summary>
      private void PushOneBuinessFlow(BusinessInfo info, string formId, IGrouping<string, FlowMapDataEntity> flowMaps,
          ref List<MessageEntity> messageEntities)
      {
         // All maps in the group share FlowId, so the first one supplies it.
         var flowId = flowMaps.First().FlowId;
         //加载当前单据所指定的流程图
         var flow = this.LoadFlowElement(flowId);

         // Only lines leaving the pushing form's nodes are considered.
         var lines = this.GetTargetLinkFromMe(flow, formId);

         foreach (var line in lines)
         {
            var message = line.Message;
            // Lines without a message or without receivers are skipped.
            if (message != null && message.Receivers.Count != 0)
            {
               // The message is skipped only when both the title and the content are blank; one
               // non-blank part is enough to send.
               if (ObjectUtils.IsNullOrEmptyOrWhiteSpace((message.Title.Expression as ConstExpression).ConstStorage.GetValue())
                   && ObjectUtils.IsNullOrEmptyOrWhiteSpace((message.Content.Expression as ConstExpression).ConstStorage.GetValue()))
               {
                  continue;
               }
               // Receivers are resolved once per line and shared by all bills.
               var userIds = this.ParseReceiverIds(message);
               // Grouping by BillId gives one set of messages per bill per line. Example: a bill
               // with three rows in this flow yields one message per receiver, evaluated against
               // its first row, rather than three.
               var list = flowMaps.GroupBy(item => item.BillId);
               foreach (var group in list)
               {
                  messageEntities.AddRange(this.CreateMessageEntities(info, group.First(), message, userIds));
               }
            }

         }
      }

      private List<MessageEntity> CreateMessageEntities(BusinessInfo info, FlowMapDataEntity map,
          MessageElement message, List<long> receiverIds)
      {
         var list = new List<MessageEntity>();
         // Expressions are evaluated against that single row, under the entity key of its flow
         // field.
         var context = this.CreateExpressionContext( map.ExtDataEntity.DataEntity, map.BusinessFlowField.EntityKey, info);
         var title = (message.Title.Expression as ConstExpression).ConstStorage.GetValue() as string;
         var content = (message.Content.Expression as ConstExpression).ConstStorage.GetValue() as string;
         // A blank template yields an empty string without being parsed.
         var titleValue = string.IsNullOrWhiteSpace(title) ? string.Empty : new DynamicText(title).Parse(context);
         var contentValue = string.IsNullOrWhiteSpace(content) ? string.Empty : new DynamicText(content).Parse(context);
         var formId = info.GetForm().Id;
         // The bill id text and the form id link each message back to its bill.
         var keyValue = map.BillId.ToString();
         // One message per receiver, so an empty receiver list produces none.
         foreach (var receiverId in receiverIds)
         {
            var messageEntity = this.CreateMessageEntity();
            messageEntity.Title = titleValue;
            messageEntity.Content = contentValue;
            // Example: a 120-character title becomes its first 97 characters plus "...", which is
            // 100 characters; content over 255 is cut to 252 plus "...".
            if (messageEntity.Title.Length > 100)
            {
               messageEntity.Title = messageEntity.Title.Substring(0, 97) + "...";
            }
            if (messageEntity.Content.Length > 255)
            {
               messageEntity.Content = messageEntity.Content.Substring(0, 252) + "...";
            }
            messageEntity.ObjectTypeId = formId;
            messageEntity.KeyValue = keyValue;
            messageEntity.ReceiverId = receiverId;
            messageEntity.MsgType = MessageType.BusinessFlow;
            list.Add(messageEntity);
         }
         return list;
      }

      /// <summary>
      /// 创建消息
      /// </summary>
      /// <returns>消息数据包</returns>
      public MessageEntity CreateMessageEntity()
      {
         // Each message gets the local creation time, a new sequential GUID as its id and a fixed
         // sender id.
         var messageEntity = (MessageEntity)new DynamicObject(MessageEntity.MessageEntityType);
         messageEntity.CreateTime = DateTime.Now;
         messageEntity.MessageId = SequentialGuid.NewGuid().ToString();
         messageEntity.SenderId = 16394L;
         return messageEntity;
      }

      /// <summary>
      /// 发送消息
      /// </summary>
      public void SendMessages(IEnumerable<MessageEntity> messageEntities)
      {
         // A null or empty sequence returns without creating a data manager.
         if (messageEntities == null || messageEntities.Count() == 0)
         {
            return;
         }
         OperateOption option = OperateOption.Create();
         // Messages are written in batches of at most 2000.
         option.SetVariableValue("BatchSize", 2000);
         var manager = DataManagerUtils.GetDataManager(MessageEntity.MessageEntityType, new OLEDbDriver(this.Context));
         var entityList = new List<DynamicObject>();
         foreach (var item in messageEntities)
         {
            entityList.Add(item.DataEntity);
         }
         // All messages go through one save call.
         manager.Save(entityList, null, option);
      }

      #endregion
   }
}
