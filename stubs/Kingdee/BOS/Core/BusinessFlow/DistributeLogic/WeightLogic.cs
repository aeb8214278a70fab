// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.DistributeLogic.WeightLogic: spreads the amount in proportion to the rows' limits, rounded; the last row takes what rounding leaves.
namespace Kingdee.BOS.Core.BusinessFlow.DistributeLogic
{
    public class WeightLogic : AbstractDistributeLogic
    {
        public int Scale { get; set; }

        public RoundMode RoundMode { get; set; }

        public override void Distribute()
        {
            decimal total = 0;
            foreach (DistributeRow row in this.DistributeRows)
            {
                total += row.MaxDistributeAmount;
            }
            decimal given = 0;
            for (int i = 0; i < this.DistributeRows.Count; i++)
            {
                DistributeRow row = this.DistributeRows[i];
                if (total == 0)
                {
                    row.RealDistributeAmount = 0;
                }
                else if (i == this.DistributeRows.Count - 1)
                {
                    row.RealDistributeAmount = this.Amount - given;
                }
                else
                {
                    row.RealDistributeAmount = MathUtil.Round(this.Amount * row.MaxDistributeAmount / total, this.Scale, this.RoundMode);
                }
                given += row.RealDistributeAmount;
            }
        }
    }
}
