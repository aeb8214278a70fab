// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.WRule: one write-back rule applied to a link row: what it writes (source form, fields, value), its source rows now and before, and the real amounts an operation moves.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    [DataEntityType]
    public class WRule<T> where T : IDbIdentifier<T>
    {
        public WRule()
        {
            this.SRs = new WSRows<T>();
            this.CurrSourceRows = new WSRows<T>();
            this.HistorySourceRows = new WSRows<T>();
            this.RealSourceRows = new WSRows<T>();
        }

        // The rule's id.
        [SimpleProperty]
        public string Id { get; set; }

        public T SId { get; set; }

        [SimpleProperty]
        public string Op { get; set; }

        [SimpleProperty]
        public string HOp { get; set; }

        // The write-back kind (a WriteBackType value).
        [SimpleProperty]
        public int WT { get; set; }

        public int RuleStatus { get; set; }

        [CollectionProperty]
        public WSRows<T> SRs { get; set; }

        public string SForm { get; set; }

        public string SFld { get; set; }

        public string TFld { get; set; }

        public decimal Val { get; set; }

        public object CVal { get; set; }

        public int Scale { get; set; }

        public RoundMode RoundMode { get; set; }

        public bool IsCancelPrecision { get; set; }

        public Row<T> Row { get; set; }

        public DynamicObject TargetDataEntity { get; set; }

        public WSRows<T> CurrSourceRows { get; private set; }

        public WSRows<T> HistorySourceRows { get; private set; }

        public WSRows<T> RealSourceRows { get; private set; }

        public bool CanWriteBack { get; set; }

        public bool RunByAuditStatus { get; set; }

        public int WriteTimes { get; set; }

        public int LeftWriteTimes { get; set; }

        public bool CIdIsWrited { get; set; }

        public bool HadRecordTakeAmount { get; set; }

        public Dictionary<WriteBackOpType, WriteBackOperationController<T>> DctOperationControllers { get; set; }

        // Made by MergeHistoryRow: the row is new (no history) or deleted (no current).
        public bool IsNew { get; private set; }

        public bool IsDeleted { get; private set; }

        // One row from the current and the stored version of a rule row: the current one (or the
        // stored one when deleted) gives its settings, each gives its source rows.
        public static WRule<T> MergeHistoryRow(WRule<T> current, WRule<T> history)
        {
            WRule<T> basis = current ?? history;
            WRule<T> result = basis.Clone();
            result.SRs = new WSRows<T>();
            result.CurrSourceRows = new WSRows<T>();
            result.HistorySourceRows = new WSRows<T>();
            result.RealSourceRows = new WSRows<T>();
            result.IsNew = history == null;
            result.IsDeleted = current == null;
            if (current != null)
            {
                foreach (WSRow<T> row in current.SRs)
                {
                    result.CurrSourceRows.Add(row);
                    result.SRs.Add(row);
                }
            }
            if (history != null)
            {
                result.HOp = history.Op;
                foreach (WSRow<T> row in history.SRs)
                {
                    result.HistorySourceRows.Add(row);
                }
            }
            return result;
        }

        public void CheckCanWriteBack(WriteBackOpType opType)
        {
            WriteBackOperationController<T> controller;
            if (this.DctOperationControllers != null && this.DctOperationControllers.TryGetValue(opType, out controller))
            {
                controller.CheckCanWriteBack(this);
            }
            else
            {
                this.CanWriteBack = false;
            }
        }

        public void CalcRealAmount(WriteBackOpType opType)
        {
            WriteBackOperationController<T> controller;
            if (this.DctOperationControllers != null && this.DctOperationControllers.TryGetValue(opType, out controller))
            {
                controller.CalcRealAmount(this);
            }
            else
            {
                this.RealSourceRows.Clear();
            }
        }

        public WRule<T> Clone()
        {
            WRule<T> rule = (WRule<T>)this.MemberwiseClone();
            rule.SRs = new WSRows<T>();
            foreach (WSRow<T> row in this.SRs)
            {
                rule.SRs.Add(row.Clone());
            }
            rule.CurrSourceRows = new WSRows<T>();
            rule.HistorySourceRows = new WSRows<T>();
            rule.RealSourceRows = new WSRows<T>();
            return rule;
        }
    }
}
