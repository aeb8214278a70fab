// Stand-in for the platform's Kingdee.BOS.BizTipsInfo.IBizTipsInfo: a business tip found for an error (its number and message).
namespace Kingdee.BOS.BizTipsInfo
{
    public interface IBizTipsInfo
    {
        string Number { get; }

        object Message { get; }
    }
}
