/*
 * Merges split records back into the records they were split from, then runs a form operation on
 * those originals. Merge picks the operation, stores the incoming splits under the option variable
 * "DeleteData" and initialises a Merge executor. MergeDataEntity calls ParseMap, which groups the
 * splits by the source id read from their head or entry and loads those originals through
 * ViewService. It then stores the resulting map as "SrcNewMap", adds each split's quantities into
 * its original in place, and hands only the originals to the executor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.App.Core.PlugInProxy;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Keeps no state of its own, so each call works only on its arguments.
    /// </summary>
    public class MergeService : OperationService, IMergeService
    {

        /// <summary>
        /// The executor runs on the reloaded originals, not on dataEntitys; the splits reach it
        /// only through the "DeleteData" option variable. MergeDataEntity runs after Initialize and
        /// writes "SrcNewMap" into the same option.
        /// </summary>
        public virtual IOperationResult Merge(Context ctx, BusinessInfo info, List<DynamicObject> dataEntitys, OperateOption option, string operationNumber = "")
        {
            FormOperation formOperation = null;
            // A non-blank operationNumber selects that operation; otherwise the first form
            // operation whose OperationId is 17 is used.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(operationNumber))
            {
                formOperation = info.GetForm().GetOperation(operationNumber);
            }
            else
            {
                formOperation = info.GetForm().FormOperations.Where(p => p.OperationId == 17).FirstOrDefault();
            }

            option.SetVariableValue("DeleteData", dataEntitys);
            Merge executor = new Merge(ctx);
            executor.Initialize(info, formOperation.Operation, option);

            // Splits whose original cannot be loaded are absent from this list, so an input with
            // no loadable originals executes on an empty array.
            List<DynamicObject> notMrgTraceLinkEntitys = MergeDataEntity(ctx, info, dataEntitys, option);

            //Execute operation
            return executor.Excute(notMrgTraceLinkEntitys.ToArray());
        }
        /// <summary>
        /// 合并拆分转置的宽表:如果宽表的表头有拆分数量字段，那么需要合并拆分
        /// </summary>
        private List<DynamicObject> MergeDataEntity(Context ctx, BusinessInfo info, List<DynamicObject> dataEntitys, OperateOption option)
        {
            // Each field of element type 41 is cast below to DisassemblyQtyField and drives one
            // accumulation step per split.
            List<Field> lstDisassemblyFields = info.GetFieldList().Where(p => p.ElementType == 41).ToList();
            // Keyed by object reference: each loaded original maps to the incoming splits taken
            // from it.
            Dictionary<DynamicObject, List<DynamicObject>> dct = new Dictionary<DynamicObject, List<DynamicObject>>();

            this.ParseMap(ctx, info, lstDisassemblyFields, dataEntitys,  ref dct);
            // Published before any quantity changes, so readers of "SrcNewMap" see the same
            // objects that are modified in place below.
            option.SetVariableValue("SrcNewMap", dct);
            if (dct.Count > 0)
            {
                foreach ( var kv in  dct)
                {
                    DynamicObject targetDy = kv.Key;
                    List<DynamicObject> srcDys = kv.Value;
                    foreach ( var srcDy in srcDys)
                    {
                        foreach (Field field in lstDisassemblyFields)
                        {
                            Entity entity = field.Entity;
                            string entityKey = entity.DynamicProperty.Name;
                            DisassemblyQtyField disaField = field as DisassemblyQtyField;
                            // The amount added comes from the field named by
                            // DisassemblyControlFieldAction, while the running total is kept in
                            // the split-quantity field itself.
                            string disaCntlFldAction = disaField.DisassemblyControlFieldAction;
                            Field disaActionField = info.GetField(disaCntlFldAction);
                            // Head and sub-head quantities accumulate: the split's control-field
                            // value is added to the original's quantity.
                            if (entity is HeadEntity  || entity is SubHeadEntity)
                            {
                                DynamicObject draHeadDy = srcDy[entityKey] as DynamicObject;
                                DynamicObject disHeadDy = targetDy[entityKey] as DynamicObject;
                                decimal disContriValue = Convert.ToDecimal(disaActionField.DynamicProperty.GetValue(draHeadDy));
                                decimal disQtyValue = Convert.ToDecimal(field.DynamicProperty.GetValue(disHeadDy));
                                field.DynamicProperty.SetValue(disHeadDy, disContriValue + disQtyValue);
                            }
                            else
                            {
                                // Entry rows are matched by the second '_' segment of their
                                // SrcEntityDisa value against the Id of the original's rows; rows
                                // without that value are skipped.
                                DynamicObjectCollection draEntryDycs = srcDy[entityKey] as DynamicObjectCollection;
                                DynamicObjectCollection disaEntryDycs = targetDy[entityKey] as DynamicObjectCollection;
                                foreach ( var draEntryDy in draEntryDycs)
                                {
                                    decimal draQty = Convert.ToDecimal(disaActionField.DynamicProperty.GetValue(draEntryDy));
                                    if (draEntryDy["SrcEntityDisa"] == null)
                                    {
                                        continue;
                                    }
                                    string bt = draEntryDy["SrcEntityDisa"].ToString();
                                    string[] arrBt = bt.Split('_').ToArray();
                                    string OldEntryId = arrBt[1];
                                    DynamicObject disaEntryTmpDy = disaEntryDycs.Where(p => p["Id"].ToString().Equals(OldEntryId)).FirstOrDefault();
                                    // With no matching row, the split row is cloned and appended
                                    // to the original, taking the old entry id and an emptied
                                    // SrcEntityDisa.
                                    if (disaEntryTmpDy==null)
                                    {
                                        DynamicObject disaEntryCloneDy = OrmUtils.Clone(draEntryDy, false, true) as DynamicObject;
                                        disaEntryCloneDy["Id"] = OldEntryId;
                                        disaEntryCloneDy["SrcEntityDisa"] = "";
                                        disaEntryDycs.Add(disaEntryCloneDy);
                                    }
                                    else
                                    {
                                        // With a match, the split row's control quantity is added
                                        // to the original row's quantity, e.g. 4 added to 6 gives
                                        // 10.
                                        decimal onQty = Convert.ToDecimal(field.DynamicProperty.GetValue(disaEntryTmpDy));
                                        field.DynamicProperty.SetValue(disaEntryTmpDy, draQty + onQty);
                                    }
                                }
                            }
                        }
                    }


                }

            }

            // Only originals reached from at least one split are returned, in dictionary order.
            return dct.Keys.ToList();

            }
        /// <summary>
        /// Groups dataEntitys under the id of the record they were split from, then replaces each
        /// id with the record loaded from storage.
        /// </summary>
        private void ParseMap(Context ctx, BusinessInfo info, List<Field> lstDisassemblyFields, List<DynamicObject> dataEntitys, ref Dictionary<DynamicObject,List<DynamicObject>> dct)
        {
            // Maps a source id string to the incoming records split from it; the Contains checks
            // below keep a record from being listed twice under one id.
            Dictionary<string, List<DynamicObject>> copySrcDic = new Dictionary<string, List<DynamicObject>>();
            foreach (var srcDy in dataEntitys)
            {
                foreach (Field field in lstDisassemblyFields)
                {
                    Entity entity = field.Entity;
                    // For a head or sub-head field the whole SrcDisaEntity value is the key, and
                    // break then ends the field loop for this record; a null value moves on to the
                    // next field.
                    if (entity is HeadEntity || entity is SubHeadEntity)
                    {
                        object srcEntityDisaValue = entity.SrcDisaEntityDynamicProperty.GetValue(srcDy);
                        if (srcEntityDisaValue == null)
                        {
                            continue;
                        }
                        List<DynamicObject> disaKeyParents = null;
                        if (!copySrcDic.TryGetValue(srcEntityDisaValue.ToString(), out disaKeyParents))
                        {
                            disaKeyParents = new List<DynamicObject>();
                        }
                        if (!disaKeyParents.Contains(srcDy))
                        {
                            disaKeyParents.Add(srcDy);
                        }
                        copySrcDic[srcEntityDisaValue.ToString()] = disaKeyParents;
                        break;
                    }
                    else
                    {
                        // For an entry field the first row with a SrcDisaEntity value decides the
                        // key, using the part before the first '_'; break leaves only the row
                        // loop, so later fields can add the record under further keys.
                        DynamicObjectCollection entryDyCollection = srcDy[entity.DynamicProperty.Name] as DynamicObjectCollection;
                        foreach (DynamicObject entryDy in entryDyCollection)
                        {
                            object srcEntityDisaValue = entity.SrcDisaEntityDynamicProperty.GetValue(entryDy);
                            if (srcEntityDisaValue == null)
                            {
                                continue;
                            }
                            else
                            {
                                string[] BtValues = srcEntityDisaValue.ToString().Split('_');
                                List<DynamicObject> disaKeyParents = null;
                                object btValueStr = BtValues[0];
                                //拆分拉单是按行拆。所以拉单的第一个值等于拆分源的id
                                if (!copySrcDic.TryGetValue(btValueStr.ToString(), out disaKeyParents))
                                {
                                    disaKeyParents = new List<DynamicObject>();
                                    copySrcDic[btValueStr.ToString()] = disaKeyParents;
                                }
                                if (!disaKeyParents.Contains(srcDy))
                                {
                                    disaKeyParents.Add(srcDy);
                                }

                                break;

                            }
                        }

                    }

                }
            }
            ViewService viewSrv = new ViewService();
            //根据传上来的数据查询原值
            DynamicObject[] srcDys = viewSrv.Load(ctx, copySrcDic.Keys.ToArray(), info.GetDynamicObjectType());
            foreach (var kv in copySrcDic)
            {
                string key = kv.Key;
                List<DynamicObject> lstDys = kv.Value;
                // Each loaded record's Id is compared as a string with the key.
                var orgKeyValue = srcDys.Where(p => p["Id"].ToString().Equals(key)).FirstOrDefault();
                if (orgKeyValue != null)
                {
                    dct[orgKeyValue] = lstDys;
                }
            }
        }

    }
}
