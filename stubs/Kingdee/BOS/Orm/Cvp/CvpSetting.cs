// Stand-in for the platform's Kingdee.BOS.Orm.Cvp.CvpSetting: a value to protect or unprotect and the provider to do it.
namespace Kingdee.BOS.Orm.Cvp
{
    public class CvpSetting
    {
        public CvpSetting()
        {
        }

        public CvpSetting(string cvpProviderId, object data)
        {
            this.CvpProviderId = cvpProviderId;
            this.Data = data;
        }

        public string CvpProviderId { get; set; }

        public object Data { get; set; }
    }
}
