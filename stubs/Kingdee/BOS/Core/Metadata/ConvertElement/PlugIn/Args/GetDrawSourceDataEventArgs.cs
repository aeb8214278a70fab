// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.GetDrawSourceDataEventArgs: the source rows a conversion read; a plug-in may replace them.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class GetDrawSourceDataEventArgs : EventArgs
    {
        public GetDrawSourceDataEventArgs(Context context, BusinessInfo sourceBusinessInfo, DynamicObjectCollection sourceData)
        {
            this.Context = context;
            this.SourceBusinessInfo = sourceBusinessInfo;
            this.SourceData = sourceData;
        }

        public Context Context { get; private set; }

        public BusinessInfo SourceBusinessInfo { get; private set; }

        public DynamicObjectCollection SourceData { get; set; }

        public Dictionary<string, string> DicFieldAlias { get; set; }

        public QueryBuilderParemeter QueryBuilderParemeter { get; set; }

        public SqlParam SqlParamPKValues { get; set; }
    }
}
