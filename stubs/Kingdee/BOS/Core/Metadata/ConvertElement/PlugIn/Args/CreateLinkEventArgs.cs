// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.CreateLinkEventArgs: before and after the links from target rows to source rows are made; a plug-in may cancel them.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class CreateLinkEventArgs : EventArgs
    {
        public CreateLinkEventArgs(Context context, BusinessInfo sourceBusinessInfo, BusinessInfo targetBusinessInfo, Dictionary<string, string> dicFieldAlias, ExtendedDataEntitySet targetExtendedDataEntities)
        {
            this.Context = context;
            this.SourceBusinessInfo = sourceBusinessInfo;
            this.TargetBusinessInfo = targetBusinessInfo;
            this.DicFieldAlias = dicFieldAlias;
            this.TargetExtendedDataEntities = targetExtendedDataEntities;
        }

        public Context Context { get; private set; }

        public BusinessInfo SourceBusinessInfo { get; private set; }

        public BusinessInfo TargetBusinessInfo { get; private set; }

        public Dictionary<string, string> DicFieldAlias { get; private set; }

        public ExtendedDataEntitySet TargetExtendedDataEntities { get; private set; }

        public bool Cancel { get; set; }
    }
}
