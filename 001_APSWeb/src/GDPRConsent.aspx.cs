/*
 * Records consent to personal-data processing for the person named by a UserGuid request
 * parameter, then shows a thank-you or a failure message. Page_Load checks the database version,
 * loads translated strings and renders the headings before it looks up the GUID. Only a positive
 * person id leads to loading the person, saving consent and greeting them by name. A missing,
 * unparsable or unknown GUID shows the failure text instead.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using APS.Translation.Core;
using Foundation;
using APS400nAdministrator.Database;
using APS400nAdministrator.Core;

namespace APSWeb
{
    public partial class GDPRConsent : Page
    {
        StringsContainer container = new StringsContainer("APSWebPanel", "GDPR", Cfg.DefaultLanguage, Cfg.APSConnectionString);
        StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Cfg.DefaultLanguage, Cfg.APSConnectionString);

        string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        string rsAppTitle = "APS Web Panel";
        string rsGDPRHeader = "GDPR consent";
        /// <summary>
        /// {0} receives the person's display text from IDPerson.ToString.
        /// </summary>
        string rsInfoSuccess = "<br/>Dear Mr./Mrs. {0},<br/><br/>Thank you for expressing your consent to personal data processing for access control system purposes.<br/><br/>You can close the window now.";
        string rsInfoFailure = "We are sorry, requested address does not seem to be valid.<br/><br/>Contact your access control system supplier please.";

        protected void Page_Load(object sender, EventArgs e)
        {
            bool dbVersionSufficient = false;

            try
            {
                // Only the database version is checked here; this page makes no login or
                // server-online check.
                dbVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message,
                    Info.InfoTypes.Error);
                return;
            }

            try
            {
                container.Load();
                generalContainer.Load();

                rsAppTitle = generalContainer.GetValue("AppTitle");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsGDPRHeader = container.GetValue("GDPRHeader");
                rsInfoSuccess = container.GetValue("InfoSuccess");
                rsInfoFailure = container.GetValue("InfoFailure");
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message,
                    Info.InfoTypes.Error);
                return;
            }

            if (!dbVersionSufficient)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, 84),
                    Info.InfoTypes.LowDBVersion);
            }

            this.HeadContent.Text = CommonResources.GetHeadContent(rsAppTitle);

            MainHeading.Text = CommonResources.GetHeading(rsAppTitle, 4, true);
            GDPRHeading.Text = CommonResources.GetHeading(rsGDPRHeader, 5, true);

            bool successful = true;

            IDPerson person = null;

            Guid userGuid = Guid.Empty;
            // A value that fails to parse leaves userGuid at Guid.Empty, which is handled the same
            // as a missing parameter.
            if (Request.Params["UserGuid"] != null)
            {
                Guid.TryParse(Request.Params["UserGuid"], out userGuid);
            }
            int idPerson = 0;

            if (userGuid != Guid.Empty)
            {
                IDDatabase database = new IDDatabase(Cfg.APSConnectionString, false);
                database.Open();
                // A result of 0 or less means no match; a positive id loads the person for the
                // greeting and then stores the consent.
                idPerson = database.LoadIDPersonByGuid(userGuid);
                if (idPerson > 0)
                {
                    person = database.GetIDPerson(idPerson, false, false, false);
                    database.SaveGDPRConsent(idPerson);
                }
                else
                    successful = false;
            }
            else
                successful = false;

            if (successful)
            {
                // successful stays true only on the branch that assigned person, so the greeting
                // always follows a successful lookup.
                this.ltMessage.Text = string.Format(rsInfoSuccess, person.ToString());
            }
            else
            {
                this.ltMessage.Text = rsInfoFailure;
            }
        }
    }
}
