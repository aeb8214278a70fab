// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.EnumType: an enum a form's combo fields use, with its items (T_META_FORMENUM).
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class EnumType : AbstractPreInsertData
    {
        public int Category { get; set; }

        public List<EnumDetail> items { get; set; } = new List<EnumDetail>();

        public void SetValue(EnumObject enumObject)
        {
            this.Id = enumObject.Id;
            this.Category = enumObject.Category;
            this.items = enumObject.Items.Select(i => new EnumDetail { Id = enumObject.Id, DetailId = i.EnumId, Value = i.Value, Seq = i.Seq, Invalid = i.Invalid }).ToList();
        }
    }
}
