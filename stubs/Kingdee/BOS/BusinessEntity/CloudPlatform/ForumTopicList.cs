// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.ForumTopicList: a set of forum topics whose state is to change.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class ForumTopicList
    {
    }
}
