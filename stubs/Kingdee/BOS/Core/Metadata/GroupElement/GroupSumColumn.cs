// Stand-in for the platform's Kingdee.BOS.Core.Metadata.GroupElement.GroupSumColumn: a field an entry's row groups are summed on.
namespace Kingdee.BOS.Core.Metadata.GroupElement
{
    public class GroupSumColumn
    {
        public string FieldKey { get; set; }

        // The decimals the sum shows; -1 keeps the field's own.
        public int Precision { get; set; }

        public SumType SumType { get; set; }
    }

    // How a group sum column is summed.
    public enum SumType
    {
        Sum = 0,
        Count = 1,
        Max = 2,
        Min = 3,
        Avg = 4
    }
}
