// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.BeforeGetSourceDataEventArgs: the query a conversion is about to run on the source bills; a plug-in may change it.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.SqlBuilder;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class BeforeGetSourceDataEventArgs : EventArgs
    {
        public BeforeGetSourceDataEventArgs(Context context, BusinessInfo sourceBusinessInfo, QueryObject queryObject, List<SqlParam> paramList)
        {
            this.Context = context;
            this.SourceBusinessInfo = sourceBusinessInfo;
            this.QueryObject = queryObject;
            this.ParamList = paramList;
        }

        public Context Context { get; private set; }

        public BusinessInfo SourceBusinessInfo { get; private set; }

        public QueryObject QueryObject { get; set; }

        public List<SqlParam> ParamList { get; set; }

        // The filter of the rows the conversion describes to the user.
        public string filterDescriptionFilter { get; set; }
    }
}
