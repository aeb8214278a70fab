// Stand-in for the platform's Kingdee.BOS.Orm.Drivers.OrmTransaction: queues the writes handed to it and runs them in order on commit.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Orm.Drivers
{
    public class OrmTransaction : IOrmTransaction
    {
        private readonly Queue<Action> _tasks = new Queue<Action>();

        public void AddSqlTask(Action task)
        {
            _tasks.Enqueue(task);
        }

        public void CommitSqlTask()
        {
            while (_tasks.Count > 0)
            {
                _tasks.Dequeue()();
            }
        }

        public void Commit()
        {
            CommitSqlTask();
        }
    }
}
