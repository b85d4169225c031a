/*
 * Carries the outcome of one database call: a status the connector advances step by step, the
 * affected row count, any caught exception and a DataSet that select calls fill. Its setters,
 * except ResultDataSet's, are internal, so only this assembly writes them. The SQL text and
 * parameter arrays are kept so that SQLConstructed can rebuild a readable statement for debugging.
 */
using System;
using System.Data;
using System.Text;

namespace Framework.Dal
{
    public class Result
    {
        #region Public Properties
        public STATUS Status
        {
            get { return status; }
            internal set { status = value; }
        }

        public int NumberOfRowsAffected
        {
            get ;
            internal set ; 
        }

        public Exception ResultException
        {
            get { return exception; }
            internal set { exception = value; }
        }

        public DataSet ResultDataSet
        {
            get{return ds;}
            set {ds = value;}
        }

        

        #endregion
        #region Public Enums
        /// <summary>
        /// The connectors set CONNECTION_OK once the connection is open, then EXECUTE_OK or
        /// EXECUTE_FAILED; CONNECTION_FAILED means opening failed.
        /// </summary>
        public enum STATUS { UNDEFINED, CONNECTION_FAILED, CONNECTION_OK, EXECUTE_FAILED, EXECUTE_OK }
        #endregion

        #region Private Members
        STATUS status = STATUS.UNDEFINED;
        /// <summary>
        /// Created up front so select calls can Fill it directly, and a caller gets an empty set
        /// rather than null.
        /// </summary>
        DataSet ds = new DataSet();
        Exception exception = null;
        #endregion

        #region Debug information
        /// <summary>
        /// String builder that contains the SQL with parameters replaced
        /// </summary>
        public string SQLConstructed
        {
            get
            {
                try
                {
                    StringBuilder s = new StringBuilder(sql);
                    // If either array is null or their lengths differ, the SQL comes back
                    // unreplaced.
                    if (paramnames != null && paramvals != null && paramnames.Length == paramvals.Length)
                    {
                        for (int i = 0; i < paramnames.Length; i++)
                        {
                            // This is plain text substitution in array order. With names
                            // ["@id","@id2"] and values [5,7], "x=@id2" becomes "x=52".
                            s.Replace(Convert.ToString(paramnames[i]), Convert.ToString(paramvals[i]));
                        }
                    }
                    return s.ToString();
                }
                catch(Exception ex)
                {
                    // Returns the message instead of throwing, so reading it while logging cannot
                    // raise.
                    return new StringBuilder("Error constructing SQL: "+ex.Message).ToString();
                }
            }
        }
        /// <summary>
        /// SQL executed
        /// </summary>
        public string SQL
        {
            get { return sql; }
            internal set { sql = value; }
        } private string sql;

        /// <summary>
        /// Name of paremeters
        /// </summary>
        public string[] ParameterNames
        {
            get { return paramnames; }
            internal set { paramnames = value; }
        } private string[] paramnames;

        /// <summary>
        /// Value of parameters
        /// </summary>
        public object[] ParameterValues
        {
            get { return paramvals; }
            internal set { paramvals = value; }
        } private object[] paramvals;
        #endregion
    }
}
