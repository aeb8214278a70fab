// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.WriteBackOperationController: decides, for one bill operation, whether a rule row writes back and which source amounts it really moves.
namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public abstract class WriteBackOperationController<T> where T : IDbIdentifier<T>
    {
        public Kingdee.BOS.Orm.OperateOption Option { get; set; }

        // A row writes back when it has current or history source rows.
        public virtual void CheckCanWriteBack(WRule<T> row)
        {
            row.CanWriteBack = row.CurrSourceRows.Count > 0 || row.HistorySourceRows.Count > 0;
        }

        // New rows (no history) move their current amounts, deleted rows (no current) take back
        // their history, edited rows do both.
        public void CalcRealAmount(WRule<T> row)
        {
            row.RealSourceRows.Clear();
            if (row.IsNew)
            {
                this.CalcNewWriteBackRowRealAmount(row);
            }
            else if (row.IsDeleted)
            {
                this.CalcDeleteWriteBackRowRealAmount(row);
            }
            else
            {
                this.CalcEditWriteBackRowRealAmount(row);
            }
        }

        protected virtual void CalcNewWriteBackRowRealAmount(WRule<T> writebackrow)
        {
            foreach (WSRow<T> row in writebackrow.CurrSourceRows)
            {
                writebackrow.RealSourceRows.Add(row.Clone());
            }
        }

        protected virtual void CalcEditWriteBackRowRealAmount(WRule<T> writebackrow)
        {
            foreach (WSRow<T> row in writebackrow.HistorySourceRows)
            {
                WSRow<T> wsrow = row.Clone();
                wsrow.MaxVal = row.Val;
                wsrow.Val = -1 * row.Val;
                writebackrow.RealSourceRows.Add(wsrow);
            }
            foreach (WSRow<T> row in writebackrow.CurrSourceRows)
            {
                writebackrow.RealSourceRows.Add(row.Clone());
            }
        }

        protected virtual void CalcDeleteWriteBackRowRealAmount(WRule<T> writebackrow)
        {
            foreach (WSRow<T> row in writebackrow.HistorySourceRows)
            {
                WSRow<T> wsrow = row.Clone();
                wsrow.MaxVal = row.Val;
                wsrow.Val = -1 * row.Val;
                writebackrow.RealSourceRows.Add(wsrow);
            }
        }
    }
}
