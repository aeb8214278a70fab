// Stand-in for the platform's Kingdee.BOS.Core.Objects.Metadata.MetaChangeModel: the changes of one metadata object.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Objects.Metadata
{
    public class MetaChangeModel
    {
        public string UniqueKey { get; set; }

        public string MetaName { get; set; }

        public List<ElementChangeModel> ChangeList { get; set; } = new List<ElementChangeModel>();
    }
}
