// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SystemElement.MenuPublishInfo: a form published (or to publish) as a console menu item.
namespace Kingdee.BOS.Core.Metadata.SystemElement
{
    public class MenuPublishInfo
    {
        public string DetailFuncID { get; set; }

        public string SubFuncID { get; set; }

        public string FormName { get; set; }

        public string FormID { get; set; }

        public int PublishType { get; set; }
    }
}
