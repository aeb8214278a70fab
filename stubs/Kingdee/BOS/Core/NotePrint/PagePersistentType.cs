// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PagePersistentType: who keeps a print task's pages (stored as a byte).
namespace Kingdee.BOS.Core.NotePrint
{
    public enum PagePersistentType : byte
    {
        LocalDB = 0,
        MoveRpt = 1,
        BackgroundPrintSave = 2
    }
}
