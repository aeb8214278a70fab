// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.ForumTopicResult: the mobile chat platform forum's answer to a call.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class ForumTopicResult
    {
    }
}
