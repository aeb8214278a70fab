// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.WSRow: a source row a write-back rule writes to, with the value written.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    [DataEntityType]
    public class WSRow<T> where T : IDbIdentifier<T>
    {
        [ComplexProperty]
        public T SId { get; set; }

        [SimpleProperty]
        public decimal Val { get; set; }

        public decimal MaxVal { get; set; }

        // The source row, when loaded.
        public DynamicObject SourceDataEntity { get; set; }

        public WSRow<T> Clone()
        {
            WSRow<T> row = (WSRow<T>)this.MemberwiseClone();
            row.SId = this.SId == null ? default(T) : this.SId.Clone();
            return row;
        }
    }
}
