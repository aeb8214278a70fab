// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertTailDiffPolicyElement: tail difference handling of split amounts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class ConvertTailDiffPolicyElement : ConvertPolicyElement
    {
        public bool IsEnabled { get; set; }

        public string MarkFieldKey { get; set; }

        public string RecordFieldKey { get; set; }

        public List<TailFieldMapElement> FieldMaps { get; set; } = new List<TailFieldMapElement>();

        public Collection<TailBaseFactorFieldMapElement> BaseFieldMaps { get; set; } = new Collection<TailBaseFactorFieldMapElement>();

        protected override string PolicyClassName
        {
            get { return "Kingdee.BOS.App.Core.Convertible.ConvertTailDillPolicy"; }
        }
    }
}
