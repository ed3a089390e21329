/*
 * Drives the presence pages through Browser against the application's database and checks the HTML
 * they return. Most tests build a fresh Scene and log in either as admin or as the Scene's login,
 * which has the right to folder A only. Each Scene's rows carry a random suffix S, so text
 * searches and patterns match only that test's rows. PostBackTarget pulls a link button's event
 * target out of a page, so that Browser.PostBack can click the link. PresenceSwitchTests adds a
 * global Promenne row or a second root folder and removes it in a finally block; it belongs to the
 * Settings collection, which xUnit does not run in parallel with other tests.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace APSWeb.Tests
{
    /// <summary>
    /// Tests that change a setting every page reads run alone, after the others.
    /// </summary>
    [CollectionDefinition("Settings", DisableParallelization = true)]
    public class SettingsCollection
    {
    }

    /// <summary>
    /// Each test that uses a Scene inserts its own rows and does not delete them, so assertions
    /// find data through the Scene's ids and its suffix S rather than through counts of whole
    /// tables.
    /// </summary>
    public class PresenceTests
    {
        /// <summary>
        /// Presence time stored for P1 and P3 in AreaX; SinceText is how the pages are expected to
        /// print it.
        /// </summary>
        private static readonly DateTime Since = new DateTime(2024, 3, 5, 9, 15, 0);
        /// <summary>
        /// The date separators are written as the &amp;#47; character reference, because that is
        /// how they appear in the rendered HTML.
        /// </summary>
        private const string SinceText = "2024&#47;03&#47;05 09:15:00";

        /// <summary>
        /// Folders A and B under the root, areas X and Y. P1 and P2 are in folder A, P3 in folder B;
        /// P1 and P3 are present in area X since <see cref="Since"/>. The login U (password admin)
        /// has the right to folder A only.
        /// </summary>
        private class Scene
        {
            /// <summary>
            /// Eight hex characters of a new GUID, appended to every name this Scene inserts, so
            /// that lookups by name and regex patterns cannot match rows left by other tests or
            /// earlier runs; hex digits also contain no regex metacharacters.
            /// </summary>
            public readonly string S = Guid.NewGuid().ToString("N").Substring(0, 8);
            /// <summary>
            /// Ids returned by Browser.Insert for the rows the constructor creates, used in URLs
            /// and expected HTML.
            /// </summary>
            public readonly int FolderA, FolderB, AreaX, AreaY, P1, P2, P3;

            public Scene()
            {
                // Both folders get ID_Rodic 1, so they are children of folder 1, which the tests
                // treat as the root.
                FolderA = Browser.Insert("insert into Uzly (ID_Rodic, Nazev) values (1, @p0)", "A" + S);
                FolderB = Browser.Insert("insert into Uzly (ID_Rodic, Nazev) values (1, @p0)", "B" + S);
                // AreaX is stored with a PocetOsob of 2 to match the two Pritomnost rows below;
                // the remove test expects this number to drop to 1.
                AreaX = Browser.Insert("insert into Oblasti (Nazev, PocetOsob) values (@p0, 2)", "X" + S);
                AreaY = Browser.Insert("insert into Oblasti (Nazev) values (@p0)", "Y" + S);
                // Only P1 gets an OsobniCislo, so the folder view can be checked with a personal
                // number for P1 and an empty one for P2.
                P1 = Browser.Insert("insert into Osoby (ID_Uzel, Prijmeni, Jmeno, OsobniCislo) values (@p0, @p1, 'Jan', @p2)", FolderA, "P1" + S, "N1" + S);
                P2 = Browser.Insert("insert into Osoby (ID_Uzel, Prijmeni, Jmeno) values (@p0, @p1, 'Eva')", FolderA, "P2" + S);
                P3 = Browser.Insert("insert into Osoby (ID_Uzel, Prijmeni, Jmeno) values (@p0, @p1, 'Petr')", FolderB, "P3" + S);
                // One statement inserts two rows that share @p1 (AreaX) and @p2 (Since): P1 and P3
                // become present in AreaX, while P2 gets no row and so counts as absent.
                Browser.Sql("insert into Pritomnost (ID_Osoba, ID_Oblast, DatumACas) values (@p0, @p1, @p2), (@p3, @p1, @p2)", P1, AreaX, Since, P3);
                // Creates the login person in folder 1 with the shared test password, then grants
                // it folder A alone, so it may see P1 and P2 but not P3.
                int u = TestPerson.Create(Login);
                Browser.Sql("insert into UzlyPrava (ID_Uzel, ID_Osoba) values (@p0, @p1)", FolderA, u);
            }

            /// <summary>
            /// Built from S, so every Scene has its own login name.
            /// </summary>
            public string Login { get { return "U" + S; } }
        }

        /// <summary>The event target of the link button showing the text.</summary>
        private static string PostBackTarget(string html, string text)
        {
            // Matches __doPostBack( with the first argument quoted either by ' or by &#39;, then
            // anything up to the tag's > followed by the exact link text and <. Group 1 is the
            // target, for example Btn in __doPostBack(&#39;Btn&#39;,&#39;&#39;)">Print<. The
            // character class stops at the first quote or ampersand, so the second argument is
            // left out. The text is inserted into the pattern unescaped, so callers pass plain
            // words.
            return Regex.Match(html, @"__doPostBack\((?:'|&#39;)([^'&]+)(?:'|&#39;)[^>]*>" + text + "<").Groups[1].Value;
        }

        [Fact]
        public void DefaultOffersThePresenceViewsAndTheFirstLeadsToTheOverview()
        {
            // Browser calls chain: LogIn and Get each return the same browser, whose Html then
            // holds the last page.
            Browser browser = new Browser().LogIn("admin", "admin").Get("Default.aspx");

            Assert.Contains("Presence by folder", browser.Html);
            Assert.Contains("Presence by area", browser.Html);
            // Clicks the "Presence overview" link with no form fields; the page is expected to
            // answer with a redirect whose Location is checked next.
            browser.PostBack("Default.aspx", new Dictionary<string, string>(), PostBackTarget(browser.Html, "Presence overview"));
            Assert.Equal("/PresenceOverview.aspx", browser.Location);
        }

        [Fact]
        public void OverviewCountsThePeoplePresentInEachArea()
        {
            Scene scene = new Scene();

            Browser browser = new Browser().LogIn("admin", "admin").Get("PresenceOverview.aspx");

            // The name link of AreaX must be followed, across the closing tags, by a heading
            // holding 2, which is its PocetOsob value.
            Assert.Matches(@"AreaId=" + scene.AreaX + @""">X" + scene.S + @"</a></h6>\s*</div>\s*<div[^>]*>\s*<h6>2</h6>", browser.Html);
            // AreaY was inserted without PocetOsob and must show 0.
            Assert.Matches(@"AreaId=" + scene.AreaY + @""">Y" + scene.S + @"</a></h6>\s*</div>\s*<div[^>]*>\s*<h6>0</h6>", browser.Html);
        }

        [Fact]
        public void ByFolderListsThePeopleOfTheFolderWithTheirAreaSinceWhen()
        {
            Scene scene = new Scene();

            Browser browser = new Browser().LogIn("admin", "admin").Get("PresenceByFolder.aspx?FolderId=" + scene.FolderA);

            // P1's row shows its OsobniCislo in the large-2 column and SinceText in the large-3
            // column.
            Assert.Matches("P1" + scene.S + @" Jan</a></h6>\s*</div>\s*<div class=""large-2 columns"">\s*<h6>N1" + scene.S + @"</h6>\s*</div>\s*<div class=""large-3 columns"">\s*<h6>" + SinceText + "</h6>", browser.Html);
            // P1's area is shown as a link to the by-area page of AreaX.
            Assert.Contains(@"href=""PresenceByArea.aspx?AreaId=" + scene.AreaX + @""">X" + scene.S + "</a>", browser.Html);
            // P2 has no personal number and no presence row, so its cells hold an empty heading
            // and a dash.
            Assert.Matches("P2" + scene.S + @" Eva</a></h6>\s*</div>\s*<div class=""large-2 columns"">\s*<h6></h6>\s*</div>\s*<div class=""large-3 columns"">\s*<h6>-</h6>", browser.Html);
            // P3 lives in folder B, so the folder A view must not mention it.
            Assert.DoesNotContain("P3" + scene.S, browser.Html);
        }

        [Fact]
        public void ByFolderDoesNotListAFolderTheUserHasNoRightTo()
        {
            Scene scene = new Scene();

            // No FolderId is given, so the page only fills its folder drop-down; the Scene login
            // has a right to folder A only.
            Browser browser = new Browser().LogIn(scene.Login, "admin").Get("PresenceByFolder.aspx");

            Assert.Contains(@"<option value=""" + scene.FolderA + @""">", browser.Html);
            Assert.DoesNotContain(@"<option value=""" + scene.FolderB + @""">", browser.Html);
            // Folder 1 is the root; the restricted login must not be offered it either.
            Assert.DoesNotContain(@"<option value=""1"">", browser.Html);
        }

        [Fact]
        public void ByAreaListsThePeopleTheUserMaySeeAndPrintsThem()
        {
            Scene scene = new Scene();

            Browser browser = new Browser().LogIn(scene.Login, "admin").Get("PresenceByArea.aspx?AreaId=" + scene.AreaX);

            // AreaX holds two present people, P1 and P3, but the login sees only folder A, so one
            // of the two is listed.
            Assert.Contains("Displaying 1 of 2 present users.", browser.Html);
            Assert.Contains(@"href=""PresenceByFolder.aspx?FolderId=" + scene.FolderA + @""">A" + scene.S + "</a>", browser.Html);
            Assert.DoesNotContain("P3" + scene.S, browser.Html);

            // Clicks Print with AreaX still selected in AreasDropDownList; the answer is a page
            // whose script opens the print view in a new window.
            browser.PostBack("PresenceByArea.aspx", new Dictionary<string, string> { { "AreasDropDownList", scene.AreaX.ToString() } }, PostBackTarget(browser.Html, "Print"));
            Assert.Contains("window.open('PresenceByAreaPrint.aspx?AreaId=" + scene.AreaX + "');", browser.Html);

            browser.Get("PresenceByAreaPrint.aspx?AreaId=" + scene.AreaX);
            // The print table row for P1 holds the name, the personal number, the presence time
            // and the folder name, in that order.
            Assert.Matches(@"<td>P1" + scene.S + @" Jan</td>\s*<td>N1" + scene.S + @"</td>\s*<td>" + SinceText + @"</td>\s*<td>A" + scene.S + "</td>", browser.Html);

            // an area that does not exist is no selection
            Assert.Equal(200, (int)browser.Get("PresenceByArea.aspx?AreaId=0").Response.StatusCode);
        }

        [Fact]
        public void EventsByUserShowsFolderAreaAndTheEventsWithTheirNames()
        {
            Scene scene = new Scene();
            // A controller address derived from S: the remainder lies between -999999 and 999999,
            // Math.Abs maps it to 0..999999, and adding 1000 gives 1000..1000999, so different
            // Scenes are unlikely to share an address.
            int address = Math.Abs(scene.S.GetHashCode() % 1000000) + 1000;
            // The ampersand in the name checks that the page encodes it as &amp;.
            int controller = Browser.Insert("insert into HWRidiciModuly (HWAdresa, Nazev) values (@p0, @p1)", address, "C&" + scene.S);
            int module = Browser.Insert("insert into HWModuly (ID_RidiciModul, HWAdresa, Nazev) values (@p0, 3, @p1)", controller, "M" + scene.S);
            // Names event 7 of module 3 only; module 4 and event 9 get no names, so the page must
            // fall back to their numbers.
            Browser.Sql("insert into HWSystemoveUdalosti (ID_Modul, CisloUdalosti, Popis) values (@p0, 7, 'Access granted')", module);
            // Maps reader 3 of this controller to AreaX.
            Browser.Sql("insert into OblastiCtecky (HW_RidiciModul, HW_Ctecka, Smer, ID_Oblast) values (@p0, 3, 0, @p1)", address, scene.AreaX);
            DateTime at = DateTime.Today.AddDays(-1).AddHours(8).AddMinutes(30);
            // Three events for P1 at the same time, all on the new controller: module 3 event 7
            // with KodUdalosti 1, module 4 event 9 with KodUdalosti 1, and module 3 event 7 with
            // KodUdalosti 2.
            Browser.Sql("insert into Udalosti (DatumACas, ID_Osoba, KodUdalosti, HW_RidiciModul, HW_Modul, CisloUdalosti) values (@p0, @p1, 1, @p2, 3, 7), (@p0, @p1, 1, @p2, 4, 9), (@p0, @p1, 2, @p2, 3, 7)", at, scene.P1, address);

            Browser browser = new Browser().LogIn("admin", "admin").Get("EventsByUser.aspx?UserId=" + scene.P1);

            Assert.Contains(@"href=""PresenceByFolder.aspx?FolderId=" + scene.FolderA + @""">A" + scene.S + "</a>", browser.Html);
            Assert.Contains(@"href=""PresenceByArea.aspx?AreaId=" + scene.AreaX + @""">X" + scene.S + "</a>", browser.Html);
            // hh is the 12-hour clock, which gives the same digits as a 24-hour clock here because
            // the event is at 08:30.
            string when = at.ToString("yyyy'&#47;'MM'&#47;'dd hh:mm:ss");
            // A named event: the controller name with its encoded ampersand, the module name and
            // the event description follow the time.
            Assert.Matches("<h6>" + when + @"</h6>\s*</div>\s*<div[^>]*>\s*<h6>C&amp;" + scene.S + @"</h6>\s*</div>\s*<div[^>]*>\s*<h6>M" + scene.S + @"</h6>\s*</div>\s*<div[^>]*>\s*<h6>Access granted</h6>", browser.Html);
            // For the unnamed module 4 and event 9, the numbers are shown in parentheses.
            Assert.Matches("<h6>" + when + @"</h6>\s*</div>\s*<div[^>]*>\s*<h6>C&amp;" + scene.S + @"</h6>\s*</div>\s*<div[^>]*>\s*<h6>\(4\)</h6>\s*</div>\s*<div[^>]*>\s*<h6>\(9\)</h6>", browser.Html);
            // Three events were inserted, but the page must render exactly two event rows.
            Assert.Equal(2, Regex.Matches(browser.Html, "show-for-large-up row_(odd|even)").Count);
        }

        [Fact]
        public void EventsByUserRemovesThePersonFromTheArea()
        {
            Scene scene = new Scene();
            Browser browser = new Browser().LogIn("admin", "admin").Get("EventsByUser.aspx?UserId=" + scene.P1);

            // Clicks the "remove" link on P1's page, which leaves AreaX.
            browser.PostBack("EventsByUser.aspx?UserId=" + scene.P1, new Dictionary<string, string>(), PostBackTarget(browser.Html, "remove"));

            Assert.Equal("/EventsByUser.aspx?UserId=" + scene.P1, browser.Location);
            // Removing P1 lowers AreaX's PocetOsob from the 2 the Scene stored to 1.
            Assert.Equal(1, Browser.Sql("select PocetOsob from Oblasti where IDOblast = @p0", scene.AreaX));
            browser.Get("EventsByUser.aspx?UserId=" + scene.P1);
            Assert.DoesNotContain("AreaId=" + scene.AreaX, browser.Html);
            // After the removal, the Area heading is followed by a dash instead of a link.
            Assert.Matches(@"Area\s*</h5>\s*</div>\s*<div[^>]*>\s*<h5 class=""left"">\s*-\s*</h5>", browser.Html);
        }

        [Fact]
        public void EventsByUserRefusesAPersonOutsideTheUsersFolders()
        {
            Scene scene = new Scene();

            // P3 is in folder B, which the Scene login has no right to.
            Browser browser = new Browser().LogIn(scene.Login, "admin").Get("EventsByUser.aspx?UserId=" + scene.P3);

            Assert.Contains("You do not have permission to view selected user&#39;s data.", browser.Html);
            Assert.DoesNotContain("P3" + scene.S, browser.Html);
        }

        [Fact]
        public void MenuLeavesOutThePagesSwitchedOffForTheUser()
        {
            // A fresh login with no folder rights at all, unlike the Scene login.
            string login = "V" + Guid.NewGuid().ToString("N").Substring(0, 8);
            TestPerson.Create(login);

            Browser user = new Browser().LogIn(login, "admin").Get("PresenceOverview.aspx");
            Browser admin = new Browser().LogIn("admin", "admin").Get("PresenceOverview.aspx");

            Assert.Contains(@"href=""Default.aspx""", user.Html);
            // The same page shows the UsersByFolder link to admin but not to the plain user.
            Assert.DoesNotContain(@"href=""UsersByFolder.aspx""", user.Html);
            Assert.Contains(@"href=""UsersByFolder.aspx""", admin.Html);
        }
    }

    /// <summary>
    /// In the Settings collection, so the global settings these tests change cannot affect tests
    /// running at the same time.
    /// </summary>
    [Collection("Settings")]
    public class PresenceSwitchTests
    {
        [Fact]
        public void DefaultSendsToAnotherMenuPageWhenPresenceIsSwitchedOff()
        {
            // Logs in before the setting is inserted, so only the Default.aspx request sees
            // presence switched off.
            Browser browser = new Browser().LogIn("admin", "admin");
            // A Promenne row WebAWPPresence with value 0 switches presence off for every page
            // until the finally block deletes it.
            Browser.Sql("insert into Promenne (Nazev, Hodnota) values ('WebAWPPresence', 0)");
            try
            {
                browser.Get("Default.aspx");
            }
            finally
            {
                Browser.Sql("delete from Promenne where Nazev = 'WebAWPPresence'");
            }

            // The checks run after the cleanup, on the response stored by the Get: a 302 redirect
            // to some other .aspx page.
            Assert.Equal(302, (int)browser.Response.StatusCode);
            Assert.EndsWith(".aspx", browser.Location);
            Assert.NotEqual("/Default.aspx", browser.Location);
        }

        [Fact]
        public void ASecondRootFolderIsLeftOutOfTheFolderTrees()
        {
            // This person is made a trainer of a new EHSSkoleni row, so the EHS training list has
            // data to build for it.
            string name = TestPerson.UniqueName("Root");
            int trainer = TestPerson.Create(name);
            Browser.Sql("insert into EHSSkolitele (ID_Osoba, ID_Skoleni) values (@p0, @p1)", trainer, Browser.Insert("insert into EHSSkoleni (Nazev, Jednotka, Platnost) values (@p0, 2, 6)", name));
            Browser browser = new Browser().LogIn(name, TestPerson.Password);
            // A Uzly row with no ID_Rodic becomes a second folder without a parent; it is inserted
            // after the login.
            int root = Browser.Insert("insert into Uzly (Nazev) values (@p0)", name);
            try
            {
                // Both pages that build folder trees must still answer 200 while the extra root
                // exists.
                Assert.Equal(200, (int)browser.Get("PresenceByFolder.aspx").Response.StatusCode);
                Assert.Equal(200, (int)browser.Get("EHSTrainingList.aspx").Response.StatusCode);
            }
            finally
            {
                // Removes the extra root, so that later tests see a single root again.
                Browser.Sql("delete from Uzly where IDUzel = @p0", root);
            }
        }
    }
}
