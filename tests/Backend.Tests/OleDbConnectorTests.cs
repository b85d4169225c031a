/*
 * Runs the shared checks against two OLE DB connectors, then tests each with the marker style it
 * was not driven with. The framework connector gets ? in the shared checks but must also accept a
 * named :k parameter, leaving ':no' inside a string literal untouched. The other connector gets :
 * names but must also accept a bare ? bound by position. MissingOleDb names a data source that
 * does not exist, for the connection failure path.
 */
using Framework.Dal;
using Xunit;
using Evvinor = EVVINOR.Framework.Dal;

namespace Backend.Tests
{
    /// <summary>001's and 003's OLE DB connectors against devdb.example through the OLE DB stand-in.</summary>
    public class OleDbConnectorTests
    {
        [Fact]
        public void FrameworkDal_Jobs()
        {
            OleDbDataBaseConnector dal = new OleDbDataBaseConnector(Db.OleDb);
            ConnectorChecks.Result(dal, "fo_", "?", dal.BeginTransaction, dal.EndTransaction);
            ConnectorChecks.CommitOnDroppedConnection(dal, dal.BeginTransaction, dal.EndTransaction);
            // The literal ':no' looks like a parameter; the select finds the row only if the
            // connector binds :k and leaves the quoted text as it is.
            Db.Run("INSERT INTO VALX (VAL10, VAL20) VALUES ('fo_named', ':no')");
            Result byName = dal.ExecuteSelectSafe("Select VAL20 from VALX where VAL10 = :k and VAL20 = ':no'", new[] { ":k" }, new object[] { "fo_named" });
            Assert.Equal(":no", byName.ResultDataSet.Tables[0].Rows[0][0]);
            Db.Clear("fo_");
        }

        [Fact]
        public void FrameworkDal_Failures()
        {
            ConnectorChecks.ResultFailures(new OleDbDataBaseConnector(Db.OleDb), new OleDbDataBaseConnector(Db.MissingOleDb));
        }

        [Fact]
        public void Evvinor_Jobs()
        {
            Evvinor.OleDbDataBaseConnector dal = new Evvinor.OleDbDataBaseConnector(Db.OleDb);
            ConnectorChecks.Status(dal, "eo_", ":");
            Db.Run("INSERT INTO VALX (VAL10) VALUES ('eo_marker')");
            // The name p appears nowhere in the SQL, so the value can only bind by position.
            Assert.Equal(Evvinor.DBResult.DB_STATUS.EXECUTE_OK, dal.ExecuteSelectSafe("Select VAL10 from VALX where VAL10 = ?", new[] { "p" }, new object[] { "eo_marker" }));
            Assert.Equal("eo_marker", dal.GetDataSet().Tables[0].Rows[0][0]);
            Db.Clear("eo_");
        }

        [Fact]
        public void Evvinor_Failures()
        {
            ConnectorChecks.StatusFailures(new Evvinor.OleDbDataBaseConnector(Db.OleDb), new Evvinor.OleDbDataBaseConnector(Db.MissingOleDb));
        }
    }
}
