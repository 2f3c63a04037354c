/*
 * Appends timestamped, level-tagged lines to one log file in the Logs folder beside the core
 * assembly. Debug and Error both route through Write, which swallows I/O and access-denied
 * failures so a failed log write does not reach the caller.
 */
using System;
using System.IO;

namespace EplotPlugin_Cad_Core.Common
{
    public class Logger
    {
        /// <summary>
        /// The lock belongs to this instance, so two Logger instances writing at once are not
        /// serialized against each other.
        /// </summary>
        private readonly object sync = new object();

        private static readonly string LogFilePath = Path.Combine(Config.ApplicationPath, "Logs", "Eplot.log");

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        private void Write(string level, string message)
        {
            try
            {
                lock (sync)
                {
                    // Called on every write so logging still works if the Logs folder was removed;
                    // CreateDirectory does nothing when it already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
