/*
 * Signs in people made by TestPerson, opens Functions.aspx and clicks a function link by its
 * visible text. It then checks the redirect to the message page and the row each click queues.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace APSWeb.Tests
{
    public class FunctionsTests
    {
        /// <summary>Clicks the link button with the given text on Functions.aspx.</summary>
        private static Browser Click(Browser browser, string text)
        {
            // The link is found by its text, and the control id is captured from its HTML-encoded
            // __doPostBack call. With no match the group is empty, and an empty target is posted.
            string target = Regex.Match(browser.Html, "__doPostBack\\(&#39;(\\w+)&#39;,&#39;&#39;\\)\">" + Regex.Escape(text) + "</a>").Groups[1].Value;
            // No other form fields are sent, so only the event target chooses the action.
            return browser.PostBack("Functions.aspx", new Dictionary<string, string>(), target);
        }

        [Fact]
        public void RunsAnAssignedFunctionThroughTheQueue()
        {
            string login = TestPerson.UniqueName("fn");
            int id = TestPerson.Create(login);
            // The two numbers given with the function are the ones expected back in HW_RidiciModul
            // and KodFunkce of the queue row.
            TestPerson.AssignFunction(id, login + " gate", 3, 17);

            Browser browser = Click(new Browser().LogIn(login, TestPerson.Password).Get("Functions.aspx"), login + " gate");

            Assert.Contains("Text=Function \"" + login + " gate\" was activated.&Type=Information", browser.Location);
            Assert.Equal(1, System.Convert.ToInt32(Browser.Sql("select count(*) from UzivatelskeFunkceFronta where ID_Osoba = @p0 and HW_RidiciModul = 3 and KodFunkce = 17", id)));
        }

        [Fact]
        public void StartsADataUploadOnlyForAPersonWhoMay()
        {
            string login = TestPerson.UniqueName("fn");
            int id = TestPerson.Create(login, dataUpload: true);
            string other = TestPerson.UniqueName("fn");
            TestPerson.Create(other);

            Browser browser = Click(new Browser().LogIn(login, TestPerson.Password).Get("Functions.aspx"), "Data upload");

            Assert.Contains("Text=Data upload process started.", browser.Location);
            Assert.Equal(1, System.Convert.ToInt32(Browser.Sql("select count(*) from DatabaseControlCommands where ID_User = @p0 and CommandID = 2", id)));
            // A person created without functions and without dataUpload gets the empty-list text
            // instead of links.
            Assert.Contains("No user functions defined for current user.", new Browser().LogIn(other, TestPerson.Password).Get("Functions.aspx").Html);
        }
    }
}
