// Stand-in for the ERP's Kingdee.K3.BD.App.Core.UnitConvertService (assembly Kingdee.K3.BD.App.Core, resolved here by the host), which
// ConvertService loads by name: a quantity converted between a material's units through its conversion rows (T_BD_MATERIALUNITCONVERT),
// one row a unit, 1 current unit = numerator / denominator base units; a material's own row comes before the general one (material 0),
// and a unit with no row is the base unit itself.
using System;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;

namespace Kingdee.K3.BD.App.Core
{
    public class UnitConvertService
    {
        public decimal GetUnitTransQty(Context ctx, long materialId, long sourceUnitId, long destUnitId, decimal qty)
        {
            return sourceUnitId == destUnitId ? qty : this.GetUnitTransQty(ctx, materialId, destUnitId, this.GetBaseUnitQty(ctx, materialId, sourceUnitId, qty));
        }

        // Base units into the destination unit.
        public decimal GetUnitTransQty(Context ctx, long materialId, long destUnitId, decimal qty)
        {
            return qty / Rate(ctx, materialId, destUnitId);
        }

        // As above, rounded to the destination unit's precision.
        public decimal GetDestUnitQtyByBaseQty(Context ctx, long materialId, long destUnitId, decimal baseqty)
        {
            int precision = DBUtils.ExecuteScalar<int>(ctx, "SELECT FPRECISION FROM T_BD_UNIT WHERE FUNITID = @FUNITID", 10, new SqlParam("@FUNITID", KDDbType.Int64, destUnitId));
            return Math.Round(this.GetUnitTransQty(ctx, materialId, destUnitId, baseqty), precision, MidpointRounding.AwayFromZero);
        }

        public decimal GetBaseUnitQty(Context ctx, long materialId, long unitId, decimal qty)
        {
            return qty * Rate(ctx, materialId, unitId);
        }

        private static decimal Rate(Context ctx, long materialId, long unitId)
        {
            var rows = DBUtils.ExecuteDynamicObject(ctx, "SELECT FCONVERTNUMERATOR, FCONVERTDENOMINATOR FROM T_BD_MATERIALUNITCONVERT WHERE FCURRENTUNITID = @FUNITID"
                + " AND FMATERIALID IN (@FMATERIALID, 0) ORDER BY FMATERIALID DESC", null, null, System.Data.CommandType.Text,
                new SqlParam("@FUNITID", KDDbType.Int64, unitId), new SqlParam("@FMATERIALID", KDDbType.Int64, materialId));
            return rows.Count == 0 ? 1m : Convert.ToDecimal(rows[0]["FCONVERTNUMERATOR"]) / Convert.ToDecimal(rows[0]["FCONVERTDENOMINATOR"]);
        }
    }
}
