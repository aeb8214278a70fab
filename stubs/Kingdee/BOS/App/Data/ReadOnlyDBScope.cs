// Stand-in for the platform's Kingdee.BOS.App.Data.ReadOnlyDBScope: sends the reads inside it to a read-only copy of the database. There is
// one database here, so reads go where all others go.
using System;

namespace Kingdee.BOS.App.Data
{
    public class ReadOnlyDBScope : IDisposable
    {
        public ReadOnlyDBScope()
        {
        }

        public ReadOnlyDBScope(int timeout)
        {
        }

        public void Dispose()
        {
        }
    }
}
