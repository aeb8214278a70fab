/*
 * Distinguishes two data service kinds, with implicit values Qing 0 and IntelligenceDataService 1.
 */
namespace Kingdee.BOS.App.Core
{
    enum DataServiceType
    {
        Qing,
        IntelligenceDataService
    }
}
