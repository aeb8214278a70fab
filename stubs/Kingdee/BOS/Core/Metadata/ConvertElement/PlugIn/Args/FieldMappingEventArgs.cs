// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.FieldMappingEventArgs: one mapped value of one target row; a plug-in may change it or cancel it.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class FieldMappingEventArgs : EventArgs
    {
        public FieldMappingEventArgs(ExtendedDataEntitySet targetExtendedDataEntities, ExtendedDataEntity extendedDataEntity, List<DynamicObject> convertSource, Field targetField, object mapValue)
        {
            this.TargetExtendedDataEntities = targetExtendedDataEntities;
            this.ExtendedDataEntity = extendedDataEntity;
            this.ConvertSource = convertSource;
            this.TargetField = targetField;
            this.MapValue = mapValue;
        }

        public ExtendedDataEntitySet TargetExtendedDataEntities { get; private set; }

        public ExtendedDataEntity ExtendedDataEntity { get; set; }

        public List<DynamicObject> ConvertSource { get; set; }

        public Field TargetField { get; set; }

        public object MapValue { get; set; }

        public bool Cancel { get; set; }
    }
}
