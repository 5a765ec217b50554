using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class CrmFixture : IDisposable
    {
        public readonly StubServer Crm = new StubServer("crm.py");
        public readonly AlleVik.AlleVik Module;

        public CrmFixture()
        {
            Environment.SetEnvironmentVariable("ALLEVIK_CHECK_URL", Crm.Url + "/");
            Module = new AlleVik.AlleVik();
        }

        public void Dispose()
        {
            Crm.Dispose();
        }
    }

    public class AlleVikTests : IClassFixture<CrmFixture>
    {
        readonly CrmFixture crm;
        readonly AlleVik.AlleVik module;
        readonly Browser browser = new Browser();

        public AlleVikTests(CrmFixture fixture)
        {
            crm = fixture;
            module = fixture.Module;
        }

        JObject ContactByMobile(string mobile)
        {
            return JObject.Parse(crm.Crm.Get("/api/data/v8.2/contacts"))["value"].Cast<JObject>().SingleOrDefault(c => (string)c["mobilephone"] == mobile);
        }

        [Fact]
        public async Task SetParams_AcceptsAllElementsAndRefusesAnEmptyOne()
        {
            Assert.Equal(true, await module.SetParams(new object[] { crm.Crm.Url, "app-1" }));
            Assert.Equal(false, await module.SetParams(new object[] { crm.Crm.Url, "" }));
        }

        [Fact]
        public async Task AccessToken_SignsInOrRefusesAnEmptyElement()
        {
            Assert.Equal("", await module.AccessToken(new object[] { crm.Crm.Url + "/", "app-1" }));
            Assert.Equal("402", await module.AccessToken(new object[] { crm.Crm.Url, "" }));
        }

        [Fact]
        public async Task ShowContact_CreatesFindsAndOpensTheContactPage()
        {
            await module.AccessToken(new object[] { crm.Crm.Url, "app-1" });

            Assert.Equal("", await module.ShowContact(new object[] { "+15550101234", 7, 1, browser.Path }));
            Assert.True(Helpers.WaitFor(() => browser.Opened().Length == 1));
            string id = (string)ContactByMobile("0101234")["contactid"];
            Assert.Equal(crm.Crm.Url + "/main.aspx?navbar=off&cmdbar=false&pagetype=entityrecord&etn=contact&id=" + id, browser.Opened().Last());

            await module.ShowContact(new object[] { "0044155501012340101234", 7, 0, browser.Path });
            Assert.True(Helpers.WaitFor(() => browser.Opened().Length == 2));
            Assert.EndsWith("&id=" + id, browser.Opened().Last());

            await module.ShowContact(new object[] { "+15559999999", 7, 0, browser.Path });
            Assert.Null(ContactByMobile("9999999"));

            await module.ClearToken();
            Assert.Equal("401", await module.ShowContact(new object[] { "+15550101234", 7, 1, browser.Path }));
            Assert.Equal(2, browser.Opened().Length);

            // Parameters alone after ClearToken: the call signs in again.
            await module.SetParams(new object[] { crm.Crm.Url, "app-1" });
            await module.ShowContact(new object[] { "+15550101234", 7, 0, browser.Path });
            Assert.True(Helpers.WaitFor(() => browser.Opened().Length == 3));
        }

        [Fact]
        public async Task StoreCallInformation_PrependsTheCallLineToTheDescription()
        {
            await module.AccessToken(new object[] { crm.Crm.Url, "app-1" });
            await module.ShowContact(new object[] { "+15550107777", 7, 1, browser.Path });
            object[] call = { "+15550107777", 7, "Inbound", "Answered", "2026-01-05 09:30:00", "2026-01-05 09:31:01" };
            await module.StoreCallInformation(call);
            await module.StoreCallInformation(call);

            string line = new DateTime(2026, 1, 5, 9, 30, 0) + ": Inbound call from number 0107777 (2 minutes)\r\n";
            Assert.Equal(line + line, (string)ContactByMobile("0107777")["description"]);
            Assert.Equal("402", await module.StoreCallInformation(new object[] { "+15550107777", 7, "Inbound", "Answered", "", "2026-01-05 09:31:01" }));
        }

        [Fact]
        public async Task SetLogPath_WritesTheLogInTheFolder()
        {
            string folder = Helpers.NewFolder();
            await module.SetLogPath(folder);
            await module.SetParams(new object[] { crm.Crm.Url, "app-1" });
            Assert.Contains("Fun[SetParams]", File.ReadAllText(folder + "\\AlleVik.log"));
        }
    }
}
