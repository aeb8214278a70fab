// Stand-in for the platform's Kingdee.BOS.Msg.EmailSendType: how a mail server is reached (FEMAILSENDTYPE).
namespace Kingdee.BOS.Msg
{
    public enum EmailSendType
    {
        Normal = 0
    }
}
