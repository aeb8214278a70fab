// Stand-in for the platform's Kingdee.BOS.Core.Objects.MainConsole.MainCFilterParameter: how the main console filters menu items by permission.
namespace Kingdee.BOS.Core.Objects.MainConsole
{
    public class MainCFilterParameter
    {
        public bool isOrgFilter { get; set; }

        public string permissionItemId { get; set; }

        public string strSubSystemId { get; set; }
    }
}
