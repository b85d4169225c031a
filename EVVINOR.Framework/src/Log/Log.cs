/*
 * Writes log lines to a file, a database table, or both. The path and connection string may not
 * both be empty, but a failed check only records an exception in LastException and does not throw.
 * The file path and maximum size are forwarded to the shared Log2File instance. The database
 * writer is created on the first database write, using the connection string and provider held at
 * that moment.
 */
using System;

namespace EVVINOR.Framework.Log
{
	/// <summary>
	/// Summary description for Log.
	/// </summary>
	public class Log
	{
			#region define the local variables
			private string path = "";
			private string connectionstring = "";
			private int maxfilesize = 2;
			private Dal.Enums.provider dbprovider = Dal.Enums.provider.OleDb;
			private Exception lastexception;
			#endregion

			#region public members
			public Exception LastException
			{
				get
				{
					return lastexception;
				}
			}
			public string Path
			{
				get
				{
					return path;
				}
				set
				{
					// The new path is rejected only when it and the current connection string
					// would both be empty; for example, setting "" while connectionstring is ""
					// leaves path unchanged.
					if(ParameterValid(value, connectionstring))
					{
						path = value;
						Log2File.Instance.FilePath = path;
					}
				}
			}
			public string ConnectionString
			{
				get
				{
					return connectionstring;
				}
				set
				{
					if(ParameterValid(path, value))
					{
						connectionstring = value;
					}
				}
			}


			#region leave out
			public Dal.Enums.provider DBProvider
			{
				get
				{
					return dbprovider;
				}
				set
				{
					dbprovider = value;
				}

			}
			public int MaximumFileSize
			{
				get
				{
					return maxfilesize;
				}
				set
				{
					maxfilesize = value;
					Log2File.Instance.MaximumFileSize = maxfilesize;
				}
			}
			#endregion
#endregion

			#region construtors
			public	Log(	string path,
					string connectionstring)
			{
				if(string.IsNullOrEmpty(path) && string.IsNullOrEmpty(connectionstring))
				{
					// Both values empty is recorded but not thrown, so the object is still built.
					lastexception = new Exception("At least one of the parameters should have a valid value.");
				}
				this.path = path;
				Log2File.Instance.FilePath = path;
				this.connectionstring = connectionstring;
			}
			#endregion

			#region public functions
			public void WriteLog(Enums.LogType type,
								 string text,
								 string applicationormodulename,
								 Enums.Actor actor,
								 Enums.Medium medium)
			{
				// File errors are caught and stored in LastException, but database errors are not
				// caught here and reach the caller.
				if(CheckMediumFlag(medium, Enums.Medium.File))
				{
				try
				{
					System.Text.StringBuilder sb = new System.Text.StringBuilder();

					switch(type)
					{
						case Enums.LogType.Information: sb.Append("\t").Append("I"); break;
						case Enums.LogType.Warning: sb.Append("\t").Append("W"); break;
						case Enums.LogType.Error: sb.Append("\t").Append("E"); break;
						case Enums.LogType.Action: sb.Append("\t").Append("A"); break;
						default: sb.Append("\t").Append("~"); break;
					}

					// Line layout is tab, type letter, two tabs, actor, two tabs, module, tab,
					// then text; Log2File puts the timestamp in front.
					sb.Append("\t\t").Append(actor.ToString());
					sb.Append("\t\t").Append(applicationormodulename);
					sb.Append("\t").Append( text);
					Log2File.Instance.Write(sb.ToString());

				}
				catch(Exception exc)
				{
					lastexception = exc;
				}
				}
				if(CheckMediumFlag(medium, Enums.Medium.Database))
				{
					// The writer is built once, so later changes to ConnectionString or DBProvider
					// do not reach an existing database writer.
					if(log2db == null)
					{
						log2db = new Log2Database(connectionstring, dbprovider);
					}

					log2db.Write(type, text, applicationormodulename, actor);
				}
			}

			#endregion

			#region local functions
			private bool ParameterValid(string p, string c)
			{
				bool valid = false;
				if(string.IsNullOrEmpty(p) && string.IsNullOrEmpty(c))
				{
					lastexception = new Exception("At least one of the parameters should have a valid value.");
				}
				else
				{
					valid = true;
				}
				return valid;
			}

			private bool CheckMediumFlag(Enums.Medium targetVal, Enums.Medium checkVal)
			{
				// True only if every bit of checkVal is set; for example, medium 3 with File (1)
				// gives 3 & 1 = 1, so the result is true.
				return (targetVal & checkVal) == checkVal ;
			}

			private Log2Database log2db;
			#endregion

	}
}
