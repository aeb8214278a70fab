// Stand-in for the platform's Kingdee.BOS.Scripting.ExpressionKind: how a formula text is read.
namespace Kingdee.BOS.Scripting
{
    public enum ExpressionKind
    {
        Formula,
        Command,
        UserFormula,
        AssignBill,
        Contains_Flag
    }
}
