// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.IDbIdentifier: the identity of a bill row in business-flow data (table and entity id).
namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public interface IDbIdentifier<T> where T : IDbIdentifier<T>
    {
        string Tbl { get; set; }

        long EId { get; set; }

        string CId { get; }

        bool Equals(T obj);

        T Clone();
    }
}
