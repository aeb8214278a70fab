// Stand-in for the platform's Kingdee.BOS.QyWeiXin.Entities.Article: one article of an enterprise WeChat news message.
namespace Kingdee.BOS.QyWeiXin.Entities
{
    public class Article
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public string Url { get; set; }

        public string PicUrl { get; set; }
    }
}
