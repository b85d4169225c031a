using System;
using System.Text;
using System.Data;


namespace Framework.Dal
{
    /// <summary>
    /// SqlClient counterpart of the OLE DB connector. It has the same open/close and transaction
    /// rules, and the same Status reporting.
    /// </summary>
    public class SqlDataBaseConnector : IDataBaseConnector
    {
        private System.Data.SqlClient.SqlConnection connection;
        private System.Data.SqlClient.SqlTransaction transaction;

        /// <summary>
        /// While true, every Execute method reuses the open connection and enlists its command in
        /// the current transaction.
        /// </summary>
        public bool ActiveTransaction
        {
            get { return activetransaction; }
        }
        bool activetransaction = false;


        public SqlDataBaseConnector(string connectionstring)
        {
            connection = new System.Data.SqlClient.SqlConnection(connectionstring);
        }

        #region Transaction
        /// <summary>
        /// Opens the connection and holds it open until EndTransaction. A second call while a
        /// transaction is active fails on Open and reports CONNECTION_FAILED.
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
        /// Requires an earlier successful BeginTransaction; otherwise transaction is null and this
        /// throws.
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
                    // Any value other than Commit rolls back.
                    default:
                        transaction.Rollback();
                        break;
                }
            }
            finally
            {
                // Runs even if Commit throws, so the flag is cleared and the connection closed.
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
                // Outside a transaction the connection is opened per call. Inside one, it is
                // already open.
                if (!activetransaction)
                { connection.Open(); }
                result.Status = Result.STATUS.CONNECTION_OK;
                try
                {
                    System.Data.SqlClient.SqlCommand cmd = connection.CreateCommand();
                    // SqlClient throws if a command on a connection with a pending transaction
                    // lacks that transaction.
                    if (activetransaction) { cmd.Transaction = transaction; }
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = ProcName;
                    // Only paramnames is checked. A null or shorter paramvals throws here and is
                    // reported as EXECUTE_FAILED.
                    if (paramnames != null)
                    {
                        for (int i = 0; i < paramnames.Length; i++)
                        {
                            cmd.Parameters.AddWithValue(paramnames[i], paramvals[i]);
                        }
                    }


                    // The row count is dropped, so NumberOfRowsAffected stays 0.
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
                    // Closing is skipped inside a transaction because EndTransaction needs the
                    // connection open.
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
                    System.Data.SqlClient.SqlCommand cmd = connection.CreateCommand();
                    if (activetransaction) { cmd.Transaction = transaction; }
                    cmd.CommandText = Select_SQL;
                    cmd.CommandType = CommandType.Text;

                    System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter(cmd);

                    // Each result set becomes one table in ResultDataSet.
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
                    System.Data.SqlClient.SqlCommand cmd = connection.CreateCommand();
                    if (activetransaction) { cmd.Transaction = transaction; }
                    cmd.CommandText = Select_SQL;
                    cmd.CommandType = CommandType.Text;
                    // A null in either array means the SQL runs with no parameters.
                    if (!(paramnames != null && paramvals != null))
                    {
                        paramnames = new string[0];
                        paramvals = new object[0];
                    }

                    // A mismatch is turned into EXECUTE_FAILED by the catch below.
                    if (paramnames.Length != paramvals.Length)
                    {
                        throw new Exception("Parameter name and parameter value arrays need to have the same length");
                    }
                    // SqlClient binds by name, so each entry must match an @name in the SQL. Types
                    // are inferred from the values.
                    for (int i = 0; i < paramnames.Length; i++)
                        cmd.Parameters.AddWithValue(paramnames[i], paramvals[i]);


                    System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter(cmd);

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
            return ExecuteNonQuerySafe(Insert_SQL.ToString(),paramnames,paramvals);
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
                    System.Data.SqlClient.SqlCommand cmd = connection.CreateCommand();
                    if (activetransaction) { cmd.Transaction = transaction; }
                    cmd.CommandText = SQL;
                    cmd.CommandType = CommandType.Text;
                    // Returns -1 for statements that are not INSERT, UPDATE or DELETE.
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

            // Stored before execution, so SQLConstructed works even after a failure.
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
                    System.Data.SqlClient.SqlCommand cmd = connection.CreateCommand();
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
        /// Throws rather than returning a Result. It opens the connection unconditionally, so it
        /// cannot run during a transaction.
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
                // Index 2 is TABLE_NAME in the "Tables" schema. DBNull becomes an empty string.
                tables[i] = "" + dt.Rows[i][2];
            }
            return tables;
        }

        /// <summary>
        /// Returns the columns of the table, read from a select that returns no rows, or null when
        /// the select fails.
        /// </summary>
        public DataColumnCollection GetColumnInformation(string tablename)
        {
            string quotedname = new System.Data.SqlClient.SqlCommandBuilder().QuoteIdentifier(tablename);
            Result result = ExecuteSelect("Select * from " + quotedname + " where 1=0");
            if (result.Status == Result.STATUS.EXECUTE_OK)
            {
                return result.ResultDataSet.Tables[0].Columns;
            }
            return null;
        }

    }
}
