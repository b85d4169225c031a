/*
 * Runs SQL against an OLE DB data source through one OleDbConnection that each database call opens
 * and closes again. The structure matches the ODBC connector: Execute methods return a DB_STATUS,
 * DataSets and row counts are kept in fields, and the last failure text goes to
 * GetLastErrorMessage. This class keeps the same connection object for its whole life and keeps no
 * separate copy of the connection string. Its column lookup reads a few real rows and picks the
 * row-limit syntax from the provider name.
 */
namespace EVVINOR.Framework.Dal
{
    using System;
    using System.Data;
    using System.Data.OleDb;

    /// <summary>
    /// Class that handles our query connection to the database previously CLoad_Query.
    /// </summary>
    /// <remarks>Made for OleDb connections with Access</remarks>
    public class OleDbDataBaseConnector : IDataBaseConnector
    {

        /// <summary>
        /// Replaced by each select, stored procedure or column lookup. It is only kept as a field.
        /// </summary>
        private OleDbDataAdapter oleDbadapter;
        private OleDbConnection oleDbconn;
        /// <summary>
        /// Written by ExecuteSelect, ExecuteSelectSafe, ExecuteStoredProcedure and, through
        /// ExecuteSelect, GetColumnInformation. It is null until one of these runs.
        /// </summary>
        private DataSet dataSet;
        /// <summary>
        /// Starts as "Undefined error" rather than empty, so GetLastErrorMessage returns that text
        /// before any failure. It is never cleared on success.
        /// </summary>
        private string errormessage = "Undefined error";
        /// <summary>
        /// Changes only when a non-query command completes. A failed call keeps the previous count.
        /// </summary>
        private int nrofrowsaffected = 0;

        public OleDbDataBaseConnector()
        {
            // The connection string stays empty here until SetConnection_String is given one, so
            // any call that reaches Open fails before that.
            oleDbconn = new OleDbConnection();
        }

        /// <param name="OleDbconnection_string">The connection string to use for the connection</param>
        public OleDbDataBaseConnector(string OleDbconnection_string)
        {
            oleDbconn = new OleDbConnection();
            oleDbconn.ConnectionString = OleDbconnection_string;
        }

        public void SetConnection_String(string OleDbconnection_string)
        {
            // Sets the string directly on the connection. No copy is kept because this class never
            // rebuilds the connection.
            oleDbconn.ConnectionString = OleDbconnection_string;
        }


        /// <summary>
        /// Opens and closes once. A failure, including Open on a connection that is already open,
        /// stores "error: " plus the provider text and returns false.
        /// </summary>
        public bool TestConnection()
        {
            bool result = false;
            try
            {
                this.oleDbconn.Open();
                this.oleDbconn.Close();
                result = true;
            }
            catch (Exception e)
            {
                result = false;
                this.errormessage = "error: " + e.Message;
            }
            return result;
        }

        /// <summary>
        /// Status moves from UNDEFINED to CONNECTION_OK, then to EXECUTE_OK or EXECUTE_FAILED. An
        /// exception from Open or Close gives CONNECTION_FAILED. Unlike the ODBC version, the same
        /// connection object is reused after Close.
        /// </summary>
        public DBResult.DB_STATUS ExecuteSelect(string stmnt)
        {
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;
            // Gets called if there is a problem connection to the database.
            try
            {
                oleDbconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                // Set up our query with the proper connection
                // parameters defined in the connection strings...
                try
                {
                    oleDbadapter = new OleDbDataAdapter(stmnt, oleDbconn);
                    dataSet = new DataSet();
                    oleDbadapter.Fill(dataSet);
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    // The statement text goes in front of the provider text so the failing SQL can
                    // be seen.
                    errormessage = stmnt + " " + exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                oleDbconn.Close();
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                retval = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return retval;
        }

        /// <summary>
        /// OLE DB binds parameters by position to ? markers, so the order of paramnames decides
        /// which value fills which marker. paramvalues needs at least paramnames.Length entries. A
        /// shorter or null array throws inside the inner try and gives EXECUTE_FAILED, with only
        /// the provider text kept.
        /// </summary>
        public DBResult.DB_STATUS ExecuteSelectSafe(string command, string[] paramnames, object[] paramvalues)
        {
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                oleDbconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OleDbCommand cmd = new OleDbCommand(command, oleDbconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        cmd.Parameters.Add(new OleDbParameter(paramnames[i], paramvalues[i]));
                    }
                    oleDbadapter = new OleDbDataAdapter(cmd);
                    dataSet = new DataSet();
                    oleDbadapter.Fill(dataSet);
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    errormessage = exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                // Reached after success and after a caught execute failure alike, so the
                // connection is closed before the status is returned.
                oleDbconn.Close();
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                retval = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return retval;
        }

        /// <summary>
        /// Runs finished text with ExecuteNonQuery and stores the count. Example: an update that
        /// matches 2 rows returns EXECUTE_OK, and GetNrOfRowsAffected then gives 2. If Open throws,
        /// the result is CONNECTION_FAILED and the count is unchanged.
        /// </summary>
        public DBResult.DB_STATUS ExecuteUpdate(string stmnt)
        {
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                oleDbconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OleDbCommand command = new OleDbCommand(stmnt);
                    command.Connection = oleDbconn;
                    // The count is stored only if ExecuteNonQuery returns. On an exception the
                    // previous count remains.
                    this.SetNrOfRowsAffected(command.ExecuteNonQuery());
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    errormessage = stmnt + " " + exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                oleDbconn.Close();
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                retval = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return retval;
        }

        /// <summary>
        /// Parameterized form of ExecuteUpdate with the positional binding and array-length rule of
        /// ExecuteSelectSafe. A failure message holds only the provider text.
        /// </summary>
        public DBResult.DB_STATUS ExecuteUpdateSafe(string command, string[] paramnames, object[] paramvals)
        {
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                oleDbconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OleDbCommand cmd = new OleDbCommand(command, oleDbconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        cmd.Parameters.Add(new OleDbParameter(paramnames[i], paramvals[i]));
                    }
                    this.SetNrOfRowsAffected(cmd.ExecuteNonQuery());
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    errormessage = exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                oleDbconn.Close();
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                retval = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return retval;
        }

        /// <summary>
        /// Same steps as ExecuteUpdate. Nothing checks that the text is an INSERT.
        /// </summary>
        public DBResult.DB_STATUS ExecuteInsert(string stmnt)
        {
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                oleDbconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OleDbCommand command = new OleDbCommand(stmnt);
                    command.Connection = oleDbconn;
                    this.SetNrOfRowsAffected(command.ExecuteNonQuery());
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    errormessage = stmnt + " " + exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                oleDbconn.Close();
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                retval = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return retval;
        }

        /// <summary>
        /// Same steps as ExecuteUpdateSafe, with the count of inserted rows stored on success.
        /// </summary>
        public DBResult.DB_STATUS ExecuteInsertSafe(string command, string[] paramnames, object[] paramvals)
        {
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                oleDbconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OleDbCommand cmd = new OleDbCommand(command, oleDbconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        cmd.Parameters.Add(new OleDbParameter(paramnames[i], paramvals[i]));
                    }
                    this.SetNrOfRowsAffected(cmd.ExecuteNonQuery());
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    errormessage = exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                oleDbconn.Close();
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                retval = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return retval;
        }

        /// <summary>
        /// Same steps as ExecuteUpdate. A DELETE that matches no rows still returns EXECUTE_OK,
        /// with a count of 0.
        /// </summary>
        public DBResult.DB_STATUS ExecuteDelete(string stmnt)
        {
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                oleDbconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OleDbCommand command = new OleDbCommand(stmnt);
                    command.Connection = oleDbconn;
                    this.SetNrOfRowsAffected(command.ExecuteNonQuery());
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    errormessage = stmnt + " " + exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                oleDbconn.Close();
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                retval = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return retval;
        }

        /// <summary>
        /// Same steps as ExecuteUpdateSafe, storing the count of deleted rows.
        /// </summary>
        public DBResult.DB_STATUS ExecuteDeleteSafe(string command, string[] paramnames, object[] paramvals)
        {
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                oleDbconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OleDbCommand cmd = new OleDbCommand(command, oleDbconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        cmd.Parameters.Add(new OleDbParameter(paramnames[i], paramvals[i]));
                    }
                    this.SetNrOfRowsAffected(cmd.ExecuteNonQuery());
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    errormessage = exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                oleDbconn.Close();
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                retval = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return retval;
        }

        /// <summary>
        /// Fills a new DataSet with what the procedure returns. When the list counts differ, no
        /// connection is opened, and the result is EXECUTE_FAILED with both lists in the message.
        /// Example: names [x] and values [1, 2] give a message ending in " param_names: x &amp;
        /// param_values: 1 &amp; 2 &amp; ".
        /// </summary>
        public DBResult.DB_STATUS ExecuteStoredProcedure(string sp_name, System.Collections.ArrayList param_names, System.Collections.ArrayList param_values)
        {
            string error_param_info = "";
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;

            // just a precuationary step to make absolutely sure we have enough input data.
            if (param_names.Count == param_values.Count)
            {
                OleDbCommand cmd = new OleDbCommand(sp_name, oleDbconn);
                cmd.CommandType = CommandType.StoredProcedure;
                for (int i = 0; i < param_names.Count; i++)
                {
                    // The cast to string runs outside any try, so a non-string name throws
                    // InvalidCastException to the caller before anything is opened. A null list
                    // does the same with a NullReferenceException at the Count check.
                    OleDbParameter param = new OleDbParameter((string)param_names[i], param_values[i]);
                    cmd.Parameters.Add(param);
                    // Collects "name - value " pairs, which are appended to either failure message
                    // so the inputs show beside the provider text.
                    error_param_info = error_param_info + param_names[i] + " - " + param_values[i] + " ";
                }
                try
                {
                    // Opened only after every parameter is added, so a failed open leaves the
                    // built command unused. The result is CONNECTION_FAILED, with the parameter
                    // pairs in the message.
                    oleDbconn.Open();
                    retval = DBResult.DB_STATUS.CONNECTION_OK;
                    try
                    {
                        oleDbadapter = new OleDbDataAdapter(cmd);
                        dataSet = new DataSet();
                        oleDbadapter.Fill(dataSet);
                        retval = DBResult.DB_STATUS.EXECUTE_OK;
                    }
                    catch (Exception exec_ex)
                    {
                        errormessage = sp_name + " " + exec_ex.Message;
                        errormessage = errormessage + " " + error_param_info;
                        retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                    }
                    oleDbconn.Close();
                }
                catch (Exception ex)
                {
                    errormessage = ex.Message;
                    errormessage = errormessage + " " + error_param_info;
                    retval = DBResult.DB_STATUS.CONNECTION_FAILED;
                }
            }
            else
            {
                error_param_info = error_param_info + " param_names: ";
                for (int i = 0; i < param_names.Count; i++)
                {
                    error_param_info = error_param_info + param_names[i] + " & ";
                }
                error_param_info = error_param_info + " param_values: ";
                for (int i = 0; i < param_values.Count; i++)
                {
                    error_param_info = error_param_info + param_values[i] + " & ";
                }

                errormessage = sp_name + " param_names did not match param_values.";
                errormessage = errormessage + " " + error_param_info;
                retval = DBResult.DB_STATUS.EXECUTE_FAILED;
            }

            return retval;
        }

        /// <summary>
        /// Executes a SQL statement that does not return any useful information (insert, update, delete).
        /// </summary>
        public DBResult.DB_STATUS ExecuteNonQuery(string stmnt)
        {
            // Same steps as the update, insert and delete calls, for any statement.
            // ExecuteNonQuery gives -1 for statements other than INSERT, UPDATE and DELETE, and
            // that -1 is stored as the count.
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                oleDbconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OleDbCommand command = new OleDbCommand(stmnt);
                    command.Connection = oleDbconn;
                    this.SetNrOfRowsAffected(command.ExecuteNonQuery());
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    errormessage = stmnt + " " + exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                oleDbconn.Close();
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                retval = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return retval;
        }

        public DataSet GetDataSet()
        {
            // Null before any select, procedure or column lookup has run. After EXECUTE_FAILED it
            // can be empty or only partly filled.
            return dataSet;
        }

        public string GetLastErrorMessage()
        {
            // Before any failure this returns "Undefined error", the field's starting text.
            return errormessage;
        }

        /// <summary>
        /// Should return an extremely usefull array of tables (user tables ofcourse) in the
        /// current connection. May not be implemented in all providers! Test explicitly.
        /// </summary>
        /// <returns>An array of table names</returns>
        /// <remarks>Note that this method may not be implemented in all providers.</remarks>
        public string[] GetTables()
        {
            // A failure to open the connection or to read the schema throws straight to the caller,
            // with no status code and no stored message. A schema read that fails still closes the
            // connection.
            oleDbconn.Open();
            //Microsoft.Jet.OLEDB.4.0    -- access
            //MSDASQL.1                  -- oracle
            //SQLOLEDB.1                 -- sqlserver
            DataTable schemaTable;
            try
            {
                // The fourth restriction, TABLE_TYPE, is set to "TABLE", so views and system
                // tables are left out. The null catalog, schema and name restrictions match
                // everything.
                schemaTable = oleDbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,
                    new object[] { null, null, null, "TABLE" });
            }
            finally
            {
                //Gathering the results in a string array is necessary because otherwise
                //closing the connection afterwards will cause a runstimeexception.
                oleDbconn.Close();
            }
            string[] tablenames = new string[schemaTable.Rows.Count];
            for (int i = 0; i < schemaTable.Rows.Count; i++)
            {
                // Column 2 of the OLE DB Tables rowset is TABLE_NAME. Concatenating with "" turns
                // a DBNull into an empty string.
                tablenames[i] = "" + schemaTable.Rows[i][2];
            }
            return tablenames;
        }

        /// <summary>
        /// Retrieves a collection of all columns in the specified table.
        /// This works without extreme provider dependent schemaqueries :
        /// You basically are checking the columns in a dataset.
        /// Nice, ne?
        /// </summary>
        /// <param name="tablename">The name of the source table</param>
        /// <returns>The collection of columns</returns>
        public DataColumnCollection GetColumnInformation(string tablename)
        {
            // The name is quoted with the provider's own identifier characters while the
            // connection is open, then it is closed before ExecuteSelect opens it again. A failure
            // to open or quote stores the message and returns null without running a query.
            DataColumnCollection retval = null;
            string quotedname;
            try
            {
                this.oleDbconn.Open();
                try
                {
                    quotedname = new OleDbCommandBuilder().QuoteIdentifier(tablename, this.oleDbconn);
                }
                finally
                {
                    this.oleDbconn.Close();
                }
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                return retval;
            }
            //only return the first 5 columns since we're actually after the column names and not the data
            string strStmnt = "";
            // Exact, case-sensitive match on the provider name. Oracle SQL has no TOP, so ROWNUM
            // is used instead, and ROWNUM < 5 keeps at most 4 rows.
            if (this.oleDbconn.Provider == "OraOLEDB.Oracle")
            {
                strStmnt = "Select * from " + quotedname + " where ROWNUM < 5";
            }
            else
            {
                // Every other provider gets TOP syntax, which fetches at most 5 rows. A provider
                // that rejects TOP makes ExecuteSelect fail, so the method returns null.
                strStmnt = "Select TOP 5 * from " + quotedname;
            }

            // This replaces the DataSet that GetDataSet returns with these few rows.
            if (this.ExecuteSelect(strStmnt) == DBResult.DB_STATUS.EXECUTE_OK)
            {
                // Only the column collection of the first table is used. An empty table still
                // yields its columns.
                retval = this.GetDataSet().Tables[0].Columns;
            }
            return retval;
        }

        private void SetNrOfRowsAffected(int nrofrowsaffected)
        {
            this.nrofrowsaffected = nrofrowsaffected;
        }

        public int GetNrOfRowsAffected()
        {
            // Returns 0 before any non-query call has completed.
            return this.nrofrowsaffected;
        }

        public string Provider
        {
            get
            {
                // A fixed label for this connector; it does not read the connection's own Provider
                // value.
                return "OleDb";
            }
        }

    }
}
