// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.WarnNameVariableField: a named variable field of a light-app setting.
namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class WarnNameVariableField : WarnVariableField
    {
        public WarnNameVariableField(string id, string field, string name) : base(id, field)
        {
            this.Name = name;
        }

        // The constructor a JSON object of the field (id, field, key, name) is built with.
        [Newtonsoft.Json.JsonConstructor]
        public WarnNameVariableField(string id, string field, string key, string name) : base(id, field, key)
        {
            this.Name = name;
        }

        public string Name { get; set; }

        public bool IsBaseFiled { get; set; }

        public int Apptype { get; set; }
    }
}
