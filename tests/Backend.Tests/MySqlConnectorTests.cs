using Framework.Dal;
using Xunit;
using Drasanex = DRASANEX.Framework.Dal;
using Evvinor = EVVINOR.Framework.Dal;

namespace Backend.Tests
{
    /// <summary>001's, 002's and 003's MySQL connectors against the local MariaDB.</summary>
    public class MySqlConnectorTests
    {
        const string NoServer = "Server=127.0.0.1;Port=1;Database=devdb;Uid=testuser;Pwd=your_password;Connection Timeout=2;";

        [Fact]
        public void FrameworkDal_Jobs()
        {
            MySQLDatabaseConnector dal = new MySQLDatabaseConnector(Db.MySql);
            ConnectorChecks.Result(dal, "fm_", "@", dal.BeginTransaction, dal.EndTransaction);
        }

        [Fact]
        public void FrameworkDal_Failures()
        {
            ConnectorChecks.ResultFailures(new MySQLDatabaseConnector(Db.MySql), new MySQLDatabaseConnector(NoServer));
        }

        [Fact]
        public void Drasanex_Jobs()
        {
            ConnectorChecks.Status(new Drasanex.MySQLDatabaseConnector(Db.MySql), "dm_", "@");
        }

        [Fact]
        public void Drasanex_Failures()
        {
            ConnectorChecks.StatusFailures(new Drasanex.MySQLDatabaseConnector(Db.MySql), new Drasanex.MySQLDatabaseConnector(NoServer));
        }

        [Fact]
        public void Evvinor_Jobs()
        {
            ConnectorChecks.Status(new Evvinor.MySQLDatabaseConnector(Db.MySql), "em_", "@");
        }

        [Fact]
        public void Evvinor_Failures()
        {
            ConnectorChecks.StatusFailures(new Evvinor.MySQLDatabaseConnector(Db.MySql), new Evvinor.MySQLDatabaseConnector(NoServer));
        }
    }
}
