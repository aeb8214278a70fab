// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.QueryBuilderParemeterEventArgs: the fields a conversion reads from the source bills; a plug-in may add some.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class QueryBuilderParemeterEventArgs : EventArgs
    {
        public QueryBuilderParemeterEventArgs(Context context, BusinessInfo sourceBusinessInfo, Dictionary<string, string> dicFieldAlias, List<SelectorItemInfo> selectItems)
        {
            this.Context = context;
            this.SourceBusinessInfo = sourceBusinessInfo;
            this.DicFieldAlias = dicFieldAlias;
            this.SelectItems = selectItems;
        }

        public Context Context { get; private set; }

        public BusinessInfo SourceBusinessInfo { get; private set; }

        public Dictionary<string, string> DicFieldAlias { get; private set; }

        public List<SelectorItemInfo> SelectItems { get; private set; }
    }
}
