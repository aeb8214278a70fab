// Stand-in for the platform's Kingdee.BOS.Contracts.Cvp.ICvpService: the members this library calls through it.
namespace Kingdee.BOS.Contracts.Cvp
{
    public interface ICvpService
    {
        string DeCvp(Context ctx, string fid, string cvpText);
        string EnCvp(Context ctx, string fid, string data);
        bool IsCvpSettingExists(Context ctx, string fid);
        bool CreateCvpSetting(Context ctx, Kingdee.BOS.Core.Cvp.CvpCreateSetting cvpSetting);
    }
}
