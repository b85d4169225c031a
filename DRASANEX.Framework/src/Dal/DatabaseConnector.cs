/*
 * Wraps a MySQL connection behind IDataBaseConnector: each Execute method opens the one shared
 * connection, runs one statement, closes it, and reports the outcome as a DB_STATUS rather than an
 * exception. Results stay on the object for the caller to fetch next. Selects and stored
 * procedures replace the DataSet read by GetDataSet, non-queries store the count read by
 * GetNrOfRowsAffected, and failures overwrite the text read by GetLastErrorMessage. An Execute
 * call must therefore come before those getters. CONNECTION_FAILED means Open threw, and
 * EXECUTE_FAILED means the statement threw.
 */
using System;
using System.Collections;
using System.Data;
using EVVINOR.Framework.Dal;
using static EVVINOR.Framework.Dal.DBResult;
using System.Data.OleDb;
using MySql.Data.MySqlClient;

namespace DRASANEX.Framework.Dal
{
    #region Enum Definitions
    public class Enums
    {
        public Enums()
        {
        }

        public enum provider
        {
            None,
            Sql,
            OleDb,
            Odbc,
            MySQL
        }
    }
    #endregion

    public class MySQLDatabaseConnector : IDataBaseConnector
    {
        /// <summary>
        /// Rebuilt by each select and stored procedure call around that call's command.
        /// </summary>
        private MySqlDataAdapter mysqladapter;
        private MySqlConnection mysqlconn;
        /// <summary>
        /// Holds the last select or stored procedure result. A new empty DataSet is put here before
        /// Fill, so after EXECUTE_FAILED it may be empty or partly filled, and after
        /// CONNECTION_FAILED it still holds the earlier result.
        /// </summary>
        private DataSet dataset;
        /// <summary>
        /// Overwritten by each failure and never cleared on success, so it is meaningful only after
        /// a call that did not return EXECUTE_OK.
        /// </summary>
        private string errormessage = "";
        /// <summary>
        /// Set only when ExecuteNonQuery returns, so a failed statement leaves the earlier count in
        /// place; trust it only after EXECUTE_OK.
        /// </summary>
        private int nrofrowsaffected = 0;
        /// <summary>
        /// Kept beside the connection because ExecuteSelect builds a fresh connection from this
        /// copy after each run.
        /// </summary>
        private string connstring = "";

        /// <summary>
        /// Leaves connstring empty, so SetConnection_String has to run before any call that opens
        /// the connection.
        /// </summary>
        public MySQLDatabaseConnector()
        {
            this.mysqlconn = new MySqlConnection();
        }

        public MySQLDatabaseConnector(string MySqlconnection_string)
        {
            this.mysqlconn = new MySqlConnection();
            this.connstring = MySqlconnection_string;
            this.mysqlconn.ConnectionString = MySqlconnection_string;
        }

        public void SetConnection_String(string MySqlconnection_string)
        {
            this.connstring = MySqlconnection_string;
            this.mysqlconn.ConnectionString = MySqlconnection_string;
        }

        /// <summary>
        /// Opens and closes once to prove the settings work. On failure it returns false and stores
        /// the message with an "error: " prefix.
        /// </summary>
        public bool TestConnection()
        {
            bool success = false;
            try
            {
                this.mysqlconn.Open();
                this.mysqlconn.Close();
                success = true;
            }
            catch (Exception e)
            {
                success = false;
                this.errormessage = "error: " + e.Message;
            }
            return success;
        }

        /// <summary>
        /// Runs the statement text exactly as given. On an execution failure, the statement is put
        /// in front of the driver message.
        /// </summary>
        public DB_STATUS ExecuteSelect(string stmnt)
        {
            DB_STATUS dbstat = DB_STATUS.UNDEFINED;
            try
            {
                this.mysqlconn.Open();
                // CONNECTION_OK is only a passing value: the inner try always replaces it, so
                // callers never see it.
                dbstat = DB_STATUS.CONNECTION_OK;
                try
                {
                    this.mysqladapter = new MySqlDataAdapter(stmnt, this.mysqlconn);
                    this.dataset = new DataSet();
                    this.mysqladapter.Fill(this.dataset);
                    dbstat = DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e2)
                {
                    if (e2 != null)
                    {
                        this.errormessage = stmnt + " " + e2.Message;
                    }
                    else
                    {
                        this.errormessage = stmnt + "Exception e2 is null?";
                    }
                    dbstat = DB_STATUS.EXECUTE_FAILED;
                }
                this.mysqlconn.Close();
                // Only this method swaps in a new connection built from connstring after closing,
                // and the next call opens that one.
                this.mysqlconn = new MySqlConnection(this.connstring);
            }
            catch (Exception e1)
            {
                if (e1 != null)
                {
                    // Connection failures keep only the driver's message, so GetLastErrorMessage
                    // does not expose the credentials in the connection string.
                    this.errormessage = e1.Message;
                }
                else
                {
                    this.errormessage = stmnt + "Exception e1 is null?";
                }
                dbstat = DB_STATUS.CONNECTION_FAILED;
            }
            return dbstat;
        }

        /// <summary>
        /// Pairs paramvals[i] with paramnames[i] by position and loops over paramnames only. Names
        /// {":p1"} with values {"x","y"} bind just ":p1" = "x". A shorter paramvals or a null
        /// paramnames throws inside the inner try and gives EXECUTE_FAILED.
        /// </summary>
        public DB_STATUS ExecuteSelectSafe(string command, string[] paramnames, object[] paramvals)
        {
            DB_STATUS dbstat = DB_STATUS.UNDEFINED;
            try
            {
                this.mysqlconn.Open();
                dbstat = DB_STATUS.CONNECTION_OK;
                try
                {
                    MySqlCommand select_Comm = new MySqlCommand(command, this.mysqlconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        select_Comm.Parameters.Add(new MySqlParameter(paramnames[i], paramvals[i]));
                    }

                    this.mysqladapter = new MySqlDataAdapter(select_Comm);
                    this.dataset = new DataSet();
                    this.mysqladapter.Fill(this.dataset);
                    dbstat = DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e2)
                {
                    // Unlike ExecuteSelect, leaves the command text and values out of the message.
                    this.errormessage = e2.Message;
                    dbstat = DB_STATUS.EXECUTE_FAILED;
                }
                this.mysqlconn.Close();
            }
            catch (Exception e1)
            {
                this.errormessage = e1.Message;
                dbstat = DB_STATUS.CONNECTION_FAILED;
            }
            return dbstat;
        }

        /// <summary>
        /// Has the same body as ExecuteInsert, ExecuteDelete and ExecuteNonQuery: the count from
        /// ExecuteNonQuery is stored, and the statement text leads the error message on failure.
        /// </summary>
        public DB_STATUS ExecuteUpdate(string stmnt)
        {
            DB_STATUS dbstat = DB_STATUS.UNDEFINED;
            try
            {
                this.mysqlconn.Open();
                dbstat = DB_STATUS.CONNECTION_OK;
                try
                {
                    MySqlCommand myCommand = new MySqlCommand(stmnt);
                    myCommand.Connection = this.mysqlconn;
                    SetNrOfRowsAffected(myCommand.ExecuteNonQuery());
                    dbstat = DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e2)
                {
                    this.errormessage = stmnt + " " + e2.Message;
                    dbstat = DB_STATUS.EXECUTE_FAILED;
                }
                this.mysqlconn.Close();
            }
            catch (Exception e1)
            {
                this.errormessage = e1.Message;
                dbstat = DB_STATUS.CONNECTION_FAILED;
            }
            return dbstat;
        }

        /// <summary>
        /// Has the same body as ExecuteInsertSafe and ExecuteDeleteSafe, with parameters paired as
        /// in ExecuteSelectSafe. An update that matches no row still returns EXECUTE_OK, so callers
        /// need GetNrOfRowsAffected to tell it apart.
        /// </summary>
        public DB_STATUS ExecuteUpdateSafe(string command, string[] paramnames, object[] paramvals)
        {
            DB_STATUS dbstat = DB_STATUS.UNDEFINED;
            try
            {
                this.mysqlconn.Open();
                dbstat = DB_STATUS.CONNECTION_OK;
                try
                {
                    MySqlCommand selectComm = new MySqlCommand(command, this.mysqlconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        selectComm.Parameters.Add(new MySqlParameter(paramnames[i], paramvals[i]));
                    }

                    SetNrOfRowsAffected(selectComm.ExecuteNonQuery());
                    dbstat = DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e2)
                {
                    this.errormessage = e2.Message;
                    dbstat = DB_STATUS.EXECUTE_FAILED;
                }
                this.mysqlconn.Close();
            }
            catch (Exception e1)
            {
                this.errormessage = e1.Message;
                dbstat = DB_STATUS.CONNECTION_FAILED;
            }
            return dbstat;
        }

        public DB_STATUS ExecuteInsert(string stmnt)
        {
            DB_STATUS dbstat = DB_STATUS.UNDEFINED;
            try
            {
                this.mysqlconn.Open();
                dbstat = DB_STATUS.CONNECTION_OK;
                try
                {
                    MySqlCommand myCommand = new MySqlCommand(stmnt);
                    myCommand.Connection = this.mysqlconn;
                    SetNrOfRowsAffected(myCommand.ExecuteNonQuery());
                    dbstat = DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e2)
                {
                    this.errormessage = stmnt + " " + e2.Message;
                    dbstat = DB_STATUS.EXECUTE_FAILED;
                }
                this.mysqlconn.Close();
            }
            catch (Exception e1)
            {
                this.errormessage = e1.Message;
                dbstat = DB_STATUS.CONNECTION_FAILED;
            }
            return dbstat;
        }

        public DB_STATUS ExecuteInsertSafe(string command, string[] paramnames, object[] paramvals)
        {
            DB_STATUS dbstat = DB_STATUS.UNDEFINED;
            try
            {
                this.mysqlconn.Open();
                dbstat = DB_STATUS.CONNECTION_OK;
                try
                {
                    MySqlCommand selectComm = new MySqlCommand(command, this.mysqlconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        selectComm.Parameters.Add(new MySqlParameter(paramnames[i], paramvals[i]));
                    }

                    // For an insert the stored count is the number of rows inserted; no generated
                    // key is read back.
                    SetNrOfRowsAffected(selectComm.ExecuteNonQuery());
                    dbstat = DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e2)
                {
                    this.errormessage = e2.Message;
                    dbstat = DB_STATUS.EXECUTE_FAILED;
                }
                this.mysqlconn.Close();
            }
            catch (Exception e1)
            {
                this.errormessage = e1.Message;
                dbstat = DB_STATUS.CONNECTION_FAILED;
            }
            return dbstat;
        }

        public DB_STATUS ExecuteDelete(string stmnt)
        {
            DB_STATUS dbstat = DB_STATUS.UNDEFINED;
            try
            {
                this.mysqlconn.Open();
                dbstat = DB_STATUS.CONNECTION_OK;
                try
                {
                    MySqlCommand myCommand = new MySqlCommand(stmnt);
                    myCommand.Connection = this.mysqlconn;
                    SetNrOfRowsAffected(myCommand.ExecuteNonQuery());
                    dbstat = DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e2)
                {
                    this.errormessage = stmnt + " " + e2.Message;
                    dbstat = DB_STATUS.EXECUTE_FAILED;
                }
                this.mysqlconn.Close();
            }
            catch (Exception e1)
            {
                this.errormessage = e1.Message;
                dbstat = DB_STATUS.CONNECTION_FAILED;
            }
            return dbstat;
        }

        public DB_STATUS ExecuteDeleteSafe(string command, string[] paramnames, object[] paramvals)
        {
            DB_STATUS dbstat = DB_STATUS.UNDEFINED;
            try
            {
                this.mysqlconn.Open();
                dbstat = DB_STATUS.CONNECTION_OK;
                try
                {
                    MySqlCommand selectComm = new MySqlCommand(command, this.mysqlconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        selectComm.Parameters.Add(new MySqlParameter(paramnames[i], paramvals[i]));
                    }
                    SetNrOfRowsAffected(selectComm.ExecuteNonQuery());
                    dbstat = DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e2)
                {
                    this.errormessage = e2.Message;
                    dbstat = DB_STATUS.EXECUTE_FAILED;
                }
                this.mysqlconn.Close();
            }
            catch (Exception e1)
            {
                this.errormessage = e1.Message;
                dbstat = DB_STATUS.CONNECTION_FAILED;
            }
            return dbstat;
        }

        /// <summary>
        /// Compares the list lengths before touching the connection. On a mismatch it returns
        /// EXECUTE_FAILED, and the message lists both lists, e.g. names {a,b} with values {1} gives
        /// " param_names: a &amp; b &amp;  param_values: 1 &amp; ". Results arrive through Fill, so
        /// read them with GetDataSet; the row count is not updated.
        /// </summary>
        public DB_STATUS ExecuteStoredProcedure(string sp_name, ArrayList param_names, ArrayList param_values)
        {
            string totalstring = "";
            DB_STATUS dbstat = DB_STATUS.UNDEFINED;
            if (param_names.Count == param_values.Count)
            {
                MySqlCommand myCommand = new MySqlCommand(sp_name, this.mysqlconn);
                myCommand.CommandType = CommandType.StoredProcedure;
                for (int i = 0; i < param_names.Count; i++)
                {
                    // The (String) cast runs outside any try, so a name that is not a string
                    // throws InvalidCastException to the caller instead of returning a status.
                    myCommand.Parameters.Add(new MySqlParameter((String)param_names[i], param_values[i]));
                    // Collects each name and value so that both failure messages show what was
                    // passed.
                    totalstring += param_names[i] + " - " + param_values[i] + " ";
                }
                try
                {
                    this.mysqlconn.Open();
                    dbstat = DB_STATUS.CONNECTION_OK;
                    try
                    {
                        this.mysqladapter = new MySqlDataAdapter(myCommand);
                        this.dataset = new DataSet();
                        this.mysqladapter.Fill(this.dataset);
                        dbstat = DB_STATUS.EXECUTE_OK;
                    }
                    catch (Exception e)
                    {
                        this.errormessage = sp_name + " " + e.Message;
                        this.errormessage += " " + totalstring;
                        dbstat = DB_STATUS.EXECUTE_FAILED;
                    }
                    this.mysqlconn.Close();
                }
                catch (Exception e)
                {
                    this.errormessage = e.Message;
                    this.errormessage += " " + totalstring;
                    dbstat = DB_STATUS.CONNECTION_FAILED;
                }
            }
            else
            {
                totalstring += " param_names: ";
                for (int i = 0; i < param_names.Count; i++)
                {
                    totalstring += param_names[i] + " & ";
                }
                totalstring += " param_values: ";
                for (int i = 0; i < param_values.Count; i++)
                {
                    totalstring += param_values[i] + " & ";
                }
                this.errormessage = sp_name + " param_names did not match param_values.";
                this.errormessage += " " + totalstring;
                dbstat = DB_STATUS.EXECUTE_FAILED;
            }
            return dbstat;
        }

        public DB_STATUS ExecuteNonQuery(string stmnt)
        {
            DB_STATUS dbstat = DB_STATUS.UNDEFINED;
            try
            {
                this.mysqlconn.Open();
                dbstat = DB_STATUS.CONNECTION_OK;
                try
                {
                    MySqlCommand myCommand = new MySqlCommand(stmnt);
                    myCommand.Connection = this.mysqlconn;
                    SetNrOfRowsAffected(myCommand.ExecuteNonQuery());
                    dbstat = DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e2)
                {
                    this.errormessage = stmnt + " " + e2.Message;
                    dbstat = DB_STATUS.EXECUTE_FAILED;
                }
                this.mysqlconn.Close();
            }
            catch (Exception e1)
            {
                this.errormessage = e1.Message;
                dbstat = DB_STATUS.CONNECTION_FAILED;
            }
            return dbstat;
        }

        /// <summary>
        /// Returns the field itself, which is null before any select has run and is replaced by the
        /// next select.
        /// </summary>
        public DataSet GetDataSet()
        {
            return this.dataset;
        }

        /// <summary>
        /// Not wrapped in try/catch, so connection or schema errors reach the caller; a failure
        /// after Open still closes the connection.
        /// </summary>
        public string[] GetTables()
        {
            this.mysqlconn.Open();
            DataTable mySQLTables;
            try
            {
                mySQLTables = this.mysqlconn.GetSchema("Tables");
            }
            finally
            {
                this.mysqlconn.Close();
            }
            string[] backvalues = new string[mySQLTables.Rows.Count];
            for (int i = 0; i < mySQLTables.Rows.Count; i++)
            {
                // Index 2 is the TABLE_NAME column of the Tables schema collection.
                backvalues[i] = mySQLTables.Rows[i][2].ToString();
            }

            return backvalues;
        }

        /// <summary>
        /// Returns the columns of the named table, read from a select of no rows on the backquoted
        /// name, or null if the select did not succeed.
        /// </summary>
        public DataColumnCollection GetColumnInformation(string tablename)
        {
            DataColumnCollection backvalue = null;
            // Doubles backquotes so the name stays one identifier: a`b becomes `a``b`. A null name
            // gives an empty identifier, the select fails and null comes back. WHERE 1=0 returns
            // no rows but still fills the column schema, and it replaces the dataset as any select
            // does.
            DB_STATUS dbstat = ExecuteSelect(
                "SELECT * FROM `" + (tablename ?? "").Replace("`", "``") + "` WHERE 1=0");
            if (dbstat == DB_STATUS.EXECUTE_OK)
            {
                backvalue = this.GetDataSet().Tables[0].Columns;
            }

            return backvalue;
        }

        public string GetLastErrorMessage()
        {
            return this.errormessage;
        }

        private void SetNrOfRowsAffected(int nrofrowsaffected)
        {
            this.nrofrowsaffected = nrofrowsaffected;
        }

        public int GetNrOfRowsAffected()
        {
            return this.nrofrowsaffected;
        }

        /// <summary>
        /// A fixed string naming this connector's kind; it is not a value of Enums.provider.
        /// </summary>
        public string Provider
        {
            get { return "MySQL"; }
        }
    }
}
