// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.EnumType_L: an enum's name and item captions in one locale (set LocaleId first);
// each row gets a new key, the rows of that locale being replaced when written.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class EnumType_L : AbstractPreInsertData_L
    {
        public string PkId { get; set; }

        public List<EnumDetail_L> items { get; set; } = new List<EnumDetail_L>();

        public void SetValue(EnumObject enumObject)
        {
            this.Id = enumObject.Id;
            this.Name = enumObject.Name == null ? null : enumObject.Name[this.LocaleId];
            this.PkId = string.IsNullOrEmpty(this.Name) ? null : Guid.NewGuid().ToString();
            this.items = enumObject.Items
                .Where(i => i.Caption != null && !string.IsNullOrEmpty(i.Caption[this.LocaleId]))
                .Select(i => new EnumDetail_L { Id = i.EnumId, LocaleId = this.LocaleId, Name = i.Caption[this.LocaleId], PkId = Guid.NewGuid().ToString() })
                .ToList();
        }
    }
}
