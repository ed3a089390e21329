/*
 * Serves the user setting page, where a signed-in person confirms the current password and may
 * then change login name, password and PIN. Page_Load loads localized strings from two string
 * containers over the English defaults held in fields, checks the server state and versions,
 * resolves the logged-in person, and fills headings, tooltip labels and placeholders, wiring
 * submitBtn_Click only when a person is found. submitBtn_Click opens the database and resolves the
 * person again, then verifies the current password and stops if that fails. Otherwise it handles
 * each section that has input on its own, reporting the outcome through that section's label with
 * the CSS class hide, error or confirmation.
 */
using Foundation;
using APS.Translation.Core;
using System;

namespace APSWeb
{
    public partial class UserSetting : System.Web.UI.Page
    {
        /// <summary>
        /// Page-specific strings from section "UserSetting1"; a new container is built for each
        /// page instance, and Load must run in Page_Load before any GetValue.
        /// </summary>
        StringsContainer container = new StringsContainer("APSWebPanel", "UserSetting1", Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        /// <summary>
        /// Shared "General" strings: sign-out text, application title and server status messages.
        /// </summary>
        StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        /// <summary>
        /// Every rs field starts with English text and is overwritten in Page_Load from a
        /// container. rsMinAPSServerVersionFailed is the only one not reassigned there, so it
        /// always shows its default.
        /// </summary>
        string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";

        /// <summary>
        /// The {0} is filled by string.Format in Page_Load.
        /// </summary>
        string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";

        /// <summary>
        /// Has no placeholder, so the format argument passed with it in Page_Load has no effect on
        /// the text.
        /// </summary>
        string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";

        string rsSignOut = "sign out";

        string rsAppTitle = "APS Web Panel";

        string rsGeneralError = "General error"; // Obecná chyba

        string rsUserSetting = "User setting"; // Nastavení uživatele

        string rsUserSettingUser = "User setting of user"; // Nastavení uživatele

        string rsCurrentPasswordHeader = "Identity verification"; // Ověření současného hesla

        string rsCurrentPassword = "Current password"; // Současné heslo

        string rsCurrentPasswordTextBoxTooltip = "enter current password"; // zadejte současné heslo

        string rsCurrentPasswordTooltip = "Enter current password"; // Zadejte současné heslo

        string rsCurrentPasswordErrorMismatch = "Entered password is not valid"; // Zadané heslo není platné


        string rsLoginNameHeader = "Change login name"; // Změna přihlašovacího jména

        string rsNewLoginName = "New login name"; // Nové přihlašovací jméno

        string rsRetypeLoginName = "Retype login name"; // Zopakovat přihlašovací jméno

        /// <summary>
        /// Holds a &lt;br/&gt; tag and is used only as the label tooltip; the plain lowercase
        /// ...TextBoxTooltip text goes into the placeholder attribute. The page itself does no
        /// length check: App.SaveNewLoginName reports TooShort.
        /// </summary>
        string rsNewLoginNameTooltip = "Enter new login name<br/>Format: min. 5 characters";
        // Zadejte nové přihlašovací jméno<br/>formát: min. 5 znaků

        string rsRetypeLoginNameTooltip = "Retype new login name"; // Zopakovat přihlašovací jméno

        string rsLoginNameTextBoxTooltip = "enter new login name"; // zadejte nové přihlašovací jméno

        string rsRetypeLoginNameTextBoxTooltip = "retype new login name"; // zopakovat přihlašovací jméno

        string rsLoginNameSaved = "New login name saved"; // Nové přihlašovací jméno uloženo

        string rsLoginNameErrorMismatch = "Entered login names mismatch"; // Zadaná přihlašovací jména se neshodují

        string rsLoginNameErrorTooShort = "Entered login name is too short"; // Zadané přihlašovací jméno je příliš krátké

        string rsLoginNameErrorAlreadyUsed = "Entered login name is already used"; // Zadané přihlašovací jméno je již použito


        string rsPasswordHeader = "Change password"; // Změna hesla

        string rsNewPassword = "New password"; // Nové heslo

        string rsRetypePassword = "Retype password"; // Zopakovat heslo

        /// <summary>
        /// As with the login name, the length rule is not checked on this page; App.SaveNewPassword
        /// reports TooShort.
        /// </summary>
        string rsNewPasswordTooltip = "Enter new password<br/>Format: min. 5 characters";
        // Zadejte nové heslo<br/>formát: min. 5 znaků

        string rsRetypePasswordTooltip = "Retype new password"; // Zopakovat heslo

        string rsPasswordTextBoxTooltip = "enter new password"; // zadejte nové heslo

        string rsRetypePasswordTextBoxTooltip = "retype new password"; // zopakovat heslo

        string rsPasswordSaved = "New password saved"; // Nové heslo uloženo

        string rsPasswordErrorMismatch = "Entered passwords mismatch"; // Zadané hesla se neshodují

        string rsPasswordErrorTooShort = "Entered password is too short"; // Zadané heslo je příliš krátké


        string rsPINHeader = "Change PIN"; // Změna PIN

        string rsNewPIN = "New PIN"; // Nové PIN

        string rsRetypePIN = "Retype PIN"; // Zopakovat PIN

        /// <summary>
        /// Describes the expected form only; App.SaveNewPIN decides validity and reports Invalid.
        /// </summary>
        string rsNewPINTooltip = "Enter new PIN<br/>Format: 0000-9999"; // Zadejte nové PIN<br/>formát: 0000-9999

        string rsRetypePINTooltip = "Retype new PIN"; // Zopakovat PIN

        string rsPINTextBoxTooltip = "enter new PIN"; // zadejte nové PIN

        string rsRetypePINTextBoxTooltip = "retype new PIN"; // zopakovat PIN

        string rsPINSaved = "New PIN saved"; // Nové PIN uloženo

        string rsPINErrorMismatch = "Entered PINs mismatch"; // Zadané PIN se neshodují

        string rsPINErrorInvalid = "Entered PIN is invalid"; // Zadané PIN je neplatné


        string rsSave = "Save"; // Uložit

        /// <summary>
        /// Runs on every request, postbacks included, so the dynamic tooltip labels and the Click
        /// handler are set up again each time.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            bool APSServerOnline = false;
            bool DBVersionSufficient = false;
            bool APSServerVersionSufficient = false;
            APS400nAdministrator.Database.IDDatabase DB;
            APS400nAdministrator.Core.IDPerson Person;

            try
            {
                // Both containers must load before any GetValue. If anything in this block throws,
                // the user is sent to Default.aspx with the exception message, and the return
                // keeps the rest of the page from being built.
                container.Load();
                generalContainer.Load();

                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline"); // Aplikace nemůže pracovat, server je offline.
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed"); // Současná verze databáze je nižší než požadovaná ({0}). Kontaktujte prosím svého správce systému.
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");
                rsGeneralError = container.GetValue("GeneralError"); // Obecná chyba

                rsUserSetting = container.GetValue("UserSetting"); // Nastavení uživatele
                rsUserSettingUser = container.GetValue("UserSettingUser"); // Nastavení uživatele

                rsCurrentPasswordHeader = container.GetValue("CurrentPasswordHeader"); // Ověření současného hesla
                rsCurrentPassword = container.GetValue("CurrentPassword"); // Současné heslo
                rsCurrentPasswordTextBoxTooltip = container.GetValue("CurrentPasswordTextBoxTooltip"); // zadejte současné heslo
                rsCurrentPasswordTooltip = container.GetValue("CurrentPasswordTooltip"); // Zadejte současné heslo
                rsCurrentPasswordErrorMismatch = container.GetValue("CurrentPasswordErrorMismatch"); // Zadané heslo není platné

                rsLoginNameHeader = container.GetValue("LoginNameHeader"); // Změna přihlašovacího jména
                rsNewLoginName = container.GetValue("NewLoginName"); // Nové přihlašovací jméno
                rsRetypeLoginName = container.GetValue("RetypeLoginName"); // Zopakovat přihlašovací jméno
                rsNewLoginNameTooltip = container.GetValue("NewLoginNameTooltip"); //Zadejte nové přihlašovací jméno<br/>formát: min. 5 znaků
                rsRetypeLoginNameTooltip = container.GetValue("RetypeLoginNameTooltip"); // Zopakovat přihlašovací jméno
                rsLoginNameTextBoxTooltip = container.GetValue("LoginNameTextBoxTooltip"); // Zadejte nové přihlašovací jméno
                rsRetypeLoginNameTextBoxTooltip = container.GetValue("RetypeLoginNameTextBoxTooltip"); // zopakovat přihlašovací jméno
                rsLoginNameSaved = container.GetValue("LoginNameSaved"); // Nové přihlašovací jméno uloženo
                rsLoginNameErrorMismatch = container.GetValue("LoginNameErrorMismatch"); // Zadaná přihlašovací jména se neshodují
                rsLoginNameErrorTooShort = container.GetValue("LoginNameErrorTooShort"); // Zadané přihlašovací jméno je příliš krátké
                rsLoginNameErrorAlreadyUsed = container.GetValue("LoginNameErrorAlreadyUsed"); // Zadané přihlašovací jméno je již použito

                rsPasswordHeader = container.GetValue("PasswordHeader"); // Změna hesla
                rsNewPassword = container.GetValue("NewPassword"); // Nové heslo
                rsRetypePassword = container.GetValue("RetypePassword"); // Zopakovat heslo
                rsNewPasswordTooltip = container.GetValue("NewPasswordTooltip"); //Zadejte nové heslo<br/>formát: min. 5 znaků
                rsRetypePasswordTooltip = container.GetValue("RetypePasswordTooltip"); // Zopakovat heslo
                rsPasswordTextBoxTooltip = container.GetValue("PasswordTextBoxTooltip"); // zadejte nové heslo
                rsRetypePasswordTextBoxTooltip = container.GetValue("RetypePasswordTextBoxTooltip"); // zopakovat heslo
                rsPasswordSaved = container.GetValue("PasswordSaved"); // Nové heslo uloženo
                rsPasswordErrorMismatch = container.GetValue("PasswordErrorMismatch"); // Zadané hesla se neshodují
                rsPasswordErrorTooShort = container.GetValue("PasswordErrorTooShort"); // Zadané heslo je příliš krátké

                rsPINHeader = container.GetValue("PINHeader"); // Změna PIN
                rsNewPIN = container.GetValue("NewPIN"); // Nové PIN
                rsRetypePIN = container.GetValue("RetypePIN"); // Zopakovat PIN
                rsNewPINTooltip = container.GetValue("NewPINTooltip"); //Zadejte nové PIN<br/>formát: 0000-9999
                rsRetypePINTooltip = container.GetValue("RetypePINTooltip"); // Zopakovat PIN
                rsPINTextBoxTooltip = container.GetValue("PINTextBoxTooltip"); // zadejte nové PIN
                rsRetypePINTextBoxTooltip = container.GetValue("RetypePINTextBoxTooltip"); // zopakovat PIN
                rsPINSaved = container.GetValue("PINSaved"); // Nové PIN uloženo
                rsPINErrorMismatch = container.GetValue("PINErrorMismatch"); // Zadané PIN se neshodují
                rsPINErrorInvalid = container.GetValue("PINErrorInvalid"); // Zadané PIN je neplatné

                rsSave = container.GetValue("Save"); // Uložit
            }
            catch (Exception ex)
            {
                // The return matters: without it, Page_Load would go on to the database steps
                // after a failed string load.
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            try
            {
                APSServerOnline = DatabaseCfg.APSServerOnline;
                // The two version flags are read from two separate GetLltResult calls.
                DBVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                APSServerVersionSufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }


            // Both version failures use InfoTypes.LowDBVersion, while the offline case uses
            // Warning.
            if (DBVersionSufficient == false)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            if (APSServerVersionSufficient == false)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            if (APSServerOnline == false)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);
            }

            // The connection must be open before GetLoggedInUserData, which reads the person
            // through it.
            DB = new APS400nAdministrator.Database.IDDatabase(Cfg.APSConnectionString, false);
            DB.Open();
            Person = null;

            try
            {
                // Resolves the person for this request from the page and the open database; an
                // exception sends the user to Default.aspx.
                Person = App.GetLoggedInUserData(this, DB);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // A null person sends the user to Logout.aspx, and submitBtn_Click is never attached,
            // so a request without user data cannot reach the save logic.
            if (Person != null)
            {
                // Person.ToString() is the display name here and again in the small-screen heading
                // below.
                TopNavBar.Text = CommonResources.GetTopNavBar(Person.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                HeadContent.Text = CommonResources.GetHeadContent(rsAppTitle);
                // The menu list is built once and shared by the mobile and side navigation bars.
                System.Collections.Generic.List<MenuItem> menuItems = CommonResources.GetMenuItems();
                MobileNavbar.Text = CommonResources.GetMobileNavBar(menuItems, CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = CommonResources.GetSideNavBar(menuItems);

                // Builds two rows: the hide-for-small row shows only rsUserSetting, and the
                // hide-for-medium-up row shows rsUserSettingUser followed by the person's name.
                // Which row shows depends on those CSS classes and the screen width.
                MainHeading.Text = string.Format(@"
            <div class=""row hide-for-small"">
                <div class=""large-12 medium-12 small-12 columns"">
                    <h4>{0}</h4>
                </div>
            </div>
            <div class=""row hide-for-medium-up"">
                <div class=""large-12 medium-12 small-12 columns"">
                    <h4>{1} {2}</h4>
                </div>
            </div>
                                    ", rsUserSetting, rsUserSettingUser, Person.ToString());
                SubHeadCurrentPassword.Text = CommonResources.GetHeading(rsCurrentPasswordHeader, headingLevel: 5);
                // The tooltip label is added to the placeholder at run time, not declared in
                // markup, so it has to be added again on every request, postbacks included.
                System.Web.UI.WebControls.Label lbCV = CommonResources.GetLabelWithTooltip(rsCurrentPassword, rsCurrentPasswordTooltip);
                phCurrentPasswordWithToolTip.Controls.Add(lbCV);
                // The placeholder attribute shows the hint text inside the empty text box.
                tbCurrentPassword.Attributes.Add("placeholder", rsCurrentPasswordTextBoxTooltip);

                SubHeadLoginName.Text = CommonResources.GetHeading(rsLoginNameHeader, headingLevel: 5);
                System.Web.UI.WebControls.Label lbLN = CommonResources.GetLabelWithTooltip(rsNewLoginName, rsNewLoginNameTooltip);
                phUserNameWithToolTip.Controls.Add(lbLN);
                // The literal gets the same text as the tooltip label added just above.
                ltUserName.Text = rsNewLoginName;
                tbLoginName.Attributes.Add("placeholder", rsLoginNameTextBoxTooltip);
                System.Web.UI.WebControls.Label lbLNRetype = CommonResources.GetLabelWithTooltip(rsRetypeLoginName, rsRetypeLoginNameTooltip);
                phRepeatUserNameWithToolTip.Controls.Add(lbLNRetype);
                ltRepeatUserName.Text = rsRetypeLoginName;
                tbRetypeLoginName.Attributes.Add("placeholder", rsRetypeLoginNameTextBoxTooltip);

                SubHeadPassword.Text = CommonResources.GetHeading(rsPasswordHeader, headingLevel: 5);
                System.Web.UI.WebControls.Label lbP = CommonResources.GetLabelWithTooltip(rsNewPassword, rsNewPasswordTooltip);
                phPasswordWithToolTip.Controls.Add(lbP);
                ltPassword.Text = rsNewPassword;
                tbPassword.Attributes.Add("placeholder", rsPasswordTextBoxTooltip);
                System.Web.UI.WebControls.Label lbPRetype = CommonResources.GetLabelWithTooltip(rsRetypePassword, rsRetypePasswordTooltip);
                phRetypePasswordWithToolTip.Controls.Add(lbPRetype);
                ltRetypePassword.Text = rsRetypePassword;
                tbRetypePassword.Attributes.Add("placeholder", rsRetypePasswordTextBoxTooltip);

                SubHeadPIN.Text = CommonResources.GetHeading(rsPINHeader, headingLevel: 5);
                System.Web.UI.WebControls.Label lbPIN = CommonResources.GetLabelWithTooltip(rsNewPIN, rsNewPINTooltip);
                phPINWithToolTip.Controls.Add(lbPIN);
                ltPIN.Text = rsNewPIN;
                tbPIN.Attributes.Add("placeholder", rsPINTextBoxTooltip);
                System.Web.UI.WebControls.Label lbPINRetype = CommonResources.GetLabelWithTooltip(rsRetypePIN, rsRetypePINTooltip);
                phRetypePINWithToolTip.Controls.Add(lbPINRetype);
                ltRetypePIN.Text = rsRetypePIN;
                tbRetypePIN.Attributes.Add("placeholder", rsRetypePINTextBoxTooltip);

                submitBtn.Text = rsSave;
                // ASP.NET raises postback events after Load, so attaching the handler here still
                // lets the click run on the same postback.
                submitBtn.Click += submitBtn_Click;
            }
            else
            {
                Response.Redirect("Logout.aspx");
            }
        }

        /// <summary>
        /// Page_Load's database and person are locals, so the handler opens its own connection and
        /// resolves the person again.
        /// </summary>
        private void submitBtn_Click(object sender, EventArgs e)
        {
            APS400nAdministrator.Database.IDDatabase DB;
            APS400nAdministrator.Core.IDPerson Person;
            string errorMessage;
            int saveResult;

            DB = new APS400nAdministrator.Database.IDDatabase(Cfg.APSConnectionString, false);
            DB.Open();
            Person = null;

            try
            {
                Person = App.GetLoggedInUserData(this, DB);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // errorMessage is reused across the four App calls and reset before each one, so an
            // Error message always comes from the call just made.
            errorMessage = string.Empty;
            // The App methods return an int, which is compared with their result enums cast to
            // int.
            saveResult = App.VerifyCurrentPassword(tbCurrentPassword.Text, Person, ref errorMessage);

            // OK hides the label and goes on to the sections. Mismatch and Error show a message
            // and return before any change is attempted. A value matching none of the cases leaves
            // the label as it was, and the sections still run.
            switch (saveResult)
            {
                case (int)App.VerifyCurrentPasswordResult.OK:
                    lblCurrentPasswordError.CssClass = "hide";
                    break;
                case (int)App.VerifyCurrentPasswordResult.Mismatch:
                    lblCurrentPasswordError.Text = rsCurrentPasswordErrorMismatch;
                    lblCurrentPasswordError.CssClass = "error";

                    // Hides the three section labels, so a message from an earlier submit does not
                    // stay next to the verification error.
                    lblRetypePasswordError.CssClass = "hide";
                    lblRetypeLoginNameError.CssClass = "hide";
                    lblRetypePINError.CssClass = "hide";

                    return;
                case (int)App.VerifyCurrentPasswordResult.Error:
                    // For example, rsGeneralError "General error" with errorMessage "timeout"
                    // shows "General error: timeout.".
                    lblCurrentPasswordError.Text = string.Format("{0}: {1}.", rsGeneralError, errorMessage);
                    lblCurrentPasswordError.CssClass = "error";

                    lblRetypePasswordError.CssClass = "hide";
                    lblRetypeLoginNameError.CssClass = "hide";
                    lblRetypePINError.CssClass = "hide";

                    return;
            }

            #region Změna jména
            // The section runs if either box has text, so filling only one box still reaches
            // SaveNewLoginName, which can report Mismatch. If both are empty, the label is hidden.
            // The three sections are independent: a failure here does not stop the password or PIN
            // sections.
            if (tbLoginName.Text.Length > 0 || tbRetypeLoginName.Text.Length > 0)
            {
                errorMessage = string.Empty;
                // Unlike the password and PIN saves, this call also receives the page.
                saveResult = App.SaveNewLoginName(tbLoginName.Text, tbRetypeLoginName.Text, Person, Page, ref errorMessage);

                switch (saveResult)
                {
                    case (int)App.SaveLoginNameResult.OK:
                        lblRetypeLoginNameError.Text = rsLoginNameSaved;
                        lblRetypeLoginNameError.CssClass = "confirmation";
                        // Reissues the non-persistent forms authentication cookie under the new
                        // login name. It must run before the box is cleared on the next line,
                        // because it reads tbLoginName.Text.
                        System.Web.Security.FormsAuthentication.SetAuthCookie(tbLoginName.Text, false);
                        // The boxes are cleared only on success; on every failure result they are
                        // left as submitted.
                        tbLoginName.Text = string.Empty;
                        tbRetypeLoginName.Text = string.Empty;
                        break;
                    case (int)App.SaveLoginNameResult.Mismatch:
                        lblRetypeLoginNameError.Text = rsLoginNameErrorMismatch;
                        lblRetypeLoginNameError.CssClass = "error";
                        break;
                    case (int)App.SaveLoginNameResult.TooShort:
                        lblRetypeLoginNameError.Text = rsLoginNameErrorTooShort;
                        lblRetypeLoginNameError.CssClass = "error";
                        break;
                    case (int)App.SaveLoginNameResult.AlreadyUsed:
                        lblRetypeLoginNameError.Text = rsLoginNameErrorAlreadyUsed;
                        lblRetypeLoginNameError.CssClass = "error";
                        break;
                    case (int)App.SaveLoginNameResult.Error:
                        lblRetypeLoginNameError.Text = string.Format("{0}: {1}.", rsGeneralError, errorMessage);
                        lblRetypeLoginNameError.CssClass = "error";
                        break;
                    // An unknown result leaves the label text and class as they were.
                    default:
                        break;
                }
            }
            else
            {
                lblRetypeLoginNameError.CssClass = "hide";
            }
            #endregion

            #region Změna hesla
            if (tbPassword.Text.Length > 0 || tbRetypePassword.Text.Length > 0)
            {
                errorMessage = string.Empty;
                // The password save takes no page and updates no cookie; success clears both
                // boxes, as in the login name section.
                saveResult = App.SaveNewPassword(tbPassword.Text, tbRetypePassword.Text, Person, ref errorMessage);

                switch (saveResult)
                {
                    case (int)App.SavePasswordResult.OK:
                        lblRetypePasswordError.Text = rsPasswordSaved;
                        lblRetypePasswordError.CssClass = "confirmation";
                        tbPassword.Text = string.Empty;
                        tbRetypePassword.Text = string.Empty;
                        break;
                    case (int)App.SavePasswordResult.Mismatch:
                        lblRetypePasswordError.Text = rsPasswordErrorMismatch;
                        lblRetypePasswordError.CssClass = "error";
                        break;
                    case (int)App.SavePasswordResult.TooShort:
                        lblRetypePasswordError.Text = rsPasswordErrorTooShort;
                        lblRetypePasswordError.CssClass = "error";
                        break;
                    case (int)App.SavePasswordResult.Error:
                        lblRetypePasswordError.Text = string.Format("{0}: {1}.", rsGeneralError, errorMessage);
                        lblRetypePasswordError.CssClass = "error";
                        break;
                    default:
                        break;
                }
            }
            else
            {
                lblRetypePasswordError.CssClass = "hide";
            }
            #endregion

            #region Změna PIN
            // Same pattern as above, with Invalid in place of TooShort; whether a PIN is valid is
            // decided by App.SaveNewPIN.
            if (tbPIN.Text.Length > 0 || tbRetypePIN.Text.Length > 0)
            {
                errorMessage = string.Empty;
                saveResult = App.SaveNewPIN(tbPIN.Text, tbRetypePIN.Text, Person, ref errorMessage);

                switch (saveResult)
                {
                    case (int)App.SavePINResult.OK:
                        lblRetypePINError.Text = rsPINSaved;
                        lblRetypePINError.CssClass = "confirmation";
                        tbPIN.Text = string.Empty;
                        tbRetypePIN.Text = string.Empty;
                        break;
                    case (int)App.SavePINResult.Mismatch:
                        lblRetypePINError.Text = rsPINErrorMismatch;
                        lblRetypePINError.CssClass = "error";
                        break;
                    case (int)App.SavePINResult.Invalid:
                        lblRetypePINError.Text = rsPINErrorInvalid;
                        lblRetypePINError.CssClass = "error";
                        break;
                    case (int)App.SavePINResult.Error:
                        lblRetypePINError.Text = string.Format("{0}: {1}.", rsGeneralError, errorMessage);
                        lblRetypePINError.CssClass = "error";
                        break;
                    default:
                        break;
                }
            }
            else
            {
                lblRetypePINError.CssClass = "hide";
            }
            #endregion

        }

    }
}
