/*
 * Runs SQL against MySQL through one shared connection, which each database call opens and closes,
 * and reports most outcomes as a DBResult status rather than throwing. Select-style calls, stored
 * procedures included, fill a DataSet field that GetDataSet returns afterwards. Statement calls
 * store the affected-row count for GetNrOfRowsAffected. A failure stores its message for
 * GetLastErrorMessage, and a success never clears it. These results live in fields, so each call
 * replaces the previous call's results, and a caller reads them right after the call they belong
 * to. Schema helpers list the tables and map column type text to .NET types.
 */
using System;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Data;
using System.Collections;
namespace EVVINOR.Framework.Dal
{
    public class MySQLDatabaseConnector : IDataBaseConnector
    {
        private MySqlDataAdapter mysqladapter = null;
        private MySqlConnection mysqlconn = null;
        /// <summary>
        /// Null until the first select-style call. A failed call can leave either an empty set or
        /// an earlier result here, so check the status before reading it.
        /// </summary>
        private DataSet dataset = null;
        /// <summary>
        /// Assigned only in failure paths and never reset, so its text means something only after a
        /// call that returned a failure.
        /// </summary>
        private string errormessage = "";
        /// <summary>
        /// Updated only when ExecuteNonQuery returns. Selects, stored procedures and failures leave
        /// the earlier count in place.
        /// </summary>
        private int nrofrowsaffected = 0;
        /// <summary>
        /// Copy of the connection string that ExecuteSelect uses to build a fresh connection after
        /// closing; the default constructor leaves it empty.
        /// </summary>
        private string connstring = "";

        /// <summary>
        /// This is a version without connectionstring.
        /// The connectionstring should be set using the method 
        /// SetConnection_String
        /// </summary>
        public MySQLDatabaseConnector()
        {
            mysqlconn = new MySqlConnection();
        }

        /// <summary>
        /// Sets both the connection's string and connstring; SetConnection_String does the same
        /// later for an instance built with the default constructor.
        /// </summary>
        public MySQLDatabaseConnector(string MySqlconnection_string)
        {
            mysqlconn = new MySqlConnection();
            connstring = MySqlconnection_string;
            mysqlconn.ConnectionString = MySqlconnection_string;
        }

        public void SetConnection_String(string MySqlconnection_string)
        {
            connstring = MySqlconnection_string;
            // Both copies change together, because ExecuteSelect rebuilds the connection from
            // connstring.
            mysqlconn.ConnectionString = MySqlconnection_string;
        }

        public bool TestConnection()
        {
            // Success means Open and Close both completed. Any exception is kept with an "error: "
            // prefix, which the other methods do not add.
            bool connect_success = false;
            try
            {
                mysqlconn.Open();
                mysqlconn.Close();
                connect_success = true;
            }
            catch (Exception e)
            {
                connect_success = false;
                errormessage = "error: " + e.Message;
            }
            return connect_success;
        }

        /// <summary>
        /// The inner and outer try blocks split the status. An Open failure gives
        /// CONNECTION_FAILED, while a failure building or filling the adapter gives EXECUTE_FAILED
        /// and still reaches Close. A throw from Close lands in the outer catch and turns the
        /// status into CONNECTION_FAILED.
        /// </summary>
        public DBResult.DB_STATUS ExecuteSelect(string stmnt)
        {
            DBResult.DB_STATUS sqlresult = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                mysqlconn.Open();
                sqlresult = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    mysqladapter = new MySqlDataAdapter(stmnt, mysqlconn);
                    dataset = new DataSet();
                    mysqladapter.Fill(dataset);
                    sqlresult = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e2)
                {
                    // The message starts with the statement text, unlike the parameterised
                    // variants, which keep only the driver message.
                    if (e2 != null) errormessage = stmnt + " " + e2.Message;
                    else errormessage = stmnt + "Exception e2 is null?";
                    sqlresult = DBResult.DB_STATUS.EXECUTE_FAILED;
                }

                mysqlconn.Close();
                // Only this method swaps in a new connection object built from connstring after
                // closing. Later calls on every method use that new object.
                mysqlconn = new MySqlConnection(connstring);
            }
            catch (Exception e1)
            {
                // Only the driver's message is kept, not the connection string and its credentials.
                if (e1 != null) errormessage = e1.Message;
                else errormessage = stmnt + "Exception e1 is null?";
                sqlresult = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return sqlresult;
        }

        public DBResult.DB_STATUS ExecuteSelectSafe(string command, string[] paramnames, object[] paramvals)
        {
            DBResult.DB_STATUS sqlresult = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                mysqlconn.Open();
                sqlresult = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {

                    MySqlCommand _Sqlcmd = new MySqlCommand(command, mysqlconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        _Sqlcmd.Parameters.Add(new MySqlParameter(paramnames[i], paramvals[i]));
                    }
                    mysqladapter = new MySqlDataAdapter(_Sqlcmd);
                    dataset = new DataSet();
                    mysqladapter.Fill(dataset);
                    sqlresult = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e )
                {
                    // Only the driver message is kept; the statement and values are left out.
                    errormessage = e.Message;
                    sqlresult = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                // Close runs after both a success and a caught command failure, so the connection
                // is not left open on EXECUTE_FAILED.
                mysqlconn.Close();
            }
            catch (Exception e)
            {
                errormessage = e.Message;
                sqlresult = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return sqlresult;
        }

        /// <summary>
        /// Runs the statement text through ExecuteNonQuery. It follows the same open, run and close
        /// pattern and status rules as ExecuteSelect, and stores the driver's count for
        /// GetNrOfRowsAffected.
        /// </summary>
        public DBResult.DB_STATUS ExecuteUpdate(string stmnt)
        {
            DBResult.DB_STATUS sqlresult = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                mysqlconn.Open();
                sqlresult = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    MySqlCommand _Sqlcmd = new MySqlCommand(stmnt);
                    _Sqlcmd.Connection = mysqlconn;
                    // The count is stored before the status is set, so EXECUTE_OK always comes
                    // with a fresh count.
                    SetNrOfRowsAffected(_Sqlcmd.ExecuteNonQuery());
                    sqlresult = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e)
                {
                    errormessage = stmnt + " " + e.Message;
                    sqlresult = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                mysqlconn.Close();
            }
            catch (Exception e)
            {
                errormessage = e.Message;
                sqlresult = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return sqlresult;
        }

        /// <summary>
        /// Uses the same index pairing as ExecuteSelectSafe. An UPDATE that matches no rows still
        /// returns EXECUTE_OK, with a count of 0 for GetNrOfRowsAffected.
        /// </summary>
        public DBResult.DB_STATUS ExecuteUpdateSafe(string command, string[] paramnames, object[] paramvals)
        {
            DBResult.DB_STATUS sqlresult = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                mysqlconn.Open();
                sqlresult = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    MySqlCommand _Sqlcmd = new MySqlCommand(command, mysqlconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        _Sqlcmd.Parameters.Add(new MySqlParameter(paramnames[i], paramvals[i]));
                    }
                    SetNrOfRowsAffected(_Sqlcmd.ExecuteNonQuery());
                    sqlresult = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e)
                {
                    errormessage = e.Message;
                    sqlresult = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                mysqlconn.Close();
            }
            catch (Exception e)
            {
                errormessage = e.Message;
                sqlresult = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return sqlresult;
        }

        /// <summary>
        /// Runs the text exactly as ExecuteUpdate does; nothing here checks that it is an INSERT.
        /// </summary>
        public DBResult.DB_STATUS ExecuteInsert(string stmnt)
        {
            DBResult.DB_STATUS sqlresult = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                mysqlconn.Open();
                sqlresult = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    MySqlCommand _Sqlcmd = new MySqlCommand(stmnt);
                    _Sqlcmd.Connection = mysqlconn;
                    SetNrOfRowsAffected(_Sqlcmd.ExecuteNonQuery());
                    sqlresult = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e)
                {
                    errormessage = stmnt + " " + e.Message;
                    sqlresult = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                mysqlconn.Close();
            }
            catch (Exception e)
            {
                errormessage = e.Message;
                sqlresult = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return sqlresult;
        }

        /// <summary>
        /// Same steps as ExecuteUpdateSafe, and nothing checks that the text is an INSERT. A
        /// one-row INSERT leaves a count of 1.
        /// </summary>
        public DBResult.DB_STATUS ExecuteInsertSafe(string command, string[] paramnames, object[] paramvals)
        {
            DBResult.DB_STATUS sqlresult = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                mysqlconn.Open();
                sqlresult = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    MySqlCommand _Sqlcmd = new MySqlCommand(command, mysqlconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        _Sqlcmd.Parameters.Add(new MySqlParameter(paramnames[i], paramvals[i]));
                    }
                    SetNrOfRowsAffected(_Sqlcmd.ExecuteNonQuery());
                    sqlresult = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e)
                {
                    errormessage = e.Message;
                    sqlresult = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                mysqlconn.Close();
            }
            catch (Exception e)
            {
                errormessage = e.Message;
                sqlresult = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return sqlresult;
        }

        /// <summary>
        /// Same steps as ExecuteUpdate; deleting no rows is still EXECUTE_OK, with a count of 0.
        /// </summary>
        public DBResult.DB_STATUS ExecuteDelete(string stmnt)
        {
            DBResult.DB_STATUS sqlresult = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                mysqlconn.Open();
                sqlresult = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    MySqlCommand _Sqlcmd = new MySqlCommand(stmnt);
                    _Sqlcmd.Connection = mysqlconn;
                    SetNrOfRowsAffected(_Sqlcmd.ExecuteNonQuery());
                    sqlresult = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e)
                {
                    errormessage = stmnt + " " + e.Message;
                    sqlresult = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                mysqlconn.Close();
            }
            catch (Exception e)
            {
                errormessage = e.Message;
                sqlresult = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return sqlresult;
        }

        /// <summary>
        /// Same steps and index pairing as ExecuteUpdateSafe.
        /// </summary>
        public DBResult.DB_STATUS ExecuteDeleteSafe(string command, string[] paramnames, object[] paramvals)
        {
            DBResult.DB_STATUS sqlresult = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                mysqlconn.Open();
                sqlresult = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    MySqlCommand _Sqlcmd = new MySqlCommand(command, mysqlconn);
                    for (int i = 0; i < paramnames.Length; i++)
                    {
                        _Sqlcmd.Parameters.Add(new MySqlParameter(paramnames[i], paramvals[i]));
                    }
                    SetNrOfRowsAffected(_Sqlcmd.ExecuteNonQuery());
                    sqlresult = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e)
                {
                    errormessage = e.Message;
                    sqlresult = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                mysqlconn.Close();
            }
            catch (Exception e)
            {
                errormessage = e.Message;
                sqlresult= DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return sqlresult;
        }

        /// <summary>
        /// Checks that the two lists have equal counts before touching the database. A mismatch
        /// returns EXECUTE_FAILED and writes both lists into the error message. The procedure's
        /// result sets fill the DataSet as a select does, and the affected-row count is left alone.
        /// </summary>
        public DBResult.DB_STATUS ExecuteStoredProcedure(string sp_name, System.Collections.ArrayList param_names, System.Collections.ArrayList param_values)
        {
            string paraminfo = "";
            DBResult.DB_STATUS sqlresult = DBResult.DB_STATUS.UNDEFINED;
            if (param_names.Count == param_values.Count)
            {
                // The command and its parameters are built outside any try. A null list, or a name
                // that is not a string, therefore throws to the caller instead of returning a
                // status.
                MySqlCommand _Sqlcmd = new MySqlCommand(sp_name, mysqlconn);
                _Sqlcmd.CommandType = System.Data.CommandType.StoredProcedure;
                for (int i = 0; i < param_names.Count; i++)
                {
                    _Sqlcmd.Parameters.Add(new MySqlParameter((string)param_names[i], param_values[i]));
                    // Collects " name - value " pairs, which are appended to the error message on
                    // either kind of failure.
                    paraminfo = paraminfo + " " + param_names[i] + " - " + param_values[i] + " ";
                }
                try
                {
                    mysqlconn.Open();
                    sqlresult = DBResult.DB_STATUS.CONNECTION_OK;
                    try
                    {
                        mysqladapter = new MySqlDataAdapter(_Sqlcmd);
                        dataset = new DataSet();
                        mysqladapter.Fill(dataset);
                        sqlresult = DBResult.DB_STATUS.EXECUTE_OK;
                    }
                    catch (Exception e)
                    {
                        errormessage = sp_name + " " + e.Message;
                        errormessage = errormessage + " " + paraminfo;
                        sqlresult = DBResult.DB_STATUS.EXECUTE_FAILED;
                    }
                    mysqlconn.Close();
                }
                catch (Exception e)
                {
                    errormessage = e.Message;
                    errormessage = errormessage + " " + paraminfo;
                    sqlresult = DBResult.DB_STATUS.CONNECTION_FAILED;
                }
            }
            else
            {
                // Example: names {a, b} with values {1} give " param_names: a & b &  param_values:
                // 1 & " after the mismatch text.
                paraminfo = paraminfo + " param_names: ";
                for (int i = 0; i < param_names.Count; i++)
                {
                    paraminfo = paraminfo + param_names[i] + " & ";
                }
                paraminfo = paraminfo + " param_values: ";
                for (int i = 0; i < param_values.Count; i++)
                {
                    paraminfo = paraminfo + param_values[i] + " & ";
                }
                errormessage = sp_name + " param_names did not match param_values.";
                errormessage = errormessage + " " + paraminfo;
                sqlresult = DBResult.DB_STATUS.EXECUTE_FAILED;
            }
            return sqlresult;
        }

        public DBResult.DB_STATUS ExecuteNonQuery(string stmnt)
        {
            DBResult.DB_STATUS sqlresult = DBResult.DB_STATUS.UNDEFINED;
            try
            {
                mysqlconn.Open();
                sqlresult = DBResult.DB_STATUS.CONNECTION_OK;
                try
                {
                    MySqlCommand _Sqlcmd = new MySqlCommand(stmnt);
                    _Sqlcmd.Connection = mysqlconn;
                    SetNrOfRowsAffected(_Sqlcmd.ExecuteNonQuery());
                    sqlresult = DBResult.DB_STATUS.EXECUTE_OK;
                }
                catch (Exception e)
                {
                    errormessage = stmnt + " " + e.Message;
                    sqlresult = DBResult.DB_STATUS.EXECUTE_FAILED;
                }
                mysqlconn.Close();
            }
            catch (Exception e)
            {
                errormessage = e.Message;
                sqlresult = DBResult.DB_STATUS.CONNECTION_FAILED;
            }
            return sqlresult;
        }

        /// <summary>
        /// Returns the field itself, so it holds whatever the latest select-style call left.
        /// </summary>
        public DataSet GetDataSet()
        {
            return dataset;
        }

        /// <summary>
        /// A fixed label for this connector; it does not read the connection.
        /// </summary>
        public String Provider
        {
            get
            {
                return "MySQL";
            }
        }

        /// <summary>
        /// Opened and closed with no catch, so a connection error throws to the caller. The third
        /// column of the schema table holds the table name.
        /// </summary>
        public string[] GetTables()
        {
            mysqlconn.Open();
            DataTable tablelist;
            try
            {
                tablelist = mysqlconn.GetSchema("Tables");
            }
            finally
            {
                mysqlconn.Close();
            }
            // An empty schema table gives an empty array. Concatenating with "" turns a DBNull
            // table name into an empty string.
            string[] column = new string[tablelist.Rows.Count];
            for (int i = 0; i < tablelist.Rows.Count; i++)
            {
                column[i] = "" + tablelist.Rows[i][2];
            }
            return column;
        }

        /// <summary>
        /// Wraps each dot-separated part in backticks and doubles any backtick inside it. For
        /// example, db.my`tab becomes `db`.`my``tab`, and null becomes ``.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            string[] parts = (name ?? "").Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = "`" + parts[i].Replace("`", "``") + "`";
            }
            return string.Join(".", parts);
        }

        public DataColumnCollection GetColumnInformation(string tablename)
        {
            DataColumnCollection columncollection = null;
            // Goes through ExecuteSelect, so it replaces the dataset and the connection object. It
            // returns null on any status other than EXECUTE_OK.
            DBResult.DB_STATUS dbstatus = ExecuteSelect("SHOW COLUMNS FROM " + QuoteIdentifier(tablename));
            if (dbstatus == DBResult.DB_STATUS.EXECUTE_OK)
            {
                columncollection = new DataTable().Columns;
                columncollection.Clear();
                for (int i = 0; i < dataset.Tables[0].Rows.Count; i++)
                {
                    try
                    {
                        // SHOW COLUMNS puts the column name first and its type text second.
                        string name = Convert.ToString(dataset.Tables[0].Rows[i][0]);
                        string mysqltype = Convert.ToString(dataset.Tables[0].Rows[i][1]);
                        System.Type type = null;
                        // Every check runs and the last match wins, so the order matters.
                        // bigint(20) matches int, then bigint, and ends as Int64; tinyint(1) ends
                        // as Int16; datetime matches both date and time and ends as DateTime. The
                        // matching is case-sensitive.
                        if (mysqltype.Contains("char"))
                            type = System.Type.GetType("System.String");
                        if (mysqltype.Contains("date"))
                            type = System.Type.GetType("System.DateTime");
                        if (mysqltype.Contains("time"))
                            type = System.Type.GetType("System.DateTime");
                        if (mysqltype.Contains("int"))
                            type = System.Type.GetType("System.Int32");
                        if (mysqltype.Contains("bigint"))
                            type = System.Type.GetType("System.Int64");
                        if (mysqltype.Contains("float"))
                            type = System.Type.GetType("System.Single");
                        if (mysqltype.Contains("tinyint"))
                            type = System.Type.GetType("System.Int16");
                        if (mysqltype.Contains("text"))
                            type = System.Type.GetType("System.String");
                        DataColumn column;
                        // A type with no match, such as decimal(10,2), gets a column with
                        // DataColumn's default type, String.
                        if (type != null)
                        {
                            column = new DataColumn(name, type);
                        }
                        else
                        {
                            column = new DataColumn(name);
                        }
                        if (columncollection != null)
                            columncollection.Add(column);
                    }
                    catch (Exception e)
                    {
                        // A row that fails only records its message and is skipped; the remaining
                        // rows are still added.
                        errormessage = e.Message;
                    }

                }
            }
            return columncollection;
        }

        public string GetLastErrorMessage()
        {
            return errormessage;
        }

        private void SetNrOfRowsAffected(int nrofrowsaffected)
        {
            this.nrofrowsaffected = nrofrowsaffected;
        }
        /// <summary>
        /// Meaningful only right after a successful statement call on this instance.
        /// </summary>
        public int GetNrOfRowsAffected()
        {
            return nrofrowsaffected;
        }
    }
}
