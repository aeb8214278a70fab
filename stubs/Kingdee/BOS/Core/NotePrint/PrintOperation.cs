// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintOperation: what a print request does; viewing uses up no prints.
namespace Kingdee.BOS.Core.NotePrint
{
    public enum PrintOperation
    {
        View = 0,
        Print = 1,
        Export = 2
    }
}
