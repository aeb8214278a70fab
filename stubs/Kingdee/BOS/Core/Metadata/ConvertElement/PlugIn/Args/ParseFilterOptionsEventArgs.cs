// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.ParseFilterOptionsEventArgs: the filter a draw puts on the source bills; a plug-in may change it.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class ParseFilterOptionsEventArgs : EventArgs
    {
        public ParseFilterOptionsEventArgs(DynamicObject targetData, BusinessInfo sourceBusinessInfo, BusinessInfo targetBusinessInfo, string filterOptionsSQL)
        {
            this.TargetData = targetData;
            this.SourceBusinessInfo = sourceBusinessInfo;
            this.TargetBusinessInfo = targetBusinessInfo;
            this.FilterOptionsSQL = filterOptionsSQL;
        }

        public DynamicObject TargetData { get; private set; }

        public BusinessInfo SourceBusinessInfo { get; private set; }

        public BusinessInfo TargetBusinessInfo { get; private set; }

        public string FilterOptionsSQL { get; set; }
    }
}
