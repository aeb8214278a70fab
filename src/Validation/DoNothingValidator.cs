/*
 * Validator whose Validate records nothing, with an entity key that falls back to "FBillHead" when
 * none, or only whitespace, is set.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Validation;

namespace Kingdee.BOS.App.Core.Validation
{
	public class DoNothingValidator : AbstractValidator
	{
		public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
		{
		}

		public override string EntityKey
		{
			get
			{
				if (string.IsNullOrWhiteSpace(base.EntityKey))
				{
					return "FBillHead";
				}
				return base.EntityKey;
			}
			set
			{
				base.EntityKey = value;
			}
		}
	}
}
