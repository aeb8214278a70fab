// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintLicType: the licence kinds the print service tells apart.
namespace Kingdee.BOS.Core.NotePrint
{
    public enum PrintLicType
    {
        PublicCloud = 0,
        DemoEdition = 1,
        HighEndSubscription = 2,
        HighEndNonSubscription = 3,
        NonHighEndNonSubscription = 4
    }
}
