// Stand-in for Oracle's Oracle.DataAccess.Client.OracleErrorCollection (ODP.NET): the errors an OracleException carries.
using System.Collections.Generic;

namespace Oracle.DataAccess.Client
{
    public class OracleErrorCollection : List<OracleError>
    {
    }
}
