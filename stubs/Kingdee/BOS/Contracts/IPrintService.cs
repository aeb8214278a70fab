// Stand-in for the platform's Kingdee.BOS.Contracts.IPrintService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.SqlBuilder;
    using Kingdee.BOS.Orm.DataEntity;

    public interface IPrintService
    {
        DynamicObjectCollection GetPrintDataByTemporaryTable(Context ctx, QueryBuilderParemeter parameter, string pkids, string pkName, EnumPkFieldType pkFieldType);
    }
}
