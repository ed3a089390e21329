/*
 * Covers the lottery pages for each role. LTRList lists executed draws inside a date filter,
 * LTREditDraw shows one draw's people and results, and LTREditDrawResult saves a result. Person,
 * Draw and Result insert the rows with SQL. ListFiltered signs in and applies the filter before a
 * list is read. Each case uses its own far-off day, so the filters don't pick up each other's
 * draws.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace APSWeb.Tests
{
    public class LotteryTests
    {
        /// <summary>A person with a login and the given lottery role column set (none for null); returns its id.</summary>
        private static int Person(string roleColumn, out string login)
        {
            login = TestPerson.UniqueName("ltr");
            int id = TestPerson.Create(login);
            if (roleColumn != null)
            {
                // The column name is spliced into the SQL, so callers pass one of LtrManager,
                // LtrVykonavatel or LtrOperator.
                Browser.Sql("update Osoby set " + roleColumn + " = @p0 where IDOsoba = @p1", true, id);
            }
            return id;
        }

        private static int Draw(string time, int manager, int operatorId, bool executed = true)
        {
            // executed fills Provedeno; the list is expected to show only draws where it is true.
            return Browser.Insert("insert into LtrLosovani (DatumACas, ID_Manager, ID_Operator, Provedeno) values (@p0, @p1, @p2, @p3)", DateTime.Parse(time), manager, operatorId, executed);
        }

        private static void Result(int draw, int person, int result)
        {
            Browser.Sql("insert into LtrVysledky (ID_LtrLosovani, ID_Osoba, Vysledek) values (@p0, @p1, @p2)", draw, person, result);
        }

        /// <summary>Signs in and sets the list's date filter (yyyy/MM/dd).</summary>
        private static Browser ListFiltered(string login, string from, string to)
        {
            // Every login here uses admin as the password.
            Browser browser = new Browser().LogIn(login, "admin").Get("LTRList.aspx");
            // buttonApply is posted as a field, and a 302 is expected. The list is then fetched
            // again, so the filter must outlast the redirect.
            browser.PostBack("LTRList.aspx", new Dictionary<string, string> { { "tbFrom", from }, { "tbTo", to }, { "buttonApply", "x" } });
            Assert.Equal(302, (int)browser.Response.StatusCode);
            return browser.Get("LTRList.aspx");
        }

        [Fact]
        public void ListShowsExecutedDrawsNewestFirstWithTheirCounts()
        {
            string login;
            int manager = Person("LtrManager", out login);
            string other;
            int drawn = Person(null, out other);
            int older = Draw("2031-02-03 08:00", manager, manager);
            int newer = Draw("2031-02-03 09:15", manager, manager);
            int planned = Draw("2031-02-03 10:00", manager, manager, false);
            // The newer draw gets two results, Vysledek 2 and 0, which the list is expected to
            // show as 1/2. The older draw gets none.
            Result(newer, drawn, 2);
            Result(newer, manager, 0);

            Browser browser = ListFiltered(login, "2031/02/03", "2031/02/03");

            Assert.Equal(200, (int)browser.Response.StatusCode);
            // Newest first means the link of the 09:15 draw comes before that of the 08:00 draw.
            Assert.True(browser.Html.IndexOf("DrawId=" + newer + "\"") < browser.Html.IndexOf("DrawId=" + older + "\""));
            Assert.DoesNotContain("DrawId=" + planned + "\"", browser.Html);
            Assert.Contains(">2031/02/03 09:15</a>", browser.Html);
            Assert.Contains(">1/2</a>", browser.Html);
            // A manager is offered the edit link.
            Assert.Contains("Edit lottery draw", browser.Html);
        }

        [Fact]
        public void DateFilterKeepsWholeDaysBetweenTheBounds()
        {
            string login;
            int manager = Person("LtrManager", out login);
            // The draws sit at or within a minute of both bounds: 23:59 the day before, 00:00 on
            // the first day, 23:30 on the last day and midnight after it. Only the middle two must
            // be listed.
            int before = Draw("2032-05-04 23:59", manager, manager);
            int first = Draw("2032-05-05 00:00", manager, manager);
            int last = Draw("2032-05-10 23:30", manager, manager);
            int after = Draw("2032-05-11 00:00", manager, manager);

            Browser browser = ListFiltered(login, "2032/05/05", "2032/05/10");

            Assert.Contains("DrawId=" + first + "\"", browser.Html);
            Assert.Contains("DrawId=" + last + "\"", browser.Html);
            Assert.DoesNotContain("DrawId=" + before + "\"", browser.Html);
            Assert.DoesNotContain("DrawId=" + after + "\"", browser.Html);
            // The applied bound is written back into the filter field after the redirect.
            Assert.Contains("value=\"2032/05/05\"", browser.Html);
        }

        [Fact]
        public void ExecutorSeesAndOpensOnlyOwnDraws()
        {
            string login, otherLogin;
            int executor = Person("LtrVykonavatel", out login);
            int other = Person("LtrVykonavatel", out otherLogin);
            // operator and manager differ: the executor is the draw's manager
            int own = Draw("2033-07-01 10:00", executor, other);
            // The foreign draw has the executor only as operator, which is not enough to list it.
            int foreign = Draw("2033-07-01 11:00", other, executor);

            Browser browser = ListFiltered(login, "2033/07/01", "2033/07/01");

            Assert.Contains("DrawId=" + own + "\"", browser.Html);
            Assert.DoesNotContain("DrawId=" + foreign + "\"", browser.Html);
            // Opening a foreign draw by URL redirects to /Default.aspx, and so does its result
            // page.
            browser.Get("LTREditDraw.aspx?DrawId=" + foreign);
            Assert.Equal("/Default.aspx", browser.Location);
            browser.Get("LTREditDrawResult.aspx?DrawId=" + foreign + "&PersonId=" + other);
            Assert.Equal("/Default.aspx", browser.Location);
        }

        [Fact]
        public void DrawShowsItsPeopleAndASavedResult()
        {
            string login, drawnLogin;
            int operatorId = Person("LtrOperator", out login);
            int drawn = Person(null, out drawnLogin);
            // The operator is both the manager and the operator of this draw.
            int draw = Draw("2034-01-15 13:45", operatorId, operatorId);
            Result(draw, drawn, 0);

            Browser browser = new Browser().LogIn(login, "admin").Get("LTREditDraw.aspx?DrawId=" + draw);
            Assert.Contains("Lottery draw: 2034/01/15 13:45", browser.Html);
            string link = "LTREditDrawResult.aspx?DrawId=" + draw + "&amp;PersonId=" + drawn;
            // The person link's query string is HTML-encoded with &amp;, and its text is Test
            // followed by the login.
            Assert.Contains(link + "\">Test " + drawnLogin + "</a>", browser.Html);
            // A stored Vysledek of 0 is shown as Unknown.
            Assert.Contains("<h6>Unknown</h6>", browser.Html);

            string url = "LTREditDrawResult.aspx?DrawId=" + draw + "&PersonId=" + drawn;
            // The note holds angle brackets so that their encoding on display can be checked.
            browser.Get(url).PostBack(url, new Dictionary<string, string> { { "ddlResult", "1" }, { "tbNote", "checked <ok>" } }, "saveButton");
            Assert.Equal("/LTREditDraw.aspx?DrawId=" + draw, browser.Location);

            browser.Get("LTREditDraw.aspx?DrawId=" + draw);
            Assert.Contains("<h6>Negative</h6>", browser.Html);
            Assert.Contains("<h6>checked &lt;ok&gt;</h6>", browser.Html);
            // operatorId is at once the signed-in user and the draw's manager and operator, so
            // this check does not tell which of them the page stores.
            Assert.Equal(operatorId, Convert.ToInt32(Browser.Sql("select ID_Operator from LtrVysledky where ID_LtrLosovani = @p0", draw)));
        }
    }
}
