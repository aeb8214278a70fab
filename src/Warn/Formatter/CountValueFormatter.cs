using Kingdee.BOS.Log;
using System;

namespace Kingdee.BOS.App.Core.Warn.Formatter
{
    /// <summary>
    /// 将数值转换为整数
    /// </summary>
    public class CountValueFormatter : ILAppStyleValueFormatter
    {
        public object Format(object val)
        {
            if (val == null)
                return val;
            decimal dec = 0;
            int intVal;
            if (decimal.TryParse(val.ToString(), out dec))
            {
                try
                {
                    intVal = decimal.ToInt32(dec);
                    return intVal;
                }
                catch (OverflowException overex)
                {
                    // Values outside the int range, such as "3000000000", are logged and replaced
                    // by int.MaxValue.
                    Logger.Info("BAS", string.Format("the count ‘{0}’ value is overflow.msg:{1}", val.ToString(), overex.Message));
                    return int.MaxValue;
                }
            }
            else
                return val;
        }
    }
}
