/*
 * Loads one application's name/value settings from the CONFIGURATION table into a dictionary when
 * the object is built, and writes changes back to the table. A save sends an UPDATE when the key
 * is already in the dictionary and an INSERT otherwise. The value goes into the dictionary only
 * after the database reports success. Nothing reloads the table, so rows changed elsewhere after
 * construction are not seen.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using EVVINOR.Framework.Dal;

namespace EVVINOR.Framework.Configuration
{
    public class Configuration
    {
        /// <summary>
        /// Filled once by LoadConfig, changed only by successful saves, and handed out live by
        /// ConfigurationList.
        /// </summary>
        Dictionary<string, string> config;
        IDataBaseConnector dbconn;
        /// <summary>
        /// Written into every UPDATE and INSERT; it filters the load only when it is not null or
        /// empty.
        /// </summary>
        string ApplicationName = "";

        public Configuration(string ConnectionString, string ApplicationName)
        {
            config = new Dictionary<string, string>();
            dbconn = new OleDbDataBaseConnector(ConnectionString);
            this.ApplicationName = ApplicationName;
            // A load status other than EXECUTE_OK leaves the dictionary empty, and this class
            // raises no error for it.
            LoadConfig(ApplicationName);
        }

        private void LoadConfig(string ApplicationName)
        {

            object[] paramvals = { ApplicationName };
            string[] paramnames = { ":p1" };

            DBResult.DB_STATUS dbstatus = DBResult.DB_STATUS.UNDEFINED;
            StringBuilder sb = new StringBuilder();

            sb.Append("select name, value ");
            sb.Append("from CONFIGURATION ");
            if (!string.IsNullOrEmpty(ApplicationName))
            {
                sb.Append("where applicationname = :p1");
                dbstatus = dbconn.ExecuteSelectSafe(sb.ToString(), paramnames, paramvals);
            }
            else
                dbstatus = dbconn.ExecuteSelect(sb.ToString());

            if (dbstatus == DBResult.DB_STATUS.EXECUTE_OK)
            {
                DataSet configds = dbconn.GetDataSet();
                for (int i = 0; i < configds.Tables[0].Rows.Count; i++)
                {
                    string name = Convert.ToString(configds.Tables[0].Rows[i]["name"]);
                    string value = Convert.ToString(configds.Tables[0].Rows[i]["value"]);
                    // Without the filter, the rows of all applications load, so names can repeat.
                    // The first row read for a name wins and later ones are skipped, so a
                    // duplicate name cannot make Add throw.
                    if (!config.ContainsKey(name))
                        config.Add(name, value);
                }
            }
        }

        /// <summary>
        /// Returns true only when the database reports success; the saved value then also goes into
        /// the in-memory list, so ConfigurationList shows it and a second save of the key updates.
        /// </summary>
        public bool SaveConfiguration(string configkey, string configvalue)
        {
            DBResult.DB_STATUS dbstatus = DBResult.DB_STATUS.UNDEFINED;
            bool test = false;
            // The choice rests on the dictionary, not the table, so a key that a caller removes
            // from ConfigurationList is inserted again.
            if (ConfigurationList.ContainsKey(configkey))
            {
                string[] paramnames = { ":p1", ":p2", ":p3" };
                object[] paramvals = { configvalue, configkey, ApplicationName };
                StringBuilder sb = new StringBuilder("UPDATE CONFIGURATION set value=:p1 where name=:p2 and applicationname=:p3");
                dbstatus = dbconn.ExecuteUpdateSafe(sb.ToString(), paramnames, paramvals);
                // Success means the statement ran and matched a row; an UPDATE that matched zero
                // rows returns false.
                test = dbstatus == DBResult.DB_STATUS.EXECUTE_OK && dbconn.GetNrOfRowsAffected() > 0;
            }
            else
            {
                test = InsertNewValue(configkey, configvalue);
            }
            if (test)
                config[configkey] = configvalue;
            return test;
        }

        private bool InsertNewValue(string configkey, string configvalue)
        {
            bool flag = false;
            DBResult.DB_STATUS dbstatus = DBResult.DB_STATUS.UNDEFINED;
            StringBuilder sb = new StringBuilder("INSERT INTO CONFIGURATION (ID, NAME, VALUE, APPLICATIONNAME) VALUES (");
            sb.Append("seq_configuration.NextVal, :p1, :p2, :p3)");
            string[] fields = { ":p1", ":p2", ":p3" };
            object[] values = { configkey, configvalue, ApplicationName };
            // The ID comes from the seq_configuration sequence. Success is the EXECUTE_OK status
            // alone, with no check of the rows affected.
            dbstatus = dbconn.ExecuteInsertSafe(sb.ToString(), fields, values);

            if (dbstatus == DBResult.DB_STATUS.EXECUTE_OK)
                flag = true;

            return flag;
        }

        public Dictionary<string, string> ConfigurationList
        {
            get { return config; }
        }
    }
}
