/*
 * Splits one bill into two objects according to its split-quantity fields and saves both through
 * the split operation. DisassemblyDataEntity clones the bill, moves each requested quantity into
 * the copy and leaves the remainder of the control quantity on the original. It also drops copy
 * rows with nothing to split and original rows that were split off completely. Disassembly picks
 * the form operation and checks that the split produced both objects; otherwise it returns a
 * failed result without executing anything. On success the copy comes first and the original
 * second in the array passed to the operation.
 */
namespace Kingdee.BOS.App.Core
{
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core.Bill;
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.Metadata.EntityElement;
    using Kingdee.BOS.Core.Metadata.FieldElement;
    using Kingdee.BOS.Core.Metadata.FormElement;
    using Kingdee.BOS.Core.Validation;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Orm.Metadata.DataEntity;
    using Kingdee.BOS.Resource;
    using Kingdee.BOS.Util;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class DisassemblyService : OperationService, IDisassemblyService, IOperationService
    {
        /// <summary>
        /// operationNumber selects the form operation by number; when it is blank, the first
        /// operation whose OperationId is 12 is used.
        /// </summary>
        public virtual IOperationResult Disassembly(Context ctx, BusinessInfo info, DynamicObject dataEntity, OperateOption option,string operationNumber = "")
        {
            

            FormOperation formOperations = null;
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(operationNumber))
                formOperations = info.GetForm().GetOperation(operationNumber);
            else
                formOperations =  info.GetForm().FormOperations.Where(p => p.OperationId == 12L).FirstOrDefault();

            var operation = new Disassembly(ctx);
            operation.Initialize(info, formOperations.Operation, option);
            List<DynamicObject> disaDataEntityList = DisassemblyDataEntity(info, dataEntity);
            // A list of two means at least one field split. A list holding only the copy means
            // nothing could be split, so error E21 is reported against the bill's Id, or against
            // "0" when the bill has no Id.
            if (disaDataEntityList.Count != 2)
            {
                return new OperationResult
                {
                    IsSuccess = false,
                    ValidationErrors = { 
                        new ValidationErrorInfo("", ObjectUtils.IsNullOrEmptyOrWhiteSpace(dataEntity["Id"]) ? "0" : dataEntity["Id"].ToString(), 0, 0, "E21", ResManager.LoadKDString("拆分失败，拆分数量字段都不可拆！", "002002000003406", SubSystemType.BOS, new object[0]), "", ErrorLevel.SysError)
                     }
                };
            }

            // The copy and the original are executed together, in that order.
            return operation.Excute(disaDataEntityList.ToArray());
        }
        /// <summary>
        /// Changes DataEntity in place: its split fields receive the remainders and its fully split
        /// entry rows are removed, while the clone receives the requested quantities.
        /// </summary>
        private List<DynamicObject> DisassemblyDataEntity(BusinessInfo info, DynamicObject DataEntity)
        {
            bool isCanDisaOperationHead = false;
            bool isCanDisaOperationEntry = false;
            List<DynamicObject> DataEntityList = new List<DynamicObject>();
            DynamicObject disaDataEntity = OrmUtils.Clone(DataEntity, false, true) as DynamicObject;
            DataEntityList.Add(disaDataEntity);
            //获取可以拆分的拆分字段
            List<Field> listFields = (from p in info.GetFieldList()
                                      where p.ElementType == (int)MetaDataType.DisassemblyQtyField
                                      select p).ToList();
            //获取可以拆分的字段对应的可拆分实体字段
            List<Field> listFieldsEntry = (from p in listFields
                                           where p.Entity is EntryEntity //增加判断是否单据体实体（引出的单据体不是EntryEntity类型）
                                           select p).ToList();


            // dicToDelete counts, for each copy row, how many entry split fields found a zero
            // request on it; the row is queued for removal once that count equals fieldEntryCount.
            Dictionary<DynamicObject, int> dicToDelete = new Dictionary<DynamicObject, int>();
            int fieldEntryCount = 0;
            if (listFieldsEntry != null)
            {
                fieldEntryCount = listFieldsEntry.Count;
            }
            List<DynamicObject> toDelForDisa = new List<DynamicObject>();
            Dictionary<DynamicObject, DynamicObjectCollection> toDelSrcEntry = new Dictionary<DynamicObject, DynamicObjectCollection>();
            // Each split-quantity field names its control field through
            // DisassemblyControlFieldAction, and that field is looked up on the form to read the
            // available quantity.
            foreach (var item in listFields)
            {

                DisassemblyQtyField disassemblyQtyField = item as DisassemblyQtyField;
                string DisassemblyControlFieldAction = disassemblyQtyField.DisassemblyControlFieldAction;

                Field disassemblyControlFieldAction = info.GetField(DisassemblyControlFieldAction);

                decimal diaQty = 0;
                decimal controlQty = 0;
                if (disassemblyQtyField.Entity is HeadEntity || disassemblyQtyField.Entity is SubHeadEntity)//拆分数量字段属于表头或子表头
                {

                    diaQty = Convert.ToDecimal(disassemblyQtyField.GetFieldValue(DataEntity));
                    controlQty = Convert.ToDecimal(disassemblyControlFieldAction.GetFieldValue(DataEntity));
                    // The head split needs a non-zero request <= control. For example, with requested 3 and
                    // control 10, the copy gets 3 and the original keeps 7.
                    if (diaQty != 0 && diaQty <= controlQty)
                    {
                        isCanDisaOperationHead = true;

                        disassemblyQtyField.DynamicProperty.SetValue(disaDataEntity, diaQty);

                        disassemblyQtyField.DynamicProperty.SetValue(DataEntity, controlQty - diaQty);
                        disaDataEntity["SrcEntityDisa"] = DataEntity["Id"].ToString();
                    }
                    else
                    {
                        // A zero head request, or one larger than the control quantity, leaves the
                        // original unchanged and zeroes the field on the copy.
                        disassemblyQtyField.DynamicProperty.SetValue(disaDataEntity, 0);
                    }
                }
                else
                {
                    // Original and copy rows are paired by the index i, which relies on the clone
                    // holding its rows in the same order as the original.
                    var items = DataEntity[disassemblyQtyField.Entity.EntryName] as DynamicObjectCollection;//拆分数量字段所在实体集合
                    var entryItems = disaDataEntity[disassemblyQtyField.Entity.EntryName] as DynamicObjectCollection;
                    int i = 0;
                    foreach (DynamicObject entryItem in items)
                    {

                        diaQty = Convert.ToDecimal(disassemblyQtyField.GetFieldValue(entryItem));
                        if (diaQty == 0)
                        {
                            // A zero request leaves both rows untouched and only counts toward
                            // removing the copy row.
                            int qty = 0;
                            if (!dicToDelete.TryGetValue(entryItems[i], out qty))
                            {
                                qty = 1;
                            }
                            else
                            {
                                qty += 1;
                            }
                            dicToDelete[entryItems[i]] = qty;

                            if (qty == fieldEntryCount)
                            {
                                toDelForDisa.Add(entryItems[i]);
                            }
                            i++;
                            continue;
                        }
                        controlQty = Convert.ToDecimal(disassemblyControlFieldAction.GetFieldValue(entryItem));
                        // For example, a request of 4 against a control of 4 gives the copy 4 and
                        // the original 0, and marks the original row for removal; a request of 5
                        // against 4 zeroes the copy row instead.
                        if (diaQty <= controlQty)
                        {
                            isCanDisaOperationEntry = true;

                            disassemblyQtyField.DynamicProperty.SetValue(entryItems[i], diaQty);

                            disassemblyQtyField.DynamicProperty.SetValue(entryItem, controlQty - diaQty);

                            // SrcEntityDisa joins the bill id and the row id with an underscore,
                            // so bill 100 and row 5 give "100_5".
                            entryItems[i]["SrcEntityDisa"] = DataEntity["Id"].ToString() + "_" + entryItem["Id"].ToString();//记录源实体行
                            if (diaQty == controlQty)
                            {
                                toDelSrcEntry[entryItem] = items;
                            }
                        }
                        else
                        {
                            disassemblyQtyField.DynamicProperty.SetValue(entryItems[i], 0);
                        }
                        i++;

                    }
                    //剔除值为空的行
                    if (toDelForDisa.Count > 0)
                    {
                        // Queued copy rows are dropped only after the field's loop has finished,
                        // so the index pairing is not disturbed while the rows are being walked.
                        foreach (var delItem in toDelForDisa)
                        {
                            if (entryItems.Contains(delItem))
                            {
                                entryItems.Remove(delItem);
                            }
                        }
                        toDelForDisa.Clear();
                    }

                }
            }
            //剔除已全部拆出的源行
            if (toDelSrcEntry.Count > 0)
            {
                // Fully split source rows are removed only after every field has been processed,
                // so that no original collection changes while a later field is still enumerating
                // it.
                foreach (var delItem in toDelSrcEntry)
                {
                    if (delItem.Value.Contains(delItem.Key))
                    {
                        delItem.Value.Remove(delItem.Key);
                    }
                }
                toDelSrcEntry.Clear();
            }
            // The original is added only when something was split; Disassembly's check that the
            // list has two entries depends on this.
            if (isCanDisaOperationHead || isCanDisaOperationEntry)
            {
                DataEntityList.Add(DataEntity);
            }
            return DataEntityList;
        }
    }
}
