// Stand-in for the platform's Kingdee.XT.Open.Model.PersonStatusInfo: a change of state of a mobile chat platform account.
namespace Kingdee.XT.Open.Model
{
    public class PersonStatusInfo
    {
        public string openId { get; set; }

        public string type { get; set; }
    }
}
