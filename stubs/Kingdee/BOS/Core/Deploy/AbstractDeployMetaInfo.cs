// Stand-in for the platform's Kingdee.BOS.Core.Deploy.AbstractDeployMetaInfo: a metadata as it is deployed (its xml by locale and where it comes from).
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.Deploy
{
    public abstract class AbstractDeployMetaInfo
    {
        public string Id { get; set; }

        public int ModelTypeId { get; set; }

        public LocaleValue Name { get; set; }

        public Dictionary<int, string> MetaXml { get; set; }

        public string BaseObjectId { get; set; }

        public Enu_DevType DevType { get; set; }

        public string InheritPath { get; set; }

        public string FirstNonExtendObjectID { get; set; }

        public string PackageId { get; set; }

        public string Version { get; set; }

        public ISV Isv { get; set; }
    }
}
