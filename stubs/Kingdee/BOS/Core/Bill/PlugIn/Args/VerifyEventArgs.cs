// Stand-in for the platform's Kingdee.BOS.Core.Bill.PlugIn.Args.VerifyEventArgs: the check of bills, where plug-ins add their errors.
using System;
using Kingdee.BOS.Core.Validation;

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class VerifyEventArgs : EventArgs
    {
        public VerifyEventArgs(ValidateContext validateContext)
        {
            this.ValidateContext = validateContext;
        }

        public ValidateContext ValidateContext { get; private set; }
    }
}
