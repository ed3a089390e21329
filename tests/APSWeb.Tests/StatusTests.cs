/*
 * Tests the status board of display resources: the page first shows each resource's state,
 * StatusAjax.aspx then reports changes, and a state can run a user function. The constructor
 * builds a fresh setup for every test. It creates the login person, a user function on controller
 * 4 with code 21, two icons, the states Closed and Open, a group and a resource. It then adds two
 * rules for the resource, -1 to Closed and 1 to Open with the function, and gives the person the
 * resource. Polling starts with dtInfo=0 for the full state and then passes back the dtInfo value
 * the response returned.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace APSWeb.Tests
{
    /// <summary>
    /// Each test has its own person with one display resource: status "Closed" for any value
    /// (rule -1) and "Open" for value 1, which offers a user function.
    /// </summary>
    public class StatusTests
    {
        private readonly string _login = TestPerson.UniqueName("st");
        /// <summary>
        /// Ids of the rows the constructor creates; the tests use them in expected element ids,
        /// script and JSON.
        /// </summary>
        private readonly int _person, _resource, _closed, _closedIcon, _open, _openIcon;

        public StatusTests()
        {
            _person = TestPerson.Create(_login);
            int function = TestPerson.AssignFunction(_person, _login + " open", 4, 21);
            // The two icons differ only in a one-byte image, so each insert makes a separate row
            // with its own id.
            _closedIcon = Browser.Insert("insert into DRIkony (Obrazek) values (@p0)", new byte[] { 1 });
            _openIcon = Browser.Insert("insert into DRIkony (Obrazek) values (@p0)", new byte[] { 2 });
            _closed = Browser.Insert("insert into DRStavy (Nazev, ID_Ikona) values ('Closed', @p0)", _closedIcon);
            _open = Browser.Insert("insert into DRStavy (Nazev, ID_Ikona) values ('Open', @p0)", _openIcon);
            int family = Browser.Insert("insert into DRSkupiny (Nazev) values (@p0)", _login);
            _resource = Browser.Insert("insert into DRProstredky (ID_Skupina, Nazev) values (@p0, @p1)", family, _login + " gate");
            // Both rules share @p0. The rule with value -1 has no function, while the rule with
            // value 1 links Open to the user function.
            Browser.Sql("insert into DRPravidla (ID_Prostredek, Hodnota, ID_Stav, ID_UzivatelskaFunkce) values (@p0, -1, @p1, null), (@p0, 1, @p2, @p3)", _resource, _closed, _open, function);
            Browser.Sql("insert into OsobyDRProstredky (ID_Osoba, ID_Prostredek) values (@p0, @p1)", _person, _resource);
        }

        [Fact]
        public void BoardShowsTheResourceAndPollingReportsItsStatusChangedInTheDatabase()
        {
            Browser browser = new Browser().LogIn(_login, TestPerson.Password).Get("Status.aspx");
            Assert.Contains(_login + " gate", browser.Html);
            // The board starts in Closed: the heading id joins the resource id and the state id.
            Assert.Contains($"<h5 id=\"ST_RES{_resource}ST{_closed}\" >", browser.Html);
            // The script lists the resource's state ids in rule order, Closed first.
            Assert.Contains($"var RES_RES{_resource} = [ '{_closed}', '{_open}' ];", browser.Html);

            string first = browser.Get("StatusAjax.aspx?dtInfo=0").Html;
            // Doubled braces in the interpolated string give literal JSON braces; the first poll
            // reports the resource in Closed with the Closed icon.
            Assert.Contains($"{{\"Res\":{_resource},\"Stat\":{_closed},\"Icon\":{_closedIcon}}}", first);
            string dtInfo = Regex.Match(first, "\"dtInfo\":\"(\\d+)\"").Groups[1].Value;
            // Polling with the returned dtInfo reports only changes since then, so the unchanged
            // resource is absent.
            Assert.DoesNotContain($"\"Res\":{_resource},", browser.Get("StatusAjax.aspx?dtInfo=" + dtInfo).Html);

            // Stav 1 matches the rule with value 1, so the resource now maps to Open.
            Browser.Sql("update DRProstredky set Stav = 1 where IDProstredek = @p0", _resource);

            // The same dtInfo as before now returns the resource with Open and Open's icon.
            Assert.Contains($"{{\"Res\":{_resource},\"Stat\":{_open},\"Icon\":{_openIcon}}}", browser.Get("StatusAjax.aspx?dtInfo=" + dtInfo).Html);
        }

        [Fact]
        public void RunsTheUserFunctionOfAStatus()
        {
            // UF_RES{resource}ST{state} is the event target of the user function button for that
            // state.
            Browser browser = new Browser().LogIn(_login, TestPerson.Password).Get("Status.aspx")
                .PostBack("Status.aspx", new Dictionary<string, string>(), $"UF_RES{_resource}ST{_open}");

            Assert.Contains($"TargetUrl=Status.aspx&Title=Information&Text=Function \"{_login} open\" was activated.", browser.Location);
            // Running the function queues exactly one row for this person with the function's
            // controller 4 and code 21.
            Assert.Equal(1, Convert.ToInt32(Browser.Sql("select count(*) from UzivatelskeFunkceFronta where ID_Osoba = @p0 and HW_RidiciModul = 4 and KodFunkce = 21", _person)));
        }
    }
}
