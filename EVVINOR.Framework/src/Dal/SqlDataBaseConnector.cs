using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data;

namespace EVVINOR.Framework.Dal
{
    //'+------------------------------------------------------------------+
    //'| Class:			SqlDataBaseConnector							 |
    //'| 							 |
    //'| Purpose:		This Class uses the SqlClient data-object			 |
    //'|				to execute Select, Update, Insert & Delete Statements	 |
    //'|				it will return the result in a Dataset for futher		 |
    //'|				processing																				 |
    //'+------------------------------------------------------------------+
    public class SqlDataBaseConnector : IDataBaseConnector
    {
        /// <summary>
        /// The adapter and dataset are replaced on every select or stored-procedure call, so
        /// GetDataSet only returns the result of the most recent successful fill.
        /// </summary>
        private SqlDataAdapter Sqladapter;
        private SqlConnection Sqlconn;
        private DataSet dataset;
        /// <summary>
        /// Holds only the last failure. It is never cleared on success, so a caller must check the
        /// returned status before reading it.
        /// </summary>
        private string errormessage = "";
        private int nrofrowsaffected = 0;

        /// <summary>
        /// No connection string is set here; SetConnection_String must be called before any execute
        /// or test call, or Open throws and the call reports CONNECTION_FAILED.
        /// </summary>
        public SqlDataBaseConnector()
        {
            Sqlconn = new SqlConnection();
        }

        public SqlDataBaseConnector(string Sqlconnection_string)
        {
            Sqlconn = new SqlConnection();
            Sqlconn.ConnectionString = Sqlconnection_string;
        }

        /* YOU CAN'T CHANGE THE CONNECTION STRING WHEN ALREADY OPEN!  
		# Input: nothing
		# Output: boolean
		# Description: do a test connection by opening and closing the connection to 
		# see if you can connect. Returns true if so and false if not. 
		#
		*/

        public void SetConnection_String(string Sqlconnection_string)
        {
            // SqlConnection rejects a new connection string while it is open. Every method here
            // closes the connection before returning, so this is only reached while it is closed.
            Sqlconn.ConnectionString = Sqlconnection_string;
        }
        /// <summary>
        /// Opens and immediately closes the connection. On failure, returns false and stores the
        /// message without the connection string.
        /// </summary>
        public bool TestConnection()
        {
            bool isOk = false;
            try
            {
                Sqlconn.Open();
                Sqlconn.Close();
                isOk = true;
            }
            catch (Exception DBerr)
            {
                isOk = false;
                errormessage = "error: " + DBerr.Message;
            }
            return isOk;
        }

        /* 
		# Input: <string> sql statement (params must be added to the string, ! DOES NOT USE PARAMETERS!)
		# Output: DB result
		# Description: A dataset containing only rows from the database. This dataset can then be passed 
		# into a datagrid or listbox or or or...
		#
		*/
        public DBResult.DB_STATUS ExecuteSelect(string stmnt)
        {
            // Each execute method uses the same two-level pattern. The outer catch covers Open and
            // reports CONNECTION_FAILED. The inner catch covers the statement and reports
            // EXECUTE_FAILED, then still reaches Close, so the connection is never left open after
            // a statement error.
            DBResult.DB_STATUS result = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                Sqlconn.Open();
                result = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    Sqladapter = new SqlDataAdapter(stmnt, Sqlconn);
                    dataset = new DataSet();
                    Sqladapter.Fill(dataset);
                    result = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception DBerr1)
                {
                    // The statement text is prefixed to the message so a failed query can be
                    // identified from the log alone.
                    errormessage = stmnt + " " + DBerr1.Message;
                    result = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                Sqlconn.Close();
            }
            catch (Exception DBerr)
            {
                // Connection errors keep only the driver's message, not the connection string
                // and its credentials.
                errormessage = DBerr.Message;
                result = DBResult.DB_STATUS.CONNECTION_FAILED;
            }

            return result;
        }

        /// <summary>
        /// Parameter values are bound by position: paramvals must have at least as many entries as
        /// paramnames, and any extra values are ignored. A null array or too short an array throws
        /// inside the inner try, which gives EXECUTE_FAILED.
        /// </summary>
        public DBResult.DB_STATUS ExecuteSelectSafe(string command, string[] paramnames, object[] paramvals)
        {
            DBResult.DB_STATUS result = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                Sqlconn.Open();
                result = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    SqlCommand cmd = new SqlCommand(command, Sqlconn);
                    // An empty paramnames array runs the command with no parameters.
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        cmd.Parameters.Add(new SqlParameter(paramnames[i], paramvals[i]));
                    }

                    Sqladapter = new SqlDataAdapter(cmd);
                    dataset = new DataSet();
                    Sqladapter.Fill(dataset);
                    result = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception DBerr1)
                {
                    // Unlike ExecuteSelect, the command text is not included in the message.
                    errormessage = DBerr1.Message;
                    result = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                Sqlconn.Close();
            }
            catch (Exception DBerr)
            {
                errormessage = DBerr.Message;
                result = DBResult.DB_STATUS.CONNECTION_FAILED;
            }

            return result;
        }

        /* 
		# Input: <string> sql statement
		# Output: DB result
		# Description: Execute an update statement, the number of affected rows is kept.
		*/
        public DBResult.DB_STATUS ExecuteUpdate(string stmnt)
        {
            DBResult.DB_STATUS result = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                Sqlconn.Open();
                result = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    // The row count from ExecuteNonQuery replaces the previous count only on
                    // success. After a failure, GetNrOfRowsAffected still returns the earlier
                    // call's value.
                    SqlCommand command = new SqlCommand(stmnt);
                    command.Connection = Sqlconn;
                    SetNrOfRowsAffected(command.ExecuteNonQuery());
                    result = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception DBerr1)
                {
                    errormessage = stmnt + " " + DBerr1.Message;
                    result = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                Sqlconn.Close();
            }
            catch (Exception DBerr)
            {
                errormessage = DBerr.Message;
                result = DBResult.DB_STATUS.CONNECTION_FAILED;
            }

            return result;
        }

        /// <summary>
        /// Same positional binding rule as ExecuteSelectSafe; the affected row count is kept on
        /// success.
        /// </summary>
        public DBResult.DB_STATUS ExecuteUpdateSafe(string command, string[] paramnames, object[] paramvals)
        {
            DBResult.DB_STATUS result = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                Sqlconn.Open();
                result = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    SqlCommand Sqlcommand = new SqlCommand(command, Sqlconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        Sqlcommand.Parameters.Add(new SqlParameter(paramnames[i], paramvals[i]));
                    }
                    SetNrOfRowsAffected(Sqlcommand.ExecuteNonQuery());
                    result = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception DBerr1)
                {
                    errormessage = DBerr1.Message;
                    result = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                Sqlconn.Close();
            }
            catch (Exception DBerr)
            {
                errormessage = DBerr.Message;
                result = DBResult.DB_STATUS.CONNECTION_FAILED;
            }

            return result;
        }

        /* 
		# Input: <string> sql statement
		# Output: DB result
		# Description: Execute an insert statement, the number of affected rows is kept.
		*/
        public DBResult.DB_STATUS ExecuteInsert(string stmnt)
        {
            // Behaves exactly like ExecuteUpdate. The separate name only documents the intent of
            // the statement.
            DBResult.DB_STATUS result = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                Sqlconn.Open();
                result = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    SqlCommand command = new SqlCommand(stmnt);
                    command.Connection = Sqlconn;
                    SetNrOfRowsAffected(command.ExecuteNonQuery());
                    result = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception DBerr1)
                {
                    errormessage = stmnt + " " + DBerr1.Message;
                    result = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                Sqlconn.Close();
            }
            catch (Exception DBerr)
            {
                errormessage = DBerr.Message;
                result = DBResult.DB_STATUS.CONNECTION_FAILED;
            }

            return result;
        }

        /// <summary>
        /// Same positional binding rule as ExecuteSelectSafe.
        /// </summary>
        public DBResult.DB_STATUS ExecuteInsertSafe(string command, string[] paramnames, object[] paramvals)
        {
            DBResult.DB_STATUS result = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                Sqlconn.Open();
                result = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    SqlCommand Sqlcommand = new SqlCommand(command, Sqlconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        Sqlcommand.Parameters.Add(new SqlParameter(paramnames[i], paramvals[i]));
                    }
                    SetNrOfRowsAffected(Sqlcommand.ExecuteNonQuery());
                    result = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception DBerr1)
                {
                    errormessage = DBerr1.Message;
                    result = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                Sqlconn.Close();
            }
            catch (Exception DBerr)
            {
                errormessage = DBerr.Message;
                result = DBResult.DB_STATUS.CONNECTION_FAILED;
            }

            return result;
        }

        /* 
		# Input: <string> sql statement
		# Output: DB result
		# Description: Execute a delete statement, the number of affected rows is kept.
		*/
        public DBResult.DB_STATUS ExecuteDelete(string stmnt)
        {
            // Behaves exactly like ExecuteUpdate and ExecuteInsert.
            DBResult.DB_STATUS result = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                Sqlconn.Open();
                result = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    SqlCommand command = new SqlCommand(stmnt);
                    command.Connection = Sqlconn;
                    SetNrOfRowsAffected(command.ExecuteNonQuery());
                    result = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception DBerr1)
                {
                    errormessage = stmnt + " " + DBerr1.Message;
                    result = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                Sqlconn.Close();
            }
            catch (Exception DBerr)
            {
                errormessage = DBerr.Message;
                result = DBResult.DB_STATUS.CONNECTION_FAILED;
            }

            return result;
        }

        /// <summary>
        /// Same positional binding rule as ExecuteSelectSafe.
        /// </summary>
        public DBResult.DB_STATUS ExecuteDeleteSafe(string command, string[] paramnames, object[] paramvals)
        {
            DBResult.DB_STATUS result = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                Sqlconn.Open();
                result = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    SqlCommand Sqlcommand = new SqlCommand(command, Sqlconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        Sqlcommand.Parameters.Add(new SqlParameter(paramnames[i], paramvals[i]));
                    }
                    SetNrOfRowsAffected(Sqlcommand.ExecuteNonQuery());
                    result = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception DBerr1)
                {
                    errormessage = DBerr1.Message;
                    result = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                Sqlconn.Close();
            }
            catch (Exception DBerr)
            {
                errormessage = DBerr.Message;
                result = DBResult.DB_STATUS.CONNECTION_FAILED;
            }

            return result;
        }

        /* 
		# Input: <string> sql stored procedure name, <arrylist> Stored procedure params names, <arrylist> Stored procedure params values
		# Output: DB result + Stored Procedure returend dataset
		# Description: Execute a stored procedure that returns a dataset
		# When working with stored procedures the DataSet that is returned
		# is created by the Adapter (ALL THIS IS HANLDED BY .NET Framwork) 
		*/
        public DBResult.DB_STATUS ExecuteStoredProcedure(string sp_name, ArrayList param_names, ArrayList param_values)
        {
            string paramcontent = "";
            DBResult.DB_STATUS result = DBResult.DB_STATUS.UNDEFINED;

            // The counts are compared before the connection is touched. On a mismatch, the method
            // returns EXECUTE_FAILED without opening the connection, and the previous dataset is
            // kept. Null lists throw to the caller, because no try block is around this check.
            if (param_names.Count == param_values.Count)
            {
                SqlCommand cmd = new SqlCommand(sp_name, Sqlconn);
                cmd.CommandType = CommandType.StoredProcedure;

                //Add to parameters to SQL Cmd object and get status feedback for logging
                for (int index = 0; index < param_names.Count; index++)
                {
                    cmd.Parameters.Add(new SqlParameter((string)param_names[index], param_values[index]));
                    // A text form of every name and value is built so that failure messages show
                    // the call's arguments; for example "@id - 5 @name - x ".
                    paramcontent += param_names[index] + " - " + param_values[index] + " ";
                }

                try
                {
                    Sqlconn.Open();
                    result = DBResult.DB_STATUS.CONNECTION_OK;
                    try
                    {
                        Sqladapter = new SqlDataAdapter(cmd);
                        dataset = new DataSet();
                        Sqladapter.Fill(dataset);
                        result = DBResult.DB_STATUS.EXECUTE_OK;
                    }
                    catch (Exception DBerr)
                    {
                        errormessage = sp_name + " " + DBerr.Message;
                        errormessage = errormessage + " " + paramcontent;
                        result = DBResult.DB_STATUS.EXECUTE_FAILED;
                    }
                    Sqlconn.Close();
                }
                catch (Exception DBerr)
                {
                    errormessage = DBerr.Message;
                    errormessage = errormessage + " " + paramcontent;
                    result = DBResult.DB_STATUS.CONNECTION_FAILED;
                }
            }
            else
            {
                // On a mismatch, both lists are printed separately, because they cannot be paired
                // up.
                paramcontent += " param_names: ";
                for (int index = 0; index < param_names.Count; index++)
                {
                    paramcontent += param_names[index] + " & ";
                }
                paramcontent += " param_values: ";
                for (int index = 0; index < param_values.Count; index++)
                {
                    paramcontent += param_values[index] + " & ";
                }
                errormessage = sp_name + " param_names did not match param_values.";
                errormessage = errormessage + " " + paramcontent;
                result = DBResult.DB_STATUS.EXECUTE_FAILED;
            }



            return result;
        }

        /* 
		# Input: <string> sql statement
		# Output: DB result
		# Description: Execute a statement, the number of affected rows is kept.
		*/
        public DBResult.DB_STATUS ExecuteNonQuery(string stmnt)
        {
            // A general form for any statement that returns no rows. It keeps the row count like
            // the update, insert and delete methods.
            DBResult.DB_STATUS result = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                Sqlconn.Open();
                result = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    SqlCommand command = new SqlCommand(stmnt);
                    command.Connection = Sqlconn;
                    SetNrOfRowsAffected(command.ExecuteNonQuery());
                    result = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception DBerr1)
                {
                    errormessage = stmnt + " " + DBerr1.Message;
                    result = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                Sqlconn.Close();
            }
            catch (Exception DBerr)
            {
                errormessage = DBerr.Message;
                result = DBResult.DB_STATUS.CONNECTION_FAILED;
            }

            return result;
        }

        //**************** GENERAL FEEDBACK ***************


        /*
		# Input: nothing
		# Output: dataset
		# Description: when you pass over a routine you can only pass over 1 item
		# so, pass over the whole object.
		#
		*/
        public DataSet GetDataSet()
        {
            // Returns null until the first select or stored procedure has been filled.
            return dataset;
        }

        /* 
		# Input: nothing
		# Output: <array> object
		# Description: the names of the tables, from the third column of the schema
		*/
        public string[] GetTables()
        {
            Sqlconn.Open();
            DataTable tablelist;
            try
            {
                tablelist = Sqlconn.GetSchema("Tables");
            }
            finally
            {
                Sqlconn.Close();
            }
            string[] tablenames = new string[tablelist.Rows.Count];
            for (int i = 0; i < tablelist.Rows.Count; i++)
            {
                tablenames[i] = "" + tablelist.Rows[i][2];
            }
            return tablenames;
        }
        /* 
		# Input: <string> tablename
		# Output: <array> object
		# Description: the columns of the table from a select of no rows, null on failure
		*/
        public System.Data.DataColumnCollection GetColumnInformation(string tablename)
        {
            System.Data.DataColumnCollection retval = null;
            string quotedname = new SqlCommandBuilder().QuoteIdentifier(tablename);
            if (ExecuteSelect("Select * from " + quotedname + " where 1=0") == DBResult.DB_STATUS.EXECUTE_OK)
            {
                retval = GetDataSet().Tables[0].Columns;
            }
            return retval;
        }

        /* 
		# Input: nothing
		# Output: <string> error message
		# Description: get the last error message
		*/
        public string GetLastErrorMessage()
        {
            return errormessage;
        }


        //********* private function and get/set members ********

        private void SetNrOfRowsAffected(int nrofrowsaffected)
        {
            // The parameter shadows the field, so this. is required here.
            this.nrofrowsaffected = nrofrowsaffected;
        }
        public int GetNrOfRowsAffected()
        {
            return nrofrowsaffected;
        }
        public string Provider
        {
            get
            {
                return "SQL";
            }//get
        }//Provider ................................................
    }
}
