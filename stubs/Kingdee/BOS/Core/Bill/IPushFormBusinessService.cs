// Stand-in for the platform's Kingdee.BOS.Core.Bill.IPushFormBusinessService: a form business service that runs on the bills a conversion made.
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Bill
{
    public interface IPushFormBusinessService
    {
        bool RequestBatchProcess { get; }

        Entity GetLoopEntity(BusinessInfo info, FormBusinessService serviceElement);

        bool ValidateExpression(PushBusinessServiceArgs e);

        void DoAction(PushBusinessServiceArgs e);

        void DoActionBatch(PushBusinessServiceArgs e);
    }
}
