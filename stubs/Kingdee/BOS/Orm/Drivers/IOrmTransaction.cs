// Stand-in for the platform's Kingdee.BOS.Orm.Drivers.IOrmTransaction: writes queued by the data managers, run when committed.
using System;

namespace Kingdee.BOS.Orm.Drivers
{
    public interface IOrmTransaction
    {
        void AddSqlTask(Action task);

        void CommitSqlTask();

        void Commit();
    }
}
