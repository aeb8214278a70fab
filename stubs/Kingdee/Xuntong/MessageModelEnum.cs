// Stand-in for the platform's Kingdee.Xuntong.MessageModelEnum: the layout of a news message to the mobile chat platform.
namespace Kingdee.Xuntong
{
    public enum MessageModelEnum
    {
        Txt = 0,
        Image = 1,
        Mixed = 2,
        Markdown = 3
    }
}
