// Stand-in for the platform's Kingdee.BOS.Core.Permission.Role: a role, by id.
namespace Kingdee.BOS.Core.Permission
{
    public class Role
    {
        public long Id { get; set; }

        public string Number { get; set; }

        public LocaleValue Name { get; set; }
    }
}
