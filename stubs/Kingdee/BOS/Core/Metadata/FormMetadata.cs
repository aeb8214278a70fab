// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormMetadata: a form's metadata, its business part and its layouts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Metadata
{
    public class FormMetadata : AbstractBusinessMetadata
    {
        public List<LayoutInfo> LayoutInfos { get; set; } = new List<LayoutInfo>();

        // A form whose metadata a provider builds has an id of the form "formId@providerKey".
        public static bool IsDynamicFromId(string id)
        {
            return !string.IsNullOrEmpty(id) && id.IndexOf('@') > 0;
        }

        // Drops what a loaded metadata only needs while it is designed: nothing is kept for that here.
        public void Cleanup()
        {
        }

        // Orders each layout's appearances by their tab index.
        public void SortControlbyTabIndex()
        {
            foreach (LayoutInfo layout in this.LayoutInfos)
            {
                List<Appearance> ordered = layout.Appearances.OrderBy(a => a is FieldElement.FieldAppearance ? ((FieldElement.FieldAppearance)a).Tabindex : 0).ToList();
                layout.Appearances.Clear();
                layout.Appearances.AddRange(ordered);
            }
        }

        public void AddLayoutInfo(LayoutInfo layoutInfo)
        {
            this.LayoutInfos.Add(layoutInfo);
        }

        // The default layout, the first.
        public LayoutInfo GetLayoutInfo()
        {
            return this.Bind(this.LayoutInfos.FirstOrDefault());
        }

        public LayoutInfo GetLayoutInfoByKey(string key)
        {
            return this.Bind(this.LayoutInfos.FirstOrDefault(l => string.Equals(l.Key, key, StringComparison.OrdinalIgnoreCase) || string.Equals(l.Id, key, StringComparison.OrdinalIgnoreCase)));
        }

        // Ties each appearance of a layout read from its XML to the field or entity of its key.
        private LayoutInfo Bind(LayoutInfo layout)
        {
            if (layout != null && this.BusinessInfo != null)
            {
                foreach (FieldElement.FieldAppearance appearance in layout.Appearances.OfType<FieldElement.FieldAppearance>().Where(a => a.Field == null))
                {
                    appearance.Field = this.BusinessInfo.GetField(appearance.Key);
                }
                foreach (EntityElement.EntityAppearance appearance in layout.Appearances.OfType<EntityElement.EntityAppearance>().Where(a => a.Entity == null))
                {
                    appearance.Entity = this.BusinessInfo.GetEntity(appearance.Key);
                }
            }
            return layout;
        }
    }
}
