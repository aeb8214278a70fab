// Stand-in for the platform's Kingdee.BOS.Core.Metadata.AbstractBusinessMetadata: the common part of stored metadata (id, model type, names, inheritance, version).
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata
{
    public abstract class AbstractBusinessMetadata
    {
        // Set while a save renames the metadata's id to its key.
        public bool _bUpdateIdToKey;

        public string Id { get; set; }

        public LocaleValue Name { get; set; } = new LocaleValue();

        public LocaleValue Description { get; set; } = new LocaleValue();

        public int ModelTypeId { get; set; }

        public int ModelTypeSubId { get; set; }

        public string BaseObjectId { get; set; }

        public string OldId { get; set; }

        public string InheritPath { get; set; }

        public string FirstNonExtendObjectID { get; set; }

        public string SubSystemId { get; set; }

        public string MainVersion { get; set; }

        public Enu_DevType DevType { get; set; }

        public string ForbidStatus { get; set; }

        // Runtime state of a loaded metadata, not stored with it.
        [Kingdee.BOS.Orm.DataEntity.DbIgnore]
        public bool EmbedRefObjectLoaded { get; set; }

        public BusinessInfo BusinessInfo { get; set; } = new BusinessInfo();

        public ISV ISV { get; set; }

        public string PackageId { get; set; }

        public string Version { get; set; }

        [Kingdee.BOS.Orm.DataEntity.DbIgnore]
        public bool RunTime { get; set; }

        public bool HasExtends { get; set; }

        public string DependencyObjectId { get; set; }

        public string LayoutViewId { get; set; }

        public string OldLayoutViewId { get; set; }

        public string LayoutViewVersion { get; set; }

        public List<Tuple<string, LocaleValue>> InheritPathDescription { get; set; } = new List<Tuple<string, LocaleValue>>();
    }
}
