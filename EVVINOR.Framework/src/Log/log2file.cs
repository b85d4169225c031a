using System;
using System.IO;

namespace EVVINOR.Framework.Log
{
	/// <summary>
	/// Summary description for Log2File.
	/// </summary>
	class Log2File
	{
		#region singleton members
		private static Log2File instance = null;
		private static readonly object padlock = new object();

		private Log2File()
		{

		}

		public static Log2File Instance
		{
			get
			{
				// Double-checked creation under padlock, so only one instance is ever created.
				if(instance == null)
				{
					lock(padlock)
					{
						if(instance == null)
						{
							instance = new Log2File();
						}
					}
				}
				return instance;
			}
		}
		#endregion
		#region local members
			private StreamWriter logwriter;
			private string filepath = "";
			private object _lock = new object();
			private int filesize = 2*(1024 * 1024);
		#endregion
		#region public precedures / functions / members
			public string FilePath
			{
				get
				{
					return filepath;
				}
				set
				{
					// Null or empty values are ignored and the previous path is kept.
					if(!string.IsNullOrEmpty(value))
					{
						filepath = value;
					}
				}
			}
			public int MaximumFileSize
			{
				get
				{
					return filesize;
				}
				set
				{
					// The value is in megabytes and is clamped to 1–5 MB; for example 3 gives
					// 3145728, 0 gives 1048576, and 9 gives 5242880.
					filesize = 1024 * 1024 * value;
					if(value < 1)
					{
						filesize = 1024 * 1024;
					}
					if(value > 5)
					{
						filesize =5242880;
					}
				}
			}
			public void Write(string text)
			{
				// The whole write holds the lock, because the writer field is shared by every caller
				// of the single instance.
				lock(_lock)
				{
					bool newPage = false;
					if(File.Exists(filepath))
					{

					//Determine if there is an Existing log file
						FileInfo logInfo = new FileInfo(filepath);
						// A file at or over the limit is overwritten from the start, not rotated, so
						// earlier entries are lost.
						if(logInfo.Length >= filesize)
						{
							logwriter = new StreamWriter(filepath, false);
							newPage = true;
						}
						else
						{
							logwriter = new StreamWriter(filepath, true);
						}
					}
					else
					{
						logwriter = new StreamWriter(filepath, false);
						newPage = true;
					}

					try
					{
						//Write the heading information to the log file
						if(newPage)
						{
							WriteFirstline();
						}
						//Write the log entry to the log file
						string dts = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fffffff");
						logwriter.WriteLine(dts + text);
						logwriter.Flush();
					}
					finally
					{
					//Close the File
						logwriter.Close();
					}
				}
			}
		#endregion

		#region private procedures /functions
			private void WriteFirstline()
			{
				lock(_lock)
				{
					logwriter.WriteLine("DateTime\t\t\tLog Type\tLog Actor\tApplication\tMessage");
					logwriter.WriteLine("--------\t\t\t--------\t---------\t-----------\t-------");
					logwriter.Flush();
				}

			}
		#endregion
	}
}
