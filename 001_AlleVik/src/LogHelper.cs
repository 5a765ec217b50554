/*
 * Appends lines to AlleVik.log in a folder that defaults to the working directory and can be
 * changed with SetLogPath. Once the file passes 5 MiB it is renamed to AlleVik2.log, replacing the
 * older backup, so at most two log files exist.
 */
using System;
using System.IO;

namespace AlleVik
{
    //日志记录
    class LogHelper
    {
        private static string logPath = Environment.CurrentDirectory;

        public static void Log(string data, bool debug)
        {
            string logFile = logPath + "\\AlleVik.log";
            //调试日志仅在存在调试标记文件时写入
            if (debug && !File.Exists(Environment.CurrentDirectory + "\\AlleVikDebug"))
            {
                return;
            }
            //超过5M则转存为备份文件
            FileInfo fileInfo = new FileInfo(logFile);
            // 5242880 bytes is 5 × 1024 × 1024.
            if (fileInfo.Exists && fileInfo.Length > 5242880L)
            {
                string backupFile = logPath + "\\AlleVik2.log";
                if (File.Exists(backupFile))
                {
                    File.Delete(backupFile);
                }
                File.Move(logFile, backupFile);
            }
            StreamWriter writer = new StreamWriter(logFile, true);
            writer.Write(data + "\r\n");
            writer.Flush();
            writer.Close();
        }

        //设置日志保存路径
        public static void SetLogPath(string path)
        {
            if (Directory.Exists(path))
            {
                logPath = path;
            }
        }
    }
}
