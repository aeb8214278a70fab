// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs.BeforeDrawArgs: a request for the filter of the source rows a target bill may draw.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs
{
    [Serializable]
    public class BeforeDrawArgs : ConvertServiceArgs
    {
        public BeforeDrawArgs(ConvertRuleElement convertRule, DynamicObject targetDataObject)
        {
            this.ConvertRule = convertRule;
            this.TargetDataObject = targetDataObject;
        }

        public DynamicObject TargetDataObject { get; set; }
    }
}
