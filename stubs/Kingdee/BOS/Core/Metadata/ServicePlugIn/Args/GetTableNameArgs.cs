// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ServicePlugIn.Args.GetTableNameArgs: the tables a model type keeps its metadata in (empty: the default ones).
using System;

namespace Kingdee.BOS.Core.Metadata.ServicePlugIn.Args
{
    public class GetTableNameArgs : EventArgs
    {
        public string TableName { get; set; }

        public string LangTableName { get; set; }
    }
}
