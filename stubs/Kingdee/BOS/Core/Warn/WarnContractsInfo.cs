// Stand-in for the platform's Kingdee.BOS.Core.Warn.WarnContractsInfo: a contact (name, phone) shown with an alert group.
namespace Kingdee.BOS.Core.Warn
{
    public class WarnContractsInfo
    {
        public string Name { get; set; }

        public string Tel { get; set; }
    }
}
