// Stand-in for the platform's Kingdee.BOS.Core.Validation.ErrorLevel: how grave a validation error is; a rule's LevelId is one of these numbers (1 is a warning).
namespace Kingdee.BOS.Core.Validation
{
    public enum ErrorLevel
    {
        Error = 0,
        Warning = 1,
        WARNING = Warning,
        FatalError = 2,
        Forbidden = 3,
        SimpleWarning = 4,
        Tip = 5,
        SysError = 6,
        Exception = 7
    }
}
