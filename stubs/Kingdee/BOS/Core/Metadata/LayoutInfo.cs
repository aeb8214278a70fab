// Stand-in for the platform's Kingdee.BOS.Core.Metadata.LayoutInfo: a layout of a form, a container of the appearances of its form, entities and fields.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Metadata
{
    public class LayoutInfo
    {
        // The layout's controls: its appearances.
        public List<Appearance> Controls
        {
            get { return this.Appearances; }
        }

        public LayoutInfo()
        {
        }

        public LayoutInfo(string key)
        {
            this.Key = key;
            this.Id = key;
        }

        public string Id { get; set; }

        public string Key { get; set; }

        public string Caption { get; set; }

        public bool IsRuntime { get; set; }

        public List<Appearance> Appearances { get; set; } = new List<Appearance>();

        public void Add(Appearance appearance)
        {
            this.Appearances.Add(appearance);
        }

        public bool ContainsKey(string key)
        {
            return this.GetAppearance(key) != null;
        }

        public Appearance GetAppearance(string key)
        {
            return this.Appearances.FirstOrDefault(a => string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        public FormAppearance GetFormAppearance()
        {
            return this.Appearances.OfType<FormAppearance>().FirstOrDefault();
        }

        public FieldAppearance GetFieldAppearance(string key)
        {
            return this.GetAppearance(key) as FieldAppearance;
        }

        public List<FieldAppearance> GetFieldAppearances()
        {
            return this.Appearances.OfType<FieldAppearance>().ToList();
        }

        public EntityAppearance GetEntityAppearance(string key)
        {
            return this.GetAppearance(key) as EntityAppearance;
        }

        public List<EntityAppearance> GetEntityAppearances()
        {
            return this.Appearances.OfType<EntityAppearance>().ToList();
        }

        public EntryEntityAppearance GetEntryEntityAppearance(string key)
        {
            return this.GetAppearance(key) as EntryEntityAppearance;
        }
    }
}
