// Stand-in for the platform's Kingdee.BOS.Msg.EmailProtocol: the protocol a mail server speaks (FMESSAGETYPE).
namespace Kingdee.BOS.Msg
{
    public enum EmailProtocol
    {
        SMTP = 0
    }
}
