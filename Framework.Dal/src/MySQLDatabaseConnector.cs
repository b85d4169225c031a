using System;
using System.Text;
using System.Data;
using MySql.Data.MySqlClient;

namespace Framework.Dal
{
    /// <summary>
    /// This database connector communicates with a mysql database.
    /// </summary>
    public class MySQLDatabaseConnector : IDataBaseConnector
    {
        /// <summary>
        /// The connection against which to execute queries.
        /// </summary>
        private MySqlConnection connection;
        /// <summary>
        /// Set only by BeginTransaction and used again only by EndTransaction.
        /// </summary>
        private MySqlTransaction transaction;

        /// <summary>
        /// Returns whether a transaction is started and waiting for rollbacj or commit.
        /// </summary>
        public bool ActiveTransaction
        { get { return activetransaction; } }
        /// <summary>
        /// While true, the Execute methods neither open nor close the connection. They run on the
        /// connection BeginTransaction opened, and EndTransaction closes it.
        /// </summary>
        private bool activetransaction = false;

        /// <summary>
        /// Initializes the database connector.
        /// </summary>
        /// <param name="connectionstring">The connection string to use when connecting to the database.</param>
        public MySQLDatabaseConnector(string connectionstring)
        {
            // The connection is created here but not opened. Each call opens it, or a transaction
            // holds it open.
            connection = new MySqlConnection(connectionstring);
        }

        /// <summary>
        /// Starts a transaction.
        /// </summary>
        /// <returns>Returns the status of the operation in a Result object.</returns>
        public Result BeginTransaction()
        {
            // On success the status is CONNECTION_OK; no EXECUTE status is ever set here.
            Result result = new Result();

            try
            {
                // Open comes before BeginTransaction because the transaction needs a live
                // connection. If Open throws, activetransaction stays false and later calls go
                // back to opening and closing per command.
                connection.Open();
                transaction = connection.BeginTransaction();
                // From here until EndTransaction, every Execute call reuses this open connection
                // instead of opening its own.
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
                    // null and Commit or Rollback throws. Nothing here catches that, so it reaches the
                    // caller.
                    case TRANSACTION.Commit:
                        transaction.Commit();
                        break;

                    case TRANSACTION.Rollback:
                    // Any value other than Commit rolls back, so an unknown value discards the work
                    // instead of keeping it.
                    default:
                        transaction.Rollback();
                        break;
                }
            }
            finally
            {
                // do cleanup
                activetransaction = false;

                // Checked so a connection that is already closed is not closed again.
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

                // Set before the command runs, so CONNECTION_OK on return means the connection
                // opened but the command never finished.
                result.Status = Result.STATUS.CONNECTION_OK;

                try
                {
                    MySqlCommand command = connection.CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = ProcName;

                    // Only paramnames is checked. A null or shorter paramvals throws inside the
                    // loop and is reported as EXECUTE_FAILED.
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
                    // Inside a transaction the connection must stay open for the next command and
                    // for EndTransaction.
                    if (!activetransaction)
                        connection.Close();
                }
            }
            catch (Exception e)
            {
                // The outer catch is reached only when Open fails, because the inner catch handles
                // everything after it. This keeps CONNECTION_FAILED apart from EXECUTE_FAILED.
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
                    MySqlCommand command = connection.CreateCommand();
                    command.CommandText = Select_SQL;
                    command.CommandType = CommandType.Text;
                    MySqlDataAdapter adapter = new MySqlDataAdapter(command);
                    // Fill adds the returned tables to the result's DataSet; a query with no rows
                    // still ends as EXECUTE_OK.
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
                    MySqlCommand command = connection.CreateCommand();
                    command.CommandText = Select_SQL;
                    command.CommandType = CommandType.Text;

                    // If either array is null, the query runs with no parameters, even when the
                    // other array has entries.
                    if ((paramnames == null) || (paramvals == null))
                    {
                        paramnames = new string[0];
                        paramvals = new object[0];
                    }

                    // Thrown inside the inner try, so a length mismatch comes back as
                    // EXECUTE_FAILED, not as an exception to the caller.
                    if (paramnames.Length != paramvals.Length)
                        throw new Exception("Parameter name and parameter value arrays need to have the same length");

                    for (int i = 0; i < paramnames.Length; i++)
                        command.Parameters.AddWithValue(paramnames[i], paramvals[i]);

                    MySqlDataAdapter adapter = new MySqlDataAdapter(command);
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
            // All the Insert, Update and Delete overloads share the same non-query path; only
            // their names differ.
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
                    MySqlCommand command = connection.CreateCommand();
                    command.CommandText = SQL;
                    command.CommandType = CommandType.Text;
                    // Holds the count the provider reports for the statement; it stays unset if
                    // the statement throws.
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
                // Recorded before the connection opens, so the statement and parameters are on the
                // result even after CONNECTION_FAILED. The arrays stored are the ones passed in,
                // before null arrays are replaced.
                result.SQL = SQL;
                result.ParameterNames = paramnames;
                result.ParameterValues = paramvals;

                // Connect to the database and execute the operation
                if (!activetransaction)
                    connection.Open();

                result.Status = Result.STATUS.CONNECTION_OK;

                try
                {
                    MySqlCommand command = connection.CreateCommand();
                    command.CommandText = SQL;
                    command.CommandType = CommandType.Text;

                    // Same rule as ExecuteSelectSafe: a null in either array means no parameters
                    // at all.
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
            // Opens unconditionally and has no catch, so call this outside a transaction: an already
            // open connection makes Open throw, and any error reaches the caller.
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
            DataColumnCollection retvals = null;
            Result result = new Result();

            // Backticks in the name are doubled so the name stays inside one quoted identifier; a
            // null name becomes an empty one. Example: a`b becomes `a``b`.
            result = this.ExecuteSelect( "SHOW COLUMNS FROM `" + (tablename ?? "").Replace("`", "``") + "`");

            // On any failed status the method returns null, not an empty collection.
            if (result.Status == Result.STATUS.EXECUTE_OK)
            {
                // The collection belongs to a new, otherwise unused DataTable.
                retvals = new DataTable().Columns;
                retvals.Clear();

                for (int i = 0; i < result.ResultDataSet.Tables[0].Rows.Count; i++)
                {
                    try
                    {
                        // In SHOW COLUMNS rows, field 0 is the column name and field 1 is the type
                        // text, such as "varchar(50)".
                        string columnname = Convert.ToString(result.ResultDataSet.Tables[0].Rows[i][0]);
                        string columntype = Convert.ToString(result.ResultDataSet.Tables[0].Rows[i][1]);

                        Type typedtype = null;

                        // convert string reprsentation into data type
                        if (columntype.Contains("char"))
                            typedtype = Type.GetType("System.String");
                        // The checks run in order and a later match overwrites an earlier one.
                        // "datetime" matches both date and time and still ends as DateTime.
                        if (columntype.Contains("date"))
                            typedtype = Type.GetType("System.DateTime");
                        if (columntype.Contains("time"))
                            typedtype = Type.GetType("System.DateTime");
                        if (columntype.Contains("int"))
                            typedtype = Type.GetType("System.Int32");
                        if (columntype.Contains("bigint"))
                            typedtype = Type.GetType("System.Int64");
                        if (columntype.Contains("float"))
                            typedtype = Type.GetType("System.Single");
                        // This must stay after the "int" check so that "tinyint(1)" ends as Int16
                        // rather than Int32.
                        if (columntype.Contains("tinyint"))
                            typedtype = Type.GetType("System.Int16");
                        if (columntype.Contains("text"))
                            typedtype = Type.GetType("System.String");

                        DataColumn column;

                        // A type text that matches nothing, such as "decimal(10,2)", gives a
                        // column with DataColumn's default type, string.
                        if (typedtype != null)
                            column = new DataColumn(columnname, typedtype);
                        else
                            column = new DataColumn(columnname);

                        if (retvals != null)
                            retvals.Add(column);
                    }
                    catch(Exception e)
                    {
                        // The error goes into a local result that is never returned. The failing
                        // row is skipped and the remaining columns are still added.
                        result.ResultException = e;
                    }
                    
                }
            }

            return retvals;
        }
    }
}
