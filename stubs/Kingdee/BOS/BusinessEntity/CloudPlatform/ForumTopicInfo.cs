// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.ForumTopicInfo: a tip (forum topic) to post on the mobile chat platform's forum.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class ForumTopicInfo
    {
    }
}
