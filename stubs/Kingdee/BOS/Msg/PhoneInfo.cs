// Stand-in for the platform's Kingdee.BOS.Msg.PhoneInfo: a receiver and the phone number to reach them at.
namespace Kingdee.BOS.Msg
{
    public class PhoneInfo
    {
        public PhoneInfo()
        {
        }

        public PhoneInfo(long receiverUser, string phone, string receiverName = null)
        {
            ReceiverUser = receiverUser;
            Phone = phone;
            ReceiverName = receiverName;
        }

        public long ReceiverUser { get; set; }

        public string Phone { get; set; }

        public string ReceiverName { get; set; }
    }
}
