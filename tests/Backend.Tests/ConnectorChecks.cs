/*
 * Holds shared checks that each connector test class calls with its own connector, row prefix and
 * parameter marker, so every provider goes through the same steps on the VALX table. Result and
 * ResultFailures target connectors that return a Result object from each call. Status and
 * StatusFailures target the other interface, which returns a status and keeps the row count, data
 * set and last error on the instance for later getters. Each job check clears its prefix at the
 * start and the end and recreates the procedure. It verifies the stored rows through Db's separate
 * MySqlClient connection rather than through the connector being tested.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Framework.Dal;
using Xunit;
using Evvinor = EVVINOR.Framework.Dal;

namespace Backend.Tests
{
    /// <summary>
    /// The jobs every connector does, run against VALX on rows whose VAL10 starts with the prefix.
    /// sign is the provider's parameter marker: "?" binds by position, "@" or ":" by name; proc is
    /// how the provider names procedure valx_put.
    /// </summary>
    static class ConnectorChecks
    {
        static string Marker(string sign, string name) { return sign == "?" ? "?" : sign + name; }

        static string[] Names(string sign, params string[] names) { return names.Select(n => sign == "?" ? n : sign + n).ToArray(); }

        /// <summary>
        /// The four VALX columns in table order, compared with the schema returned by
        /// GetColumnInformation.
        /// </summary>
        static readonly string[] ValxColumns = { "VAL10", "VAL20", "VAL30", "VAL40" };

        /// <summary>001: select, safe select, non-query paths, stored procedure, transaction and schema.</summary>
        public static void Result(IDataBaseConnector dal, string prefix, string sign, Func<Result> begin, Action<TRANSACTION> end, string proc = "valx_put")
        {
            // Clearing first keeps rows from an earlier failed run out of the counts; the
            // procedure is created with CREATE OR REPLACE, so it can be created on every call.
            Db.Clear(prefix);
            Db.CreateProcedure();
            Result insert = dal.ExecuteInsert("Insert into VALX (VAL10,VAL20,VAL30,VAL40) VALUES ('" + prefix + "1','a','b','c')");
            Assert.Equal(Framework.Dal.Result.STATUS.EXECUTE_OK, insert.Status);
            Assert.Equal(1, insert.NumberOfRowsAffected);
            // Placeholders and names must agree: positional providers get "?, ?" with names k and
            // v, named ones get @k and @v.
            Result insertSafe = dal.ExecuteInsertSafe("Insert into VALX (VAL10,VAL20) VALUES (" + Marker(sign, "k") + ", " + Marker(sign, "v") + ")",
                Names(sign, "k", "v"), new object[] { prefix + "2", "x" });
            Assert.Equal(1, insertSafe.NumberOfRowsAffected);

            Result select = dal.ExecuteSelect("Select * from VALX where VAL10 like '" + prefix + "%' order by VAL10");
            Assert.Equal(Framework.Dal.Result.STATUS.EXECUTE_OK, select.Status);
            // Ordering by VAL10 puts prefix1 first, so its four values match the plain insert.
            Assert.Equal(new object[] { prefix + "1", "a", "b", "c" }, select.ResultDataSet.Tables[0].Rows[0].ItemArray);
            Result safe = dal.ExecuteSelectSafe("Select VAL20 from VALX where VAL10 = " + Marker(sign, "k"), Names(sign, "k"), new object[] { prefix + "2" });
            Assert.Equal("x", safe.ResultDataSet.Tables[0].Rows[0][0]);

            // Both rows match the prefix, giving 2; the safe delete then removes prefix2, and the
            // last delete removes the one remaining row.
            Assert.Equal(2, dal.ExecuteUpdate("Update VALX set VAL40='u' where VAL10 like '" + prefix + "%'").NumberOfRowsAffected);
            Assert.Equal(1, dal.ExecuteDeleteSafe("Delete from VALX where VAL10 = " + Marker(sign, "k"), Names(sign, "k"), new object[] { prefix + "2" }).NumberOfRowsAffected);
            Assert.Equal(1, dal.ExecuteDelete("Delete from VALX where VAL10 like '" + prefix + "%'").NumberOfRowsAffected);
            // Counted through a separate MySqlClient connection, so the connector's own state
            // cannot affect the answer.
            Assert.Equal(0, Db.Count("VAL10 LIKE @p0", prefix + "%"));

            // ODBC passes its call escape as proc; the procedure inserts a row with VAL20 'proc',
            // which the next count finds.
            Assert.Equal(Framework.Dal.Result.STATUS.EXECUTE_OK, dal.ExecuteStoredProc(proc, Names(sign, "p10"), new object[] { prefix + "proc" }).Status);
            Assert.Equal(1, Db.Count("VAL10 = @p0 AND VAL20 = 'proc'", prefix + "proc"));

            // Statements run between begin and end belong to the transaction. The select on the
            // connector sees the uncommitted row, while the count on another connection after the
            // rollback finds none.
            Assert.Equal(Framework.Dal.Result.STATUS.CONNECTION_OK, begin().Status);
            Assert.Equal(Framework.Dal.Result.STATUS.EXECUTE_OK, dal.ExecuteInsert("Insert into VALX (VAL10) VALUES ('" + prefix + "rollback')").Status);
            Assert.Equal(1, dal.ExecuteSelect("Select * from VALX where VAL10 = '" + prefix + "rollback'").ResultDataSet.Tables[0].Rows.Count);
            end(TRANSACTION.Rollback);
            Assert.Equal(0, Db.Count("VAL10 = @p0", prefix + "rollback"));
            // A second transaction on the same connector, this time committed, with the row
            // written through the Safe non-query.
            begin();
            Assert.Equal(1, dal.ExecuteNonQuerySafe("Insert into VALX (VAL10) VALUES (" + Marker(sign, "k") + ")", Names(sign, "k"), new object[] { prefix + "commit" }).NumberOfRowsAffected);
            end(TRANSACTION.Commit);
            Assert.Equal(1, Db.Count("VAL10 = @p0", prefix + "commit"));

            Assert.Contains("VALX", dal.GetTables());
            // Column names must come back in table order; Cast turns the returned collection into
            // DataColumn items for the comparison.
            Assert.Equal(ValxColumns, dal.GetColumnInformation("VALX").Cast<DataColumn>().Select(c => c.ColumnName));
            Db.Clear(prefix);
        }

        /// <summary>001: a commit on a connection the server has dropped throws, and still ends the transaction.</summary>
        public static void CommitOnDroppedConnection(IDataBaseConnector dal, Func<Result> begin, Action<TRANSACTION> end)
        {
            // The connection id is read through the connector itself, so KILL drops exactly the
            // connection that holds the open transaction.
            begin();
            Db.Run("KILL CONNECTION " + dal.ExecuteSelect("Select CONNECTION_ID()").ResultDataSet.Tables[0].Rows[0][0]);
            // The commit must throw rather than report a failed status.
            Assert.ThrowsAny<Exception>(() => end(TRANSACTION.Commit));
            // A later statement succeeding shows that the connector works again after the failed
            // commit.
            Assert.Equal(Framework.Dal.Result.STATUS.EXECUTE_OK, dal.ExecuteNonQuery("Delete from VALX where 1=0").Status);
        }

        /// <summary>001: a bad statement, unequal parameter arrays and a server that cannot be reached.</summary>
        public static void ResultFailures(IDataBaseConnector dal, IDataBaseConnector unreachable)
        {
            // A missing table gives EXECUTE_FAILED, and the server's message is kept in
            // ResultException instead of being thrown to the caller.
            Result bad = dal.ExecuteSelect("Select * from NO_SUCH_TABLE");
            Assert.Equal(Framework.Dal.Result.STATUS.EXECUTE_FAILED, bad.Status);
            Assert.Contains("NO_SUCH_TABLE", bad.ResultException.Message);
            // Two names against one value, and one name against no value, both come back as
            // EXECUTE_FAILED.
            Assert.Equal(Framework.Dal.Result.STATUS.EXECUTE_FAILED, dal.ExecuteNonQuerySafe("Delete from VALX", new[] { "a", "b" }, new object[] { "x" }).Status);
            Assert.Equal(Framework.Dal.Result.STATUS.EXECUTE_FAILED, dal.ExecuteSelectSafe("Select * from VALX", new[] { "a" }, new object[0]).Status);

            // A connection that cannot be opened is told apart from a failing statement by
            // CONNECTION_FAILED.
            Result noServer = unreachable.ExecuteNonQuery("Delete from VALX where 1=0");
            Assert.Equal(Framework.Dal.Result.STATUS.CONNECTION_FAILED, noServer.Status);
            Assert.NotNull(noServer.ResultException);
        }

        /// <summary>003 (and 002's MySQL): every execute method with its row count, stored procedure and schema.</summary>
        public static void Status(Evvinor.IDataBaseConnector dal, string prefix, string sign, string proc = "valx_put")
        {
            Db.Clear(prefix);
            Db.CreateProcedure();
            var ok = Evvinor.DBResult.DB_STATUS.EXECUTE_OK;
            // Built once and reused; with "?" both are "?", so the names passed below must follow
            // their order in each statement.
            string k = Marker(sign, "k"), v = Marker(sign, "v");

            Assert.Equal(ok, dal.ExecuteInsert("Insert into VALX (VAL10,VAL20) VALUES ('" + prefix + "1','a')"));
            // GetNrOfRowsAffected reports the last execute call, so it is read straight after each
            // call.
            Assert.Equal(1, dal.GetNrOfRowsAffected());
            Assert.Equal(ok, dal.ExecuteInsertSafe("Insert into VALX (VAL10,VAL20) VALUES (" + k + ", " + v + ")", Names(sign, "k", "v"), new object[] { prefix + "2", "b" }));
            Assert.Equal(ok, dal.ExecuteNonQuery("Insert into VALX (VAL10,VAL20) VALUES ('" + prefix + "3','b')"));
            Assert.Equal(1, dal.GetNrOfRowsAffected());

            Assert.Equal(ok, dal.ExecuteSelect("Select VAL10 from VALX where VAL10 like '" + prefix + "%' order by VAL10"));
            // GetDataSet holds the result of the last select; in VAL10 order the rows are prefix1,
            // prefix2 and prefix3.
            Assert.Equal(new object[] { prefix + "1", prefix + "2", prefix + "3" }, dal.GetDataSet().Tables[0].Rows.Cast<DataRow>().Select(r => r[0]));
            // Rows prefix2 and prefix3 have VAL20 'b', so two rows match.
            Assert.Equal(ok, dal.ExecuteSelectSafe("Select VAL10 from VALX where VAL20 = " + v + " and VAL10 like '" + prefix + "%'", Names(sign, "v"), new object[] { "b" }));
            Assert.Equal(2, dal.GetDataSet().Tables[0].Rows.Count);

            // Sets VAL30 to 'u' on the two 'b' rows; the safe update then sets prefix1 to 'w',
            // with names given in SQL order, v before k.
            Assert.Equal(ok, dal.ExecuteUpdate("Update VALX set VAL30='u' where VAL20='b' and VAL10 like '" + prefix + "%'"));
            Assert.Equal(2, dal.GetNrOfRowsAffected());
            Assert.Equal(ok, dal.ExecuteUpdateSafe("Update VALX set VAL30=" + v + " where VAL10=" + k, Names(sign, "v", "k"), new object[] { "w", prefix + "1" }));
            Assert.Equal(1, dal.GetNrOfRowsAffected());
            // Removes the two 'u' rows, which leaves only prefix1 for the last delete.
            Assert.Equal(ok, dal.ExecuteDeleteSafe("Delete from VALX where VAL30 = " + v + " and VAL10 like '" + prefix + "%'", Names(sign, "v"), new object[] { "u" }));
            Assert.Equal(2, dal.GetNrOfRowsAffected());
            Assert.Equal(ok, dal.ExecuteDelete("Delete from VALX where VAL10 = '" + prefix + "1'"));
            Assert.Equal(1, dal.GetNrOfRowsAffected());
            Assert.Equal(0, Db.Count("VAL10 LIKE @p0", prefix + "%"));

            // This interface takes ArrayLists; the procedure's closing SELECT fills GetDataSet, so
            // the first row shows VAL20 'proc'.
            Assert.Equal(ok, dal.ExecuteStoredProcedure(proc, new ArrayList(Names(sign, "p10")), new ArrayList { prefix + "proc" }));
            Assert.Equal("proc", dal.GetDataSet().Tables[0].Rows[0]["VAL20"]);
            // A second call on the same instance shows the first left the connection usable.
            Assert.Equal(ok, dal.ExecuteSelect("Select * from VALX where VAL10 = '" + prefix + "proc'"));

            Assert.True(dal.TestConnection());
            Assert.Contains("VALX", dal.GetTables());
            Assert.Equal(ValxColumns, dal.GetColumnInformation("VALX").Cast<DataColumn>().Select(c => c.ColumnName));
            Db.Clear(prefix);
        }

        /// <summary>003 (and 002's MySQL): a bad statement, unequal procedure lists and a server that cannot be reached.</summary>
        public static void StatusFailures(Evvinor.IDataBaseConnector dal, Evvinor.IDataBaseConnector unreachable)
        {
            // The error text stays on the instance and is read with GetLastErrorMessage after the
            // failing call.
            Assert.Equal(Evvinor.DBResult.DB_STATUS.EXECUTE_FAILED, dal.ExecuteSelect("Select * from NO_SUCH_TABLE"));
            Assert.Contains("NO_SUCH_TABLE", dal.GetLastErrorMessage());
            // One name against an empty value list must fail, with a message about the mismatch.
            Assert.Equal(Evvinor.DBResult.DB_STATUS.EXECUTE_FAILED, dal.ExecuteStoredProcedure("valx_put", new ArrayList { "p10" }, new ArrayList()));
            Assert.Contains("did not match", dal.GetLastErrorMessage());

            // With no server the status is CONNECTION_FAILED, and the message must not contain the
            // password from the connection string.
            Assert.Equal(Evvinor.DBResult.DB_STATUS.CONNECTION_FAILED, unreachable.ExecuteInsert("Insert into VALX (VAL10) VALUES ('never')"));
            Assert.DoesNotContain("your_password", unreachable.GetLastErrorMessage());
            Assert.False(unreachable.TestConnection());
            // After TestConnection returns false, the stored message starts with "error: ".
            Assert.StartsWith("error: ", unreachable.GetLastErrorMessage());
        }
    }
}
