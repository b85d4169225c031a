/*
 * Checks that BPM.RaiseFlag starts an external executable with one argument per switch and appends
 * a log entry, and that an empty flag name comes back as an exception before anything is started.
 * The constructor copies the test executable from the build output into a fresh temporary folder
 * and makes that folder the working directory. On a Unix file system the Windows-style tool path
 * is a single file name containing backslashes, and so is the log path. Dispose restores the
 * working directory and deletes the folder. The launched executable writes its arguments, one per
 * line, to ERaiseFlag.args, which ArgumentsReceived waits for, reads and deletes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DRASANEX.Framework.BPM;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// BPM.RaiseFlag with stubs/ERaiseFlag.exe placed, in a working directory of its own, under the
    /// Windows path the code names (a plain file name here), as is the log file it writes.
    /// </summary>
    public class BpmTests : IDisposable
    {
        const string Tool = @"C:\Program Files (x86)\Metastorm\BPM\Common\ERaiseFlag.exe";
        const string LogFile = @"C:\temp\FlagsLog.txt";
        readonly string previous = Directory.GetCurrentDirectory();
        readonly string folder = Directory.CreateTempSubdirectory("bpm").FullName;

        public BpmTests()
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "ERaiseFlag.exe"), Path.Combine(folder, Tool));
            // Gives the owner execute permission so the copied file can be started as a process;
            // SetUnixFileMode is not supported on Windows.
            File.SetUnixFileMode(Path.Combine(folder, Tool), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // Both the tool path and the log path resolve against the working directory, so this
            // keeps everything RaiseFlag touches inside the temporary folder.
            Directory.SetCurrentDirectory(folder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(folder, true);
        }

        static string[] ArgumentsReceived()
        {
            // The file appears only once the launched process has run. The loop polls in 50 ms
            // steps for up to ten seconds; if the file never appears, ReadAllLines throws and the
            // test fails.
            Stopwatch waited = Stopwatch.StartNew();
            while (!File.Exists("ERaiseFlag.args") && waited.Elapsed < TimeSpan.FromSeconds(10)) Thread.Sleep(50);
            string[] lines = File.ReadAllLines("ERaiseFlag.args");
            // Deleting the file lets the second call in a test be told apart from the first.
            File.Delete("ERaiseFlag.args");
            return lines;
        }

        [Fact]
        public void RaiseFlag_PassesEachSwitchAsOneArgumentAndLogsIt()
        {
            // A quote, spaces and a trailing backslash must each arrive unchanged, with each
            // switch as exactly one argument; a null return means no exception.
            Assert.Null(BPM.RaiseFlag("Order Ready", "fold\"er 1", @"C:\data dir\", "srv"));
            Assert.Equal(new[] { "/FlagName:Order Ready", "/FlagFolder:fold\"er 1", @"/FlagData:C:\data dir\", "/ServerName:srv" }, ArgumentsReceived());
            // The entry is the third line, after the two lines the log file starts with.
            string entry = File.ReadAllLines(LogFile)[2];
            Assert.Contains("\tA\t\tSystem\t\tFramework\t" + Tool + " \"/FlagName:Order Ready\"", entry);

            // The empty folder and null data are left out entirely, rather than passed as empty
            // switches.
            Assert.Null(BPM.RaiseFlag("Plain", "", null, "srv"));
            Assert.Equal(new[] { "/FlagName:Plain", "/ServerName:srv" }, ArgumentsReceived());
        }

        [Fact]
        public void RaiseFlag_WithoutName_ReturnsTheExceptionAndLaunchesNothing()
        {
            Exception e = BPM.RaiseFlag("", "folder", "data", "srv");
            Assert.Equal("Flag name is mandatory.", e.Message);
            // Gives a wrongly started process time to write its file, so the checks below would
            // notice it.
            Thread.Sleep(300);
            Assert.False(File.Exists("ERaiseFlag.args"));
            Assert.False(File.Exists(LogFile));
        }
    }
}
