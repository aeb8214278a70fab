/*
 * Extension that reads a typed column value from a data record, returning a caller-supplied
 * default when no usable value exists.
 */
using System;
using System.Data;

namespace Kingdee.BOS.App.Core.Warn
{
    public static class WarnReaderUtils
    {
        /// <summary>
        /// DBNull or null give defaultValue, and a value already of type T is cast directly.
        /// Otherwise Convert.ChangeType is tried, so a decimal 3 read as int gives 3; a failed
        /// conversion is logged and also returns defaultValue.
        /// </summary>
        public static T GetValue<T>(this IDataRecord dr, string fieldName, T defaultValue)
        {
            var rValue = dr[fieldName];
            if (Convert.IsDBNull(rValue) || rValue == null)
            {
                return defaultValue;
            }
            else if (rValue is T)
            {
                return (T)rValue;
            }
            else 
            {
                try
                {
                    object result = Convert.ChangeType(rValue,typeof(T));
                    return (T)result;
                }
                catch (Exception ex)
                {
                    Kingdee.BOS.Log.Logger.Error("WARN", string.Format("get the value convert to the type is error.field:{0},value:{1}", fieldName, rValue), ex);
                    return defaultValue;
                }
            }
        }
    }
}
