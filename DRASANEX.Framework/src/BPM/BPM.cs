/*
 * Raises a named flag in an external workflow engine by building a command line for its
 * command-line tool, writing the full command to a text log and starting the tool. RaiseFlag
 * returns any caught exception, or null on success, instead of throwing. QuoteArgument turns each
 * /Key:value pair into one quoted argument.
 */
using System;
using System.Text;
using System.Diagnostics;
using Log = EVVINOR.Framework.Log;
using static EVVINOR.Framework.Log.Enums;

namespace DRASANEX.Framework.BPM
{
    public static class BPM
    {
        /// <summary>
        /// Only the flag name is required, and an empty folder, data or server argument is left
        /// off. A null result means only that the process started, since the tool's exit is never
        /// awaited.
        /// </summary>
        public static Exception RaiseFlag(string name, string folderid, string data, string server)
        {
            Exception e = null;
            try
            {
                string path = @"C:\Program Files (x86)\Metastorm\BPM\Common\ERaiseFlag.exe";
                StringBuilder builder = new StringBuilder("");
                if (string.IsNullOrEmpty(name) == false)
                {
                    builder = builder.Append(" ").Append(QuoteArgument("/FlagName:" + name));
                }
                else
                {
                    throw new Exception("Flag name is mandatory.");
                }
                if (string.IsNullOrEmpty(folderid) == false)
                {
                    builder = builder.Append(" ").Append(QuoteArgument("/FlagFolder:" + folderid));
                }
                if (string.IsNullOrEmpty(data) == false)
                {
                    builder = builder.Append(" ").Append(QuoteArgument("/FlagData:" + data));
                }
                if (string.IsNullOrEmpty(server) == false)
                {
                    builder = builder.Append(" ").Append(QuoteArgument("/ServerName:" + server));
                }
                Log.Log log = new Log.Log(@"C:\temp\FlagsLog.txt", "");
                log.WriteLog(LogType.Action, path + builder.ToString(), "Framework", Actor.System, Medium.File);
                // Process.Start can return null, hence the ?. operator; Dispose frees only the
                // handle and leaves the tool running.
                Process.Start(path, builder.ToString())?.Dispose();
            }
            catch (Exception ex)
            {
                e = ex;
            }
            return e;
        }

        private static string QuoteArgument(string argument)
        {
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            // Follows the Windows argument rules: a run of n backslashes before a quote becomes
            // 2n+1 so the quote stays literal, e.g. a\"b comes out as "a\\\"b"; elsewhere
            // backslashes pass through unchanged.
            foreach (char c in argument)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    quoted.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    quoted.Append('\\', backslashes);
                }
                backslashes = 0;
                quoted.Append(c);
            }
            // Trailing backslashes are doubled so they cannot escape the closing quote: C:\dir\
            // becomes "C:\dir\\".
            quoted.Append('\\', backslashes * 2);
            return quoted.Append('"').ToString();
        }
    }
}
