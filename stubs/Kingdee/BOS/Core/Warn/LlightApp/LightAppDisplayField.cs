// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.LightAppDisplayField: a field shown in a light-app alert, with its style.
namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class LightAppDisplayField : WarnNameVariableField
    {
        public LightAppDisplayField(string id, string field, string name) : base(id, field, name)
        {
        }

        public string Color { get; set; }

        public string NumberDisplay { get; set; }

        public int FieldType { get; set; }

        public string StringVariableType { get; set; }
    }
}
