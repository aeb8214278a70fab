// Stand-in for the platform's Kingdee.BOS.Contracts.IPreInsertDataServiceInXML, a service that writes one kind of pre-insert XML records.
namespace Kingdee.BOS.Contracts
{
    public interface IPreInsertDataServiceInXML
    {
        // The records of that kind as the XML of a script, and writing such records back.
        string Generate(Context ctx, object para);

        System.Collections.Generic.List<Kingdee.BOS.Core.Metadata.PreInsertData.ExecuteResult> Execute(Context ctx, object para);
    }
}
