/*
 * Reads the print XAML transform settings, which are the parameter key and value pairs stored in
 * T_BOS_PRINTXAMLTRANSFORM, through the context given when the repository was constructed.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.DataEntity;
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.App.Core.Printing
{
    internal class XamlTransformRepository
    {
        private readonly Context _ctx;

        public XamlTransformRepository(Context ctx)
        {
            this._ctx = ctx;
        }

        public DynamicObjectCollection GetXamlTransformConfig()
        {
            var strSql = "SELECT FPARAMKEY, FPARAMVALUE FROM T_BOS_PRINTXAMLTRANSFORM";
            var pars = new List<SqlParam>();

            // The query has no filter and no real parameters, so every row in the table is
            // returned; the empty array only satisfies the parameter list of the call.
            var ret = DBUtils.ExecuteDynamicObject(this._ctx, strSql, null, null, CommandType.Text, pars.ToArray());
            return ret;
        }

    }
}
