using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Helpers
    {
        public static readonly string Root = FindRoot();

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Enterprise.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "enterprise-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Polls until the condition holds, for at most ten seconds.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed > TimeSpan.FromSeconds(10)) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        public static string ReadOrEmpty(string file)
        {
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }
    }

    /// <summary>
    /// The browser stand-in, recording into a log of its own for each test.
    /// </summary>
    public class Browser
    {
        public readonly string Path = System.IO.Path.Combine(Helpers.Root, "stubs", "browser");
        readonly string log = System.IO.Path.Combine(Helpers.NewFolder(), "browser.log");

        public Browser()
        {
            Environment.SetEnvironmentVariable("BROWSER_LOG", log);
        }

        /// <summary>The URLs opened so far.</summary>
        public string[] Opened()
        {
            return Helpers.ReadOrEmpty(log).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    /// <summary>
    /// A Python stand-in from stubs/ on a free port, stopped when the tests are done.
    /// </summary>
    public class StubServer : IDisposable
    {
        readonly Process process;
        public readonly string Url;
        /// <summary>What the stand-in printed after its first line.</summary>
        readonly List<string> Output = new List<string>();

        public StubServer(string script, string port = "0")
        {
            var start = new ProcessStartInfo("python3", "\"" + Path.Combine(Helpers.Root, "stubs", script) + "\" " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            process = Process.Start(start);
            Url = "http://127.0.0.1:" + process.StandardOutput.ReadLine().Split(' ')[2];
            new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    lock (Output) Output.Add(line);
                }
            }) { IsBackground = true }.Start();
        }

        public string Get(string path)
        {
            using (var client = new WebClient())
            {
                client.Headers["Authorization"] = "Bearer test";
                return client.DownloadString(Url + path);
            }
        }

        public string[] Lines()
        {
            lock (Output) return Output.ToArray();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
