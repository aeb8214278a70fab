// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.Args.AddValidatorsEventArgs: lets plug-ins add or remove the checks an operation runs.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class AddValidatorsEventArgs : EventArgs
    {
        public AddValidatorsEventArgs(List<AbstractValidator> validators, DynamicObject[] dataEntitys)
        {
            this.Validators = validators;
            this.DataEntitys = dataEntitys;
        }

        public List<AbstractValidator> Validators { get; private set; }

        public DynamicObject[] DataEntitys { get; private set; }
    }
}
