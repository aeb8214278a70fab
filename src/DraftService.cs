/*
 * Temporarily saves documents: resolves the temp-save FormOperation from the form metadata,
 * adjusts bill status fields on the DynamicObjects, saves flex fixed columns, then runs the Draft
 * operation object on the data. The status rules come from a StatusConvertItem stored as the
 * operation's parameter, which both Draft and SetBillStatus read. Metadata is required; without it
 * the method throws.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Linq;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 实现BOS标准的暂存服务
    /// </summary>
    public class DraftService : OperationService, IDraftService
    {
        /// <summary>
        /// 对单据进行暂存操作。
        /// </summary>
        /// <param name="ctx">请求的上下文，用于描述请求的用户、组织、语言等；</param>
        /// <param name="info">元描述信息</param>
        /// <param name="dataObject">待暂存的单据动态对象列表</param>
        /// <param name="option">暂存业务选项</param>
        /// <param name="operationNumber">指定操作码</param>
        /// <returns>操作结果。</returns>
        public virtual IOperationResult Draft(Context ctx, BusinessInfo info, DynamicObject[] dataObject, OperateOption option, string operationNumber = "")
        {
            FormOperation operation = null;
            if (info != null)
            {
                // Defaulting option matters because it is read later for the flex-save flag and
                // the AllocateSave variable.
                if (option == null)
                {
                    option = OperateOption.Create();
                }
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(operationNumber))
                {
                    operationNumber = FormOperationEnum.Tempsave.ToString();
                }
                operation = info.GetForm().GetOperation(operationNumber);
                // Only the header entity at index 0 is checked; a header with no table name stops
                // the draft with an exception naming the form.
                Entity entity = info.GetEntity(0);
                //判断单据是否定义了在哪张表中
                if (string.IsNullOrEmpty(entity.TableName))
                {
                    throw new ApplicationException(string.Format(ResManager.LoadKDString("表单{0}未定义单据头对应的表，不能暂存。请尝试在BOS设计器中定义表名称。", "002002030007972", SubSystemType.SCP), info.GetForm().Name));
                }

                // Fallback order: the requested number, then any operation with id 40, then a new
                // TempSave operation with id 40 added to the form; only in the last case is
                // operationNumber replaced with its name before Initialize.
                if (operation == null)
                {
                    //没有找到暂存的操作，取出系统的缺省操作定义。
                    operation = info.GetForm().FormOperations.Where(p => p.OperationId == 40L).FirstOrDefault();
                    if (operation == null)
                    {
                        //自动加载的操作
                        operation = new FormOperation() { Operation = "TempSave", OperationId = 40L };
                        info.GetForm().FormOperations.Add(operation);
                        operationNumber = operation.Operation;
                    }
                    
                }
                // When the StatusConvertItem key names a BillStatusField, new entities get the
                // convert value. Example with convert value Z: a new entity holding A becomes Z, a
                // new entity holding null stays null, and an entity loaded from the database keeps
                // its value.
                StatusConvertItem convertItem = operation.Parmeter as StatusConvertItem;
                if (convertItem != null)
                {
                    BillStatusField statusField = info.GetField(convertItem.ConvertStatusKey) as BillStatusField;
                    if (statusField != null)
                    {
                        object statusValue;
                        foreach (DynamicObject dy in dataObject)
                        {
                            statusValue = statusField.DynamicProperty.GetValue(dy);
                            //新增且状态有值但不等于暂存值时，更改为暂存值
                            if (!dy.DataEntityState.FromDatabase && statusValue != null && statusValue.ToString() != convertItem.ConvertStatusValue)
                            {
                                //set 状态为暂存值。
                                statusField.DynamicProperty.SetValue(dy, convertItem.ConvertStatusValue);
                            }
                        }
                    }
                }
                // Flex fixed columns are saved before the Draft operation runs unless the option
                // forbids it; FlexSaveService gets the resolved operation's name.
                if (!OperateOptionUtils.GetForbidSaveFlexData(option))
                {
                    FlexSaveService fService = new FlexSaveService(ctx, operation.Operation);

                    //先保存5个固定列 和辅助属性
                    fService.SaveFlexFixedColumn(info, dataObject);
                }

                //分配保存时，强制设置为暂存状态
                bool bAllocate = false;
                // When TryGetVariableValue returns true for AllocateSave, SetBillStatus in enforce
                // mode writes Z over every entity's status, provided the operation's
                // StatusConvertItem and field resolve.
                if (option.TryGetVariableValue<bool>("AllocateSave",out bAllocate))
                {
                    SetBillStatus(ctx, info, dataObject, operation, "Z", true);
                }

                //得到具体的操作对象
                Draft operator1 = new Draft(ctx);
                operator1.Initialize(info, operationNumber, option);
                return operator1.Excute(dataObject);
            }
            throw new ApplicationException(ResManager.LoadKDString("未定义业务元数据，不能进行暂存。", "002002030002077", SubSystemType.SCP));
        }

        /// <summary>
        /// Writes a status into the bill status field named by the operation's StatusConvertItem,
        /// returning without change if the operation, item, its key or value, or the field is
        /// missing. The written value is statusValue, or the item's convert value when statusValue
        /// is blank. With bEnforce every entity is written; otherwise null statuses are skipped and
        /// the upper-cased current status decides per operation id.
        /// </summary>
        private void SetBillStatus(Context ctx, BusinessInfo info, DynamicObject[] dataEntities, FormOperation operation, string statusValue, bool bEnforce=false)
        {
            if (operation == null)
            {
                return;
            }
            StatusConvertItem statusItem = operation.Parmeter as StatusConvertItem;
            if (statusItem == null)
            {
                return;
            }
            if (statusItem.ConvertStatusKey == null || statusItem.ConvertStatusValue == null)
            {
                return;
            }
            // A direct cast: a key naming a field that is not a BillStatusField throws
            // InvalidCastException instead of returning.
            BillStatusField fld = (BillStatusField)info.GetField(statusItem.ConvertStatusKey);
            if (fld == null)
            {
                return;
            }
            string valToSet = string.IsNullOrWhiteSpace(statusValue) ? statusItem.ConvertStatusValue : statusValue;
            //修改状态
            string statusPropName = info.GetField(statusItem.ConvertStatusKey).PropertyName;

            string v;
            foreach (DynamicObject dy in dataEntities)
            {
                if (bEnforce)//强制设置
                {
                    fld.DynamicProperty.SetValue(dy, valToSet);
                    continue;
                }

                if (dy[statusPropName] == null)
                {
                    continue;
                }
                // Upper-casing makes the comparisons below case-insensitive, so a stored z counts
                // as Z.
                v = dy[statusPropName].ToString().ToUpperInvariant();
                // Each branch acts only for its own id: 40 accepts empty or Z, 8 accepts empty, Z
                // or A, 9 accepts Z, A or D. Example for id 8: status b becomes B, matches none,
                // and the entity is unchanged; any other id changes nothing.
                if (operation.OperationId == 40L)
                {
                    if (ObjectUtils.IsNullOrEmpty(v) || v == "Z")//状态为空时或者已暂存
                    {
                        fld.DynamicProperty.SetValue(dy, valToSet);
                        continue;
                    }
                }
                if (operation.OperationId == 8L)
                {
                    if (ObjectUtils.IsNullOrEmpty(v) || v == "Z" || v=="A")
                    {
                        fld.DynamicProperty.SetValue(dy, valToSet);
                        continue;
                    }
                }
                if (operation.OperationId == 9L)
                {
                    if (v == "Z" || v=="A" || v=="D")
                    {
                        fld.DynamicProperty.SetValue(dy, valToSet);
                    }
                }
            }
        }
    }
}
