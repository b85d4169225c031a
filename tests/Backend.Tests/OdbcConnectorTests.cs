/*
 * Runs the shared checks against two ODBC connectors that use a data source name, with ? markers
 * bound by position and the procedure passed in its call escape. The connection string with the
 * missing DSN exercises the connection failure path. The framework connector also goes through the
 * dropped-connection commit check.
 */
using Framework.Dal;
using Xunit;
using Evvinor = EVVINOR.Framework.Dal;

namespace Backend.Tests
{
    /// <summary>001's and 003's ODBC connectors through unixODBC and the MariaDB driver.</summary>
    public class OdbcConnectorTests
    {
        const string Odbc = "DSN=devdb.example;UID=testuser;PWD=your_password;";
        const string NoDsn = "DSN=nosuchdsn;UID=testuser;PWD=your_password;";
        // ODBC takes a procedure in its call escape, not by bare name.
        const string Proc = "{call valx_put(?)}";

        [Fact]
        public void FrameworkDal_Jobs()
        {
            OdbcDataBaseConnector dal = new OdbcDataBaseConnector(Odbc);
            // Proc replaces the bare procedure name, with one ? that binds the single p10 value.
            ConnectorChecks.Result(dal, "fc_", "?", dal.BeginTransaction, dal.EndTransaction, Proc);
            // Runs after Result has ended both of its transactions, so begin here starts a new
            // one.
            ConnectorChecks.CommitOnDroppedConnection(dal, dal.BeginTransaction, dal.EndTransaction);
        }

        [Fact]
        public void FrameworkDal_Failures()
        {
            ConnectorChecks.ResultFailures(new OdbcDataBaseConnector(Odbc), new OdbcDataBaseConnector(NoDsn));
        }

        [Fact]
        public void Evvinor_Jobs()
        {
            ConnectorChecks.Status(new Evvinor.OdbcDataBaseConnector(Odbc), "ec_", "?", Proc);
        }

        [Fact]
        public void Evvinor_Failures()
        {
            ConnectorChecks.StatusFailures(new Evvinor.OdbcDataBaseConnector(Odbc), new Evvinor.OdbcDataBaseConnector(NoDsn));
        }
    }
}
