// Stand-in for the platform's Kingdee.BOS.App.Data.KDTransactionScope: one database transaction per thread that DBUtils joins.
using System;
using System.Transactions;
using Npgsql;

namespace Kingdee.BOS.App.Data
{
    public class KDTransactionScope : CommonTransactionScope, IDisposable
    {
        [ThreadStatic]
        private static KDTransactionScope current;

        private readonly KDTransactionScope outer;
        private readonly Transaction owner;
        private bool completed;
        private bool disposed;

        public KDTransactionScope(TransactionScopeOption option)
        {
            this.outer = current;
            if (option == TransactionScopeOption.Required && this.outer != null && this.outer.owner != null)
            {
                this.owner = this.outer.owner;
            }
            else if (option != TransactionScopeOption.Suppress)
            {
                this.owner = new Transaction();
            }
            current = this;
        }

        internal static NpgsqlTransaction CurrentTransaction
        {
            get { return current == null || current.owner == null ? null : current.owner.Open(); }
        }

        public override void Complete()
        {
            this.completed = true;
        }

        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }
            this.disposed = true;
            current = this.outer;
            if (this.owner == null)
            {
                return;
            }
            if (!this.completed)
            {
                this.owner.Failed = true;
            }
            if (this.outer == null || this.outer.owner != this.owner)
            {
                this.owner.End();
            }
        }

        private class Transaction
        {
            private NpgsqlConnection connection;
            private NpgsqlTransaction transaction;

            public bool Failed { get; set; }

            public NpgsqlTransaction Open()
            {
                if (this.transaction == null)
                {
                    this.connection = DBUtils.OpenConnection();
                    this.transaction = this.connection.BeginTransaction();
                }
                return this.transaction;
            }

            public void End()
            {
                if (this.transaction == null)
                {
                    return;
                }
                try
                {
                    // A transaction whose connection broke is already over (Npgsql leaves it without a connection); there is nothing left to end.
                    if (this.transaction.Connection == null)
                    {
                        return;
                    }
                    if (this.Failed)
                    {
                        this.transaction.Rollback();
                    }
                    else
                    {
                        this.transaction.Commit();
                    }
                }
                finally
                {
                    this.connection.Dispose();
                    this.transaction = null;
                }
            }
        }
    }
}
