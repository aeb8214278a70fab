// Stand-in for the platform's Kingdee.BOS.Authentication.DC.DynamicPasswordInfo: a dynamic password card as stored in T_SEC_DynamicPassword.
namespace Kingdee.BOS.Authentication.DC
{
    public class DynamicPasswordInfo
    {
        public string Id { get; set; }

        public string SerialNumber { get; set; }

        public string SecretKey { get; set; }

        public string ForbidStatus { get; set; }

        public string BindingStatus { get; set; }
    }
}
