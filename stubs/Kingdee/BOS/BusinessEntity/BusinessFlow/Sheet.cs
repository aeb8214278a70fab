// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.Sheet: the link rows of one bill (its snapshot id and rows).
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    [DataEntityType]
    public class Sheet<T> where T : IDbIdentifier<T>
    {
        public Sheet()
        {
            this.Rows = new Rows<T>();
        }

        [SimpleProperty]
        public string Id { get; set; }

        [CollectionProperty]
        public Rows<T> Rows { get; private set; }

        // Two sheets match by id; null matches only null.
        public static bool EqualsWithId(Sheet<T> x, Sheet<T> y)
        {
            if (x == null || y == null)
            {
                return x == null && y == null;
            }
            return string.Equals(x.Id, y.Id);
        }
    }
}
