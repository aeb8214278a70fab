// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintType: the kinds of print (note templates, Excel templates, the local control).
namespace Kingdee.BOS.Core.NotePrint
{
    public enum PrintType
    {
        Note = 0,
        FileExcel = 1,
        LocalCtrl = 2
    }
}
