// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.UserOptionConfig: the user options of a data center (whether phone numbers are kept encrypted ...).
namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class UserOptionConfig
    {
        public bool UserPhoneEncry { get; set; }
    }
}
