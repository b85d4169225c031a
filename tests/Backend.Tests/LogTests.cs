/*
 * Exercises the Log class on two media: tab-separated lines in a file, and a row in META_LOG
 * written through an OLE DB connection string and checked afterwards with MySqlClient. The file
 * test covers the header of a new file, one line per entry, starting the file again once it passes
 * MaximumFileSize, and writers on many threads. Failures are kept in LastException rather than
 * thrown, and the tests inspect that property.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using EVVINOR.Framework.Log;
using Xunit;

namespace Backend.Tests
{
    /// <summary>003's Log on the file medium, and its database medium through the OLE DB stand-in.</summary>
    public class LogTests
    {
        /// <summary>
        /// The first line of a new log file; entries start at index 2.
        /// </summary>
        const string Header = "DateTime\t\t\tLog Type\tLog Actor\tApplication\tMessage";

        [Fact]
        public void File_StartsWithHeaderWritesOneLineAnEntryAndStartsAgainAtTheLimit()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory("log").FullName, "app.log");
            Log log = new Log(path, "");
            log.WriteLog(Enums.LogType.Warning, "disk low", "Module1", Enums.Actor.User, Enums.Medium.File);
            log.WriteLog(Enums.LogType.Error, "failed", "Module2", Enums.Actor.System, Enums.Medium.File);
            string[] lines = File.ReadAllLines(path);
            // The header, one further line, then the two entries: four lines in all.
            Assert.Equal(4, lines.Length);
            Assert.Equal(Header, lines[0]);
            // Each entry ends with the one-letter type, the actor, the module and the message,
            // separated by tabs, some of them doubled.
            Assert.EndsWith("\tW\t\tUser\t\tModule1\tdisk low", lines[2]);
            Assert.EndsWith("\tE\t\tSystem\t\tModule2\tfailed", lines[3]);
            Assert.Null(log.LastException);

            // Appending 1024 * 1024 characters puts the file past a limit of 1, so the next write
            // starts a new file.
            log.MaximumFileSize = 1;
            File.AppendAllText(path, new string('x', 1024 * 1024));
            log.WriteLog(Enums.LogType.Information, "fresh", "Module3", Enums.Actor.User, Enums.Medium.File);
            lines = File.ReadAllLines(path);
            // After the restart only the header, the second line and the new entry remain.
            Assert.Equal(3, lines.Length);
            Assert.Equal(Header, lines[0]);
            Assert.EndsWith("\tI\t\tUser\t\tModule3\tfresh", lines[2]);

            // Entries written from several threads at once all reach the file.
            Parallel.For(0, 100, i => log.WriteLog(Enums.LogType.Information, "entry " + i, "Module4", Enums.Actor.User, Enums.Medium.File));
            Assert.Null(log.LastException);
            // Three lines after the restart plus 100 entries gives 103, so no entry was lost or
            // merged into another.
            Assert.Equal(103, File.ReadAllLines(path).Length);
        }

        [Fact]
        public void NoPathAndNoConnectionString_SetsLastException()
        {
            Log log = new Log("", "");
            // With neither a path nor a connection string, the constructor leaves this message in
            // LastException instead of throwing.
            Assert.Equal("At least one of the parameters should have a valid value.", log.LastException.Message);
        }

        /// <summary>
        /// The INSERT with Oracle's SYSTIMESTAMP goes through the OLE DB stand-in and writes one
        /// META_LOG row stamped by the database during the call.
        /// </summary>
        [Fact]
        public void Database_WritesOneRowStampedDuringTheCall()
        {
            // Deleting by module first means the counts below see only the row from this call.
            Db.Run("DELETE FROM META_LOG WHERE logmodule = 'LogTests'");
            Log log = new Log("", Db.OleDb);
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            // Console output is captured to show that the database write prints nothing; restoring
            // it in finally keeps later output working even if WriteLog throws.
            Console.SetOut(printed);
            // The database clock, not the local one, is read before and after the call, so the
            // timestamp the database writes can be bounded; NOW(6) gives microseconds.
            DateTime before = (DateTime)Db.Scalar("SELECT NOW(6)");
            try
            {
                log.WriteLog(Enums.LogType.Action, "to database", "LogTests", Enums.Actor.User, Enums.Medium.Database);
            }
            finally
            {
                Console.SetOut(console);
            }
            DateTime after = (DateTime)Db.Scalar("SELECT NOW(6)");
            Assert.Equal("", printed.ToString());
            Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM META_LOG WHERE logmodule = 'LogTests'"));
            // The row must hold the enum names as text, this machine's name, the message, and a
            // time between the two readings.
            Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM META_LOG WHERE logmodule = 'LogTests' AND logtype = 'Action' "
                + "AND logactor = 'User' AND logmachine = @p0 AND logmessage = 'to database' "
                + "AND logdts BETWEEN @p1 AND @p2", Environment.MachineName, before, after));
        }
    }
}
