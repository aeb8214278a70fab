// Stand-in for the platform's Kingdee.BOS.Core.Permission.Organization: an organisation a user may work in.
namespace Kingdee.BOS.Core.Permission
{
    public class Organization
    {
        public long Id { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }
    }
}
