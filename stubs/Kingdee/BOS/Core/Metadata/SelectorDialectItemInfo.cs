// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SelectorDialectItemInfo: a selected SQL text that the query takes as it is.
namespace Kingdee.BOS.Core.Metadata
{
    public class SelectorDialectItemInfo : SelectorItemInfo
    {
        public SelectorDialectItemInfo(string sql)
            : base(sql)
        {
        }

        public string GetSelectString()
        {
            return this.Key;
        }
    }
}
