/*
 * Validator whose only override, Initialize, passes straight to the base, so it behaves as
 * AbstractValidator does.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core.Validation
{
    public class RunningTimeConfigValidator : AbstractValidator
    {
        public override void Initialize(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            base.Initialize(dataEntities, validateContext, ctx);
        }

    }

}
