// Stand-in for Oracle's Oracle.DataAccess.Client.OracleException (ODP.NET, served by no registry): the error an Oracle
// database reports. This build talks to PostgreSQL only, so nothing throws it.
using System;

namespace Oracle.DataAccess.Client
{
    public class OracleException : Exception
    {
        public int ErrorCode { get; set; }

        public int Number { get; set; }

        public OracleErrorCollection Errors { get; } = new OracleErrorCollection();
    }
}
