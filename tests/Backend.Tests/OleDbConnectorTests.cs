using System;
using System.Collections;
using System.Data;
using System.Linq;
using Framework.Dal;
using Xunit;
using Evvinor = EVVINOR.Framework.Dal;

namespace Backend.Tests
{
    /// <summary>001's and 003's OLE DB connectors against devdb.example through the OLE DB stand-in.</summary>
    public class OleDbConnectorTests
    {
        [Fact]
        public void FrameworkDal_SelectAndNonQueryPaths()
        {
            Db.Clear("fd_");
            OleDbDataBaseConnector dal = new OleDbDataBaseConnector(Db.OleDb);

            Result insert = dal.ExecuteInsert("Insert into VALX (VAL10,VAL20,VAL30,VAL40) VALUES ('fd_1','a','b','c')");
            Assert.Equal(Result.STATUS.EXECUTE_OK, insert.Status);
            Assert.Equal(1, insert.NumberOfRowsAffected);

            Result insertSafe = dal.ExecuteInsertSafe("Insert into VALX (VAL10,VAL20) VALUES (?, ?)", new[] { "p1", "p2" }, new object[] { "fd_2", "x" });
            Assert.Equal(1, insertSafe.NumberOfRowsAffected);

            Result select = dal.ExecuteSelect("Select * from VALX where VAL10 like 'fd_%' order by VAL10");
            Assert.Equal(Result.STATUS.EXECUTE_OK, select.Status);
            Assert.Equal(new object[] { "fd_1", "a", "b", "c" }, select.ResultDataSet.Tables[0].Rows[0].ItemArray);

            Result byMarker = dal.ExecuteSelectSafe("Select VAL20 from VALX where VAL10 = ?", new[] { "p" }, new object[] { "fd_2" });
            Assert.Equal("x", byMarker.ResultDataSet.Tables[0].Rows[0][0]);
            Result byName = dal.ExecuteSelectSafe("Select VAL10 from VALX where VAL20 = :v20 and VAL10 <> ':no'", new[] { ":v20" }, new object[] { "a" });
            Assert.Equal("fd_1", byName.ResultDataSet.Tables[0].Rows[0][0]);

            Assert.Equal(2, dal.ExecuteUpdate("Update VALX set VAL40='u' where VAL10 like 'fd_%'").NumberOfRowsAffected);
            Assert.Equal(1, dal.ExecuteDeleteSafe("Delete from VALX where VAL10 = :p1", new[] { ":p1" }, new object[] { "fd_2" }).NumberOfRowsAffected);
            Assert.Equal(1, dal.ExecuteDelete("Delete from VALX where VAL10 like 'fd_%'").NumberOfRowsAffected);
            Assert.Equal(0, Db.Count("VAL10 LIKE 'fd_%'"));
        }

        [Fact]
        public void FrameworkDal_StoredProcTransactionsAndSchema()
        {
            Db.Clear("fp_");
            Db.CreateProcedure();
            OleDbDataBaseConnector dal = new OleDbDataBaseConnector(Db.OleDb);

            Assert.Equal(Result.STATUS.EXECUTE_OK, dal.ExecuteStoredProc("valx_put", new[] { "p10" }, new object[] { "fp_proc" }).Status);
            Assert.Equal(1, Db.Count("VAL10 = 'fp_proc' AND VAL20 = 'proc'"));

            Assert.Equal(Result.STATUS.CONNECTION_OK, dal.BeginTransaction().Status);
            Assert.Equal(Result.STATUS.EXECUTE_OK, dal.ExecuteInsert("Insert into VALX (VAL10) VALUES ('fp_rollback')").Status);
            Assert.Equal(1, dal.ExecuteSelect("Select * from VALX where VAL10 = 'fp_rollback'").ResultDataSet.Tables[0].Rows.Count);
            dal.EndTransaction(TRANSACTION.Rollback);
            Assert.False(dal.ActiveTransaction);
            Assert.Equal(0, Db.Count("VAL10 = 'fp_rollback'"));

            dal.BeginTransaction();
            dal.ExecuteNonQuerySafe("Insert into VALX (VAL10) VALUES (?)", new[] { "p" }, new object[] { "fp_commit" });
            dal.EndTransaction(TRANSACTION.Commit);
            Assert.Equal(1, Db.Count("VAL10 = 'fp_commit'"));

            Assert.Contains("VALX", dal.GetTables());
            Assert.DoesNotContain("seq_configuration", dal.GetTables());
            DataColumnCollection columns = dal.GetColumnInformation("VALX");
            Assert.Equal(new[] { "VAL10", "VAL20", "VAL30", "VAL40" }, columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Null(dal.GetColumnInformation("NO_SUCH_TABLE"));
            Db.Clear("fp_");
        }

        [Fact]
        public void FrameworkDal_Failures()
        {
            OleDbDataBaseConnector dal = new OleDbDataBaseConnector(Db.OleDb);
            Result bad = dal.ExecuteSelect("Select * from NO_SUCH_TABLE");
            Assert.Equal(Result.STATUS.EXECUTE_FAILED, bad.Status);
            Assert.Contains("NO_SUCH_TABLE", bad.ResultException.Message);

            Result unequal = dal.ExecuteNonQuerySafe("Delete from VALX where VAL10 = ?", new[] { "a", "b" }, new object[] { "x" });
            Assert.Equal(Result.STATUS.EXECUTE_FAILED, unequal.Status);
            Assert.Equal(Result.STATUS.EXECUTE_FAILED, dal.ExecuteSelectSafe("Select 1 from dual", new[] { "a" }, new object[0]).Status);

            Result noDsn = new OleDbDataBaseConnector(Db.MissingOleDb).ExecuteSelect("Select * from VALX");
            Assert.Equal(Result.STATUS.CONNECTION_FAILED, noDsn.Status);
            Assert.NotNull(noDsn.ResultException);
        }

        [Fact]
        public void Evvinor_ExecuteMethods()
        {
            Db.Clear("ev_");
            Evvinor.OleDbDataBaseConnector dal = new Evvinor.OleDbDataBaseConnector(Db.OleDb);
            var ok = Evvinor.DBResult.DB_STATUS.EXECUTE_OK;

            Assert.Equal(ok, dal.ExecuteInsert("Insert into VALX (VAL10,VAL20) VALUES ('ev_1','a')"));
            Assert.Equal(1, dal.GetNrOfRowsAffected());
            Assert.Equal(ok, dal.ExecuteInsertSafe("Insert into VALX (VAL10,VAL20) VALUES (:a, :b)", new[] { ":a", ":b" }, new object[] { "ev_2", "b" }));
            Assert.Equal(ok, dal.ExecuteNonQuery("Insert into VALX (VAL10,VAL20) VALUES ('ev_3','b')"));

            Assert.Equal(ok, dal.ExecuteSelect("Select VAL10 from VALX where VAL10 like 'ev_%' order by VAL10"));
            Assert.Equal(new object[] { "ev_1", "ev_2", "ev_3" }, dal.GetDataSet().Tables[0].Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.Equal(ok, dal.ExecuteSelectSafe("Select VAL10 from VALX where VAL20 = ? order by VAL10", new[] { "p" }, new object[] { "b" }));
            Assert.Equal(2, dal.GetDataSet().Tables[0].Rows.Count);
            Assert.Equal(ok, dal.ExecuteSelectSafe("Select VAL10 from VALX where VAL10 = :p1", new[] { ":p1" }, new object[] { "ev_1" }));
            Assert.Equal("ev_1", dal.GetDataSet().Tables[0].Rows[0][0]);

            Assert.Equal(ok, dal.ExecuteUpdate("Update VALX set VAL30='u' where VAL20='b'"));
            Assert.Equal(2, dal.GetNrOfRowsAffected());
            Assert.Equal(ok, dal.ExecuteUpdateSafe("Update VALX set VAL30=:v where VAL10=:k", new[] { ":v", ":k" }, new object[] { "w", "ev_1" }));
            Assert.Equal(1, dal.GetNrOfRowsAffected());
            Assert.Equal(ok, dal.ExecuteDeleteSafe("Delete from VALX where VAL30 = ?", new[] { "p" }, new object[] { "u" }));
            Assert.Equal(2, dal.GetNrOfRowsAffected());
            Assert.Equal(ok, dal.ExecuteDelete("Delete from VALX where VAL10 = 'ev_1'"));
            Assert.Equal(1, dal.GetNrOfRowsAffected());
            Assert.Equal(0, Db.Count("VAL10 LIKE 'ev_%'"));
        }

        [Fact]
        public void Evvinor_StoredProcedureSchemaAndFailures()
        {
            Db.Clear("es_");
            Db.CreateProcedure();
            Evvinor.OleDbDataBaseConnector dal = new Evvinor.OleDbDataBaseConnector(Db.OleDb);

            Assert.Equal(Evvinor.DBResult.DB_STATUS.EXECUTE_OK, dal.ExecuteStoredProcedure("valx_put", new ArrayList { "p10" }, new ArrayList { "es_proc" }));
            Assert.Equal("proc", dal.GetDataSet().Tables[0].Rows[0]["VAL20"]);
            Assert.Equal(Evvinor.DBResult.DB_STATUS.EXECUTE_FAILED, dal.ExecuteStoredProcedure("valx_put", new ArrayList { "p10" }, new ArrayList()));
            Assert.Contains("did not match", dal.GetLastErrorMessage());

            Assert.Contains("VALX", dal.GetTables());
            Assert.Equal(new[] { "VAL10", "VAL20", "VAL30", "VAL40" }, dal.GetColumnInformation("VALX").Cast<DataColumn>().Select(c => c.ColumnName));

            Assert.Equal(Evvinor.DBResult.DB_STATUS.EXECUTE_FAILED, dal.ExecuteSelect("Select * from NO_SUCH_TABLE"));
            Assert.Contains("NO_SUCH_TABLE", dal.GetLastErrorMessage());
            Assert.True(dal.TestConnection());

            Evvinor.OleDbDataBaseConnector missing = new Evvinor.OleDbDataBaseConnector(Db.MissingOleDb);
            Assert.Equal(Evvinor.DBResult.DB_STATUS.CONNECTION_FAILED, missing.ExecuteInsert("Insert into VALX (VAL10) VALUES ('es_x')"));
            Assert.False(missing.TestConnection());
            Db.Clear("es_");
        }
    }
}
