// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.LinkEntity: the entry holding a bill's links to its source rows.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.BusinessFlow.PlugIn;

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class LinkEntity : SubEntryEntity
    {
        public string SrcBillTypeKey { get; set; }

        public string SrcBillNoKey { get; set; }

        public List<FormElement.PlugIn> Plugins { get; set; } = new List<FormElement.PlugIn>();

        public List<string> WriteBackFieldKeys { get; set; } = new List<string>();

        // The link entity's enabled business-flow plug-ins, in their order, made from their class
        // names.
        public List<IBusinessFlowServicePlugIn> CreateServicePlugIns(Context ctx, BusinessInfo businessInfo)
        {
            List<IBusinessFlowServicePlugIn> plugIns = new List<IBusinessFlowServicePlugIn>();
            foreach (FormElement.PlugIn item in this.Plugins.Where(p => p.IsEnabled).OrderBy(p => p.OrderId))
            {
                IBusinessFlowServicePlugIn plugIn = TypesContainer.CreateInstance<IBusinessFlowServicePlugIn>(item.ClassName);
                AbstractBusinessFlowServicePlugIn basePlugIn = plugIn as AbstractBusinessFlowServicePlugIn;
                if (basePlugIn != null)
                {
                    basePlugIn.Context = ctx;
                    basePlugIn.BusinessInfo = businessInfo;
                }
                plugIns.Add(plugIn);
            }
            return plugIns;
        }

        public LinkEntity()
        {
            this.EntityType = Metadata.EntityElement.EntityType.LinkEntity;
        }
    }
}
