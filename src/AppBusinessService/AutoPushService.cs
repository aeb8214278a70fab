/*
 * Pushes each source record of the current batch to a configured target form through a conversion
 * rule, then saves all generated target bills in one call. DoActionBatch stores the args and the
 * AutoPushBusinessServiceMeta config in fields, and DoPush reads them: it validates the config and
 * picks a rule, builds PushArgs per record (one selected row, a target bill type and a target
 * org), runs ConvertService.Push, and collects the target entities. If not every target saves, the
 * unsaved ones may be drafted and the results merged. Otherwise a KDBusinessException is thrown,
 * with messages prefixed by source bill info when a link entity lets it be traced. _targetInfo is
 * reloaded in BuildPushArgs for each record, and AnalyzeSourceInfo later reads it, so it must be
 * set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata.BusinessService;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Log;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata.FormElement;
using System.Transactions;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.Authentication;

namespace Kingdee.BOS.App.Core.AppBusinessService
{
    public class AutoPushService : AbstractAppBusinessService
    {
        /// <summary>
        /// Compared with a field's Entity.ElementType in GetSrcBillTypeId and GetSrcMainOrgId. When
        /// they differ, the value is read from the first row of that entity's collection rather
        /// than from the record object itself.
        /// </summary>
        private const int HeadEntityElementType = 34;

        /// <summary>
        /// Set from e.FormBusinessService in DoActionBatch. It stays null when that service is not
        /// an AutoPushBusinessServiceMeta, which CheckAutoPushParameter reports as an error.
        /// </summary>
        private AutoPushBusinessServiceMeta _serviceConfig = null;
        /// <summary>
        /// Kept so AnalyzeSourceInfo can find a source record again by its Id when building error
        /// text.
        /// </summary>
        private AppBusinessServiceArgs _appBusinessServiceArgs = null;
        /// <summary>
        /// 目标单元数据对象
        /// </summary>
        private BusinessInfo _targetInfo = null;

        /// <summary>
        /// Fixed values reported to the base service: no selectable action point, and ActionPoint
        /// below is 1.
        /// </summary>
        public override bool SupportActionPoint
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 服务触发点
        /// </summary>
        public override int ActionPoint
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// 是否支持批量提交服务
        /// </summary>
        public override bool RequestBatchProcess
        {
            // Pairs with the empty DoAction, so all work is done in DoActionBatch over the whole
            // set of data entities.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Makes sure the loaded source records carry the bill type and main org values that
        /// GetSrcBillTypeId and GetSrcMainOrgId read later. Keys already in the list are not added
        /// twice.
        /// </summary>
        public override void PreparePropertys(List<string> fieldKeys)
        {
            // Only the first BillTypeField is used, and it is null when the form has none.
            Field tmpField = (base.FullBusinessInfo.GetFieldList().FirstOrDefault(t => t is BillTypeField)) as BillTypeField;
            if (tmpField != null && !fieldKeys.Contains(tmpField.Key))
            {
                fieldKeys.Add(tmpField.Key);
            }
            if (base.FullBusinessInfo.MainOrgField != null && !fieldKeys.Contains(base.FullBusinessInfo.MainOrgField.Key))
            {
                fieldKeys.Add(base.FullBusinessInfo.MainOrgField.Key);
            }
        }
        /// <summary>
        /// Left empty; DoActionBatch does the processing.
        /// </summary>
        public override void DoAction(AppBusinessServiceArgs e)
        {
        }

        /// <summary>
        /// The fields must be assigned before DoPush, because every helper reads
        /// _appBusinessServiceArgs or _serviceConfig instead of taking parameters.
        /// </summary>
        public override void DoActionBatch(AppBusinessServiceArgs e)
        {
            this._appBusinessServiceArgs = e;
            this._serviceConfig = e.FormBusinessService as AutoPushBusinessServiceMeta;
            DoPush();
        }

        /// <summary>
        /// Each record is pushed on its own, but the targets are saved together. Any push failure
        /// throws before the save, so no target from the batch is saved in that case.
        /// </summary>
        private void DoPush()
        {
            // This is the prefix for every exception thrown here. A note about a broken
            // transaction may be appended to it before the final throw.
            string errorMessage = ResManager.LoadKDString("自动下推失败！\n\r", "002002030024471", SubSystemType.BOS);
            string tmp = string.Empty;

            ConvertRuleElement rule = null;
            // tmp carries the specific reason out of the check and is shared with the loop below.
            if (!CheckAutoPushParameter(ref tmp, out rule))
            {
                throw new KDBusinessException("AutoPushService.DoPush", errorMessage + tmp);
            }

            List<DynamicObject> lstTargetDataEntitys = new List<DynamicObject>();

            foreach (ExtendedDataEntity extDataEntity in _appBusinessServiceArgs.DataEntities)
            {
                // push service args
                PushArgs pushArgs = this.BuildPushArgs(rule, extDataEntity.DataEntity, ref tmp);
                // BuildPushArgs returns null and sets tmp when no valid bill type or target org
                // can be settled, and that aborts the whole batch.
                if (pushArgs == null && !string.IsNullOrWhiteSpace(tmp))
                {
                    throw new KDBusinessException("AutoPushService.DoPush", errorMessage + tmp);
                }

                ConvertOperationResult result = null;
                // SelectByBillId goes with BuildSelectedRows, whose single row carries only the
                // bill Id and no entry Id. ConvertType tags the operation as an auto push, and the
                // save option below does the same.
                OperateOption pushOption = OperateOption.Create();
                pushOption.SetVariableValue("ValidatePermission", true);
                pushOption.SetVariableValue("SelectByBillId", true);
                pushOption.SetVariableValue("ConvertType", "AutoPush");

                ConvertService service = new ConvertService();
                result = service.Push(base.Context, pushArgs, pushOption, true);
                DynamicObject[] targetDataEntities = result.TargetDataEntities.Select(p => p.DataEntity).ToArray();

                // Called before OperateResult is scanned, so the scan sees the merged validation
                // errors.
                OperationResultExt.MergeValidateErrors(result);
                // A push is fatal only when it yields no target and reports at least one message
                // that is not KdSimpleMessage. For example, results [simple "a", error "X", error
                // "Y"] give tmp "X;Y;". A push with zero targets and only simple messages adds
                // nothing and the loop continues.
                if (targetDataEntities.Length <= 0 && result.OperateResult != null && result.OperateResult.FirstOrDefault(t => t.MessageType != MessageType.KdSimpleMessage) != null)
                {
                    StringBuilder stb = new StringBuilder();
                    foreach (OperateResult item in result.OperateResult)
                    {
                        if (item.MessageType != MessageType.KdSimpleMessage)
                        {
                            stb.Append(item.Message).Append(";");
                        }
                    }
                    tmp = stb.ToString();
                    throw new KDBusinessException("AutoPushService.DoPush", errorMessage + tmp);
                }
                lstTargetDataEntitys.AddRange(targetDataEntities);
            }

            //保存目标单据
            OperateOption saveOption = OperateOption.Create();
            // Warnings and interactions are suppressed so the save can finish without user input.
            // Copy gives the draft call its own option object.
            OperateOptionUtils.SetIgnoreWarning(saveOption, true);
            OperateOptionExt.SetIgnoreInteractionFlag(saveOption, true);
            saveOption.SetVariableValue("ConvertType", "AutoPush");
            SaveService saveService = new SaveService();
            // Loads the target metadata afresh. If the batch has no records, Save receives an
            // empty array.
            BusinessInfo targetInfo = LoadBusinessInfo(_serviceConfig.TargetFormId);
            IOperationResult saveResult = saveService.Save(base.Context, targetInfo, lstTargetDataEntitys.ToArray(), saveOption.Copy(), "");
            // Every target must come back as a success entity. For example, 3 targets with 2 saved
            // takes this branch.
            if (saveResult.SuccessDataEnity == null || saveResult.SuccessDataEnity.Count() != lstTargetDataEntitys.Count)
            {
                if (this._serviceConfig.IsDraftWhenSaveFail)
                {
                    // A missing ambient transaction counts as usable. Drafting is only tried when
                    // the current transaction is still Active.
                    var transactionStatus = Transaction.Current?.TransactionInformation.Status;
                    bool transactionValid = transactionStatus == null || transactionStatus == TransactionStatus.Active;
                    if (transactionValid)
                    {
                        DraftData(saveResult, targetInfo, lstTargetDataEntitys, saveOption.Copy());
                    }
                    else
                    {
                        // The draft is skipped, and the error reporting below still runs with this
                        // extra note.
                        errorMessage += ResManager.LoadKDString("暂存操作所在的事务环境被破坏，无法暂存，请检查目标单据保存不成功的原因！\n\r", "002002030037670", SubSystemType.BOS);
                    }
                    // DraftData may have widened SuccessDataEnity with the drafted bills. For
                    // example, 2 saved plus 1 drafted out of 3 now matches, and the method ends
                    // without error.
                    if (saveResult.SuccessDataEnity != null && saveResult.SuccessDataEnity.Count() == lstTargetDataEntitys.Count)
                    {
                        return;
                    }
                }
                // Merged again because DraftData may have replaced the ValidationErrors.
                OperationResultExt.MergeValidateErrors(saveResult);
                // When there is no detailed error, a generic "not saved" text is used, followed by
                // any interaction simple message on a new line.
                if (saveResult.OperateResult == null || saveResult.OperateResult.FirstOrDefault(t => t.MessageType != MessageType.KdSimpleMessage) == null)
                {
                    tmp = ResManager.LoadKDString("目标单据保存不成功！", "002002030024472", SubSystemType.BOS);
                    tmp = AddSimpleMessageToError(saveResult, tmp, true);
                    throw new KDBusinessException("AutoPushService.DoPush", errorMessage + tmp);
                }
                StringBuilder stb = new StringBuilder();
                foreach (OperateResult item in saveResult.OperateResult)
                {
                    if (item.MessageType != MessageType.KdSimpleMessage)
                    {
                        // Tries to prefix each error with the source bill number and form names,
                        // so a failed target can be tied to its source record.
                        var srcInfo = this.AnalyzeSourceInfo(rule, item, lstTargetDataEntitys);
                        if (!srcInfo.IsNullOrEmptyOrWhiteSpace())
                        {
                            stb.Append(srcInfo + item.Message).Append(";");
                        }
                        else
                        {
                            stb.Append(item.Message).Append(";");
                        }
                    }
                }
                tmp = stb.ToString();
                // A line break before the simple message is added only when there is already error
                // text.
                tmp = AddSimpleMessageToError(saveResult, tmp, !tmp.IsNullOrEmptyOrWhiteSpace());
                throw new KDBusinessException("AutoPushService.DoPush", errorMessage + ResManager.LoadKDString("目标单据保存校验不通过：\n\r", "002002030024473", SubSystemType.BOS) + tmp);
            }
        }

        /// <summary>
        /// 把交互简单消息加入到报错信息
        /// </summary>
        /// <param name="saveResult">IOperationResult</param>
        /// <param name="errorMessage">报错信息</param>
        /// <param name="isLine">简单消息是否需要另起一行</param>
        /// <returns>拼接后的报错信息</returns>
        private static string AddSimpleMessageToError(IOperationResult saveResult, string errorMessage, bool isLine = true)
        {
            // A null message becomes empty. For example, "A;" with simple message "B" and isLine
            // true gives "A;\n\rB", and with isLine false gives "A;B".
            string result = errorMessage ?? string.Empty;
            if (saveResult == null || saveResult.InteractionContext == null || saveResult.InteractionContext.SimpleMessage.IsNullOrEmptyOrWhiteSpace())
            {
                return result;
            }

            if (isLine)
            {
                result += "\n\r";
            }

            result += saveResult.InteractionContext.SimpleMessage;
            return result;
        }

        /// <summary>
        /// Drafts the targets that failed to save and then rewrites saveResult in place, so
        /// DoPush's later checks see the draft outcome. Failed save entries are dropped, and
        /// ValidationErrors and IsSuccess are taken from the draft. Draft entries are appended, and
        /// the success entities are combined.
        /// </summary>
        private void DraftData(IOperationResult saveResult, Kingdee.BOS.Core.Metadata.BusinessInfo targetBusinessInfo, List<DynamicObject> lstTargetDataEntitys, OperateOption option)
        {
            List<DynamicObject> draftObjs = new List<DynamicObject>();
            if (saveResult.SuccessDataEnity == null)
            {
                draftObjs = lstTargetDataEntitys;
            }
            else
            {
                // Saved and unsaved objects are matched on the string form of their "Id". This
                // query is deferred and is re-enumerated for each candidate in the Where below.
                var succPKs = saveResult.SuccessDataEnity.Select(x => x["Id"].ToString());
                draftObjs = lstTargetDataEntitys.Where(x => !succPKs.Contains(x["Id"].ToString())).ToList();
            }

            DraftService draftService = new DraftService();
            IOperationResult draftResult = draftService.Draft(this.Context, targetBusinessInfo, draftObjs.ToArray(), option, "");

            // The failures are copied to a list first, because removing from OperateResult while
            // enumerating it would break the enumeration.
            List<OperateResult> failedResults = saveResult.OperateResult.Where(x => !x.SuccessStatus).ToList();
            //移除所有保存失败的操作结果
            foreach (var item in failedResults)
            {
                saveResult.OperateResult.Remove(item);
            }

            //将暂存的结果合并到操作结果中,复用客户端的暂存和操作结果的提示逻辑
            saveResult.ValidationErrors = draftResult.ValidationErrors;
            saveResult.IsSuccess = draftResult.IsSuccess;
            if (draftResult.OperateResult != null)
            {
                foreach (var item in draftResult.OperateResult)
                {
                    // Skips entries already present so no result is listed twice.
                    if (!saveResult.OperateResult.Contains(item))
                    {
                        saveResult.OperateResult.Add(item);
                    }
                }
            }
            // With no saved bills at all, the draft's success set is used as is.
            if (saveResult.SuccessDataEnity == null)
            {
                saveResult.SuccessDataEnity = draftResult.SuccessDataEnity;
            }
            else if (draftResult.SuccessDataEnity != null)
            {
                //保存失败，并暂存成功的单据主键合并到保存操作结果的成功数据包中。
                //rest侧的真正的业务场景里，来源单据如果需要关联目标单据，依赖的是目标单据的主键值。
                //需要提前知道目标单据的主键值，所以解决方法是先提前保存，保存或暂存后尝试获取后将主键值回写到来源单据中。
                //另外批量场景有使用该返回值的场景，如果保存失败且没有回写主键值，会导致业务方不知道目标单据的主键值，造成问题。
                saveResult.SuccessDataEnity = saveResult.SuccessDataEnity.Union(draftResult.SuccessDataEnity);
            }
        }

        /// <summary>
        /// 解析是否有关系表
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="operateResult"></param>
        /// <param name="lstTargetDataEntitys"></param>
        /// <returns></returns>
        private string AnalyzeSourceInfo(ConvertRuleElement rule, OperateResult operateResult, List<DynamicObject> lstTargetDataEntitys)
        {
            // Builds a prefix naming the source bill for one failed target, or returns "" at any
            // missing link. The path runs as follows: the first link entity of the target form,
            // then the target entry with that key, then the target object whose Id matches
            // PKValue. Next come the parent rows (the object itself when the parent is the head),
            // then each link row's SBillId, then the source record with that Id, and finally its
            // bill number.
            string des = "";

            Entity targetEntity = null;
            if (operateResult.PKValue.IsNullOrEmptyOrWhiteSpace())
            {
                return des;
            }

            var linkEntitys = _targetInfo.GetForm().LinkSet.LinkEntitys;
            // 未配置关系表不处理
            if (linkEntitys == null || linkEntitys.Count == 0)
            {
                return des;
            }
            // Only the first configured link entity is considered.
            var linkEntity = linkEntitys.FirstOrDefault();
            string parentKey = linkEntity.ParentEntityKey;
            string currKey = linkEntity.Key;

            // There is no break, so if several entries share the key, the last match is used.
            foreach (Entity entity in _targetInfo.Entrys)
            {
                if (entity.Key.Equals(currKey))
                {
                    targetEntity = entity;
                }
            }

            if (targetEntity == null)
            {
                return des;
            }

            DynamicObject dyObject = lstTargetDataEntitys.Where(p => p["Id"].ToString().Equals(operateResult.PKValue.ToString()))
                .FirstOrDefault();
            if (dyObject == null)
            {
                return des;
            }

            var parentEntity = _targetInfo.GetEntity(parentKey);

            DynamicObjectCollection enrtys;
            // For a head parent the target object is wrapped in a one-item collection, so the loop
            // below treats both cases alike.
            if (parentEntity is HeadEntity)
            {
                enrtys = new DynamicObjectCollection(dyObject.DynamicObjectType, null);
                enrtys.Add(dyObject);
            }
            else
            {
                enrtys = parentEntity.DynamicProperty.GetValue(dyObject) as DynamicObjectCollection;
            }

            // The bill number field of the current source form, read later from the matched source
            // record.
            var billnoField = BusinessInfo.GetBillNoField();
            if (billnoField == null)
            {
                return des;
            }

            foreach (var dyParentEntity in enrtys)
            {
                bool hasFound = false;
                var relationEntrys = targetEntity.DynamicProperty.GetValue(dyParentEntity) as DynamicObjectCollection;
                foreach (var relationDY in relationEntrys)
                {
                    // SBillId holds the Id of the source record that produced this link row.
                    string sourceBillId = relationDY["SBillId"].ToString();
                    ExtendedDataEntity targetData = _appBusinessServiceArgs.DataEntities
                        .Where(p => p.DataEntity["Id"].ToString().Equals(sourceBillId)).FirstOrDefault();
                    var billnoValue = billnoField.DynamicProperty.GetValue(targetData.DataEntity);
                    if (billnoValue != null)
                    {
                        // The first link row whose source bill number is not null decides the
                        // text. Both loops then stop.
                        des = string.Format(ResManager.LoadKDString("单据编号为【{0}】的【{1}】自动下推生成的【{2}】,", "002002000003395", SubSystemType.BOS), billnoValue.ToString(), this.BusinessInfo.GetForm().Name.ToString(), _targetInfo.GetForm().Name.ToString());
                        hasFound = true;
                        break;
                    }
                }
                if (hasFound)
                {
                    break;
                }
            }
            return des;
        }

        /// <summary>
        /// Returns null with errorMessage set when no usable bill type is found or the org check
        /// fails. The order matters: _targetInfo must be loaded before the bill type and org
        /// helpers read it.
        /// </summary>
        private PushArgs BuildPushArgs(ConvertRuleElement rule, DynamicObject dataEntity, ref string errorMessage)
        {
            ListSelectedRow[] selectedRows = this.BuildSelectedRows(dataEntity);
            _targetInfo = LoadBusinessInfo(_serviceConfig.TargetFormId);

            BillTypeField targetBillTypeField = (_targetInfo.GetFieldList().FirstOrDefault(t => t is BillTypeField)) as BillTypeField;
            //获取所选的单据类型
            string targetBillTypeId = GetTargetBillTypeId(rule, dataEntity, targetBillTypeField);
            //验证单据类型是否合法
            if (!CheckBillType(targetBillTypeField, targetBillTypeId))
            {
                errorMessage = ResManager.LoadKDString("受源单所选单据类型限制，不允许下推目标单！", "002013030003742", SubSystemType.BOS);
                return null;
            }

            //获取目标组织
            long targetOrgId = 0;
            // The org helper can set its own message, but it is replaced here by a fixed one.
            if (!this.TryGetTargetOrgId(rule, dataEntity, selectedRows, ref targetOrgId, ref errorMessage))
            {
                errorMessage = ResManager.LoadKDString("下游单据主业务组织无法确定，不允许下推目标单！", "002012030021072", SubSystemType.BOS);
                return null;
            }

            //自定义参数
            Dictionary<string, Object> customParams = new Dictionary<string, Object>();

            // CustomParams is passed as an empty dictionary.
            PushArgs pushArgs = new PushArgs(rule, selectedRows)
            {
                TargetOrgId = targetOrgId,
                TargetBillTypeId = targetBillTypeId,
                CustomParams = customParams,
            };
            return pushArgs;
        }

        /// <summary>
        /// Checks the config, source form, target form and current form in that order, then chooses
        /// a rule. With an empty key it takes the IsDefault rule, or else the first rule. With a
        /// key it matches Key ignoring case, then Id, then falls back to the first rule. The rule
        /// is null only when no rules exist for the pair.
        /// </summary>
        private bool CheckAutoPushParameter(ref string errorMessage, out ConvertRuleElement rule)
        {
            rule = null;
            if (_serviceConfig == null)
            {
                errorMessage = ResManager.LoadKDString("自动下推服务参数未配置，无法下推！", "002002030024474", SubSystemType.BOS);
                return false;
            }
            string srcFormId = _serviceConfig.RealSourceFormId;
            string targetFormId = _serviceConfig.TargetFormId;
            string ruleKey = _serviceConfig.ConvertRuleKey;
            if (string.IsNullOrWhiteSpace(srcFormId))
            {
                errorMessage = ResManager.LoadKDString("自动下推服务配置不完整，上游单据未配置！", "002002030024475", SubSystemType.BOS);
                return false;
            }
            if (string.IsNullOrWhiteSpace(targetFormId))
            {
                errorMessage = ResManager.LoadKDString("自动下推服务配置不完整，下游单据未配置！", "002002030024476", SubSystemType.BOS);
                return false;
            }
            // The configured source form must be the form this service runs on, compared ignoring
            // case.
            if (!this.BusinessInfo.GetForm().Id.EqualsIgnoreCase(_serviceConfig.RealSourceFormId))
            {
                errorMessage = ResManager.LoadKDString("自动下推服务配置的源单与本单不一致，不允许自动下推！", "002002030024477", SubSystemType.BOS);
                return false;
            }
            //获取转换规则。
            var convertService = new ConvertService();
            List<ConvertRuleElement> rules = convertService.GetConvertRules(Context, srcFormId, targetFormId);
            if (string.IsNullOrWhiteSpace(ruleKey))
            {
                //获取默认规则。
                rule = rules.FirstOrDefault(t => t.IsDefault);
                if (rule == null && rules.Count > 0)
                {
                    rule = rules[0];
                }
            }
            else
            {
                //获取规则配置满足过滤条件的转换规则。
                rule = rules.FirstOrDefault(t => t.Key.Equals(ruleKey, StringComparison.OrdinalIgnoreCase));
                if (rule == null && rules.Count > 0)
                {
                    //允许配置Id。
                    rule = rules.FirstOrDefault(t => t.Id.Equals(ruleKey, StringComparison.OrdinalIgnoreCase));
                }
                if (rule == null && rules.Count > 0)
                {
                    //如果没有找到，获取最小主键对应的默认规则。
                    rule = rules[0];
                }
            }
            if (rule == null)
            {
                errorMessage = ResManager.LoadKDString("自动下推服务，未找到可用的转换规则，无法下推！", "002002030024478", SubSystemType.BOS);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fails only when the target form defines bill types but none was chosen. A form with no
        /// bill type field or no bill types always passes.
        /// </summary>
        private bool CheckBillType(BillTypeField billTypeField, string billTypeId)
        {
            if (billTypeField == null) { return true; }
            if (billTypeField.BillTypeInfo.Count == 0) { return true; }
            if (string.IsNullOrWhiteSpace(billTypeId)) { return false; }
            return true;
        }

        /// <summary>
        /// Returns "" when there is no rule or no target bill type field. Otherwise the choice
        /// depends on whether the rule carries a BillTypeMapPolicyElement.
        /// </summary>
        private string GetTargetBillTypeId(ConvertRuleElement rule, DynamicObject dataEntity, BillTypeField targetBillTypeField)
        {
            string billTypeId = "";
            if (rule == null) { return billTypeId; }
            if (targetBillTypeField == null) { return billTypeId; }
            //是否有关联关系策略
            BillTypeMapPolicyElement billTypeMapPolicy = rule.Policies.FirstOrDefault(item => item is BillTypeMapPolicyElement) as BillTypeMapPolicyElement;
            //获取源单的单据类型
            string srcBillTypeId = GetSrcBillTypeId(dataEntity);
            if (billTypeMapPolicy == null)
            {
                //没有关联关系
                billTypeId = GetBillTypeEnumListWithOutPolicy(targetBillTypeField);
            }
            else
            {
                billTypeId = GetBillTypeEnumListWithPolicy(rule, targetBillTypeField, billTypeMapPolicy, srcBillTypeId);
            }
            return billTypeId;
        }

        /// <summary>
        /// A canceled binding returns "", which CheckBillType rejects when bill types exist. A
        /// defined policy, or no maps, falls back to the unrestricted choice minus
        /// cannotSelectedFormIds. Otherwise only mapped, selectable types qualify, and the first
        /// such IsDefault type wins, else the first one by Number. For example, eligible A "001"
        /// and B "002" (default) gives B, and with no default gives A.
        /// </summary>
        private string GetBillTypeEnumListWithPolicy(ConvertRuleElement rule, BillTypeField billTypeField, BillTypeMapPolicyElement billTypeMapPolicy, string srcBillTypeId)
        {
            string billTypeId = string.Empty;
            List<BillTypeMapElement> lstBillTypeMaps = new List<BillTypeMapElement>();
            bool definedPolicy = false;
            bool bindCanceled = false;
            List<string> cannotSelectedFormIds = null;
            lstBillTypeMaps = billTypeMapPolicy.GetCanPushBillTypeMap(srcBillTypeId, ref definedPolicy, ref bindCanceled, ref cannotSelectedFormIds);
            if (bindCanceled)
            {
                //绑定关系被解绑了
                return billTypeId;
            }
            if (definedPolicy || lstBillTypeMaps.Count == 0)
            {
                //没有定义策略的
                billTypeId = GetBillTypeEnumListWithOutPolicy(billTypeField, cannotSelectedFormIds);
                return billTypeId;
            }
            //有策略的
            //1、把策略里的单据类型过滤出来
            var typeMaps = lstBillTypeMaps.Select(p => p.TargetBillTypeId).ToList();
            //2、在提供的单据类型中过滤出策略配置的单据类型
            var billTypes = billTypeField.BillTypeInfo.Where(p => billTypeField.BillTypeIsNormal(p)).OrderBy(p => p["Number"]).ToArray();
            //3、找出策略配置的默认单据类型
            foreach (var billType in billTypes)
            {
                if (billType == null)
                {
                    continue;
                }
                var billTypeIdTmp = billType["Id"] as string;
                if (!typeMaps.Contains(billTypeIdTmp) || cannotSelectedFormIds.Contains(billTypeIdTmp))
                {
                    //策略里没有的单据类型，不允许选择
                    continue;
                }
                //默认取策略配置的第一个单据类型的 
                if (string.IsNullOrWhiteSpace(billTypeId))
                {
                    billTypeId = billType["Id"] as string;
                }
                bool isDefault = Convert.ToBoolean(billType["IsDefault"]);
                //默认取策略设置的默认单据类型。
                if (isDefault)
                {
                    billTypeId = billType["Id"] as string;
                    break;
                }
            }
            return billTypeId;
        }

        /// <summary>
        /// 获取没有策略的单据类型列表
        /// </summary>
        /// <param name="billTypeField"></param>
        /// <returns></returns>
        private string GetBillTypeEnumListWithOutPolicy(BillTypeField billTypeField, List<string> cannotSelectedTypes = null)
        {
            // A null exclusion list becomes empty so Contains can be called. The pick rule matches
            // the policy case: the first IsDefault type, else the lowest Number.
            if (cannotSelectedTypes == null)
            {
                cannotSelectedTypes = new List<string>();
            }
            string billTypeId = string.Empty;
            var billTypes = billTypeField.BillTypeInfo.Where(p => billTypeField.BillTypeIsNormal(p)).OrderBy(p => p["Number"]).ToArray();
            foreach (var billType in billTypes)
            {
                if (billType == null)
                {
                    continue;
                }
                string billTypeIdTmp = billType["Id"] as string;
                if (cannotSelectedTypes.Contains(billTypeIdTmp))
                {
                    //不能选择的。
                    continue;
                }
                //默认取第一个。
                if (string.IsNullOrWhiteSpace(billTypeId))
                {
                    billTypeId = billType["Id"] as string;
                }
                bool isDefault = Convert.ToBoolean(billType["IsDefault"]);
                if (isDefault)
                {
                    billTypeId = billType["Id"] as string;
                    break;
                }
            }
            return billTypeId;
        }

        /// <summary>
        /// 获取 源单里的单据类别
        /// 为了获取关联管理，需要有源单的单据类型编码
        /// </summary>
        /// <param name="dataEntity"></param>
        /// <returns></returns>
        private string GetSrcBillTypeId(DynamicObject dataEntity)
        {
            // Reads from BusinessInfo, while PreparePropertys used FullBusinessInfo. It returns ""
            // when there is no bill type field, no record, or an empty entry collection.
            BillTypeField billTypeField = (base.BusinessInfo.GetFieldList().FirstOrDefault(t => t is BillTypeField)) as BillTypeField;
            if (billTypeField == null || dataEntity == null) { return ""; }
            DynamicObject viewdataObject = dataEntity;
            if (billTypeField.Entity.ElementType != HeadEntityElementType)
            {
                if (!dataEntity.DynamicObjectType.Properties.ContainsKey(billTypeField.Entity.EntryName)) { viewdataObject = null; }
                else
                {
                    DynamicObjectCollection tmpView = dataEntity[billTypeField.Entity.EntryName] as DynamicObjectCollection;
                    if (tmpView == null || tmpView.Count == 0) { viewdataObject = null; }
                    else
                    {
                        viewdataObject = tmpView[0];
                    }
                }
            }
            if (viewdataObject == null) { return ""; }
            // The referenced bill type Id is read. Convert.ToString turns a null value into "".
            string srcBillTypeId = Convert.ToString(billTypeField.RefIDDynamicProperty.GetValue(viewdataObject));
            return srcBillTypeId;
        }

        /// <summary>
        /// 计算归口组织
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="dataEntity"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool TryGetTargetOrgId(ConvertRuleElement rule, DynamicObject dataEntity, ListSelectedRow[] selectedRows, ref long targetOrgId, ref string errorMessage)
        {
            // The result is true on every path. The outcome is carried in targetOrgId. Without
            // multi-org mode, or without a main org field on the target, the current org is used.
            // Otherwise GetDefaultOrgId decides, and the result stays 0 when no org has the
            // required function.
            targetOrgId = 0;
            bool needOrg = false;
            long srcOrgId = this.GetSrcMainOrgId(dataEntity);
            if (!this.Context.IsMultiOrg)
            {
                //没开启多组织模式
                needOrg = false;
                targetOrgId = this.Context.CurrentOrganizationInfo.ID;
            }
            else if (this._targetInfo.MainOrgField == null)
            {
                //没有主业务组织字段
                needOrg = false;
                targetOrgId = this.Context.CurrentOrganizationInfo.ID;
            }
            else
            {
                needOrg = true;
                // Orgs that have the target main org field's functions, or just the current org
                // when no function is set.
                List<long> validOrgIds = this.OrgfunctionFilter(_targetInfo);
                if (validOrgIds != null && validOrgIds.Count > 0)
                {
                    targetOrgId = GetDefaultOrgId(rule, selectedRows, validOrgIds, srcOrgId, ref needOrg);
                }
            }
            return true;
        }

        /// <summary>
        /// 获取用户所有有权限的组织ID集合
        /// </summary>
        /// <param name="businessInfo"></param>
        /// <returns></returns>
        private List<long> GetPermissionOrgIds(Kingdee.BOS.Core.Metadata.BusinessInfo businessInfo)
        {
            // With permission control on the target form, the result is the orgs permitted for the
            // given permission item. Otherwise it is all orgs of the current user.
            IPermissionService service = ServiceHelper.GetService<IPermissionService>();
            if (businessInfo.GetForm().SupportPermissionControl == 1)
            {
                BusinessObject bo = new BusinessObject();
                bo.Id = businessInfo.GetForm().Id;
                return service.GetPermissionOrg(this.Context, bo, "fce8b1aca2144beeb3c6655eaf78bc34");
            }
            List<Kingdee.BOS.Core.Permission.Organization> userOrgs = service.GetUserOrg(this.Context);
            return userOrgs.Select(t => t.Id).ToList<long>();
        }

        /// <summary>
        /// 获取配置的主业务组织功能的业务组织
        /// </summary>
        /// <param name="businessInfo"></param>
        /// <returns></returns>
        private List<long> OrgfunctionFilter(Kingdee.BOS.Core.Metadata.BusinessInfo businessInfo)
        {
            // Returns the current org alone when there is no main org field or OrgFuncs is blank.
            // Otherwise it asks the organization service for every org with that function.
            OrgField orgField = businessInfo.MainOrgField;
            if (orgField == null)
            {
                return new List<long> { this.Context.CurrentOrganizationInfo.ID };
            }
            if (String.IsNullOrWhiteSpace(orgField.OrgFuncs))
            {
                return new List<long> { this.Context.CurrentOrganizationInfo.ID };
            }
            string functionId = orgField.OrgFuncs;
            IOrganizationService service = ServiceHelper.GetService<IOrganizationService>();
            long[] orgArr = service.GetOrgIdsByFuncId(this.Context, functionId);
            return orgArr.ToList<long>();
        }

        /// <summary>
        /// 取默认组织
        /// </summary>
        /// <returns></returns>
        private long GetDefaultOrgId(ConvertRuleElement rule, ListSelectedRow[] selectedRows, List<long> validOrgIds, long srcOrgId, ref bool needOrg)
        {
            // needOrg is set to whether the rule's org mapping is empty for these rows. Only then
            // is an org chosen: the source org when it is valid, else the first valid org. For
            // example, valid [100, 200] and source 200 gives 200, while source 300 gives 100. A
            // non-empty mapping returns 0.
            long targetOrgId = 0;
            if (!this.Context.IsMultiOrg)
            {
                targetOrgId = this.Context.CurrentOrganizationInfo.ID;
            }
            else
            {
                // IsOrgMapValueEmpty takes a ListSelectedRowCollection, so the array is copied
                // into one.
                ListSelectedRowCollection srows = new ListSelectedRowCollection();
                foreach (ListSelectedRow row in selectedRows)
                {
                    srows.Add(row);
                }
                ConvertService service = new ConvertService();
                bool orgEmpty = service.IsOrgMapValueEmpty(this.Context, rule, srows);
                needOrg = orgEmpty;
                if (orgEmpty && srcOrgId != 0 && validOrgIds.Contains(srcOrgId))
                {
                    targetOrgId = srcOrgId;
                }
                else if (orgEmpty && validOrgIds.Count > 0)
                {
                    //默认为第一个
                    targetOrgId = validOrgIds[0];
                }
            }

            return targetOrgId;
        }

        /// <summary>
        /// 获取当前业务组织
        /// </summary>
        /// <returns></returns>
        private long GetSrcMainOrgId(DynamicObject dataEntity)
        {
            // Uses FullBusinessInfo and the same head-or-first-entry-row lookup as
            // GetSrcBillTypeId. It returns 0 when there is no org field, record, or row.
            // Convert.ToInt64 also maps a null value to 0.
            OrgField srcOrgField = this.FullBusinessInfo.MainOrgField;
            if (srcOrgField == null || dataEntity == null) { return 0; }
            DynamicObject viewdataObject = dataEntity;
            if (srcOrgField.Entity.ElementType != HeadEntityElementType)
            {
                if (!dataEntity.DynamicObjectType.Properties.ContainsKey(srcOrgField.Entity.EntryName)) { viewdataObject = null; }
                else
                {
                    DynamicObjectCollection tmpView = dataEntity[srcOrgField.Entity.EntryName] as DynamicObjectCollection;
                    if (tmpView == null || tmpView.Count == 0) { viewdataObject = null; }
                    else
                    {
                        viewdataObject = tmpView[0];
                    }
                }
            }
            if (viewdataObject == null) { return 0; }
            long srcOrgId = Convert.ToInt64(srcOrgField.RefIDDynamicProperty.GetValue(viewdataObject));
            return srcOrgId;
        }

        /// <summary>
        /// 根据当前单据数据生成ListSelectedRow
        /// </summary>
        /// <param name="dataEntity"></param>
        /// <returns></returns>
        private ListSelectedRow[] BuildSelectedRows(DynamicObject dataEntity)
        {
            List<ListSelectedRow> selectedRows = new List<ListSelectedRow>();
            // The first property of the record is read as its Id. The row carries an empty entry
            // Id and row index 0, and is tied to the configured real source form.
            string pkid = Convert.ToString(dataEntity[0]);
            ListSelectedRow listSelectedRow = new ListSelectedRow(pkid, string.Empty, 0, _serviceConfig.RealSourceFormId);
            selectedRows.Add(listSelectedRow);
            return selectedRows.ToArray();
        }

        private Kingdee.BOS.Core.Metadata.BusinessInfo LoadBusinessInfo(string formId)
        {
            MetaDataService metaService = new MetaDataService();
            // Loads the form's metadata, with the result cast to FormMetadata, and returns its
            // BusinessInfo. It is called for the target form once per record and once more before
            // the save.
            FormMetadata targetMeta = metaService.Load(this.Context, formId, true) as FormMetadata;
            return targetMeta.BusinessInfo;
        }
    }
}
