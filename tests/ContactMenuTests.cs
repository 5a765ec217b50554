using System;
using System.Linq;
using System.Threading;
using OutlookStandIn;
using Xunit;

namespace Tests
{
    public class PbxFixture : IDisposable
    {
        public StubServer Pbx = new StubServer("pbx.py", "3001");

        /// <summary>Starts the phone client anew: it knows none of the codes it gave before.</summary>
        public void Restart()
        {
            Pbx.Dispose();
            Pbx = new StubServer("pbx.py", "3001");
        }

        public void Dispose()
        {
            Pbx.Dispose();
        }
    }

    public class ContactMenuTests : IClassFixture<PbxFixture>
    {
        readonly PbxFixture fixture;
        readonly OutlookHost outlook = Outlook.Host;

        public ContactMenuTests(PbxFixture fixture)
        {
            this.fixture = fixture;
        }

        StubServer pbx => fixture.Pbx;

        void SelectNew(string folder, string fields)
        {
            outlook.Execute("add " + folder + " " + fields);
            outlook.Execute("select " + folder + " " + outlook.Application.AllFolders.First(f => f.Name == folder).Saved.Count);
        }

        [Fact]
        public void Menu_ShowsTheNumbersOfTheSelectedContact_AndAClickDialsThem()
        {
            SelectNew("Contacts", "FullName=Zoe MobileTelephoneNumber=5550106666 BusinessTelephoneNumber=5550107777");
            Assert.Equal(new[] { "CallBusiness: Call Business Phone", "CallMobile: Call Mobile Phone" }, outlook.Menu());

            outlook.Execute("click CallMobile");
            Assert.True(Helpers.WaitFor(() => pbx.Lines().Contains("calling 5550106666")));
            Assert.Equal("authorized", pbx.Lines().First());

            outlook.Execute("click CallMobile");
            Assert.True(Helpers.WaitFor(() => pbx.Lines().Count(l => l == "calling 5550106666") == 2));
            Assert.Equal(new[] { "refreshed", "calling 5550106666" }, pbx.Lines().Skip(pbx.Lines().Length - 2));

            // Each dial lets its connection go, so the dials after it go through too.
            outlook.Execute("click CallMobile");
            Assert.True(Helpers.WaitFor(() => pbx.Lines().Count(l => l == "calling 5550106666") == 3));
        }

        [Fact]
        public void Click_AuthorizesAgain_AfterThePhoneClientForgetsItsCodes()
        {
            SelectNew("Contacts", "FullName=Lea PagerNumber=5550105555");
            outlook.Execute("click CallPager");
            Assert.True(Helpers.WaitFor(() => pbx.Lines().Contains("calling 5550105555")));

            // The first dial after the restart is refused; a later one authorizes again.
            fixture.Restart();
            Assert.True(Helpers.WaitFor(() =>
            {
                outlook.Execute("click CallPager");
                Thread.Sleep(500);
                return pbx.Lines().Contains("calling 5550105555");
            }));
            Assert.Equal("authorized", pbx.Lines().First());
        }

        [Fact]
        public void Menu_IsEmptyAndClicksDialNothing_WithoutAContactSelected()
        {
            int before = pbx.Lines().Count(l => l.StartsWith("calling"));
            outlook.Execute("select");
            Assert.Empty(outlook.Menu());
            outlook.Execute("click CallHome");

            outlook.Application.Explorer.Select(outlook.Application.Contacts);
            Assert.Empty(outlook.Menu());
            outlook.Execute("click CallHome");

            SelectNew("Team", "FullName=Kim HomeTelephoneNumber=5550108888");
            outlook.Execute("click CallHome");
            Assert.True(Helpers.WaitFor(() => pbx.Lines().Contains("calling 5550108888")));
            Assert.Equal(before + 1, pbx.Lines().Count(l => l.StartsWith("calling")));
        }
    }
}
