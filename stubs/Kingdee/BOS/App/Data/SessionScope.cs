// Stand-in for the platform's Kingdee.BOS.App.Data.SessionScope: marks a span that uses session tables; here they are plain tables, dropped by DBUtils.DropSessionTemplateTable.
namespace Kingdee.BOS.App.Data
{
    public class SessionScope : ISessionScope
    {
        public void Dispose()
        {
        }
    }
}
