/*
 * Opens Info.aspx without signing in. It checks the rendered message and the way the page handles
 * its return address.
 */
using Xunit;

namespace APSWeb.Tests
{
    public class InfoTests
    {
        [Fact]
        public void ShowsTitleAndTextAndReturnsToALocalPage()
        {
            Browser browser = new Browser().Get("Info.aspx?Timeout=7&TargetUrl=Login.aspx&Title=Saved&Text=All+done&Type=Information");

            Assert.Equal(200, (int)browser.Response.StatusCode);
            Assert.Contains("<h4>Saved</h4>", browser.Html);
            Assert.Contains("<h6>All done</h6>", browser.Html);
            // Timeout is given in seconds and written into the script in milliseconds: 7 becomes
            // 7000.
            Assert.Contains("window.location.href=\"Login.aspx\"; }, 7000)", browser.Html);
        }

        [Fact]
        public void RefusesANonLocalTargetUrl()
        {
            // A target starting with // points to another host. The page then answers with a
            // redirect to /Default.aspx instead of rendering.
            Browser browser = new Browser().Get("Info.aspx?Timeout=1&TargetUrl=//example.org/&Title=T&Text=X&Type=Information");

            Assert.Equal(302, (int)browser.Response.StatusCode);
            Assert.Equal("/Default.aspx", browser.Location);
        }
    }
}
