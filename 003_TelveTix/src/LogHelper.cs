using System;
using System.IO;

namespace TelveTix
{
    /// <summary>
    /// Writes to a log file in the log folder, which starts as the working directory and changes
    /// only when SetLogPath is given an existing folder.
    /// </summary>
    public  class LogHelper
    {
        static private string logPath = Environment.CurrentDirectory;
        static public string usePath = Environment.CurrentDirectory;

        static public void Log(string data, bool debug)
        {
            string file = logPath+ "\\TelveTix.log";
            // Debug lines are written only when a file named TelveTixDebug exists in the working
            // directory, not in the log folder.
            if (debug && !File.Exists(Environment.CurrentDirectory+ "\\TelveTixDebug")) return;
            FileInfo info = new FileInfo(file);
            if (info.Exists)
            {
                // Past 5 MB the log is renamed to TelveTix2.log, replacing an earlier one, so a
                // fresh file starts.
                if (info.Length > 5 * 1024 * 1024)
                {
                    File.Delete(logPath + "\\TelveTix2.log");
                    File.Move(file, logPath +"\\TelveTix2.log");
                }
            }
            StreamWriter writer = new StreamWriter(file, true);
            writer.Write(data + "\r\n");
            writer.Flush();
            writer.Close();
        }
        static public void SetLogPath(string path)
        {
            if (Directory.Exists(path))
            {
                logPath = path;
                usePath = path;
            }
        }
    }
}
