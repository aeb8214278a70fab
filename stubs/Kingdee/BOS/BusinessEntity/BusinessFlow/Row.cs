// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.Row: a link row of a bill: the target row, its source row, the flow and line, its amounts and write-back rules.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    [DataEntityType]
    public class Row<T> where T : IDbIdentifier<T>
    {
        public Row()
        {
            this.SAmounts = new SAmounts();
            this.WRules = new WRules<T>();
            this.SourceInstanceMasters = new HashSet<string>();
        }

        [ComplexProperty]
        public T Id { get; set; }

        [ComplexProperty]
        public T SId { get; set; }

        [SimpleProperty]
        public string FId { get; set; }

        [SimpleProperty]
        public int LId { get; set; }

        [CollectionProperty]
        public SAmounts SAmounts { get; private set; }

        [CollectionProperty]
        public WRules<T> WRules { get; private set; }

        public int RowStatus { get; set; }

        // The target row and its link row, when loaded.
        public DynamicObject DataEntity { get; set; }

        public DynamicObject DataLinkEntity { get; set; }

        // The master ids of the flow instances the source row belongs to.
        public HashSet<string> SourceInstanceMasters { get; private set; }

        public Row<T> Clone()
        {
            Row<T> row = (Row<T>)this.MemberwiseClone();
            row.Id = this.Id == null ? default(T) : this.Id.Clone();
            row.SId = this.SId == null ? default(T) : this.SId.Clone();
            row.SAmounts = new SAmounts();
            foreach (SAmount amount in this.SAmounts)
            {
                row.SAmounts.Add(amount.Clone());
            }
            row.SourceInstanceMasters = new HashSet<string>(this.SourceInstanceMasters);
            row.WRules = new WRules<T>();
            foreach (WRule<T> rule in this.WRules)
            {
                row.WRules.Add(rule.Clone());
            }
            return row;
        }
    }
}
