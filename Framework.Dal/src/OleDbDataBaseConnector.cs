using System;
using System.Text;
using System.Data;


namespace Framework.Dal
{
    /// <summary>
    /// Wraps one OleDbConnection and at most one open transaction. An instance is not meant to be
    /// shared by callers who don't coordinate their transactions.
    /// </summary>
    public class OleDbDataBaseConnector:IDataBaseConnector
    {
        private System.Data.OleDb.OleDbConnection connection;
        private System.Data.OleDb.OleDbTransaction transaction;

        /// <summary>
        /// While true, every Execute method leaves the connection open and enlists its command in
        /// the current transaction instead of opening and closing per call.
        /// </summary>
        public bool ActiveTransaction
        {
            get { return activetransaction; }
        }bool activetransaction = false;


        public OleDbDataBaseConnector(string connectionstring)
        {
            connection = new System.Data.OleDb.OleDbConnection(connectionstring);
        }

        #region Transaction
        /// <summary>
        /// Opens the connection and keeps it open until EndTransaction. Calling this again while a
        /// transaction is active fails on Open, and the failure is reported as CONNECTION_FAILED.
        /// </summary>
        public Result BeginTransaction() 
        {
            Result result = new Result();

            try
            {
                connection.Open();
                transaction = connection.BeginTransaction();
                activetransaction = true;
                result.Status = Result.STATUS.CONNECTION_OK;
            }
            catch (Exception ex)
            {
                // Closes a connection this call opened; the connection of an active transaction
                // stays open.
                if (!activetransaction && connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }
                result.Status = Result.STATUS.CONNECTION_FAILED;
                result.ResultException = ex;
            }

            return result;
        }

        /// <summary>
        /// Requires an earlier successful BeginTransaction. Without one, transaction is null and
        /// Commit or Rollback throws.
        /// </summary>
        public void EndTransaction(TRANSACTION transactionend) 
        {
            try
            {
                switch (transactionend)
                {
                    case TRANSACTION.Commit:
                        transaction.Commit();
                        break;
                    case TRANSACTION.Rollback:
                        transaction.Rollback();
                        break;
                    // Any value other than Commit is treated as a rollback, so an unknown value never
                    // commits.
                    default:
                        transaction.Rollback();
                        break;
                }
            }
            finally
            {
                // The flag is cleared before Close, so later calls go back to opening and closing per
                // call. This runs even if Commit throws.
                activetransaction = false;
                if (connection.State == System.Data.ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }
        #endregion

        #region Stored proc
        /// <summary>
        /// Will execute a stored procedure without parameteres
        /// </summary>
        /// <param name="ProcName">Name of stored procedures</param>
        /// <returns>A result object with the result of the procedure call</returns>
        public Result ExecuteStoredProc(string ProcName)
        {
            return ExecuteStoredProc(ProcName, null, null);
        }

        /// <summary>
        /// Will execute a stored procedure with parameteres
        /// </summary>
        /// <param name="ProcName">Name of stored procedures</param>
        /// <returns>A result object with the result of the procedure call</returns>
        public Result ExecuteStoredProc(string ProcName, string[] paramnames, object[] paramvals)
        {
            Result result = new Result();

            try
            {
                // Outside a transaction each call owns the connection for its own duration. Inside
                // one, the connection was already opened by BeginTransaction.
                if (!activetransaction)
                { connection.Open(); }
                // CONNECTION_OK is set first, so a Result that stays CONNECTION_OK would mean the
                // command step never reported back. The inner try/catch always overwrites it with
                // EXECUTE_OK or EXECUTE_FAILED.
                result.Status = Result.STATUS.CONNECTION_OK;
                try
                {
                    System.Data.OleDb.OleDbCommand cmd = connection.CreateCommand();
                    // ADO.NET requires commands on a connection with a pending transaction to
                    // carry that transaction, or execution throws.
                    if (activetransaction) { cmd.Transaction = transaction; }
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = ProcName;
                    // Only paramnames is checked. If paramvals is null or shorter, the indexer
                    // throws and the call reports EXECUTE_FAILED.
                    if (paramnames != null)
                    {
                        for (int i = 0; i < paramnames.Length; i++)
                        {
                            cmd.Parameters.AddWithValue(paramnames[i], paramvals[i]);
                        }
                    }


                    // The affected-row count is discarded here, so NumberOfRowsAffected stays 0
                    // for stored procedures.
                    cmd.ExecuteNonQuery();
                    result.Status = Result.STATUS.EXECUTE_OK;
                }
                catch (Exception ex)
                {
                    result.ResultException = ex;
                    result.Status = Result.STATUS.EXECUTE_FAILED;
                }
                finally
                {
                    // The connection is closed in finally so a failed command never leaves it open
                    // outside a transaction. Inside a transaction it must stay open for
                    // EndTransaction.
                    if (!activetransaction)
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                result.ResultException = ex;
                result.Status = Result.STATUS.CONNECTION_FAILED;
            }

            return result;
        }

        #endregion

        #region SELECT

        /// <summary>
        /// Executes a SQL query
        /// </summary>
        /// <param name="Select_SQL">SELECT statement to execute</param>
        /// <returns>A result object containing result</returns>
        public Result ExecuteSelect(System.Text.StringBuilder Select_SQL)
        {
            return ExecuteSelect(Select_SQL.ToString());
        }

        /// <summary>
        /// Executes a SQL query
        /// </summary>
        /// <param name="Select_SQL">Safe SELECT statement to execute</param>
        /// <returns>A result object containing result</returns>
        public Result ExecuteSelectSafe(System.Text.StringBuilder Select_SQL, string[] paramnames, object[] paramvals)
        {
            return ExecuteSelectSafe(Select_SQL.ToString(), paramnames, paramvals);
        }
        /// <summary>
        /// Executes a SQL query
        /// </summary>
        /// <param name="Select_SQL">Select statement to execute</param>
        /// <returns>A result object containing result</returns>
        public Result ExecuteSelect(string Select_SQL)
        {
            Result result = new Result();

            try
            {
                if (!activetransaction)
                { connection.Open(); }
                result.Status = Result.STATUS.CONNECTION_OK;
                try
                {
                    System.Data.OleDb.OleDbCommand cmd = connection.CreateCommand();
                    if (activetransaction) { cmd.Transaction = transaction; }
                    cmd.CommandText = Select_SQL;
                    cmd.CommandType = CommandType.Text;

                    System.Data.OleDb.OleDbDataAdapter da = new System.Data.OleDb.OleDbDataAdapter(cmd);

                    // Fill adds one table per result set to the Result's DataSet. On failure,
                    // partially filled tables may remain.
                    da.Fill(result.ResultDataSet);

                    result.Status = Result.STATUS.EXECUTE_OK;


                }
                catch (Exception ex)
                {
                    result.ResultException = ex;
                    result.Status = Result.STATUS.EXECUTE_FAILED;
                }
                finally
                {
                    if (!activetransaction)
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                result.ResultException = ex;
                result.Status = Result.STATUS.CONNECTION_FAILED;
            }

            return result;
        }
        /// <summary>
        /// Executes a SQL query
        /// </summary>
        /// <param name="Select_SQL">Safe Select statement to execute</param>
        /// <returns>A result object containing result</returns>
        public Result ExecuteSelectSafe(string Select_SQL, string[] paramnames, object[] paramvals)
        {
            Result result = new Result();

            try
            {
                if (!activetransaction)
                { connection.Open(); }
                result.Status = Result.STATUS.CONNECTION_OK;
                try
                {
                    System.Data.OleDb.OleDbCommand cmd = connection.CreateCommand();
                    if (activetransaction) { cmd.Transaction = transaction; }
                    cmd.CommandText = Select_SQL;
                    cmd.CommandType = CommandType.Text;
                    // If either array is null, both are treated as empty, so the SQL runs with no
                    // parameters at all.
                    if (!(paramnames != null && paramvals != null))
                    {
                        paramnames = new string[0];
                        paramvals = new object[0];
                    }

                    // A length mismatch is reported as EXECUTE_FAILED through the catch below
                    // rather than thrown to the caller.
                    if (paramnames.Length != paramvals.Length)
                    {
                        throw new Exception("Parameter name and parameter value arrays need to have the same length");
                    }
                    // OLE DB binds parameters by position (the ? markers), not by name, so the
                    // order of the arrays must match the order of the markers in the SQL.
                    for (int i = 0; i < paramnames.Length; i++)
                        cmd.Parameters.AddWithValue(paramnames[i], paramvals[i]);


                    System.Data.OleDb.OleDbDataAdapter da = new System.Data.OleDb.OleDbDataAdapter(cmd);

                    da.Fill(result.ResultDataSet);

                    result.Status = Result.STATUS.EXECUTE_OK;

                }
                catch (Exception ex)
                {
                    result.ResultException = ex;
                    result.Status = Result.STATUS.EXECUTE_FAILED;
                }
                finally
                {
                    if (!activetransaction)
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                result.ResultException = ex;
                result.Status = Result.STATUS.CONNECTION_FAILED;
            }

            return result;
        }
        #endregion

        #region INSERT
        public Result ExecuteInsert(System.Text.StringBuilder Insert_SQL)
        {
            return ExecuteNonQuery(Insert_SQL.ToString());
        }

        /// <summary>
        /// Executes a safe INSERT statement
        /// </summary>
        /// <param name="Insert_SQL">SQL Insert string to execute</param>
        /// <returns>Result object containing insert result</returns>
        public Result ExecuteInsertSafe(System.Text.StringBuilder Insert_SQL, string[] paramnames, object[] paramvals)
        {
            return ExecuteNonQuerySafe(Insert_SQL.ToString(), paramnames, paramvals);
        }
        public Result ExecuteInsert(string Insert_SQL)
        {
            return ExecuteNonQuery(Insert_SQL);

        }
        /// <summary>
        /// Executes a safe INSERT statement
        /// </summary>
        /// <param name="Insert_SQL">SQL Insert string to execute</param>
        /// <returns>Result object containing insert result</returns>
        public Result ExecuteInsertSafe(string Insert_SQL, string[] paramnames, object[] paramvals)
        {
            return ExecuteNonQuerySafe(Insert_SQL, paramnames, paramvals);
        }
        #endregion

        #region UPDATE
        /// <summary>
        /// Executes a SQL query an update statement
        /// </summary>
        /// <param name="Update_SQL">SQL Update statement</param>
        /// <returns>A result object containing update result</returns>
        public Result ExecuteUpdate(System.Text.StringBuilder Update_SQL)
        {
            return ExecuteNonQuery(Update_SQL.ToString());
        }
        /// <summary>
        /// Executes a SQL query an UPDATE statement
        /// </summary>
        /// <param name="Update_SQL">Safe SQL Update statement</param>
        /// <returns>A result object containing update result</returns>
        public Result ExecuteUpdateSafe(System.Text.StringBuilder Update_SQL, string[] paramnames, object[] paramvals)
        {
            return ExecuteNonQuerySafe(Update_SQL.ToString(), paramnames, paramvals);
        }

        public Result ExecuteUpdate(string Update_SQL)
        {
            return ExecuteNonQuery(Update_SQL);
        }

        /// <summary>
        /// Executes a SQL query an UPDATE statement
        /// </summary>
        /// <param name="Update_SQL">Safe SQL Update statement</param>
        /// <returns>A result object containing update result</returns>
        public Result ExecuteUpdateSafe(string Update_SQL, string[] paramnames, object[] paramvals)
        {
            return ExecuteNonQuerySafe(Update_SQL, paramnames, paramvals);
        }
        #endregion

        #region DELETE
        /// <summary>
        /// Executes a DELETE statement
        /// </summary>
        /// <param name="Delete_SQL">A SQL Delete statement</param>
        /// <returns>A result object containing Delete result</returns>
        public Result ExecuteDelete(System.Text.StringBuilder Delete_SQL)
        {
            return ExecuteNonQuery(Delete_SQL.ToString());
        }
        /// <summary>
        /// Executes a safe Delete query
        /// </summary>
        /// <param name="Delete_SQL">Safe Delete SQL</param>
        /// <returns>A result object containing Delete result</returns>
        public Result ExecuteDeleteSafe(System.Text.StringBuilder Delete_SQL, string[] paramnames, object[] paramvals)
        {
            return ExecuteNonQuerySafe(Delete_SQL.ToString(), paramnames, paramvals);
        }

        /// <summary>
        /// Executes a DELETE statement
        /// </summary>
        /// <param name="Delete_SQL">A SQL Delete statement</param>
        /// <returns>A result object containing Delete result</returns>
        public Result ExecuteDelete(string Delete_SQL)
        {
            return ExecuteNonQuery(Delete_SQL);
        }

        /// <summary>
        /// Executes a safe DELETE statement
        /// </summary>
        /// <param name="Delete_SQL">Safe SQL query</param>
        /// <returns>A result object containing Delete result</returns>
        public Result ExecuteDeleteSafe(string Delete_SQL, string[] paramnames, object[] paramvals)
        {
            return ExecuteNonQuerySafe(Delete_SQL, paramnames, paramvals);
        }
        #endregion

        #region NonQuery
        /// <summary>
        /// Executes a SQL query using NonQuery and returns the number of affected rows and a string containing error messages if any
        /// </summary>
        /// <param name="SQL">SQL query to execute together with any potential errormessages</param>
        /// <returns>A result object containing information about affected rows and failure</returns>
        public Result ExecuteNonQuery(string SQL)
        {
            Result result = new Result();

            


            try
            {
                if (!activetransaction)
                { connection.Open(); }
                result.Status = Result.STATUS.CONNECTION_OK;
                try
                {
                    System.Data.OleDb.OleDbCommand cmd = connection.CreateCommand();
                    if (activetransaction) { cmd.Transaction = transaction; }
                    cmd.CommandText = SQL;
                    cmd.CommandType = CommandType.Text;
                    // For statements that are not INSERT, UPDATE or DELETE the provider returns
                    // -1.
                    result.NumberOfRowsAffected = cmd.ExecuteNonQuery();
                    result.Status = Result.STATUS.EXECUTE_OK;

                }
                catch (Exception ex)
                {
                    result.ResultException = ex;
                    result.Status = Result.STATUS.EXECUTE_FAILED;
                }
                finally
                {
                    if (!activetransaction)
                    {
                        connection.Close(); 
                    }
                }
            }
            catch (Exception ex)
            {
                result.ResultException = ex;
                result.Status = Result.STATUS.CONNECTION_FAILED;
            }

            return result;
        }

        /// <summary>
        /// Executes a safe SQL statement that does not need a result returned
        /// </summary>
        /// <param name="SQL">Safe SQL to execute</param>
        /// <returns>A result object containing information about affected rows and failure</returns>
        public Result ExecuteNonQuerySafe(string SQL,string[] paramnames,object[] paramvals)
        {
            Result result = new Result();

            // Records the SQL and both arrays before execution, so Result.SQLConstructed can show
            // them even when execution fails. The arrays stored are the caller's originals, which
            // may be null.
            result.SQL = SQL;
            result.ParameterNames = paramnames;
            result.ParameterValues = paramvals;


            try
            {
                if (!activetransaction)
                { connection.Open(); }
                result.Status = Result.STATUS.CONNECTION_OK;
                try
                {
                    System.Data.OleDb.OleDbCommand cmd = connection.CreateCommand();
                    if (activetransaction) { cmd.Transaction = transaction; }
                    cmd.CommandText = SQL;
                    cmd.CommandType = CommandType.Text;

                    if (!(paramnames != null && paramvals != null))
                    {
                        paramnames = new string[0];
                        paramvals = new object[0];
                    }

                    if (paramnames.Length != paramvals.Length)
                    {
                        throw new Exception("Parameter name and parameter value arrays need to have the same length");
                    }
                    for (int i = 0; i < paramnames.Length; i++)
                        cmd.Parameters.AddWithValue(paramnames[i], paramvals[i]);

                    result.NumberOfRowsAffected = cmd.ExecuteNonQuery();
                    result.Status = Result.STATUS.EXECUTE_OK;

                }
                catch (Exception ex)
                {
                    result.ResultException = ex;
                    result.Status = Result.STATUS.EXECUTE_FAILED;
                }
                finally
                {
                    if (!activetransaction)
                    {
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                result.ResultException = ex;
                result.Status = Result.STATUS.CONNECTION_FAILED;
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Unlike the Execute methods, this throws on failure. It also opens the connection
        /// unconditionally, so it fails while a transaction is active.
        /// </summary>
        public string[] GetTables()
        {
            connection.Open();
            DataTable dt;
            try
            {
                dt = connection.GetSchema("Tables");
            }
            finally
            {
                connection.Close();
            }
            string[] tables = new string[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Column index 2 of the "Tables" schema collection is TABLE_NAME. Concatenating
                // with "" turns DBNull into an empty string.
                tables[i] = "" + dt.Rows[i][2];
            }
            return tables;
        }

        /// <summary>
        /// Returns the columns of the table, read from a select that returns no rows, or null when
        /// the name cannot be quoted or the select fails.
        /// </summary>
        public DataColumnCollection GetColumnInformation(string tablename)
        {
            string quotedname;
            try
            {
                connection.Open();
                try
                {
                    // Quoting follows the provider's own rules, which needs an open connection.
                    quotedname = new System.Data.OleDb.OleDbCommandBuilder().QuoteIdentifier(tablename, connection);
                }
                finally
                {
                    connection.Close();
                }
            }
            catch (Exception)
            {
                return null;
            }
            Result result = ExecuteSelect("Select * from " + quotedname + " where 1=0");
            if (result.Status == Result.STATUS.EXECUTE_OK)
            {
                return result.ResultDataSet.Tables[0].Columns;
            }
            return null;
        }

    }
}
