/*
 * Runs SQL against an ODBC data source through one OdbcConnection that each database call opens
 * and closes again. The Execute methods turn failures in opening or running into a DB_STATUS
 * (CONNECTION_FAILED, EXECUTE_FAILED or EXECUTE_OK) and leave a text for GetLastErrorMessage. The
 * plain methods take finished SQL text, while the Safe variants add values as OdbcParameter
 * objects. Selects and stored procedures store a new DataSet for GetDataSet. Non-query calls store
 * the affected row count for GetNrOfRowsAffected. These results live in fields, so read them right
 * after the call that set them.
 */
namespace EVVINOR.Framework.Dal
{
    using System;
    using System.Data;
    using System.Data.Odbc;

    /// <summary>
    /// All state is per instance and unsynchronized. Two calls running at once on one instance
    /// share one connection and overwrite each other's DataSet, count and message.
    /// </summary>
    public class OdbcDataBaseConnector : IDataBaseConnector
    {
        /// <summary>
        /// Replaced by each select, stored procedure or column lookup. It is only kept as a field
        /// and never read back here.
        /// </summary>
        private OdbcDataAdapter Odbcadapter;
        private OdbcConnection Odbcconn;
        /// <summary>
        /// Holds the DataSet of the last select, stored procedure or column lookup. Insert, update,
        /// delete and non-query calls leave it untouched, so GetDataSet can return an older result
        /// after them.
        /// </summary>
        private DataSet dataset;
        /// <summary>
        /// Starts empty and is written only on failure. A success does not clear it, so the message
        /// can describe an earlier call.
        /// </summary>
        private string errormessage = "";
        /// <summary>
        /// Changes only when a non-query command completes. A failed call keeps the previous count.
        /// </summary>
        private int nrofrowsaffected = 0;
        /// <summary>
        /// A copy of the connection string is needed because ExecuteSelect swaps Odbcconn for a new
        /// connection built from it. The second constructor and SetConnection_String keep it equal
        /// to the live connection's string.
        /// </summary>
        private string connstring = "";

        public OdbcDataBaseConnector()
        {
            // With this constructor the connection string stays empty until SetConnection_String
            // is called, so calls that reach Open fail until then.
            Odbcconn = new OdbcConnection();
        }

        public OdbcDataBaseConnector(string Odbcconnection_string)
        {
            Odbcconn = new OdbcConnection();
            connstring = Odbcconnection_string;
            Odbcconn.ConnectionString = Odbcconnection_string;
        }

        /// <summary>
        /// Changing ConnectionString on an open connection throws. The methods here close the
        /// connection before they return, so between calls it is normally closed.
        /// </summary>
        public void SetConnection_String(string Odbcconnection_string)
        {
            connstring = Odbcconnection_string;
            Odbcconn.ConnectionString = Odbcconnection_string;
        }

        /// <summary>
        /// Opens and closes once, so true means the string, driver and server accepted a
        /// connection. A failure stores "error: " plus the driver text and returns false. That
        /// includes calling it while the connection is already open, since Open throws then.
        /// </summary>
        public bool TestConnection()
        {
            bool result = false;
            try
            {
                Odbcconn.Open();
                Odbcconn.Close();
                result = true;
            }
            catch (Exception e)
            {
                result = false;
                errormessage = "error: " + e.Message;
            }
            return result;
        }

        /// <summary>
        /// Status moves from UNDEFINED to CONNECTION_OK, then to EXECUTE_OK or EXECUTE_FAILED. An
        /// exception from Open, or from the Close that follows, ends as CONNECTION_FAILED. Example:
        /// a query on an unknown table opens fine, then Fill throws. The message becomes the
        /// statement, a space and the driver text, and the result is EXECUTE_FAILED. A text with
        /// several result sets fills several tables in the one DataSet.
        /// </summary>
        public DBResult.DB_STATUS ExecuteSelect(string stmnt)
        {

            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;
            // Gets called if there is a problem connection to the database.
            try
            {
                Odbcconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                // Set up our query with the proper connection
                // parameters defined in the connection strings...
                try
                {
                    Odbcadapter = new OdbcDataAdapter(stmnt, Odbcconn);
                    dataset = new DataSet();
                    Odbcadapter.Fill(dataset);
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e2)
                {
                    if (e2 != null)
                    {
                        // The statement text goes into the message so the failing SQL can be read
                        // from GetLastErrorMessage.
                        errormessage = stmnt + " " + e2.Message;
                    }
                    else
                    {
                        errormessage = stmnt + "Exception e2 is null?";
                    }

                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                // As long as we don't close the connection and make it a new one the
                // next time the adapter tries to fill the dataset it will stop
                // because when you fill a dataset the first time, because it
                // closes the connection leaving the Readers and Adapters without the 
                // connection to the db and rendering the classes unusable and able
                // to throw errors. :) this way the next time you try to Fill
                // the adapter it will refresh it.
                Odbcconn.Close();
                // Runs only when Open succeeded. connstring holds the string that was just used,
                // so the next call opens an equivalent connection.
                Odbcconn = new OdbcConnection(connstring);
            }
            catch (Exception e1)
            {
                if (e1 != null)
                {
                    // Only the driver's message is kept, not the connection string and its
                    // credentials.
                    errormessage = e1.Message;
                }
                else
                {
                    errormessage = stmnt + "Exception e1 is null?";
                }
                retval = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return retval;
        }

        /// <summary>
        /// Same flow as ExecuteSelect, but the values are passed as parameters instead of being
        /// spliced into the text. ODBC binds parameters by position to ? markers, so the order of
        /// paramnames decides which value fills which marker, not the names. paramvals needs at
        /// least paramnames.Length entries. A shorter or null array throws inside the inner try and
        /// gives EXECUTE_FAILED. Unlike ExecuteSelect, this keeps the same connection object and
        /// leaves the statement out of the message.
        /// </summary>
        public DBResult.DB_STATUS ExecuteSelectSafe(string command, string[] paramnames, object[] paramvals)
        {
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                Odbcconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OdbcCommand cmd = new OdbcCommand(command, Odbcconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        cmd.Parameters.Add(new OdbcParameter(paramnames[i], paramvals[i]));
                    }
                    Odbcadapter = new OdbcDataAdapter(cmd);
                    dataset = new DataSet();
                    Odbcadapter.Fill(dataset);
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    errormessage = exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                // Reached after success and after a caught execute failure alike, so the
                // connection is closed before the status is returned.
                Odbcconn.Close();
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                retval = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return retval;
        }
        
        /// <summary>
        /// Runs finished text with ExecuteNonQuery and stores the affected count. Example: an
        /// update that matches 3 rows returns EXECUTE_OK, and GetNrOfRowsAffected then gives 3.
        /// </summary>
        public DBResult.DB_STATUS ExecuteUpdate(string stmnt)
        {
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                Odbcconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OdbcCommand command = new OdbcCommand(stmnt);
                    command.Connection = Odbcconn;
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
                Odbcconn.Close();
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                retval = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return retval;
        }

        /// <summary>
        /// Parameterized form of ExecuteUpdate with the same positional binding and array-length
        /// rule as ExecuteSelectSafe. A failure message holds only the driver text, not the
        /// command.
        /// </summary>
        public DBResult.DB_STATUS ExecuteUpdateSafe(string command, string[] paramnames, object[] paramvals)
        {
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                Odbcconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OdbcCommand cmd = new OdbcCommand(command, Odbcconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        cmd.Parameters.Add(new OdbcParameter(paramnames[i], paramvals[i]));
                    }
                    this.SetNrOfRowsAffected(cmd.ExecuteNonQuery());
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    errormessage = exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                Odbcconn.Close();
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                retval = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return retval;
        }

        /// <summary>
        /// Same steps as ExecuteUpdate. Nothing here checks that the text is actually an INSERT.
        /// </summary>
        public DBResult.DB_STATUS ExecuteInsert(string stmnt)
        {
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                Odbcconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OdbcCommand command = new OdbcCommand(stmnt);
                    command.Connection = Odbcconn;
                    this.SetNrOfRowsAffected(command.ExecuteNonQuery());
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    errormessage = stmnt + " " + exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                Odbcconn.Close();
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
                Odbcconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OdbcCommand cmd = new OdbcCommand(command, Odbcconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        cmd.Parameters.Add(new OdbcParameter(paramnames[i], paramvals[i]));
                    }
                    this.SetNrOfRowsAffected(cmd.ExecuteNonQuery());
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    errormessage = exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                Odbcconn.Close();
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
                Odbcconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OdbcCommand command = new OdbcCommand(stmnt);
                    command.Connection = Odbcconn;
                    this.SetNrOfRowsAffected(command.ExecuteNonQuery());
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    errormessage = stmnt + " " + exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                Odbcconn.Close();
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
                Odbcconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OdbcCommand cmd = new OdbcCommand(command, Odbcconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        cmd.Parameters.Add(new OdbcParameter(paramnames[i], paramvals[i]));
                    }
                    this.SetNrOfRowsAffected(cmd.ExecuteNonQuery());
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    errormessage = exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                Odbcconn.Close();
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                retval = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return retval;
        }

        /// <summary>
        /// Calls a procedure and fills a new DataSet with what it returns. The two lists must have
        /// equal counts. Otherwise nothing is opened, and the result is EXECUTE_FAILED with both
        /// lists written into the message. Example: procedure p, names [a, b] and values [1] give
        /// "p param_names did not match param_values." followed by "  param_names: a &amp; b &amp;
        /// param_values: 1 &amp; ".
        /// </summary>
        public DBResult.DB_STATUS ExecuteStoredProcedure(string sp_name, System.Collections.ArrayList param_names, System.Collections.ArrayList param_values)
        {
            string error_param_info = "";
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;

            // just a precuationary step to make absolutely sure we have enough input data.
            if (param_names.Count == param_values.Count)
            {
                // The command and its parameters are built before the connection opens. A name
                // that is not a string fails the cast in the loop outside any try, so
                // InvalidCastException reaches the caller.
                OdbcCommand cmd = new OdbcCommand(sp_name, Odbcconn);
                cmd.CommandType = CommandType.StoredProcedure;
                for (int i = 0; i < param_names.Count; i++)
                {
                    cmd.Parameters.Add(new OdbcParameter((string)param_names[i], param_values[i]));
                    // Collects "name - value " pairs. Any failure message gets them appended so
                    // the inputs can be read beside the driver text.
                    error_param_info = error_param_info + param_names[i] + " - " + param_values[i] + " ";
                }
                try
                {
                    Odbcconn.Open();
                    retval = DBResult.DB_STATUS.CONNECTION_OK;
                    try
                    {
                        Odbcadapter = new OdbcDataAdapter(cmd);
                        dataset = new DataSet();
                        Odbcadapter.Fill(dataset);
                        retval = DBResult.DB_STATUS.EXECUTE_OK;
                    }
                    catch (Exception exec_ex)
                    {
                        errormessage = sp_name + " " + exec_ex.Message;
                        errormessage = errormessage + " " + error_param_info;
                        retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                    }
                    Odbcconn.Close();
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
        /// General non-query path: any statement runs through ExecuteNonQuery, the count is stored,
        /// and the DataSet is left alone. ExecuteNonQuery gives -1 for statements other than
        /// INSERT, UPDATE and DELETE.
        /// </summary>
        public DBResult.DB_STATUS ExecuteNonQuery(string stmnt)
        {
            DBResult.DB_STATUS retval = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                Odbcconn.Open();
                retval = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    OdbcCommand command = new OdbcCommand(stmnt);
                    command.Connection = Odbcconn;
                    this.SetNrOfRowsAffected(command.ExecuteNonQuery());
                    retval = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception exec_ex)
                {
                    errormessage = stmnt + " " + exec_ex.Message;
                    retval = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                Odbcconn.Close();
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                retval = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return retval;
        }

        /// <summary>
        /// Null before any select or procedure call has run. After EXECUTE_FAILED it can be empty
        /// or only partly filled.
        /// </summary>
        public DataSet GetDataSet()
        {
            return dataset;
        }

        /// <summary>
        /// Nothing is reported through a status or the message here. A failed Open or GetSchema
        /// throws to the caller, and the finally still closes the connection when the schema read
        /// fails.
        /// </summary>
        public string[] GetTables()
        {
            Odbcconn.Open();
            DataTable tablelist;
            try
            {
                tablelist = Odbcconn.GetSchema("Tables");
            }
            finally
            {
                Odbcconn.Close();
            }
            string[] tablenames = new string[tablelist.Rows.Count];
            for (int i = 0; i < tablelist.Rows.Count; i++)
            {
                // Column 2 of the ODBC table listing is TABLE_NAME, after catalog and schema.
                // Concatenating with "" turns a DBNull into an empty string.
                tablenames[i] = "" + tablelist.Rows[i][2];
            }
            return tablenames;
        }

        /// <summary>
        /// Returns the columns of the table from a select of no rows, or null on failure.
        /// </summary>
        public DataColumnCollection GetColumnInformation(string tablename)
        {
            // Two separate opens happen here: one to quote the name, then a second inside
            // ExecuteSelect for the query.
            DataColumnCollection retval = null;
            string quotedname;
            try
            {
                Odbcconn.Open();
                try
                {
                    // The driver's own quoting rules need an open connection.
                    quotedname = new OdbcCommandBuilder().QuoteIdentifier(tablename, Odbcconn);
                }
                finally
                {
                    Odbcconn.Close();
                }
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
                return retval;
            }
            // 1=0 matches no row, so only the column schema comes back. This also replaces the
            // DataSet that GetDataSet returns. On failure the method returns null, with the
            // message set by ExecuteSelect.
            if (ExecuteSelect("Select * from " + quotedname + " where 1=0") == DBResult.DB_STATUS.EXECUTE_OK)
            {
                // Takes the first table of the fill, which has the columns and zero rows.
                retval = GetDataSet().Tables[0].Columns;
            }
            return retval;
        }

        public string GetLastErrorMessage()
        {
            // Empty until some call fails.
            return errormessage;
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
                // A fixed label for this connector; it does not look at the connection.
                return "Odbc";
            }
        }
    }
}
