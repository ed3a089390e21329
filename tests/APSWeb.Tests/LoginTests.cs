/*
 * Signs in and out through Login.aspx and checks status codes, redirects and the SignedIn state of
 * the Browser.
 */
using Xunit;

namespace APSWeb.Tests
{
    public class LoginTests
    {
        [Fact]
        public void AdministratorLogsInAndOut()
        {
            Browser browser = new Browser().LogIn("admin", "admin");

            Assert.Equal(302, (int)browser.Response.StatusCode);
            Assert.Equal("/Default.aspx", browser.Location);
            Assert.True(browser.SignedIn);

            browser.Get("Logout.aspx");
            Assert.False(browser.SignedIn);
            browser.Get("Default.aspx");
            // Only the start of the redirect is compared, so anything after the path is left
            // unchecked.
            Assert.StartsWith("/Login.aspx", browser.Location);
        }

        [Fact]
        public void WrongPasswordShowsTheErrorText()
        {
            Browser browser = new Browser().LogIn("admin", "wrong");

            Assert.Equal(200, (int)browser.Response.StatusCode);
            Assert.Contains("Invalid login name or password", browser.Html);
            Assert.False(browser.SignedIn);
        }

        [Fact]
        public void BlockedLoginIsRefused()
        {
            // A fresh login built from a GUID keeps repeated runs from reusing the same person.
            string login = "blocked" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
            Browser.Sql("update Osoby set Priznaky = 2 where IDOsoba = @p0", TestPerson.Create(login));

            // The login is sent in upper case and must be refused with the same text a wrong
            // password gets.
            Browser browser = new Browser().LogIn(login.ToUpper(), "admin");

            Assert.Contains("Invalid login name or password", browser.Html);
            Assert.False(browser.SignedIn);
        }
    }
}
