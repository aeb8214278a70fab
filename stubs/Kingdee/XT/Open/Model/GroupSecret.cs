// Stand-in for the platform's Kingdee.XT.Open.Model.GroupSecret: one named secret of a mobile chat platform team.
namespace Kingdee.XT.Open.Model
{
    public class GroupSecret
    {
        public string alias { get; set; }

        public string secret { get; set; }
    }
}
