using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using EVVINOR.Framework.Dal;
using static EVVINOR.Framework.Dal.DBResult;

namespace DRASANEX.Framework.Configuration
{
    /// <summary>
    /// Per-application settings read once from the CONFIGURATION table into a dictionary; later
    /// lookups use the dictionary, not the database.
    /// </summary>
    public class Configuration
    {
        private Dictionary<string, string> config;
        private IDataBaseConnector dbconn;
        private string ApplicationName = "";
        /// <summary>
        /// Constructor...
        /// </summary>
        /// <param name="ConnectionString"></param>
        public Configuration(string ConnectionString, string ApplicationName)
        {
            this.config = new Dictionary<string, string>();
            this.dbconn = new OleDbDataBaseConnector(ConnectionString);
            this.ApplicationName = ApplicationName;
            // Loading happens in the constructor, so a failed read yields an empty dictionary with
            // no error reported.
            LoadConfig(ApplicationName);
        }

        /// <summary>
        /// Loads the records from the Configuration table and puts them in the local Dictionary for
        /// fast retrieval later on.
        /// </summary>
        /// <param name="ApplicationName">Specify the specific application if you want to limit to specific records.</param>
        private void LoadConfig(string ApplicationName)
        {
            object[] paramvals = { ApplicationName };
            string[] paramnames = { ":p1" };
            DB_STATUS dbstat = DB_STATUS.UNDEFINED;
            StringBuilder selectcommand = new StringBuilder("select name, value ");
            selectcommand.Append("from CONFIGURATION ");

            // An empty application name loads every row of the table, across all applications.
            if (!string.IsNullOrEmpty(ApplicationName))
            {
                selectcommand.Append("where applicationname = :p1");
                // The returned status is only checked for EXECUTE_OK; a connection or execution
                // failure leaves the dictionary empty.
                dbstat = this.dbconn.ExecuteSelectSafe(selectcommand.ToString(), paramnames, paramvals);
            }
            else
            {
                dbstat = this.dbconn.ExecuteSelect(selectcommand.ToString());
            }

            if (dbstat == DB_STATUS.EXECUTE_OK)
            {
                DataSet ds = this.dbconn.GetDataSet();
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string key = Convert.ToString(ds.Tables[0].Rows[i]["name"]);
                    string value = Convert.ToString(ds.Tables[0].Rows[i]["value"]);
                    // Names are unique in the dictionary; with duplicate names, the first row
                    // returned wins and later rows are ignored.
                    if (!this.config.ContainsKey(key))
                    {
                        this.config.Add(key, value);
                    }
                }
            }
        }

        /// <summary>
        /// Save a value for a specific key inside the database.
        /// </summary>
        /// <param name="configkey"></param>
        /// <param name="configvalue"></param>
        public bool SaveConfiguration(string configkey, string configvalue)
        {
            DB_STATUS dbstat = DB_STATUS.UNDEFINED;
            bool backvalue = false;
            // Update or insert is chosen from the in-memory dictionary, not the table, so rows
            // added by others since loading are not seen here.
            if (this.ConfigurationList.ContainsKey(configkey))
            {
                string[] paramnames = { ":p1", ":p2", ":p3" };
                object[] paramvals = { configvalue, configkey, this.ApplicationName };
                // The update is scoped to this instance's application name, so with an empty name
                // it matches only rows whose application name equals the empty value.
                StringBuilder updatecommand = new StringBuilder("UPDATE CONFIGURATION set value=:p1 where name=:p2 and applicationname=:p3");
                dbstat = this.dbconn.ExecuteUpdateSafe(updatecommand.ToString(), paramnames, paramvals);
                // An update that matched no row is not a success. A saved value goes into the
                // in-memory dictionary below, so ConfigurationList shows it at once.
                backvalue = dbstat == DB_STATUS.EXECUTE_OK && this.dbconn.GetNrOfRowsAffected() > 0;
            }
            else
            {
                // A new key goes through InsertNewValue; once saved it is in the dictionary, so a
                // second save of it updates.
                backvalue = InsertNewValue(configkey, configvalue);
            }

            if (backvalue)
            {
                this.config[configkey] = configvalue;
            }
            return backvalue;
        }

        /// <summary>
        /// Insert a new value...
        /// Don't care about the int that is returned from the insert statement. Since it is a text
        /// table, there is just the name field that is really interesting.
        /// </summary>
        /// <param name="configkey"></param>
        /// <param name="configvalue"></param>
        private bool InsertNewValue(string configkey, string configvalue)
        {
            bool backvalue = false;
            DB_STATUS dbstat = DB_STATUS.UNDEFINED;
            StringBuilder insertcommand = new StringBuilder(
                "INSERT INTO CONFIGURATION (ID, NAME, VALUE, APPLICATIONNAME) VALUES (" );
            // The ID is taken from a sequence in the statement itself; the caller only supplies
            // name, value and application name.
            insertcommand.Append("seq_configuration.NextVal, :p1, :p2, :p3)");
            string[] paramnames = { ":p1", ":p2", ":p3" };
            object[] paramvals = { configkey, configvalue, this.ApplicationName };
            dbstat = this.dbconn.ExecuteInsertSafe(insertcommand.ToString(), paramnames, paramvals);
            if (dbstat == DB_STATUS.EXECUTE_OK)
            {
                backvalue = true;
            }

            return backvalue;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by callers alter the lookups in this object
        /// without reaching the database.
        /// </summary>
        public Dictionary<string, string> ConfigurationList
        {
            get { return this.config; }
        }
    }
}
