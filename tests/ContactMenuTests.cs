using System;
using System.Linq;
using OutlookStandIn;
using Xunit;

namespace Tests
{
    public class PbxFixture : IDisposable
    {
        public readonly StubServer Pbx = new StubServer("pbx.py", "3001");

        public void Dispose()
        {
            Pbx.Dispose();
        }
    }

    public class ContactMenuTests : IClassFixture<PbxFixture>
    {
        readonly StubServer pbx;
        readonly OutlookHost outlook = Outlook.Host;

        public ContactMenuTests(PbxFixture fixture)
        {
            pbx = fixture.Pbx;
        }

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
