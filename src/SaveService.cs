/*
 * Persists business documents in two ways. A low-level save assigns primary keys, fills the
 * MasterID property from the key and writes through BusinessDataWriter in a transaction. A
 * metadata-driven save resolves a save FormOperation, saves flex fixed columns and runs the Save
 * operation object. SaveAndAudit chains the metadata save, a submit through SubmitService and an
 * audit through SetStatusService inside one transaction scope, passing on only the IDs that
 * succeeded at each step. MergeResult folds each later step's result back into the save result,
 * and its return value decides whether the chain stops before the scope is completed.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.IO;
using System.Linq;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 提供单据保存功能的服务类，实现Kingdee.BOS.Contracts.ISaveService接口
    /// </summary>
    /// <remarks></remarks>
    public class SaveService : OperationService, ISaveService
    {
        /// <summary>
        /// 保存一组业务数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <remarks>
        /// 1、不指定要保存的表单，只按单据类型保存；
        /// 2、只能处理动态对象；
        /// 3、直接保存，无单据状态模型控制；
        /// 4、无合法性校验；
        /// 这个方法适合系统内部的对象持久化，与前端单据无关；
        /// </remarks>
        /// <param name="dataEntities">待保存的单据的数据模型包，是动态对象或Json包；</param>
        /// <returns>返回待保存的单据数据模型（包含单据标识和内码）列表，如果保存失败或没有返回数据，调用时需要对返回结果进行判断；</returns>
        public virtual DynamicObject[] Save(Kingdee.BOS.Context ctx, DynamicObject[] dataEntities)
        {
            // Delegates with a null option; the overload below does the work.
            return Save(ctx, dataEntities, null);
        }

        /// <summary>
        /// 保存一组业务数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <remarks>
        /// 1、不指定要保存的表单，只按单据类型保存；
        /// 2、只能处理动态对象；
        /// 3、直接保存，无单据状态模型控制；
        /// 4、无合法性校验；
        /// 5、无相关服务处理；
        /// 这个方法适合系统内部的对象持久化，与前端单据无关；
        /// </remarks>
        /// <param name="dataEntities">待保存的单据的数据模型包，是动态对象；</param>
        /// <param name="option">保存选项</param>
        /// <returns>返回待保存的单据数据模型（包含单据标识和内码）列表，如果保存失败或没有返回数据，调用时需要对返回结果进行判断；</returns>
        public virtual DynamicObject[] Save(Kingdee.BOS.Context ctx, DynamicObject[] dataEntities, OperateOption option)
        {
            //自动设置主键
            DynamicObjectType dt = dataEntities[0].DynamicObjectType;
            // The first entity's type drives key assignment for the whole array, so the array must
            // be non-empty (index 0 throws otherwise), and that one type is used for every entity.
            SequenceReader reader = new SequenceReader(ctx);
            // Keys must be assigned first: SetMasterID copies the primary key value, so running it
            // earlier would copy unset keys.
            reader.AutoSetPrimaryKey(dataEntities, dt);

            //自动设置MasterID字段(主ID值)
            SetMasterID(dataEntities);

            // The writer's save runs inside a Required scope; if it throws, Complete is skipped
            // and the scope is disposed uncommitted.
            using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                //返回值
                DynamicObject[] result = null;

                //创建具体的业务类型的写入类
                BusinessDataWriter writer = new BusinessDataWriter(ctx);

                //调用具体的写操作
                result = writer.Save(dataEntities, option);

                //提交事务
                scope.Complete();
                // Returning from inside the using block still disposes the scope, after Complete
                // has been called.
                return result;
            }
        }

        #region 自动设置MasterID字段

        /// <summary>
        /// 自动更新主ID字段(可用于更新版本，版本管理框架时用到。)
        /// 第一次的版本时，指向自身；以后更新的版本指向不会改变；最新的版本作为查询入口；
        /// </summary>
        /// <param name="dataEntities"></param>
        public static void SetMasterID(DynamicObject[] dataEntities)
        {
            // For each entity, finds the first property named FormConst.MASTER_ID and fills it
            // with the primary key when it is null, blank or the string 0; entities without such a
            // property are untouched. Example: key 1001 with MasterID 0 becomes 1001, while
            // MasterID 900 stays 900.
            DynamicProperty keyProperty;
            foreach (DynamicObject dyna in dataEntities)
            {
                keyProperty = dyna.DynamicObjectType.PrimaryKey;
                foreach (DynamicProperty item in dyna.DynamicObjectType.Properties)
                {
                    //如果实体字段的名称等于MasterID则MasterId有值。如果没有值，则默认为当前ID。
                    if (item.Name == FormConst.MASTER_ID)
                    {
                        if (item.GetValue(dyna) == null
                            || string.IsNullOrWhiteSpace(item.GetValue(dyna).ToString())
                            || item.GetValue(dyna).ToString() == "0")
                        {
                            item.SetValue(dyna, keyProperty.GetValue(dyna));
                        }
                        // Stops scanning properties once the MasterID property is handled, whether
                        // or not it changed.
                        break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 保存单据
        /// </summary>
        /// <param name="ctx">请求的上下文，用于描述请求的用户、组织、语言等；</param>
        /// <param name="info">元描述信息</param>
        /// <param name="dataEntities">待保存的数据对象列表</param>
        /// <param name="option">保存选项</param>
        /// <param name="operationNumber">指定操作码</param>
        /// <returns>保存结果</returns>
        public virtual IOperationResult Save(Kingdee.BOS.Context ctx, BusinessInfo info, DynamicObject[] dataEntities, OperateOption option = null, string operationNumber = "")
        {
            //得到具体的操作对象
            FormOperation operation = null;
            // Checks run in this order: empty data, then the option and operation-number defaults,
            // then metadata, so a null info is reported only after the data check passes.
            if (dataEntities == null || dataEntities.Length == 0)
            {
                throw new KDBusinessException("", ResManager.LoadKDString("没有数据需要保存。", "002002030002140", SubSystemType.SCP));
            }
            if (option == null)
            {
                option = OperateOption.Create();
            }
            if (ObjectUtils.IsNullOrEmpty(operationNumber))
            {
                operationNumber = FormOperationEnum.Save.ToString();
            }
            if (info != null)
            {
                operation = info.GetForm().GetOperation(operationNumber);
                // An operation found by number is kept only if its id is the save or draft id; any
                // other operation under that number is dropped and the fallback below is used.
                if (operation != null
                    && operation.OperationId != FormOperation.Operation_Save
                    && operation.OperationId != FormOperation.Operation_Draft)
                {
                    operation = null;
                }
                Entity entity = info.GetEntity(0);
                //判断单据是否定义了在哪张表中
                if (string.IsNullOrEmpty(entity.TableName))
                {
                    throw new KDBusinessException("", string.Format(ResManager.LoadKDString("表单{0}未定义单据头对应的表，不能保存。请尝试在BOS设计器中定义表名称。", "002002030008005", SubSystemType.SCP), info.GetForm().Name));
                }
                // Fallback: the first form operation with id 8, else a new Save operation with the
                // save id added to the form's list, so later calls on the same BusinessInfo find
                // it.
                if (operation == null)
                {
                    //没有找到保存的操作，取出系统的缺省操作定义。
                    operation = info.GetForm().FormOperations.Where(p => p.OperationId == 8L).FirstOrDefault();
                    if (operation == null)
                    {
                        //自动加载的操作
                        operation = new FormOperation() { Operation = "Save", OperationId = Kingdee.BOS.Core.Metadata.FormElement.FormOperation.Operation_Save };
                        info.GetForm().FormOperations.Add(operation);
                    }
                }

                // Flex fixed columns are written before the Save operation runs unless the option
                // forbids it.
                if (!OperateOptionUtils.GetForbidSaveFlexData(option))
                {
                    FlexSaveService fService = new FlexSaveService(ctx, operation.Operation);

                    //先保存5个固定列 和辅助属性
                    fService.SaveFlexFixedColumn(info, dataEntities);
                }

                //得到具体的操作对象
                Save operator1 = new Save(ctx);
                // The resolved operation's name, not operationNumber, is passed to Initialize.
                operator1.Initialize(info, operation.Operation, option);
                return operator1.Excute(dataEntities);
            }
            throw new KDBusinessException("", ResManager.LoadKDString("未定义业务元数据，不能进行保存。", "002002030002143", SubSystemType.SCP));
        }

        /// <summary>
        /// 保存并审核单据
        /// </summary>
        /// <param name="ctx">请求的上下文，用于描述请求的用户、组织、语言等；</param>
        /// <param name="info">元描述信息</param>
        /// <param name="dataEntities">待保存的数据对象列表</param>
        /// <param name="option">保存选项</param>
        /// <param name="operationNumber">指定操作码</param>
        /// <returns>保存并审核的结果</returns>
        public virtual IOperationResult SaveAndAudit(Kingdee.BOS.Context ctx, BusinessInfo info, DynamicObject[] dataEntities, OperateOption option, string operationNumber = "")
        {
            // One Required scope spans save, submit and audit; every early return below leaves it
            // without Complete, so the steps done so far are not committed by this scope.
            using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                if (option == null)
                {
                    option = OperateOption.Create();
                }
                IOperationResult saveResult = this.Save(ctx, info, dataEntities, option.Copy(), operationNumber);
                //从新得到需要提交的单据(从保存结果中获得成功的数据)
                IEnumerable<object> listNeedSubmit = saveResult.OperateResult.Where(e => e.SuccessStatus).Select(x => x.PKValue);
                // Only the primary keys of save entries marked successful go on to submit; if none
                // succeeded, the save result is returned as is.
                if (listNeedSubmit.Count() == 0)
                {
                    //保存失败则直接退出
                    return saveResult;
                }
                SubmitService submitService = new SubmitService();
                IOperationResult submitResult = submitService.Submit(ctx, info, listNeedSubmit.ToArray(),
                    FormOperationEnum.Submit.ToString(), option.Copy());
                // MergeResult returns true when submit produced an interaction, a failure or a
                // validation error; the save result then already carries the failure and is
                // returned.
                bool suc = MergeResult(saveResult, submitResult);
                if (suc)
                {
                    //提交失败则直接退出
                    return saveResult;
                }

                //从新得到需要审核的单据(从保存结果中获得成功的数据)
                listNeedSubmit = saveResult.OperateResult.Where(e => e.SuccessStatus).Select(x => x.PKValue);
                // The successful keys are read again from the save result after the merge; each
                // key is paired with an empty string and passed to SetBillStatus with the status
                // list below and the Audit operation name.
                if (listNeedSubmit.Count() > 0)
                {
                    List<object> statusValues = new List<object>() {"1"};//状态为 已 提交
                    var list = listNeedSubmit.Select(x => new KeyValuePair<object, object>(x, "")).ToList();
                    SetStatusService statusService=new SetStatusService();
                    var statusReuslt = statusService.SetBillStatus(ctx, info, list, statusValues, FormOperationEnum.Audit.ToString(),
                        option.Copy());
                    suc = MergeResult(saveResult, statusReuslt);

                    if (suc)
                    {
                        //审核失败则直接退出
                        return saveResult;
                    }
                }
                // Reached only when save, submit and audit all merged without failure.
                scope.Complete();
                return saveResult;
            }
        }

        /// <summary>
        /// 合并提交审核后续操作的结果，如果修改了原保存结果，则返回true
        /// </summary>
        /// <param name="saveResult"></param>
        /// <param name="nextResult"></param>
        /// <returns></returns>
        private bool MergeResult(IOperationResult saveResult, IOperationResult nextResult)
        {
            // Folds a later step's result into saveResult and returns true if the chain must stop.
            // An interaction marks saveResult and all its entries failed, with the interaction's
            // simple message or a fallback text. Otherwise any failed entry or validation error
            // marks saveResult failed, moves each validation error across, removes the save entry
            // whose key matches it case-insensitively, then marks every remaining entry failed.
            bool needReturn = false;
            if (nextResult != null && nextResult.InteractionContext!=null)//如果是交互操作,则直接把交互的数据返回.
            {
                saveResult.IsSuccess = false;
                needReturn = true;
                foreach (OperateResult item in saveResult.OperateResult)
                {
                    item.SuccessStatus = false;
                    item.Message = nextResult.InteractionContext.SimpleMessage != null ? nextResult.InteractionContext.SimpleMessage : ResManager.LoadKDString("出现未知交互提示","002002030033640",SubSystemType.SCP);
                    item.MessageType = MessageType.Normal;
                }
                return needReturn;
            }

            //获得失败的列表
            IEnumerable<OperateResult> fail = nextResult.OperateResult.Where(e => e.SuccessStatus == false);
            // With neither failures nor validation errors, saveResult is left untouched and false
            // is returned.
            if (fail.Count() > 0 || nextResult.ValidationErrors.Count>0)
            {
                //更改为不成功
                saveResult.IsSuccess = false;
                needReturn = true;
                //剔除模型校验的错
                foreach (var vError in nextResult.ValidationErrors)
                {
                    //更改原列表提示
                    saveResult.ValidationErrors.Add(vError);
                    OperateResult ss= saveResult.OperateResult.FirstOrDefault(x =>
                        StringUtils.EqualsIgnoreCase(x.PKValue.ToString(), vError.BillPKID));
                    if (ss!=null)
                    {
                        //移出成功的列表
                        saveResult.OperateResult.Remove(ss);
                    }
                }
                // 合并结果列表
                foreach (OperateResult item in saveResult.OperateResult)
                {
                    // Message choice per remaining entry: its own failure's message, else the
                    // first failure's message, else empty. Example: save succeeded for A and B and
                    // submit failed only B with message M; both become failed, B gets M with its
                    // failure's message type, and A also gets M with type Normal.
                    OperateResult failedResult =
                        fail.FirstOrDefault(
                        x => StringUtils.EqualsIgnoreCase(x.PKValue.ToString(), item.PKValue.ToString()));

                    item.SuccessStatus = false;
                    if (failedResult != null)
                    {
                        item.Message = failedResult.Message;
                    }
                    else if (!fail.IsEmpty())
                    {
                        item.Message = fail.First() == null ? "" : fail.First().Message;
                    }
                    else
                    {
                        item.Message = "";
                    }
                    item.MessageType = failedResult != null
                                           ? failedResult.MessageType : MessageType.Normal;
                }

            }
            return needReturn;
        }
    }
}
