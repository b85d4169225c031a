/*
 * Writes one log entry as a row of META_LOG through a connector chosen by provider. The
 * constructor picks the connector once. Write binds the type, actor, module, machine name and text
 * as five parameters, and lets the statement fill logdts with systimestamp. If the insert does not
 * return EXECUTE_OK, Write throws with the connector's last error message.
 */
using System;

namespace EVVINOR.Framework.Log
{
	/// <summary>
	/// Summary description for log2database.
	/// </summary>
	class Log2Database
	{
		#region local members
		private Dal.IDataBaseConnector dbconn;
		#endregion

		#region constructors
		/// <summary>
		/// An unmatched provider value falls back to the OleDb connector, the same choice as OleDb
		/// itself.
		/// </summary>
		public Log2Database(string connectionstring, Dal.Enums.provider provider)
		{
			switch(provider)
			{
				case EVVINOR.Framework.Dal.Enums.provider.Sql:
					dbconn = new Dal.SqlDataBaseConnector(connectionstring);
					break;
				case EVVINOR.Framework.Dal.Enums.provider.OleDb:
					dbconn = new Dal.OleDbDataBaseConnector(connectionstring);
					break;
				case EVVINOR.Framework.Dal.Enums.provider.Odbc:
					dbconn = new Dal.OdbcDataBaseConnector(connectionstring);
					break;
				default:
					dbconn = new Dal.OleDbDataBaseConnector(connectionstring);
					break;
			}
		}
		#endregion

		#region public functions
		public void Write(Enums.LogType type,
						string text,
						string applicationormodulename,
						Enums.Actor actor)
		{
			object[] paramvals={type.ToString(),
								 actor.ToString(),
								 applicationormodulename,
								 Environment.MachineName,
								 text};
			// Names pair with paramvals by index, so :p1 gets the type and :p5 the text.
			string[] paramnames={":p1",
								 ":p2",
								 ":p3",
								 ":p4",
								 ":p5"};
			System.Text.StringBuilder sql = new System.Text.StringBuilder("INSERT into META_LOG (logdts, logtype, logactor, logmodule, logmachine, logmessage) VALUES (");
			sql.Append("systimestamp, :p1, :p2, :p3, :p4, :p5)");

			Dal.DBResult.DB_STATUS status = dbconn.ExecuteInsertSafe(sql.ToString(), paramnames, paramvals);
			// A failed insert throws with the connector's message, so it reaches the caller.
			if(status != Dal.DBResult.DB_STATUS.EXECUTE_OK)
			{
				throw new Exception(dbconn.GetLastErrorMessage());
			}

		}
		#endregion
	}
}
