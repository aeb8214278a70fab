// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ControlElement.FilterSummaryAppearance: the FilterSummary control of a filter form, with the fields it offers.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public class FilterSummaryAppearance : ControlAppearance
    {
        public List<Field> FieldList { get; set; } = new List<Field>();

        // Each summed base property field with the look-up field it reads through and its group field.
        public List<System.Tuple<BasePropertyField, ILookUpField, GroupField>> SummaryFieldInfos { get; set; } = new List<System.Tuple<BasePropertyField, ILookUpField, GroupField>>();
    }
}
