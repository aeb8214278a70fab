// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.AfterSaveWriteBackDataEventArgs: raised around the save of the source rows a write-back changed.
using System;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.BusinessFlow.PlugIn.Args
{
    public class AfterSaveWriteBackDataEventArgs : EventArgs
    {
        public AfterSaveWriteBackDataEventArgs(BusinessInfo sourceBusinessInfo, ExtendedDataEntitySet writeBackData)
        {
            this.SourceBusinessInfo = sourceBusinessInfo;
            this.WriteBackData = writeBackData;
        }

        public BusinessInfo SourceBusinessInfo { get; private set; }

        public ExtendedDataEntitySet WriteBackData { get; private set; }
    }
}
