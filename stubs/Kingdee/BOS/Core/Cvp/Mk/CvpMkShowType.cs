// Stand-in for the platform's Kingdee.BOS.Core.Cvp.Mk.CvpMkShowType: where a masked value is shown.
namespace Kingdee.BOS.Core.Cvp.Mk
{
    public enum CvpMkShowType
    {
        Application = 0,
        LanguageMk = 1
    }
}
