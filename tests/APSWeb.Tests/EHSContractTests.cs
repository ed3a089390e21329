/*
 * Each test runs against the live site and its database: the constructor signs a new browser in as
 * the approver of a new activity and makes a contractor folder, Visit and Finish write visits
 * straight through IDDatabase, and the tests then read or post back the list, history, hub and
 * mailing pages and check the returned HTML. Browser holds the session cookie, so every page
 * request after the constructor runs as that approver. PostAndFollow requires each postback to
 * answer with a 302 and then loads the page again with a GET. The editor page is only checked for
 * its licence redirect, so its save and finish steps are run through the same IDDatabase calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using Xunit;

namespace APSWeb.Tests
{
    /// <summary>
    /// Registered visits: the list, history and mailing pages over HTTP with visits made through the data
    /// layer, and the editor's work (behind its licence check) through the classes it calls.
    /// </summary>
    public class EHSContractTests
    {
        /// <summary>
        /// Uses the same connection string as Browser.Sql and Browser.Insert, so rows written by
        /// the data layer and by plain SQL meet in one database.
        /// </summary>
        private readonly IDDatabase _database = new IDDatabase(Browser.ConnectionString);
        /// <summary>
        /// This prefix names the activity, the login, the folder and every visit, and the
        /// assertions search the HTML for it to find the rows this test made.
        /// </summary>
        private readonly string _name = TestPerson.UniqueName("visit");
        private readonly int _work;
        private readonly int _folder;
        private readonly Browser _browser = new Browser();

        /// <summary>An approver for a new activity, signed in, and a contractor folder of its own.</summary>
        public EHSContractTests()
        {
            // The activity goes in first because the approver row needs its id. The folder hangs
            // under node 1 and is marked as a company, and signing in comes last, once the person
            // and the approver link exist.
            _work = Browser.Insert("insert into EHSPrace (Nazev) values (@p0)", _name);
            int person = TestPerson.Create(_name);
            Browser.Sql("insert into EHSSchvalovatele (ID_Osoba, ID_Prace) values (@p0, @p1)", person, _work);
            _folder = Browser.Insert("insert into Uzly (ID_Rodic, Nazev, Firma, FirmaNazev) values (1, @p0, @p1, @p2)", _name, true, _name);
            _browser.LogIn(_name, TestPerson.Password);
        }

        /// <summary>Saves a visit of the folder with the activity and a status, as EditEHSContract saves a new one.</summary>
        private int Visit(string name, DateTime from, EHSStatuses status, int folder = 0)
        {
            // To is one second short of two days after From: a visit from today 00:00 ends
            // tomorrow at 23:59:59. A folder of 0 means the test's own folder, and any other
            // value, such as 1, puts the visit outside it.
            EHSContract contract = new EHSContract { Name = name, From = from, To = from.AddDays(2).AddSeconds(-1), Id_Folder = folder == 0 ? _folder : folder };
            _database.EHSContractSave(contract);
            // The status and the activity link read contract.Id only after EHSContractSave, so
            // this order must stay.
            _database.EHSContractStatusSave(new EHSContractStatus { Id_EHSContract = contract.Id, EHSStatus = status, DateTime = DateTime.Now, Description = string.Empty });
            _database.EHSWork_ContractSave(new Relationship(_work, contract.Id));
            return contract.Id;
        }

        /// <summary>Finishes a visit as EditEHSContract's finish button does.</summary>
        private void Finish(int id)
        {
            _database.EHSContractStatusSave(new EHSContractStatus { Id_EHSContract = id, EHSStatus = EHSStatuses.Finished, DateTime = DateTime.Now, Description = string.Empty });
            // After this, the visit leaves the current list but stays loadable with Closed set
            // (see the editor test), so the row is kept rather than removed.
            _database.EHSContractDelete(id);
        }

        private void PostAndFollow(string page, Dictionary<string, string> fields, string eventTarget = "")
        {
            _browser.PostBack(page, fields, eventTarget);
            // The list pages answer a handled postback with a redirect. The GET that follows loads
            // the page the way the redirect would, and the later asserts read that HTML.
            Assert.Equal(302, (int)_browser.Response.StatusCode);
            _browser.Get(page);
        }

        [Fact]
        public void HubOpensTheVisitTilesOfAnApproverAndNotTheQualificationTile()
        {
            _browser.Get("EHSSetting.aspx");
            // Group 1 is a tile's class and group 2 is its postback target. &#39; is the
            // HTML-encoded quote around that target.
            MatchCollection tiles = Regex.Matches(_browser.Html, "class=\"([^\"]*)\" IdType=\"\\d\" href=\"javascript:__doPostBack\\(&#39;(\\w+)&#39;");

            Assert.Equal(new[] { "button radius expand", "button radius expand", "button radius expand disabled" }, tiles.Cast<Match>().Select(m => m.Groups[1].Value));
            // Posting the second tile's target must redirect to the history list.
            _browser.PostBack("EHSSetting.aspx", new Dictionary<string, string>(), tiles[1].Groups[2].Value);
            Assert.Equal("/EHSHistoryContractList.aspx", _browser.Location);
        }

        [Fact]
        public void ListFiltersByCompanySortsByNameAndClearsTheFilter()
        {
            int b = Visit(_name + "B", DateTime.Today.AddDays(1), EHSStatuses.Accepted);
            int a = Visit(_name + "A", DateTime.Today.AddDays(3), EHSStatuses.Suggestion);
            // This visit lies in folder 1, so only the company filter can hide it.
            int other = Visit(_name + "C", DateTime.Today.AddDays(2), EHSStatuses.Accepted, 1);
            // With status "0" both Accepted and Suggestion visits stay in the list, which the two
            // sort checks below need.
            Dictionary<string, string> filter = new Dictionary<string, string> { { "tbFrom", "" }, { "tbTo", "" }, { "ddlCompanyName", _folder.ToString() }, { "ddlStatus", "0" } };

            _browser.Get("EHSContractList.aspx");
            Assert.Contains("ContractId=" + other + "\"", _browser.Html);
            // A copy gets buttonApply, which acts as a click on that submit button. The later sort
            // postbacks resend only the filter fields, without the button.
            PostAndFollow("EHSContractList.aspx", new Dictionary<string, string>(filter) { { "buttonApply", "x" } });
            Assert.Contains(_name + "A", _browser.Html);
            Assert.DoesNotContain("ContractId=" + other + "\"", _browser.Html);

            // The first click on the name header sorts A before B, and the second click reverses
            // it.
            PostAndFollow("EHSContractList.aspx", filter, "contractNameButton");
            Assert.True(_browser.Html.IndexOf(_name + "A") < _browser.Html.IndexOf(_name + "B"));
            PostAndFollow("EHSContractList.aspx", filter, "contractNameButton");
            Assert.True(_browser.Html.IndexOf(_name + "B") < _browser.Html.IndexOf(_name + "A"));

            // Narrowing to Suggestion must drop B, which is Accepted, and keep A.
            filter["ddlStatus"] = ((int)EHSStatuses.Suggestion).ToString();
            PostAndFollow("EHSContractList.aspx", new Dictionary<string, string>(filter) { { "buttonApply", "x" } });
            Assert.DoesNotContain("ContractId=" + b + "\"", _browser.Html);
            Assert.Contains("ContractId=" + a + "\"", _browser.Html);

            // No 302 is asserted for the cancel postback. The GET after it must show the folder 1
            // visit again, which shows the company filter was cleared.
            _browser.PostBack("EHSContractList.aspx", filter, "buttonCancel");
            _browser.Get("EHSContractList.aspx");
            Assert.Contains("ContractId=" + other + "\"", _browser.Html);
        }

        [Fact]
        public void FinishedVisitMovesToTheHistoryWhichPagesByTwenty()
        {
            int visit = Visit(_name + "F", DateTime.Today, EHSStatuses.Onsite);
            int oldest = 0;
            for (int i = 0; i < 20; i++)
            {
                // The visits start 30 to 49 days back, so the loop leaves oldest as H19, the
                // earliest start.
                oldest = Visit(_name + "H" + i, DateTime.Today.AddDays(-30 - i), EHSStatuses.Onsite);
                Finish(oldest);
            }
            Assert.Contains("ContractId=" + visit + "\"", _browser.Get("EHSContractList.aspx").Html);

            // Finishing moves the visit out of the current list, and the history filter below must
            // find it.
            Finish(visit);

            Assert.DoesNotContain("ContractId=" + visit + "\"", _browser.Get("EHSContractList.aspx").Html);
            _browser.Get("EHSHistoryContractList.aspx");
            Dictionary<string, string> filter = new Dictionary<string, string> { { "tbFrom", "" }, { "tbTo", "" }, { "ddlName", _folder.ToString() }, { "ddlStatus", "0" } };
            PostAndFollow("EHSHistoryContractList.aspx", new Dictionary<string, string>(filter) { { "buttonApply", "x" } });
            Assert.Contains(_name + "F", _browser.Html);
            // The folder now has 21 finished visits: F and H0 to H19. Twenty fit on page 1, so
            // H19, the earliest, falls to page 2. The trailing < ties the match to the end of the
            // cell text.
            Assert.DoesNotContain(_name + "H19<", _browser.Html);
            PostAndFollow("EHSHistoryContractList.aspx", new Dictionary<string, string> { { "hpPageNumber", "2" } }, "buttonChangePage");
            Assert.Contains(_name + "H19<", _browser.Html);
            Assert.DoesNotContain(_name + "F<", _browser.Html);

            // sorted by the number of members, most first, the oldest visit with its member opens page 1
            Browser.Sql("insert into EHSNavstevyOsoby (ID_Navsteva, ID_Osoba, PlatnostOd, PlatnostDo) values (@p0, 1, @p1, @p1)", oldest, DateTime.Today);
            PostAndFollow("EHSHistoryContractList.aspx", filter, "usersButton");
            // The test asks for page 1 outright, so the assertion does not depend on which page
            // the sort postback leaves shown.
            PostAndFollow("EHSHistoryContractList.aspx", new Dictionary<string, string> { { "hpPageNumber", "1" } }, "buttonChangePage");
            Assert.Contains(_name + "H19<", _browser.Html);
        }

        [Fact]
        public void MailingPageShowsTheQueuedMailsOfAVisitAndTheirRecipients()
        {
            // The & in the name checks encoding: the mailing page must show it as &amp; and never
            // raw.
            int visit = Visit(_name + " & 1", DateTime.Today.AddDays(5), EHSStatuses.Accepted);
            int responsible = Browser.Insert("insert into Osoby (ID_Uzel, Prijmeni, Jmeno, Email) values (1, 'Responsible', @p0, @p1)", _name, _name + "@example.com");
            // The visit gets a responsible person with an e-mail address, and the mail queued next
            // must list that address as a recipient.
            Browser.Sql("update EHSNavstevy set ID_OdpovednaOsoba = @p0 where IDNavsteva = @p1", responsible, visit);

            APSAdministrator.Mailing.Mailing.EHSMail_ContractCreated(Browser.ConnectionString, visit, 1);

            _browser.Get("EHSContractMailing.aspx?ContractId=" + visit);
            Assert.Equal(200, (int)_browser.Response.StatusCode);
            Assert.Contains(_name + "@example.com", _browser.Html);
            Assert.Contains(_name + " &amp; 1", _browser.Html);
            Assert.DoesNotContain(_name + " & 1", _browser.Html);
        }

        [Fact]
        public void NewVisitFromTheListMeetsTheLicenceCheck()
        {
            _browser.Get("EHSContractList.aspx");
            PostAndFollow("EHSContractList.aspx", new Dictionary<string, string>(), "newButton");

            // The editor redirects even for a new visit (id 0). Browser URL-decodes Location, so
            // the licence message can be matched as plain text.
            Assert.Equal(302, (int)_browser.Get("EditEHSContract.aspx?ContractId=0").Response.StatusCode);
            Assert.StartsWith("/Info.aspx", _browser.Location);
            Assert.Contains("missing the EHS license", _browser.Location);
        }

        [Fact]
        public void EditorWorkSavesAVisitWithItsPartsAndFinishesIt()
        {
            int member = TestPerson.Create(_name + "m");
            int place = Browser.Insert("insert into EHSMista (Nazev) values (@p0)", _name);
            int workplace = Browser.Insert("insert into PracovisteObsluhy (Nazev) values (@p0)", _name);
            int visit = Visit(_name, DateTime.Today, EHSStatuses.Enqueued);
            EHSContractMember added = new EHSContractMember { Id_EHSContract = visit, Id_Person = member, From = DateTime.Today, To = DateTime.Today.AddDays(1), Description = "note" };
            // A member's id is the visit and person pair, set before the first save.
            added.Id = new Relationship(visit, member);
            _database.EHSContractMemberSave(added);
            _database.EHSContract_EHSPlaceSave(visit, place);
            _database.IDAttendantWorkplace_EHSContractSave(new Relationship(visit, workplace));

            Relationship memberId = _database.EHSContractMemberGetIdList_idContract(false, visit).Single();
            EHSContractMember loaded = _database.EHSContractMemberLoad(memberId);
            // A freshly loaded member keeps its person, note and end date, and has Changed false.
            Assert.Equal(new object[] { member, "note", DateTime.Today.AddDays(1), false }, new object[] { loaded.Id_Person, loaded.Description, loaded.To, loaded.Changed });
            Assert.Equal(place, _database.EHSPlaceLoad(_database.EHSMistoGetIdList_idNavsteva(visit).Single()).Id);
            Assert.Equal(_name, _database.LoadIDAttendanceWorkplace(_database.IDAttendantWorkplace_EHSContractLoad_Workplace(visit).Single().IdRight, false).Name);

            loaded.To = DateTime.Today.AddDays(2);
            // Saving the loaded member again with a new end date must change only that date.
            _database.EHSContractMemberSave(loaded);
            Assert.Equal(DateTime.Today.AddDays(2), _database.EHSContractMemberLoad(memberId).To);
            _database.EHSContractMemberDelete(memberId);
            Assert.Empty(_database.EHSContractMemberGetIdList_idContract(false, visit));

            Finish(visit);
            // A finished visit leaves this id list but still loads, now marked Closed.
            Assert.DoesNotContain(visit, _database.EHSContractGetIdList(false, true, false));
            Assert.True(_database.EHSContractLoad(visit).Closed);
        }
    }
}
