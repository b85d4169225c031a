/*
 * Log entry kinds, actors and destination flags that Log.WriteLog reads.
 */
using System;

namespace EVVINOR.Framework.Log
{
	/// <summary>
	/// Summary description for Enums.
	/// </summary>
	public class Enums
	{
		public Enums()
		{
		}

		public enum LogType
		{
			Information = 0,
			Warning = 1,
			Error = 2,
			Action = 3
		}

		public enum Actor
		{
			System = 0,
			User = 1
		}

		/// <summary>
		/// File | Database, value 3, sends one entry to both destinations.
		/// </summary>
		[FlagsAttribute]
			public enum Medium
		{
			None = 0,
			File = 1,
			Database = 2
		}


	}
}
