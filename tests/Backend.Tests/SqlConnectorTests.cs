using Framework.Dal;
using Xunit;
using Evvinor = EVVINOR.Framework.Dal;

namespace Backend.Tests
{
    /// <summary>
    /// 001's and 003's SqlClient connectors through stubs/SqlServer, which the test command starts
    /// on port 14330.
    /// </summary>
    public class SqlConnectorTests
    {
        /// <summary>
        /// SqlClient takes the port after a comma in the Server value.
        /// </summary>
        const string Sql = "Server=127.0.0.1,14330;Database=devdb;User Id=testuser;Password=your_password;";
        /// <summary>
        /// Port 1 with a two-second connect timeout makes the connection failure appear quickly.
        /// </summary>
        const string NoServer = "Server=127.0.0.1,1;Database=devdb;User Id=testuser;Password=your_password;Connect Timeout=2;";

        [Fact]
        public void FrameworkDal_Jobs()
        {
            SqlDataBaseConnector dal = new SqlDataBaseConnector(Sql);
            // Passes the connector's transaction methods as delegates, with @ named parameters.
            ConnectorChecks.Result(dal, "fs_", "@", dal.BeginTransaction, dal.EndTransaction);
        }

        [Fact]
        public void FrameworkDal_Failures()
        {
            ConnectorChecks.ResultFailures(new SqlDataBaseConnector(Sql), new SqlDataBaseConnector(NoServer));
        }

        [Fact]
        public void Evvinor_Jobs()
        {
            ConnectorChecks.Status(new Evvinor.SqlDataBaseConnector(Sql), "es_", "@");
        }

        [Fact]
        public void Evvinor_Failures()
        {
            ConnectorChecks.StatusFailures(new Evvinor.SqlDataBaseConnector(Sql), new Evvinor.SqlDataBaseConnector(NoServer));
        }
    }
}
