using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class TelveTixLocalTests
    {
        readonly TelveTix.TelveTix module = new TelveTix.TelveTix();

        [Fact]
        public async Task SetLogPath_MovesTheLogToTheFolder()
        {
            string folder = Helpers.NewFolder();
            await module.SetLogPath(folder);
            await module.DelRegedit(null);
            Assert.Contains("Notice: Delete regedit.", File.ReadAllText(folder + "\\TelveTix.log"));
        }

        [Fact]
        public async Task Log_PastFiveMegabytes_IsMovedOverTheEarlierBackup()
        {
            string folder = Helpers.NewFolder();
            File.WriteAllText(folder + "\\TelveTix.log", new string('x', 5 * 1024 * 1024 + 1));
            File.WriteAllText(folder + "\\TelveTix2.log", "older");
            await module.SetLogPath(folder);
            await module.DelRegedit(null);
            Assert.Equal(5 * 1024 * 1024 + 1, new FileInfo(folder + "\\TelveTix2.log").Length);
            string log = File.ReadAllText(folder + "\\TelveTix.log");
            Assert.Contains("Notice: Delete regedit.", log);
            Assert.DoesNotContain("xx", log);
        }

        [Fact]
        public async Task AddRegedit_ThenDelRegedit_WritesAndRemovesTheAddInKey()
        {
            const string key = "[HKEY_CURRENT_USER\\Software\\Microsoft\\Office\\Outlook\\Addins\\WelraTor]";
            string registry = Path.Combine(Helpers.NewFolder(), "registry.txt");
            Environment.SetEnvironmentVariable("REGISTRY_FILE", registry);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Helpers.Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
            await module.SetLogPath(Helpers.NewFolder());

            Assert.Equal(0, await module.AddRegedit(null));
            Assert.True(Helpers.WaitFor(() => Helpers.ReadOrEmpty(registry).Contains(key)));
            string text = File.ReadAllText(registry);
            Assert.Contains("\"Description\"=\"WelraTor\"", text);
            Assert.Contains("\"FriendlyName\"=\"WelraTor\"", text);
            Assert.Contains("WelraTor.vsto|vstolocal\"", text);
            Assert.Contains("\"LoadBehavior\"=dword:00000003", text);

            Assert.Equal(0, await module.DelRegedit(null));
            Assert.True(Helpers.WaitFor(() => !Helpers.ReadOrEmpty(registry).Contains(key)));
        }
    }
}
