/*
 * Reads a source value for a conversion: by default the PropertyName value of the first object in
 * DataObjects, with a helper for subclasses that reads a decimal field and treats DBNull as zero.
 */
using Kingdee.BOS.Orm.DataEntity;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Kingdee.BOS.App.Core.Convertible.GetSourceFieldValue
{
    public class AutoMode
    {
        public string PropertyName { protected get; set; }
        public List<DynamicObject> DataObjects { protected get; set; }
        public virtual object SoureValue()
        {
            // FirstOrDefault gives null on an empty list, so at least one object is needed before
            // the property is indexed.
            DynamicObject dataObject = DataObjects.FirstOrDefault();
            return dataObject[this.PropertyName];
        }

        protected decimal GetDeciamlFieldValue(string fieldName, DynamicObject obj)
        {
            //值为NUll的时候，就转成0
            if (obj[fieldName] != DBNull.Value)
            {
                return Convert.ToDecimal(obj[fieldName]);
            }
            return 0;
        }
    }
}
