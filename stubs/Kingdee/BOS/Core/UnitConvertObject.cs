// Stand-in for the platform's Kingdee.BOS.Core.UnitConvertObject: one quantity to convert from a material's unit to another; the unit service fills DestQty.
using System;

namespace Kingdee.BOS.Core
{
    [Serializable]
    public class UnitConvertObject
    {
        public long MaterialId { get; set; }

        public long CurUnitId { get; set; }

        public decimal CurQty { get; set; }

        public long DestUnitId { get; set; }

        public decimal DestQty { get; set; }
    }
}
