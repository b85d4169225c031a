/*
 * Runs the shared connector checks against three MySQL connector classes on the local MariaDB,
 * each with its own row prefix and the @ marker. NoServer points at port 1 with a two-second
 * timeout, so the unreachable case fails quickly. Two of the classes must also report BIGINT and
 * TEXT columns as long and string.
 */
using System;
using System.Data;
using System.Linq;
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
        /// <summary>
        /// IF NOT EXISTS lets the table stay between runs without an error on the next create.
        /// </summary>
        const string TypedTable = "CREATE TABLE IF NOT EXISTS COLUMN_TYPES (B BIGINT, T TEXT)";
        static readonly Type[] BigintAndText = { typeof(long), typeof(string) };

        [Fact]
        public void FrameworkDal_Jobs()
        {
            MySQLDatabaseConnector dal = new MySQLDatabaseConnector(Db.MySql);
            // The connector's own BeginTransaction and EndTransaction are passed as delegates, so
            // ConnectorChecks can open and end transactions.
            ConnectorChecks.Result(dal, "fm_", "@", dal.BeginTransaction, dal.EndTransaction);
            Db.Run(TypedTable);
            // Types are compared in column order: B as long, T as string.
            Assert.Equal(BigintAndText, dal.GetColumnInformation("COLUMN_TYPES").Cast<DataColumn>().Select(c => c.DataType));
        }

        [Fact]
        public void FrameworkDal_Failures()
        {
            ConnectorChecks.ResultFailures(new MySQLDatabaseConnector(Db.MySql), new MySQLDatabaseConnector(NoServer));
        }

        [Fact]
        public void Drasanex_Jobs()
        {
            // Status takes the EVVINOR interface, so this connector must be assignable to it.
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
            Evvinor.MySQLDatabaseConnector dal = new Evvinor.MySQLDatabaseConnector(Db.MySql);
            ConnectorChecks.Status(dal, "em_", "@");
            Db.Run(TypedTable);
            Assert.Equal(BigintAndText, dal.GetColumnInformation("COLUMN_TYPES").Cast<DataColumn>().Select(c => c.DataType));
        }

        [Fact]
        public void Evvinor_Failures()
        {
            ConnectorChecks.StatusFailures(new Evvinor.MySQLDatabaseConnector(Db.MySql), new Evvinor.MySQLDatabaseConnector(NoServer));
        }
    }
}
