/*
 * Holds the link data for one converted row: the source and target Id, the Row<Id> being moved,
 * its SAmounts and the quantity Field. All five are set together through the constructor.
 */
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.App.Core.BusinessFlow.ReserveLogic
{
	public class ConvertDetailInfo
	{
		public Id SrcId
		{
			get;
			set;
		}

		public Id TargetId
		{
			get;
			set;
		}

		public Row<Id> Row
		{
			get;
			set;
		}

		public SAmounts SAmounts
		{
			get;
			set;
		}

		public Field QtyField
		{
			get;
			set;
		}

		public ConvertDetailInfo(Id srcId, Id targetId, Row<Id> row, SAmounts sAmount, Field qtyField)
		{
			SrcId = srcId;
			TargetId = targetId;
			Row = row;
			SAmounts = sAmount;
			QtyField = qtyField;
		}
	}
}
