/*
 * Runs the log-in form. Page_Load checks the database version, loads the translated labels, fills
 * the controls and wires the button. loginBtn_Click looks for a person row matching the name and
 * password, hashing the password first when DatabaseCfg.PasswordHashed is set. On a match it hands
 * the login name to forms authentication.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;
using System.Data.SqlClient;
using Foundation;

namespace APSWeb
    {
    public partial class Login : System.Web.UI.Page
        {
        APS.Translation.Core.StringsContainer container = new APS.Translation.Core.StringsContainer("APSWebPanel", "Login1", Foundation.Cfg.DefaultLanguage, Cfg.APSConnectionString);
        APS.Translation.Core.StringsContainer generalContainer = new APS.Translation.Core.StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Cfg.APSConnectionString);

        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        private string rsAppTitle = "APS Web Panel";
        private string rsLoginHeader = "Log in";
        private string rsLoginName = "Login name";
        private string rsLoginNameHelp = "enter login name";
        private string rsPassword = "Password";
        private string rsPasswordHelp = "enter password";
        private string rsLoginButton = "Log in";
        private string rsErrorMessage = "Invalid login name or password";

        /// <summary>
        /// The version check runs before the strings load; if the check throws, the page redirects
        /// with the exception message.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
            {
            bool minDBVersion = false;
            try
                {
                minDBVersion = DatabaseCfg.GetLltResult().DBVersionSufficient;
                }
            catch (Exception ex)
                {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
                }

            try
                {
                container.Load();
                generalContainer.Load();

                rsAppTitle = generalContainer.GetValue("AppTitle");

                // specificke
                rsLoginHeader = container.GetValue("LoginHeader");
                rsLoginName = container.GetValue("LoginName");
                rsLoginNameHelp = container.GetValue("LoginNameHelp");
                rsPassword = container.GetValue("Password");
                rsPasswordHelp = container.GetValue("PasswordHelp");
                rsLoginButton = container.GetValue("LoginButton");
                rsErrorMessage = container.GetValue("ErrorMessage");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                }
            catch (Exception ex)
                {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
                }

            if (minDBVersion == false)
                {
                // 84 is formatted into the placeholder, and Info.Redirect ends the response, so
                // the form is not built.
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);
                }

            HeadContent.Text = CommonResources.GetHeadContent(rsAppTitle);
            MainHeading.Text = CommonResources.GetHeading(rsAppTitle, 4, true);
            LoginHeading.Text = CommonResources.GetHeading(rsLoginHeader, 5, true);

            ltLoginName.Text = CommonResources.GetLeftHeading(rsLoginName);
            tbLoginName.Attributes.Add("placeholder", rsLoginNameHelp);
            ltPassword.Text = CommonResources.GetLeftHeading(rsPassword);
            tbPassword.Attributes.Add("placeholder", rsPasswordHelp);
            tbPassword.TextMode = TextBoxMode.Password;
            loginBtn.Text = rsLoginButton;
            // The handler is attached on every request, so it is present on the postback when the
            // button is clicked.
            loginBtn.Click += new EventHandler(loginBtn_Click);
            }

        protected void loginBtn_Click(Object sender, EventArgs e)
            {
            string pwd = tbPassword.Text;

            // SHA1 yields 20 bytes, which Base64 turns into 28 characters ending in one '='; the
            // stored LoginHeslo must be in the same form.
            if (DatabaseCfg.PasswordHashed)
                {
                pwd = Convert.ToBase64String((new SHA1CryptoServiceProvider()).ComputeHash(System.Text.Encoding.UTF8.GetBytes(pwd))); // heslo 
                }

            SqlConnection conn = new SqlConnection(Cfg.APSConnectionString);
            SqlCommand cmd = conn.CreateCommand();
            // A row matches only if both low flag bits are clear; the name and password are passed
            // as parameters.
            cmd.CommandText = @"select IDOsoba from [Osoby] where LoginJmeno = @LoginJmeno and LoginHeslo = @LoginHeslo and (Priznaky & 0x01) = 0x00 and (Priznaky & 0x02) = 0x00";
            cmd.Parameters.AddWithValue("@LoginJmeno", tbLoginName.Text);
            cmd.Parameters.AddWithValue("@LoginHeslo", pwd);

            object result;
            // The finally closes the connection; exceptions from Open or ExecuteScalar are not
            // caught here.
            try
                {
                conn.Open();
                result = cmd.ExecuteScalar();
                }
            finally
                {
                conn.Close();
                }

            // result is an int only when a row was found; no row gives null and a null IDOsoba
            // gives DBNull, and both show the error text.
            if (result is int)
                {
                // The false argument makes the authentication cookie non-persistent; the user is
                // then sent to the requested page or the configured default page.
                System.Web.Security.FormsAuthentication.RedirectFromLoginPage(tbLoginName.Text, false);
                }
            else
                {
                loginFailed.CssClass = "error";
                loginFailed.Text = rsErrorMessage;
                }
            }
        }
    }
