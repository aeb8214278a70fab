// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.IRelatedFlexGroupField: a flex group field tied to a base-data field.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public interface IRelatedFlexGroupField
    {
        string Key { get; }

        FlexType BDFlexType { get; set; }

        string RelatedBDFlexItemLinkField { get; set; }

        // How the dimension values are shown.
        Kingdee.BOS.Core.Enums.BOSEnums.Enu_FlexDimFormatType DimFormatType { get; set; }

        FlexType.Format FlexDisplayFormat { get; set; }

        BusinessInfo RelateFlexBusinessInfo { get; set; }

        Dictionary<string, DynamicObject> ItemPropertys { get; set; }
    }
}
