// Stand-in for the platform's Kingdee.BOS.Orm.Cvp.AbstractCvpProvider: the base of the data protection providers.
namespace Kingdee.BOS.Orm.Cvp
{
    public abstract class AbstractCvpProvider
    {
        public virtual void InitConfig(CvpConfig config)
        {
        }

        public abstract string DeCvpInfo(CvpSetting cvpSetting);

        public abstract string EnCvpInfo(CvpSetting cvpSetting);
    }
}
