// Stand-in for the platform's Kingdee.BOS.Core.Enums.SupportFunctionStatus: whether a form supports a function (such as permission control).
namespace Kingdee.BOS.Core.Enums
{
    public enum SupportFunctionStatus
    {
        N = 0,
        Y = 1
    }
}
