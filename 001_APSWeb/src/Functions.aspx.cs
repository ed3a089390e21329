/*
 * Builds a page that lists the signed-in user's assigned functions as buttons and runs the one
 * that is clicked. Page_Load loads the translated strings, checks the database and server state,
 * and resolves the logged-in person. It then adds one button row per assigned event, sorted by
 * Order, plus an upload row when the person may upload data. Each button carries SystemId and
 * FunctionId attributes and shares the x_Click handler. That handler checks the pair against the
 * person's assignments again, then either starts the upload for the 0/0 pair or calls a stored
 * procedure. Failures send the browser to Info.aspx through Info.Redirect, which shows the message
 * and then moves on to the given target.
 */
using Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using APS400nAdministrator.Database;
using APS400nAdministrator.Core;
using System.Xml.Serialization;
using System.Data.SqlClient;

namespace APSWeb
    {
    public partial class Functions : System.Web.UI.Page
        {
        /// <summary>
        /// container holds the texts for this page, and generalContainer holds the texts shared
        /// across pages; both must be Load()ed before GetValue is used, as Page_Load does.
        /// </summary>
        APS.Translation.Core.StringsContainer container = new APS.Translation.Core.StringsContainer("APSWebPanel", "Functions", Foundation.Cfg.DefaultLanguage, Cfg.APSConnectionString);
        APS.Translation.Core.StringsContainer generalContainer = new APS.Translation.Core.StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Cfg.APSConnectionString);

        /// <summary>
        /// These fields start with English text and are overwritten with translated values in
        /// Page_Load; those containing {0} are format strings filled with string.Format.
        /// </summary>
        private string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        private string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        private string rsSignOut = "sign out";
        private string rsAppTitle = "APS Web Panel";

        private string rsUserFunctions = "User functions";
        private string rsNoUserFunctionsDefined = "No user functions defined for current user.";
        private string rsFunctionActivated = "Function \"{0}\" was activated.";
        private string rsRequestedFunctionNotFound = "Requested function was not found in the list of assigned functional buttons.";
        private string rsUploadDataLabel = "Data upload";
        private string rsUploadDataDescription = "Upload data to all connected systems";
        private string rsUploadDataStarted = "Data upload process started.";

        /// <summary>
        /// Runs on every request, including postbacks from the function buttons; the buttons are
        /// created here, so they exist again on postback and ASP.NET can raise the clicked one's
        /// Click event, which runs after Page_Load.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
            {
            bool onLine = false;
            bool linkNewDB = false;
            bool suf = false;
            IDDatabase db;
            IDPerson pers;

            // If the strings cannot be loaded, the page goes to Default.aspx via Info with the
            // exception message.
            try
                {
                // obecne
                container.Load();
                generalContainer.Load();

                // Shared keys come from the General section; the page-specific keys below come
                // from this page's own section.
                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");

                // specificke
                rsUserFunctions = container.GetValue("UserFunctions");
                rsNoUserFunctionsDefined = container.GetValue("NoUserFunctionsDefined");
                rsFunctionActivated = container.GetValue("FunctionActivated");
                rsRequestedFunctionNotFound = container.GetValue("RequestedFunctionNotFound");
                rsUploadDataLabel = container.GetValue("UploadDataLabel");
                rsUploadDataDescription = container.GetValue("UploadDataDescription");
                rsUploadDataStarted = container.GetValue("UploadDataStarted");
                }
            catch (Exception ex)
                {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
                }

            #region zda je server z pohledu DB a APSServeru online a plne pouzitelny
            try
                {
                // GetLltResult is called once per flag, so the two version flags come from two
                // separate calls.
                onLine = DatabaseCfg.APSServerOnline;
                linkNewDB = DatabaseCfg.GetLltResult().DBVersionSufficient;
                suf = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
                }
            catch (Exception ex)
                {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
                }

            // Info.Redirect calls response.Redirect with only a URL, which ends the response, so
            // the first failing check is the one reported; the database version is checked before
            // the server version and the online state.
            if (linkNewDB == false)
                {
                // 84 is formatted into the {0} placeholder; the LowDBVersion type makes Info.aspx
                // render without touching the database.
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);
                }

            if (suf == false)
                {
                // string.Format ignores arguments that have no placeholder, so 84 appears only if
                // the translated text contains {0}.
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion);
                }

            if (onLine == false)
                {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);
                }
            #endregion

            // The same open database serves both the assigned-event query and the upload-right
            // check below.
            db = new IDDatabase(Cfg.APSConnectionString);
            db.Open();
            pers = null;
            try
                {
                // A lookup failure redirects with its message; a null result (no logged-in user)
                // is handled below by sending the user to Logout.aspx.
                pers = App.GetLoggedInUserData(this, db);
                }
            catch (Exception ex)
                {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
                }

            if (pers != null)
                {
                // The navigation bars and page head are built only for a known person, using the
                // person's display text and the translated sign-out label.
                TopNavBar.Text = CommonResources.GetTopNavBar(pers.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                HeadContent.Text = CommonResources.GetHeadContent(rsAppTitle);

                List<Foundation.MenuItem> mi = CommonResources.GetMenuItems();
                MobileNavbar.Text = CommonResources.GetMobileNavBar(mi, CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = CommonResources.GetSideNavBar(mi);
                MainHeading.Text = CommonResources.GetHeading(rsUserFunctions, 4);

                Literal l;

                // OrderBy is stable, so events with equal Order keep the order the database
                // returned; for example, Orders 3, 1, 2 become 1, 2, 3.
                List<AssignedUserEvent> assignedEvents = db.GetAssignedUserEvents(pers);
                assignedEvents = assignedEvents.OrderBy(x => { return x.Order; }).ToList();
                if (assignedEvents.Count > 0)
                    {
                    foreach (AssignedUserEvent ue in assignedEvents)
                        {
                        // Each row is split across three controls (an opening literal, the button
                        // and a closing literal), so the button renders inside the left column
                        // div.
                        l = new Literal();
                        l.Text =
                            @"
                                <div class=""row"">
                                    <div class=""large-6 medium-6 small-12 columns"">
                                ";

                        MainContent.Controls.Add(l);

                        LinkButton b = new LinkButton();

                        // All buttons share x_Click; only the SystemId and FunctionId attributes
                        // tell them apart, and x_Click parses both back with int.Parse.
                        b.Click += new EventHandler(x_Click);
                        b.Text = ue.Name;
                        b.CssClass = "button radius expand";

                        b.Attributes.Add("SystemId", ue.SystemId.ToString());
                        b.Attributes.Add("FunctionId", ue.EventCode.ToString());
                        MainContent.Controls.Add(b);

                        l = new Literal();
                        // The description is written twice, with different visibility classes, so
                        // that one copy suits wide layouts and the other suits small ones.
                        l.Text = string.Format(
                            @"
                                    </div>
                                    <div class=""large-6 medium-6 hide-for-small columns"">
                                        <h6 class=""foruserfunctiontext"">{0}</h6>
                                    </div>
                                    <div class=""small-12 hide-for-medium-up columns text-center"">
                                        <h6 class=""foruserfunctiontext_small"">{0}</h6>
                                    </div>
                                </div>
                        ", ue.Description);
                        MainContent.Controls.Add(l);
                        }
                    }

                // The upload row uses the pair SystemId 0 and FunctionId 0, which x_Click treats
                // as the upload request rather than a stored function.
                if (pers.CanUploadData(db.Version))
                    {
                    l = new Literal();
                    l.Text =
                        @"
                            <div class=""row"">
                                <div class=""large-6 medium-6 small-12 columns"">
                            ";

                    MainContent.Controls.Add(l);

                    LinkButton b = new LinkButton();

                    b.Click += new EventHandler(x_Click);
                    b.Text = rsUploadDataLabel;
                    b.CssClass = "button radius expand";

                    b.Attributes.Add("SystemId", "0");
                    b.Attributes.Add("FunctionId", "0");
                    MainContent.Controls.Add(b);

                    l = new Literal();
                    l.Text = string.Format(
                        @"
                                </div>
                                <div class=""large-6 medium-6 hide-for-small columns"">
                                    <h6 class=""foruserfunctiontext"">{0}</h6>
                                </div>
                                <div class=""small-12 hide-for-medium-up columns text-center"">
                                    <h6 class=""foruserfunctiontext_small"">{0}</h6>
                                </div>
                            </div>
                    ", rsUploadDataDescription);
                    MainContent.Controls.Add(l);
                    }

                // The empty-list heading appears only when nothing else was added: there are no
                // assigned events and the person has no upload right.
                if (assignedEvents.Count == 0 && !pers.CanUploadData(db.Version))
                    {
                    l = new Literal();
                    l.Text = CommonResources.GetHeading(rsNoUserFunctionsDefined, 6);
                    MainContent.Controls.Add(l);
                    return;
                    }
                }
            else
                {
                Response.Redirect("Logout.aspx");
                }
            }

        /// <summary>
        /// Reads the pair from the clicked button, confirms it is allowed for the logged-in person,
        /// then either starts the data upload or runs the stored procedure.
        /// </summary>
        private void x_Click(object sender, EventArgs e) // funkce link tlačítek - uživatelské funkce
            {
            // -1 stays only if the try fails before parsing; the catch redirects in that case, so
            // these values are never used for execution.
            int systemId = -1;
            int code = -1;
            string buttonText = string.Empty;
            bool found = false;

            IDPerson pers = null;

            // The database open, the person lookup and the attribute parsing share one try, so any
            // of them failing redirects to Default.aspx with the formatted message.
            try
                {
                IDDatabase db = new IDDatabase(Cfg.APSConnectionString);
                db.Open();

                pers = App.GetLoggedInUserData(this, db);

                systemId = int.Parse((sender as LinkButton).Attributes["SystemId"]);
                code = int.Parse((sender as LinkButton).Attributes["FunctionId"]);
                buttonText = (sender as LinkButton).Text;

                if (systemId == 0 && code == 0) // tohle je pouze pro zobrazeni zmacknuteho tlacitka, system a code co se nezada nikde v APS do HWRidiciModuly a UzivatelskeFunkce
                    {
                    found = true;
                    }
                else
                    {
                    if (pers != null)
                        {
                        // The assignments are read again instead of trusting the button
                        // attributes; if pers is null, found stays false and the not-found warning
                        // is shown.
                        List<AssignedUserEvent> lassigned = db.GetAssignedUserEvents(pers);
                        foreach (AssignedUserEvent ue in lassigned)
                            {
                            if (ue.SystemId == systemId && ue.EventCode == code)
                                {
                                found = true;
                                break;
                                }
                            }
                        }
                    }
                }
            catch (Exception ex)
                {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", App.FormatForUri(ex.Message), Info.InfoTypes.Error);
                return;
                }

            if (found)
                {
                if (systemId == 0 && code == 0)
                    {
                    string s = string.Empty;
                    // A return value of 0 counts as success; any other value sends the user to
                    // Default.aspx with the text the call placed in s.
                    if (App.StartDataUpload(pers.Id, out s) == 0)
                        {
                        // After the upload starts, the user is returned to this page after the
                        // error timeout.
                        Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Functions.aspx", rsUploadDataStarted, Info.InfoTypes.Information);
                        return;
                        }
                    else
                        {
                        Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", App.FormatForUri(s), Info.InfoTypes.Error);
                        return;
                        }
                    }
                else
                    {
                    string resultStr = string.Empty;
                    // The stored procedure receives the system, the function code and the person
                    // id as its three parameters.
                    SqlConnection conn = new SqlConnection(Cfg.APSConnectionString);
                    SqlCommand cmd = conn.CreateCommand();

                    cmd.CommandText = "ExecuteUzivatelskaFunkce_Osoba";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@HW_RidiciModul", systemId);
                    cmd.Parameters.AddWithValue("@KodFunkce", code);
                    cmd.Parameters.AddWithValue("@IdOsoba", pers.Id);

                    try
                        {
                        conn.Open();
                        // The ExecuteNonQuery result is ignored; success means no exception was
                        // thrown, and the message takes the button text, so a button named X
                        // yields Function "X" was activated.
                        cmd.ExecuteNonQuery();
                        conn.Close();
                        resultStr = string.Format(rsFunctionActivated, buttonText);
                        }
                    catch (Exception ex)
                        {
                        // The connection is closed on the error path as well, before the redirect
                        // ends the response.
                        conn.Close();
                        Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", App.FormatForUri(ex.Message), Info.InfoTypes.Error);
                        return;
                        }

                    // Success uses the information timeout rather than the error timeout and comes
                    // back to Functions.aspx.
                    Info.Redirect(Response, Cfg.DefaultInformationTimeout, "Functions.aspx", App.FormatForUri(resultStr), Info.InfoTypes.Information);
                    return;
                    }
                }
            else
                {
                // Reached when the clicked pair is not among the person's current assignments, or
                // when no person was found.
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", App.FormatForUri(rsRequestedFunctionNotFound), Info.InfoTypes.Warning);
                return;
                }
            }
        }
    }
