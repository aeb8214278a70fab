// Stand-in for the platform's Kingdee.BOS.BusinessEntity.StaffPost.PostRoleConfig: the switches of the post and role integration (system parameter BOS_POSTROLEINTEGRATION).
namespace Kingdee.BOS.BusinessEntity.StaffPost
{
    public class PostRoleConfig
    {
        public bool IsAutoSetRole { get; set; }

        public bool IsAutoSetGroup { get; set; }
    }
}
