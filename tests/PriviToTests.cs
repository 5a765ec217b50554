using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class SalesforceFixture : IDisposable
    {
        public readonly StubServer Salesforce = new StubServer("salesforce.py");
        public readonly PriviTo.PriviTo Module;

        public SalesforceFixture()
        {
            Environment.SetEnvironmentVariable("PRIVITO_LOGIN_URL", Salesforce.Url);
            Module = new PriviTo.PriviTo();
        }

        public void Dispose()
        {
            Salesforce.Dispose();
        }
    }

    public class PriviToTests : IClassFixture<SalesforceFixture>
    {
        const string Redirect = "http://localhost/callback";
        readonly SalesforceFixture salesforce;
        readonly PriviTo.PriviTo module;
        readonly Browser browser = new Browser();

        public PriviToTests(SalesforceFixture fixture)
        {
            salesforce = fixture;
            module = fixture.Module;
        }

        /// <summary>Opens the authorize page as the user's browser would and returns the code it hands out.</summary>
        async Task<string> GetCode()
        {
            int before = browser.Opened().Length;
            Assert.Equal(true, await module.GetCode(new object[] { browser.Path, "client-1", "secret-123", Redirect }));
            Assert.True(Helpers.WaitFor(() => browser.Opened().Length == before + 1));
            var request = (HttpWebRequest)WebRequest.Create(browser.Opened().Last());
            request.AllowAutoRedirect = false;
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                return response.Headers["Location"].Substring((Redirect + "?code=").Length);
            }
        }

        [Fact]
        public async Task GetCode_OpensTheAuthorizePageOrRefusesAShortSecret()
        {
            await GetCode();
            Assert.Equal(salesforce.Salesforce.Url + "/services/oauth2/authorize?response_type=code&client_id=client-1&redirect_uri=" + Redirect, browser.Opened().Last());
            Assert.Equal(false, await module.GetCode(new object[] { browser.Path, "client-1", "short", Redirect }));
            Assert.Single(browser.Opened());
        }

        [Fact]
        public async Task SetParams_AcceptsAllElementsAndRefusesAnEmptyOne()
        {
            Assert.Equal(true, await module.SetParams(new object[] { "client-1", "secret-123", Redirect }));
            Assert.Equal(false, await module.SetParams(new object[] { "client-1", "", Redirect }));
        }

        [Fact]
        public async Task AccessToken_TakesACodeOnlyOnce()
        {
            string code = await GetCode();
            string refreshToken = (string)await module.AccessToken(new object[] { code });
            Assert.NotEqual("", refreshToken);
            Assert.Equal("400", await module.AccessToken(new object[] { code }));

            Assert.Equal("", await module.ShowContact(new object[] { "+15550105555", 7, 1, browser.Path, refreshToken }));
            Assert.True(Helpers.WaitFor(() => browser.Opened().Last().EndsWith("/e")));
        }

        [Fact]
        public async Task ShowContact_CreatesThenFindsTheContact()
        {
            string refreshToken = (string)await module.AccessToken(new object[] { await GetCode() });
            await module.ShowContact(new object[] { "+15550101234", 7, 1, browser.Path, refreshToken });
            Assert.True(Helpers.WaitFor(() => browser.Opened().Length == 2));
            Func<string, bool> isCreated = l => l.StartsWith("created") && l.Contains("\"0101234\"");
            Assert.True(Helpers.WaitFor(() => salesforce.Salesforce.Lines().Any(isCreated)));
            string created = salesforce.Salesforce.Lines().Last(isCreated);
            string id = created.Substring(created.IndexOf("\"Id\": \"") + 7, 15);
            Assert.Equal(salesforce.Salesforce.Url + "/" + id + "/e", browser.Opened()[1]);

            await module.ShowContact(new object[] { "0044155501012340101234", 7, 0, browser.Path, refreshToken });
            Assert.True(Helpers.WaitFor(() => browser.Opened().Length == 3));
            Assert.Equal(browser.Opened()[1], browser.Opened()[2]);
        }

        [Fact]
        public async Task StoreCallInformation_PrependsTheCallLineToTheDescription()
        {
            string refreshToken = (string)await module.AccessToken(new object[] { await GetCode() });
            await module.ShowContact(new object[] { "+15550107777", 7, 1, browser.Path, refreshToken });
            object[] call = { "+15550107777", 7, "Outbound", "Busy", "2026-01-05 09:30:00", "2026-01-05 09:31:00", refreshToken };
            await module.StoreCallInformation(call);
            await module.StoreCallInformation(call);

            string line = new DateTime(2026, 1, 5, 9, 30, 0) + ": Not answered outbound call to number 0107777\\r\\n";
            Assert.True(Helpers.WaitFor(() => salesforce.Salesforce.Lines().Last().Contains("\"Description\": \"" + line + line + "\"")));
        }

        [Fact]
        public async Task ClearToken_LeavesTheEncryptedRefreshTokenWorking()
        {
            string refreshToken = (string)await module.AccessToken(new object[] { await GetCode() });
            await module.ClearToken();
            await module.ShowContact(new object[] { "+15550108888", 7, 1, browser.Path, refreshToken });
            Assert.True(Helpers.WaitFor(() => browser.Opened().Length == 2));
            Assert.EndsWith("/e", browser.Opened()[1]);
        }

        [Fact]
        public async Task SetLogPath_PutsTheBackupOfABigLogInTheFolder()
        {
            string folder = Helpers.NewFolder();
            await module.SetLogPath(folder);
            File.WriteAllBytes("C:\\Windows\\Temp\\PelreNia.log", new byte[5 * 1024 * 1024 + 1]);
            await module.SetParams(new object[] { "client-1", "secret-123", Redirect });
            Assert.Equal(5 * 1024 * 1024 + 1, new FileInfo(folder + "\\PelreNia2.log").Length);
        }
    }
}
