using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using OutlookStandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Outlook stand-in with WelraTor loaded, in this process; the add-in can load only once
    /// per process, so every test shares it.
    /// </summary>
    static class Outlook
    {
        static readonly StringWriter screen = new StringWriter();
        public static readonly OutlookHost Host = new OutlookHost(TextWriter.Synchronized(screen));

        public static string Screen()
        {
            lock (screen) return screen.ToString();
        }
    }

    public class TelveTixThroughAddInTests
    {
        const string Contacts = @"\\Outlook\Contacts\;";
        const string Team = @"\\Outlook\Contacts\Team\;";
        readonly TelveTix.TelveTix module = new TelveTix.TelveTix();
        readonly OutlookHost outlook = Outlook.Host;

        [Fact]
        public async Task GetFolders_ListsContactsAndTheAddressBookSubfolder()
        {
            Assert.Equal(Contacts + Team, await module.GetFolders(null));
        }

        [Fact]
        public async Task ShowContact_DisplaysTheContactFoundByTheLastDigits()
        {
            outlook.Execute("add Team FullName=Eve HomeTelephoneNumber=5550102222");
            Assert.Equal(0, await module.ShowContact(new object[] { "+15550102222", 10, Contacts + Team }));
            Assert.True(Helpers.WaitFor(() => Outlook.Screen().Contains(@"display \\Outlook\Contacts\Team: FullName=Eve HomeTelephoneNumber=5550102222")));

            string before = Outlook.Screen();
            Assert.Equal(-1, await module.ShowContact(new object[] { "+15550109999", 10, Contacts + Team }));
            Assert.Equal(-1, await module.ShowContact(new object[] { "+15550102222", 10, Contacts }));
            await module.GetFolders(null);
            Assert.Equal(before, Outlook.Screen());
        }

        [Fact]
        public async Task CreateContact_OpensANewContactFormInTheChosenFolder()
        {
            Assert.Equal(0, await module.CreateContact(new object[] { "+15550103333", 7, Team }));
            Assert.True(Helpers.WaitFor(() => Outlook.Screen().Contains(@"display \\Outlook\Contacts\Team (new): BusinessTelephoneNumber=0103333")));

            // Requests whose answer is not read still let their connection go.
            for (int i = 0; i < 3; i++) await module.CreateContact(new object[] { "+15550103333", 7, Team });
            Assert.Equal(Contacts + Team, await module.GetFolders(null));
        }

        [Fact]
        public void Listener_ReadsAJsonBodyWhoseContentTypeNamesACharset()
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                Assert.Equal(Contacts + Team, client.UploadString("http://127.0.0.1:2345/talbefen/plugin/", "{'client_id':'TALBEFEN','operate':'getfolders'}"));
            }
        }

        [Fact]
        public async Task StoreCallInformation_PrependsTheCallLineToTheBodyAndSaves()
        {
            outlook.Execute("add Contacts FullName=Max MobileTelephoneNumber=5550104444 Body=old");
            Contact max = outlook.Application.Contacts.Saved.Last();
            Assert.Equal(0, await module.StoreCallInformation(new object[] { "+15550104444", 10, "Outbound", "Answered", "2026-01-05 09:30:00", "2026-01-05 09:31:01", Contacts }));

            string body = new DateTime(2026, 1, 5, 9, 30, 0) + ": Outbound call to number +15550104444 (2 minutes)\r\nold";
            Assert.True(Helpers.WaitFor(() => max.Body == body));
            Assert.Contains(@"saved \\Outlook\Contacts: FullName=Max MobileTelephoneNumber=5550104444 Body=" + body.Replace("\r\n", @"\r\n"), Outlook.Screen());
        }
    }
}
