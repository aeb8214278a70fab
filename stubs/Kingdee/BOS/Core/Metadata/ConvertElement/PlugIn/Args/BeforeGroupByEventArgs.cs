// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.BeforeGroupByEventArgs: before source rows are grouped into target bills; a plug-in may replace the rows and the group keys.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class BeforeGroupByEventArgs : EventArgs
    {
        public BeforeGroupByEventArgs(DynamicObjectCollection sourceData, BusinessInfo sourceBusinessInfo, GroupByMode groupByMode, string headGroupKey, string entryGroupKey, string subEntryGroupKey)
        {
            this.SourceData = sourceData;
            this.SourceBusinessInfo = sourceBusinessInfo;
            this.GroupByMode = groupByMode;
            this.HeadGroupKey = headGroupKey;
            this.EntryGroupKey = entryGroupKey;
            this.SubEntryGroupKey = subEntryGroupKey;
        }

        public DynamicObjectCollection SourceData { get; set; }

        public BusinessInfo SourceBusinessInfo { get; private set; }

        public GroupByMode GroupByMode { get; private set; }

        public string HeadGroupKey { get; set; }

        public string EntryGroupKey { get; set; }

        public string SubEntryGroupKey { get; set; }
    }
}
