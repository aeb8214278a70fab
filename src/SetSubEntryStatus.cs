/*
 * Sets a status on chosen rows of the entity that holds StatusField, saves the objects and reports
 * one success entry per changed row. Initialize keeps the row ids as strings.
 * ExecuteOperatinTransaction parses the objects into an ExtendedDataEntitySet, picks the
 * status-entity rows, calls the base SetBillStatus on each requested row, then assigns keys and
 * saves. SetOperateResult relies on the row array filled during that step. GetMessage and
 * BuildRowInfo build each row's message by walking up through the parent entries.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core
{
    public class SetSubEntryStatus : SetEntryStatus
    {
        /// <summary>
        /// Parsed once, on the first call of GetExtendedDataEntitys, then reused; later calls keep
        /// this parse even if given other objects.
        /// </summary>
        private ExtendedDataEntitySet dictExtendedDatas;

        /// <summary>
        /// Rows of StatusField's entity, refreshed on every call of GetExtendedDataEntitys.
        /// </summary>
        private ExtendedDataEntity[] dataEntitys;

        /// <summary>
        /// Ids are kept as text, so rows match by ToString form: a long id 1001 matches "1001".
        /// </summary>
        private List<string> pkSubEntryIds = new List<string>();

        /// <summary>
        /// Buffer for one row's path text, filled by BuildRowInfo.
        /// </summary>
        private StringBuilder sbRowInfo = new StringBuilder();

        public SetSubEntryStatus(Context ctx) : base(ctx)
        {
        }

        /// <summary>
        /// Only each pair's Value becomes a row id; a null Value throws on ToString. The whole list
        /// is still passed on through PkEntryIds.
        /// </summary>
        public void Initialize(BusinessInfo info, string operation, OperateOption option, List<KeyValuePair<object, object>> pkEntryIds, List<object> paras)
        {
            base.Initialize(info, operation, option);
            base.PkEntryIds = pkEntryIds;
            base.Paras = paras;
            foreach (KeyValuePair<object, object> data in pkEntryIds)
            {
                this.pkSubEntryIds.Add(data.Value.ToString());
            }
        }

        /// <summary>
        /// A duplicate id finds the same row again, so SetBillStatus runs on it twice.
        /// </summary>
        protected override void ExecuteOperatinTransaction(DynamicObject[] objs)
        {
            this.GetExtendedDataEntitys(objs, this.BusinessInfo);
            List<string>.Enumerator enumerator = this.pkSubEntryIds.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    string subEntryId = enumerator.Current;
                    ExtendedDataEntity data = System.Linq.Enumerable.FirstOrDefault<ExtendedDataEntity>(System.Linq.Enumerable.Where<ExtendedDataEntity>(this.dataEntitys, (ExtendedDataEntity n) =>
                    {
                        return n.DataEntity["Id"].ToString() == subEntryId;
                    }));
                    // FirstOrDefault returns an empty entry whose DataEntity is null when no row of
                    // the status entity has this id, so such ids are skipped.
                    if (data.DataEntity != null)
                    {
                        ((Field)this.StatusField).DynamicProperty.GetValue(data.DataEntity).ToString();
                        base.SetBillStatus(data.DataEntity, base.Paras);
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            // The type comes from the first object, so objs must not be empty and all objects are
            // saved with that type.
            DynamicObjectType dynamicObjectType = objs[0].DynamicObjectType;
            // Rows without a key get one before the write; all objects are then saved, not only
            // the changed rows.
            new SequenceReader(base.Context).AutoSetPrimaryKey(objs, dynamicObjectType);
            new BusinessDataWriter(base.Context).Save(this.BusinessInfo, objs, base.Option);
        }

        /// <summary>
        /// Ids with no matching row produce no result, and duplicate ids still give one result per
        /// row because Contains is used.
        /// </summary>
        protected override void SetOperateResult(DynamicObject[] objs)
        {
            ExtendedDataEntity[] statusEntityRows = this.dataEntitys;
            for (int i = 0; i < statusEntityRows.Length; i++)
            {
                ExtendedDataEntity data = statusEntityRows[i];
                if (this.pkSubEntryIds.Contains(data.DataEntity["Id"].ToString()))
                {
                    OperateResult operateResult = new OperateResult();
                    operateResult.PKValue = data["Id"];
                    operateResult.RowIndex = data.SubRowIndex;
                    // DataEntityIndex keeps its default when the map is missing or lacks this key.
                    if (this.OperationResult.MapSuccessDataEnityIndex != null && this.OperationResult.MapSuccessDataEnityIndex.ContainsKey(operateResult.PKValue))
                    {
                        operateResult.DataEntityIndex = this.OperationResult.MapSuccessDataEnityIndex[operateResult.PKValue];
                    }
                    operateResult.SuccessStatus = true;
                    operateResult.MessageType = MessageType.Normal;
                    operateResult.Message = this.GetMessage(data);
                    this.OperationResult.OperateResult.Add(operateResult);
                }
            }
        }

        private string GetMessage(ExtendedDataEntity data)
        {
            // The space between operation name and success text is added only for LCID 1033
            // (English, US).
            string message = string.Format("{0}{1}{2}",
                FormOperation.OperationName,
                this.Context.UserLocale.LCID == 1033 ? " " : "",
                ResManager.LoadKDString("成功！", "002002030002089", SubSystemType.BOS, new object[0]));
            string prefix = "";
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.FormOperation.AfterOpAlterInfo))
            {
                // Each field key in the template is read from this row; an unknown key yields
                // null.
                prefix = this.FormOperation.GetSuccessAlterContent((string fieldKey) =>
                {
                    Field field = this.BusinessInfo.GetField(fieldKey);
                    if (field == null)
                    {
                        return null;
                    }
                    return data[field.PropertyName];
                });
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(prefix))
                {
                    prefix += "，";
                }
            }
            else if (this.BillNoFiled != null)
            {
                // The number is read from the first parsed row of Entrys[0], so with several
                // objects every message shows the first object's number.
                object billNo = this.dictExtendedDatas.FindByEntityKey(this.BusinessInfo.Entrys[0].Key)[0].DataEntity[this.BillNoFiled.PropertyName];
                if (billNo != null && billNo.ToString().Length > 0 && !string.IsNullOrWhiteSpace(billNo.ToString()))
                {
                    prefix = string.Format(ResManager.LoadKDString("{0}为“{1}”的{2}，", "002002030007981", SubSystemType.BOS, new object[0]), this.BillNoFiled.Name, billNo, this.BusinessInfo.GetForm().Name);
                }
            }
            // sbRowInfo is cleared first, so each message carries only this row's path.
            this.sbRowInfo.Clear();
            this.BuildRowInfo(data, this.StatusField.Entity);
            // The result is prefix, row path, a comma, then the success text.
            return string.Format("{0}{1},{2}", prefix, this.sbRowInfo.ToString(), message).Trim();
        }

        /// <summary>
        /// Recurses to the outermost entry before appending, so the path reads from outer to inner.
        /// Example: a sub-entry row with RowIndex 0 and SubRowIndex 2 finds the entry row with
        /// RowIndex 0, which appends row 1. This call then appends row 3, unless a sequence value
        /// replaces it.
        /// </summary>
        private void BuildRowInfo(ExtendedDataEntity data, Entity entity)
        {
            if (entity is SubEntryEntity)
            {
                SubEntryEntity parEntry = (SubEntryEntity)entity;
                Entity parentEntity = parEntry.ParentEntity;
                ExtendedDataEntity[] dataEntities = this.dictExtendedDatas.FindByEntityKey(parEntry.ParentEntityKey);
                ExtendedDataEntity dataEntity;
                if (parentEntity is SubEntryEntity)
                {
                    // For a nested sub-entry, this row's RowIndex points at the parent's
                    // SubRowIndex.
                    dataEntity = System.Linq.Enumerable.FirstOrDefault<ExtendedDataEntity>(System.Linq.Enumerable.Where<ExtendedDataEntity>(dataEntities, (ExtendedDataEntity n) => n.SubRowIndex == (data.RowIndex)));
                }
                else
                {
                    // Under a plain entry, this row's RowIndex matches the parent's RowIndex.
                    dataEntity = System.Linq.Enumerable.FirstOrDefault<ExtendedDataEntity>(System.Linq.Enumerable.Where<ExtendedDataEntity>(dataEntities, (ExtendedDataEntity n) => n.RowIndex == (data.RowIndex)));
                }
                this.BuildRowInfo(dataEntity, parentEntity);
                int rowNumber = data.SubRowIndex + 1;
                // The sequence value replaces SubRowIndex + 1 only when this row's type has a
                // property named like the parent's sequence property.
                if (parentEntity.SeqDynamicProperty != null && data.DataEntity.DynamicObjectType.Properties.ContainsKey(parentEntity.SeqDynamicProperty.Name))
                {
                    rowNumber = Convert.ToInt32(parentEntity.SeqDynamicProperty.GetValue(data.DataEntity));
                }
                this.sbRowInfo.Append(string.Format(ResManager.LoadKDString("对应的{0}子单据体第{1}行，", "002002000004179", SubSystemType.BOS,new object[0]), parEntry.Name.ToString(), rowNumber));
            }
            else
            {
                // The top entry reports its zero-based RowIndex as a one-based line.
                this.sbRowInfo.Append(string.Format(ResManager.LoadKDString("{0}单据体第{1}行，", "002002000004180", SubSystemType.BOS, new object[0]), entity.Name.ToString(), data.RowIndex + 1));
            }
        }

        private void GetExtendedDataEntitys(IEnumerable<DynamicObject> dataEntities, BusinessInfo businessInfo)
        {
            if (this.dictExtendedDatas == null)
            {
                this.dictExtendedDatas = new ExtendedDataEntitySet();
                this.dictExtendedDatas.Parse(dataEntities, businessInfo);
            }
            // The status-entity rows are looked up by StatusField's entity key.
            this.dataEntitys = this.dictExtendedDatas.FindByEntityKey(this.StatusField.EntityKey);
        }
    }
}
