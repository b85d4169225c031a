using System;
using System.Text;
using System.Data.Odbc;
using System.Data;

namespace Framework.Dal
{
    /// <summary>
    /// ODBC counterpart of the MySQL connector. It follows the same open and close rules and status
    /// reporting.
    /// </summary>
    public class OdbcDataBaseConnector : IDataBaseConnector
    {
        /// <summary>
        /// The connection against which to execute queries.
        /// </summary>
        private OdbcConnection connection;
        /// <summary>
        /// Set only by BeginTransaction; the Execute methods enlist their commands in it until
        /// EndTransaction.
        /// </summary>
        private OdbcTransaction transaction;


        /// <summary>
        /// Returns whether a transaction is started and waiting for rollbacj or commit.
        /// </summary>
        public bool ActiveTransaction
        { get { return activetransaction; } }
        /// <summary>
        /// While true, the Execute methods neither open nor close the connection and reuse the one
        /// BeginTransaction opened.
        /// </summary>
        private bool activetransaction = false;

        /// <summary>
        /// Initializes the database connector.
        /// </summary>
        /// <param name="connectionstring">The connection string to use when connecting to the database.</param>
        public OdbcDataBaseConnector(string connectionstring)
        {
            // Creating the connection does not open it. Each call opens it, or a transaction holds
            // it open.
            connection = new OdbcConnection(connectionstring);
        }

        /// <summary>
        /// Starts a transaction.
        /// </summary>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result BeginTransaction()
        {
            Result result = new Result();
            
            try
            {
                // The connection has to be open before a transaction can start. If Open throws,
                // activetransaction stays false.
                connection.Open();
                transaction = connection.BeginTransaction();
                // From here until EndTransaction, every Execute call shares this open connection.
                activetransaction = true;

                result.Status = Result.STATUS.CONNECTION_OK;
            }
            catch (Exception e)
            {
                // Closes a connection this call opened; the connection of an active transaction
                // stays open.
                if (!activetransaction && connection.State == ConnectionState.Open)
                    connection.Close();
                result.Status = Result.STATUS.CONNECTION_FAILED;
                result.ResultException = e;
            }

            return result;
        }

        /// <summary>
        /// Ends the current transaction.
        /// </summary>
        /// <param name="transactionend">Indicates whether we want to do a rollbacj or a commit.</param>
        public void EndTransaction(TRANSACTION transactionend)
        {
            try
            {
                // check indicator for end
                switch (transactionend)
                {
                    // Call only after a successful BeginTransaction; with no transaction the field is
                    // null and this throws to the caller.
                    case TRANSACTION.Commit:
                        transaction.Commit();
                        break;

                    case TRANSACTION.Rollback:
                    // Anything other than Commit rolls back.
                    default:
                        transaction.Rollback();
                        break;
                }
            }
            finally
            {
                // do cleanup
                activetransaction = false;

                // Checked so a closed connection is not closed a second time.
                if (connection.State == ConnectionState.Open)
                    connection.Close();
            }
        }

        /// <summary>
        /// Executes a stored procedure.
        /// </summary>
        /// <param name="ProcName">The name of the stored procedure.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteStoredProc(string ProcName)
        {
            // Null arrays mean the procedure runs with no parameters.
            return ExecuteStoredProc(ProcName, null, null);
        }

        /// <summary>
        /// Executes a stored procedure.
        /// </summary>
        /// <param name="ProcName">The name of the stored procedure.</param>
        /// <param name="paramnames">The names of the parameters.</param>
        /// <param name="paramvals">The values of the parameters.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteStoredProc(string ProcName, string[] paramnames, object[] paramvals)
        {
            Result result = new Result();

            try
            {
                // Connect to the database and execute the operation
                if (!activetransaction)
                    connection.Open();

                // Set right after Open succeeds; a later failure replaces it with EXECUTE_FAILED.
                result.Status = Result.STATUS.CONNECTION_OK;

                try
                {
                    OdbcCommand command = connection.CreateCommand();
                    if (activetransaction) { command.Transaction = transaction; }
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = ProcName;

                    // Only paramnames is checked. A null or shorter paramvals throws inside the
                    // loop and comes back as EXECUTE_FAILED.
                    if (paramnames != null)
                    {
                        for (int i = 0; i < paramnames.Length; i++)
                            command.Parameters.AddWithValue(paramnames[i], paramvals[i]);
                    }

                    // The affected-row count is not stored for stored procedures.
                    command.ExecuteNonQuery();

                    result.Status = Result.STATUS.EXECUTE_OK;
                }
                catch (Exception e)
                {
                    result.ResultException = e;
                    result.Status = Result.STATUS.EXECUTE_FAILED;
                }
                finally
                {
                    // Inside a transaction the connection is left open for the next command.
                    if (!activetransaction)
                        connection.Close();
                }
            }
            catch (Exception e)
            {
                // Reached only when Open fails; command errors are handled by the inner catch.
                result.ResultException = e;
                result.Status = Result.STATUS.CONNECTION_FAILED;
            }

            return result;
        }

        /// <summary>
        /// Executes a select operation.
        /// </summary>
        /// <param name="Select_SQL">The query.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteSelect(StringBuilder Select_SQL)
        {
            return ExecuteSelect(Select_SQL.ToString());
        }

        /// <summary>
        /// Executes a select operation.
        /// </summary>
        /// <param name="Select_SQL">The query.</param>
        /// <param name="paramnames">Names of the query parameters.</param>
        /// <param name="paramvals">Values of the query parameters.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteSelectSafe(StringBuilder Select_SQL, string[] paramnames, object[] paramvals)
        {
            return ExecuteSelectSafe(Select_SQL.ToString(), paramnames, paramvals);
        }


        /// <summary>
        /// Executes a select operation.
        /// </summary>
        /// <param name="Select_SQL">The query.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteSelect(string Select_SQL)
        {
            Result result = new Result();

            try
            {
                // Connect to the database and execute the operation
                if (!activetransaction)
                    connection.Open();

                result.Status = Result.STATUS.CONNECTION_OK;

                try
                {
                    OdbcCommand command = connection.CreateCommand();
                    if (activetransaction) { command.Transaction = transaction; }
                    command.CommandText = Select_SQL;
                    command.CommandType = CommandType.Text;
                    OdbcDataAdapter adapter = new OdbcDataAdapter(command);
                    // Fill adds the returned tables to the result's DataSet; zero rows still
                    // counts as EXECUTE_OK.
                    adapter.Fill(result.ResultDataSet);

                    result.Status = Result.STATUS.EXECUTE_OK;
                }
                catch (Exception e)
                {
                    result.ResultException = e;
                    result.Status = Result.STATUS.EXECUTE_FAILED;
                }
                finally
                {
                    if (!activetransaction)
                        connection.Close();
                }
            }
            catch (Exception e)
            {
                result.ResultException = e;
                result.Status = Result.STATUS.CONNECTION_FAILED;
            }

            return result;
        }

        /// <summary>
        /// Executes a select operation.
        /// </summary>
        /// <param name="Select_SQL">The query.</param>
        /// <param name="paramnames">Names of the query parameters.</param>
        /// <param name="paramvals">Values of the query parameters.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteSelectSafe(string Select_SQL, string[] paramnames, object[] paramvals)
        {
            Result result = new Result();

            try
            {
                // Connect to the database and execute the operation
                if (!activetransaction)
                    connection.Open();

                result.Status = Result.STATUS.CONNECTION_OK;

                try
                {
                    OdbcCommand command = connection.CreateCommand();
                    if (activetransaction) { command.Transaction = transaction; }
                    command.CommandText = Select_SQL;
                    command.CommandType = CommandType.Text;

                    // If either array is null, no parameters are added, even when the other array
                    // has entries.
                    if ((paramnames == null) || (paramvals == null))
                    {
                        paramnames = new string[0];
                        paramvals = new object[0];
                    }

                    // A length mismatch is reported as EXECUTE_FAILED instead of being thrown to
                    // the caller.
                    if (paramnames.Length != paramvals.Length)
                        throw new Exception("Parameter name and parameter value arrays need to have the same length");

                    // Values are added in array order, paired by index with paramnames.
                    for (int i = 0; i < paramnames.Length; i++)
                        command.Parameters.AddWithValue(paramnames[i], paramvals[i]);

                    OdbcDataAdapter adapter = new OdbcDataAdapter(command);
                    adapter.Fill(result.ResultDataSet);

                    result.Status = Result.STATUS.EXECUTE_OK;
                }
                catch (Exception e)
                {
                    result.ResultException = e;
                    result.Status = Result.STATUS.EXECUTE_FAILED;
                }
                finally
                {
                    if (!activetransaction)
                        connection.Close();
                }
            }
            catch (Exception e)
            {
                result.ResultException = e;
                result.Status = Result.STATUS.CONNECTION_FAILED;
            }

            return result;
        }




        /// <summary>
        /// Executes a insert operation.
        /// </summary>
        /// <param name="Insert_SQL">The query.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteInsert(StringBuilder Insert_SQL)
        {
            // The Insert, Update and Delete overloads all share the same non-query path.
            return ExecuteNonQuery(Insert_SQL.ToString());
        }

        /// <summary>
        /// Executes a insert operation.
        /// </summary>
        /// <param name="Insert_SQL">The query.</param>
        /// <param name="paramnames">Names of the query parameters.</param>
        /// <param name="paramvals">Values of the query parameters.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteInsertSafe(StringBuilder Insert_SQL, string[] paramnames, object[] paramvals)
        {
            return ExecuteNonQuerySafe(Insert_SQL.ToString(), paramnames, paramvals);
        }


        /// <summary>
        /// Executes a insert operation.
        /// </summary>
        /// <param name="Insert_SQL">The query.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteInsert(string Insert_SQL)
        {
            return ExecuteNonQuery(Insert_SQL);
        }

        /// <summary>
        /// Executes a insert operation.
        /// </summary>
        /// <param name="Insert_SQL">The query.</param>
        /// <param name="paramnames">Names of the query parameters.</param>
        /// <param name="paramvals">Values of the query parameters.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteInsertSafe(string Insert_SQL, string[] paramnames, object[] paramvals)
        {
            return ExecuteNonQuerySafe(Insert_SQL, paramnames, paramvals);
        }


        /// <summary>
        /// Executes a update operation.
        /// </summary>
        /// <param name="Update_SQL">The query.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteUpdate(StringBuilder Update_SQL)
        {
            return ExecuteNonQuery(Update_SQL.ToString());
        }

        /// <summary>
        /// Executes a update operation.
        /// </summary>
        /// <param name="Update_SQL">The query.</param>
        /// <param name="paramnames">Names of the query parameters.</param>
        /// <param name="paramvals">Values of the query parameters.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteUpdateSafe(StringBuilder Update_SQL, string[] paramnames, object[] paramvals)
        {
            return ExecuteNonQuerySafe(Update_SQL.ToString(), paramnames, paramvals);
        }

        /// <summary>
        /// Executes a update operation.
        /// </summary>
        /// <param name="Update_SQL">The query.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteUpdate(string Update_SQL)
        {
            return ExecuteNonQuery(Update_SQL);
        }

        /// <summary>
        /// Executes a update operation.
        /// </summary>
        /// <param name="Update_SQL">The query.</param>
        /// <param name="paramnames">Names of the query parameters.</param>
        /// <param name="paramvals">Values of the query parameters.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteUpdateSafe(string Update_SQL, string[] paramnames, object[] paramvals)
        {
            return ExecuteNonQuerySafe(Update_SQL, paramnames, paramvals);
        }


        /// <summary>
        /// Executes a delete operation.
        /// </summary>
        /// <param name="Delete_SQL">The query.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteDelete(StringBuilder Delete_SQL)
        {
            return ExecuteNonQuery(Delete_SQL.ToString());
        }

        /// <summary>
        /// Executes a delete operation.
        /// </summary>
        /// <param name="Delete_SQL">The query.</param>
        /// <param name="paramnames">Names of the query parameters.</param>
        /// <param name="paramvals">Values of the query parameters.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteDeleteSafe(StringBuilder Delete_SQL, string[] paramnames, object[] paramvals)
        {
            return ExecuteNonQuerySafe(Delete_SQL.ToString(), paramnames, paramvals);
        }


        /// <summary>
        /// Executes a delete operation.
        /// </summary>
        /// <param name="Delete_SQL">The query.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteDelete(string Delete_SQL)
        {
            return ExecuteNonQuery(Delete_SQL);
        }

        /// <summary>
        /// Executes a delete operation.
        /// </summary>
        /// <param name="Delete_SQL">The query.</param>
        /// <param name="paramnames">Names of the query parameters.</param>
        /// <param name="paramvals">Values of the query parameters.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteDeleteSafe(string Delete_SQL, string[] paramnames, object[] paramvals)
        {
            return ExecuteNonQuerySafe(Delete_SQL, paramnames, paramvals);
        }


        /// <summary>
        /// Executes a query operation on the database.
        /// </summary>
        /// <param name="SQL">The query.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteNonQuery(string SQL)
        {
            Result result = new Result();

            try
            {
                // Connect to the database and execute the operation
                if (!activetransaction)
                    connection.Open();

                result.Status = Result.STATUS.CONNECTION_OK;

                try
                {
                    OdbcCommand command = connection.CreateCommand();
                    if (activetransaction) { command.Transaction = transaction; }
                    command.CommandText = SQL;
                    command.CommandType = CommandType.Text;
                    // Holds the count the driver reports; it stays unset if the statement throws.
                    result.NumberOfRowsAffected = command.ExecuteNonQuery();

                    result.Status = Result.STATUS.EXECUTE_OK;
                }
                catch (Exception e)
                {
                    result.ResultException = e;
                    result.Status = Result.STATUS.EXECUTE_FAILED;
                }
                finally
                {
                    if (!activetransaction)
                        connection.Close();
                }
            }
            catch (Exception e)
            {
                result.ResultException = e;
                result.Status = Result.STATUS.CONNECTION_FAILED;
            }

            return result;
        }

        /// <summary>
        /// Executes a query operation on the database.
        /// </summary>
        /// <param name="SQL">The query.</param>
        /// <param name="paramnames">Names of the query parameters.</param>
        /// <param name="paramvals">Values of the query parameters.</param>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result ExecuteNonQuerySafe(string SQL, string[] paramnames, object[] paramvals)
        {
            Result result = new Result();

            try
            {
                // Recorded before Open, so even a CONNECTION_FAILED result carries the statement
                // and the parameters as passed in.
                result.SQL = SQL;
                result.ParameterNames = paramnames;
                result.ParameterValues = paramvals;

                // Connect to the database and execute the operation
                if (!activetransaction)
                    connection.Open();

                result.Status = Result.STATUS.CONNECTION_OK;

                try
                {
                    OdbcCommand command = connection.CreateCommand();
                    if (activetransaction) { command.Transaction = transaction; }
                    command.CommandText = SQL;
                    command.CommandType = CommandType.Text;

                    // A null in either array means the statement runs with no parameters.
                    if ((paramnames == null) || (paramvals == null))
                    {
                        paramnames = new string[0];
                        paramvals = new object[0];
                    }

                    // A length mismatch is reported as EXECUTE_FAILED, with nothing executed.
                    if (paramnames.Length != paramvals.Length)
                        throw new Exception("Parameter name and parameter value arrays need to have the same length");

                    for (int i = 0; i < paramnames.Length; i++)
                        command.Parameters.AddWithValue(paramnames[i], paramvals[i]);

                    result.NumberOfRowsAffected = command.ExecuteNonQuery();

                    result.Status = Result.STATUS.EXECUTE_OK;
                }
                catch (Exception e)
                {
                    result.ResultException = e;
                    result.Status = Result.STATUS.EXECUTE_FAILED;
                }
                finally
                {
                    if (!activetransaction)
                        connection.Close();
                }
            }
            catch (Exception e)
            {
                result.ResultException = e;
                result.Status = Result.STATUS.CONNECTION_FAILED;
            }

            return result;
        }

        /// <summary>
        /// Retrieves the tables in the database.
        /// </summary>
        /// <returns>Returns the names of the tables.</returns>
        public string[] GetTables()
        {
            // Opens unconditionally and catches nothing, so call this outside a transaction.
            // Errors reach the caller.
            connection.Open();
            DataTable table;
            try
            {
                table = connection.GetSchema("Tables");
            }
            finally
            {
                connection.Close();
            }

            string[] tables = new string[table.Rows.Count];

            for (int i = 0; i < table.Rows.Count; i++)
                tables[i] = table.Rows[i][2] + "";

            return tables;
        }


        /// <summary>
        /// Obtains columns information for a given table.
        /// </summary>
        /// <param name="tablename">The table whose columns we wnat information on.</param>
        /// <returns>Returns a collection of columns.</returns>
        public DataColumnCollection GetColumnInformation(string tablename)
        {
            string quotedname;
            try
            {
                connection.Open();
                try
                {
                    // Quoting follows the driver's own rules, which needs an open connection.
                    quotedname = new OdbcCommandBuilder().QuoteIdentifier(tablename, connection);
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
