using System.Text;

namespace Framework.Dal
{
    /// <summary>
    /// EndTransaction treats any value other than Commit as Rollback.
    /// </summary>
    public enum TRANSACTION { Commit, Rollback }

    /// <summary>
    /// Common contract for both connectors. The Execute methods report failures in Result.Status
    /// and ResultException instead of throwing.
    /// </summary>
    public interface IDataBaseConnector
    {

        /// <summary>
        /// Executes a SQL query
        /// </summary>
        /// <param name="SQL">Select statement to execute</param>
        /// <returns>A result object containing result</returns>
        Result ExecuteSelect(string SQL);

        /// <summary>
        /// Executes a SQL query
        /// </summary>
        /// <param name="SQL">Select statement to execute</param>
        /// <returns>A result object containing result</returns>
        Result ExecuteSelect(StringBuilder SQL);

        /// <summary>
        /// Executes a SQL query
        /// </summary>
        /// <param name="SQL">Select statement to execute</param>
        /// <returns>A result object containing result</returns>
        Result ExecuteSelectSafe(string SQL, string[] paramnames, object[] paramvals);
        
        /// <summary>
        /// Executes a SQL query
        /// </summary>
        /// <param name="SQL">Select statement to execute</param>
        /// <returns>A result object containing result</returns>
        Result ExecuteSelectSafe(StringBuilder SQL, string[] paramnames, object[] paramvals);

        /// <summary>
        /// Executes a SQL query an update statement
        /// </summary>
        /// <param name="SQL">SQL to execute</param>
        /// <returns>A result object containing update result</returns>
        Result ExecuteUpdate(string SQL);
        
        /// <summary>
        /// Executes a SQL query an update statement
        /// </summary>
        /// <param name="SQL">SQL to execute</param>
        /// <returns>A result object containing update result</returns>
        Result ExecuteUpdate(StringBuilder SQL);
        
        /// <summary>
        /// Executes a SQL query an update statement
        /// </summary>
        /// <param name="SQL">SQL to execute</param>
        /// <returns>A result object containing update result</returns>
        Result ExecuteUpdateSafe(string SQL, string[] paramnames, object[] paramvals);
        
        /// <summary>
        /// Executes a SQL query an update statement
        /// </summary>
        /// <param name="SQL">SQL to execute</param>
        /// <returns>A result object containing update result</returns>
        Result ExecuteUpdateSafe(StringBuilder SQL, string[] paramnames, object[] paramvals);

        #region INSERT
        /// <summary>
        /// Executes a SQL Insert statement
        /// </summary>
        /// <param name="SQL">SQL to execute</param>
        /// <returns>Result object containing insert result</returns>        
        Result ExecuteInsert(string SQL);

        /// <summary>
        /// Executes a SQL Insert statement
        /// </summary>
        /// <param name="SQL">SQL to execute</param>
        /// <returns>Result object containing insert result</returns>
        Result ExecuteInsert(StringBuilder SQL);

        /// <summary>
        /// Executes a SQL Insert statement
        /// </summary>
        /// <param name="SQL">SQL to execute</param>
        /// <returns>Result object containing insert result</returns>
        Result ExecuteInsertSafe(string SQL, string[] paramnames, object[] paramvals);

        /// <summary>
        /// Executes a SQL Insert statement
        /// </summary>
        /// <param name="SQL">SQL to execute</param>
        /// <returns>Result object containing insert result</returns>
        Result ExecuteInsertSafe(StringBuilder SQL, string[] paramnames, object[] paramvals); 
        #endregion

        #region DELETE
        /// <summary>
        /// Executes a SQL Delete statement
        /// </summary>
        /// <param name="SQL">SQL to execute</param>
        /// <returns>Result object containing Delete result</returns>        
        Result ExecuteDelete(string SQL);

        /// <summary>
        /// Executes a SQL Delete statement
        /// </summary>
        /// <param name="SQL">SQL to execute</param>
        /// <returns>Result object containing Delete result</returns>
        Result ExecuteDelete(StringBuilder SQL);

        /// <summary>
        /// Executes a SQL Delete statement
        /// </summary>
        /// <param name="SQL">SQL to execute</param>
        /// <returns>Result object containingDelete result</returns>
        Result ExecuteDeleteSafe(string SQL, string[] paramnames, object[] paramvals);

        /// <summary>
        /// Executes a SQL Delete statement
        /// </summary>
        /// <param name="SQL">SQL to execute</param>
        /// <returns>Result object containing Delete result</returns>
        Result ExecuteDeleteSafe(StringBuilder SQL, string[] paramnames, object[] paramvals); 
        #endregion

        /// <summary>
        /// Both array arguments may be null for a procedure without parameters. A single-argument
        /// overload exists only on the implementing classes.
        /// </summary>
        Result ExecuteStoredProc(string ProcName, string[] paramnames, object[] paramvals);
        /// <summary>
        /// Runs the SQL text as given, with no parameters. Values should not be concatenated into
        /// it; use ExecuteNonQuerySafe for values.
        /// </summary>
        Result ExecuteNonQuery(string SQL);
        /// <summary>
        /// A null in either array means no parameters. Arrays of unequal length give
        /// EXECUTE_FAILED.
        /// </summary>
        Result ExecuteNonQuerySafe(string SQL,string[] paramnames,object[] paramvals);
        /// <summary>
        /// Throws on connection failure instead of returning a Result.
        /// </summary>
        string[] GetTables();
        System.Data.DataColumnCollection GetColumnInformation(string tablename);
    }
}
