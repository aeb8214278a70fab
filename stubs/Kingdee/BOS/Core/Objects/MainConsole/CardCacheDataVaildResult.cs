// Stand-in for the platform's Kingdee.BOS.Core.Objects.MainConsole.CardCacheDataVaildResult: whether a card's cached data is to be refreshed.
namespace Kingdee.BOS.Core.Objects.MainConsole
{
    public class CardCacheDataVaildResult
    {
        public bool IngoreUpdate { get; set; }

        public string Remarks { get; set; }
    }
}
