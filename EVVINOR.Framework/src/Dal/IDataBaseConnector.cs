/*
 * Contract for a database connector: callers set a connection string, run a statement or stored
 * procedure, then read the outcome through getters. In the shown SQL Server implementation, each
 * execute method returns a status and keeps the filled DataSet, the last error message and the
 * affected-row count in fields that the next call replaces.
 */
using System.Data;
using System.Collections;

namespace EVVINOR.Framework.Dal
{
    public interface IDataBaseConnector
    {
        void SetConnection_String(string OleDbconnection_string);
        bool TestConnection();
        #region Basic execute methods
        DBResult.DB_STATUS ExecuteSelect(string stmnt);
        /// <summary>
        /// The Safe variants pair paramnames[i] with paramvals[i] and pass the values as command
        /// parameters, not as statement text.
        /// </summary>
        DBResult.DB_STATUS ExecuteSelectSafe(string command, string[] paramnames, object[] paramvals);
        DBResult.DB_STATUS ExecuteUpdate(string stmnt);
        DBResult.DB_STATUS ExecuteUpdateSafe(string command, string[] paramnames, object[] paramvals);
        DBResult.DB_STATUS ExecuteInsert(string stmnt);
        DBResult.DB_STATUS ExecuteInsertSafe(string command, string[] paramnames, object[] paramvals);
        DBResult.DB_STATUS ExecuteDelete(string stmnt);
        DBResult.DB_STATUS ExecuteDeleteSafe(string command, string[] paramnames, object[] paramvals);
        #endregion

        DBResult.DB_STATUS ExecuteStoredProcedure(string sp_name, ArrayList param_names, ArrayList param_values);
        DBResult.DB_STATUS ExecuteNonQuery(string stmnt);
        DataSet GetDataSet();
        string GetLastErrorMessage();
        string[] GetTables();
        DataColumnCollection GetColumnInformation(string tablename);
        int GetNrOfRowsAffected();
    }
}
