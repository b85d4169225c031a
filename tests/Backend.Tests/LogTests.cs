using System;
using System.IO;
using EVVINOR.Framework.Log;
using Xunit;

namespace Backend.Tests
{
    /// <summary>003's Log on the file medium, and its database medium through the OLE DB stand-in.</summary>
    public class LogTests
    {
        const string Header = "DateTime\t\t\tLog Type\tLog Actor\tApplication\tMessage";

        [Fact]
        public void File_StartsWithHeaderWritesOneLineAnEntryAndStartsAgainAtTheLimit()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory("log").FullName, "app.log");
            Log log = new Log(path, "");
            log.WriteLog(Enums.LogType.Warning, "disk low", "Module1", Enums.Actor.User, Enums.Medium.File);
            log.WriteLog(Enums.LogType.Error, "failed", "Module2", Enums.Actor.System, Enums.Medium.File);
            string[] lines = File.ReadAllLines(path);
            Assert.Equal(4, lines.Length);
            Assert.Equal(Header, lines[0]);
            Assert.EndsWith("\tW\t\tUser\t\tModule1\tdisk low", lines[2]);
            Assert.EndsWith("\tE\t\tSystem\t\tModule2\tfailed", lines[3]);
            Assert.Null(log.LastException);

            log.MaximumFileSize = 1;
            File.AppendAllText(path, new string('x', 1024 * 1024));
            log.WriteLog(Enums.LogType.Information, "fresh", "Module3", Enums.Actor.User, Enums.Medium.File);
            lines = File.ReadAllLines(path);
            Assert.Equal(3, lines.Length);
            Assert.Equal(Header, lines[0]);
            Assert.EndsWith("\tI\t\tUser\t\tModule3\tfresh", lines[2]);
        }

        [Fact]
        public void NoPathAndNoConnectionString_SetsLastException()
        {
            Log log = new Log("", "");
            Assert.Equal("At least one of the parameters should have a valid value.", log.LastException.Message);
        }

        /// <summary>
        /// The INSERT reaches MariaDB through the OLE DB stand-in, which has no SYSTIMESTAMP: the
        /// code's own error path prints the database's answer and writes no row.
        /// </summary>
        [Fact]
        public void Database_ReportsTheDatabaseAnswerOnTheConsole()
        {
            Db.Run("DELETE FROM META_LOG WHERE logmodule = 'LogTests'");
            Log log = new Log("", Db.OleDb);
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                log.WriteLog(Enums.LogType.Action, "to database", "LogTests", Enums.Actor.User, Enums.Medium.Database);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Unknown column 'systimestamp'", printed.ToString());
            Assert.Equal(0, Db.Run("DELETE FROM META_LOG WHERE logmodule = 'LogTests'"));
        }
    }
}
