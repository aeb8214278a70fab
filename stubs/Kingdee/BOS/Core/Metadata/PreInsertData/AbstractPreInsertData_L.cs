// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.AbstractPreInsertData_L: base of the localized pre-insert records (a name in one locale).
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public abstract class AbstractPreInsertData_L : AbstractPreInsertData
    {
        public int LocaleId { get; set; }

        public string Name { get; set; }

        // Takes the id and, in the record's locale, the name; other localized values are kept as text of that locale.
        public override void SetValue(Orm.DataEntity.DynamicObject data)
        {
            base.SetValue(data);
            foreach (string key in new System.Collections.Generic.List<string>(this.Values.Keys))
            {
                LocaleValue text = this.Values[key] as LocaleValue;
                if (text != null)
                {
                    this.Values[key] = text[this.LocaleId];
                }
            }
            this.Name = this.LocaleText("Name");
        }

        protected string LocaleText(string name)
        {
            object value;
            return this.Values.TryGetValue(name, out value) && value != null ? value.ToString() : null;
        }
    }
}
