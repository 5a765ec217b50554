using System;
using System.IO;

namespace PriviTo
{
	public class LogHelper
	{
		private static string logPath = Environment.CurrentDirectory;

		public static void Log(string data, bool debug)
		{
			string logFile = "C:\\Windows\\Temp\\PelreNia.log";

			if (debug)
			{
				string debugFlagFile = Environment.CurrentDirectory + "\\PelreNiaDebug";
				if (!File.Exists(debugFlagFile))
				{
					return;
				}
			}

			FileInfo fileInfo = new FileInfo(logFile);
			if (fileInfo.Exists && fileInfo.Length > 5 * 1024 * 1024)
			{
				string backupFile = logPath + "\\PelreNia2.log";
				if (File.Exists(backupFile))
				{
					File.Delete(backupFile);
				}
				File.Move(logFile, backupFile);
				File.Delete(logFile);
			}

			using (StreamWriter writer = new StreamWriter(logFile, true))
			{
				writer.Write(data + "\r\n");
				writer.Flush();
			}
		}

		public static void SetLogPath(string path)
		{
			if (Directory.Exists(path))
			{
				logPath = path;
			}
		}
	}
}
