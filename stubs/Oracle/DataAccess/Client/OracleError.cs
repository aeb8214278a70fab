// Stand-in for Oracle's Oracle.DataAccess.Client.OracleError (ODP.NET): one error of an OracleException.
namespace Oracle.DataAccess.Client
{
    public class OracleError
    {
        public int Number { get; set; }

        public string Message { get; set; }
    }
}
