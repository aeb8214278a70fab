// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.ISqlParam: a named SQL parameter (SqlParam is one).
namespace Kingdee.BOS.Orm.Metadata
{
    public interface ISqlParam
    {
        string Name { get; }

        object Value { get; }
    }
}
