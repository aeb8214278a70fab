// Stand-in for the platform's Kingdee.BOS.KeyValuePairElement: a key and value entry of the server's configuration.
namespace Kingdee.BOS
{
    public class KeyValuePairElement
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
