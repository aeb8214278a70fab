// Stand-in for the platform's Kingdee.BOS.Core.Objects.WeiXin.WeiXinMenu: one stored menu entry of a WeChat or chat platform account.
namespace Kingdee.BOS.Core.Objects.WeiXin
{
    public class WeiXinMenu
    {
        public long Id { get; set; }

        public long ParentMenu { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public int Seq { get; set; }

        public string ObjectTypeName { get; set; }
    }
}
