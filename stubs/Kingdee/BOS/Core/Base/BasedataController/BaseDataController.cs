// Stand-in for the platform's Kingdee.BOS.Core.Base.BasedataController.BaseDataController: builds the filters that pick the records a base data field may refer to.
using System;
using System.Globalization;
using Kingdee.BOS.Core.Base.BasedataController.Args;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.Base.BasedataController
{
    public class BaseDataController
    {
        // The keys of the fields a referred record is always read with, beside those asked for; the plain controller adds none.
        // The flex items the base-data object uses for the related flex field.
        public virtual System.Collections.Generic.List<Kingdee.BOS.Orm.DataEntity.DynamicObject> GetInUseFlexItemInfo(Context ctx, Kingdee.BOS.Core.Metadata.BusinessInfo info, Kingdee.BOS.Core.Metadata.FieldElement.RelatedFlexGroupField field, Kingdee.BOS.Orm.DataEntity.DynamicObject baseDataObject, string filter, ref int period, ref int item)
        {
            throw new System.NotSupportedException("stand-in: BaseDataController.GetInUseFlexItemInfo");
        }

        public virtual System.Collections.Generic.List<string> GetMustLoadFieldsKey()
        {
            return new System.Collections.Generic.List<string>();
        }

        public virtual string BuildCoreFilterWithId(BuildCoreFilterWithIdArgs e)
        {
            LookUpObject lookUp = e.Field.LookUpObject;
            string pkName = lookUp == null || string.IsNullOrEmpty(lookUp.PkFieldName) ? "FID" : lookUp.PkFieldName;
            return string.Format("{0} = {1}", pkName, Literal(e.PkValue));
        }

        public virtual string BuildCoreFilterWithNumber(BuildCoreFilterWithNumberArgs e)
        {
            LookUpObject lookUp = e.Field.LookUpObject;
            string numberName = lookUp == null || string.IsNullOrEmpty(lookUp.NumberFieldName) ? "FNumber" : lookUp.NumberFieldName;
            return string.Format("{0} = {1}", numberName, Literal(e.Number));
        }

        public virtual string BuildCoreFilterWithField(BuildCoreFilterWithFieldArgs e)
        {
            return string.Format("{0} = {1}", e.FieldKey, Literal(e.FieldValue));
        }

        // Numbers as they are, anything else as a quoted text.
        private static string Literal(object value)
        {
            if (value is int || value is long || value is short || value is decimal)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }
    }
}
