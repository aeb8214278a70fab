/*
 * Declares a server object whose only member, its constructor, hands the context to
 * AppServerObject.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.AppServer;

namespace Kingdee.BOS.App.Core.Convertible.UnitConvert
{
    public class UnitConvertService : AppServerObject
    {
        public UnitConvertService(Context ctx) : base(ctx)
        {

        }
    }
}
