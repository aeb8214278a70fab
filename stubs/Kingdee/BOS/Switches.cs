// Stand-in for the platform's Kingdee.BOS.Switches: on-off switches of the server, read from the application settings.
namespace Kingdee.BOS
{
    public static class Switches
    {
        // Turns the metadata and reference-object caches off (setting "DisableCache").
        public static readonly Switch DisableCache = new Switch("DisableCache");

        public class Switch
        {
            public Switch(string name)
            {
                this.Name = name;
            }

            public string Name { get; private set; }

            public bool Enabled
            {
                get
                {
                    string value = KDConfiguration.GetValue(this.Name);
                    return value != null && (value.Trim() == "1" || value.Trim().Equals("true", System.StringComparison.OrdinalIgnoreCase));
                }
            }
        }
    }
}
