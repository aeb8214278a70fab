// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BOSField: a field of a business info with the table it lies in.
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.Metadata
{
    public class BOSField
    {
        public BOSField(Field field)
        {
            this.Field = field;
            this.Table = new BOSTable(field.Entity);
        }

        public Field Field { get; private set; }

        public BOSTable Table { get; private set; }
    }
}
