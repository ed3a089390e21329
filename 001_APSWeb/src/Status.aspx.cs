/*
 * Builds the status page for the signed-in user and runs the user functions it offers. On each
 * request, Page_Load first loads the localized strings. It then reads server and version state
 * from the configuration, identifies the user and writes one grid row per display resource into
 * MainContent: a name, an icon, a heading for each status and a link button for each status that
 * has a user event. Only the rule keyed -1 is visible at first; the other headings and buttons get
 * the hide class, and the client script from StatusJavascript toggles them. Clicking a button
 * posts back to x_Click, which checks the button against the user's assigned events before calling
 * a stored procedure and redirecting with the result.
 */
using APS.Translation.Core;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using APSWeb;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace APSWeb
{
    public partial class Status : System.Web.UI.Page
    {
        /// <summary>
        /// The page's own texts come from this container and the shared texts (sign out,
        /// application title, server and version messages) from generalContainer; both use the
        /// configured default language and the APS connection string.
        /// </summary>
        private StringsContainer container = new StringsContainer("APSWebPanel", "Status", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        private StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        /// <summary>
        /// English defaults that hold only until Page_Load replaces them; because Page_Load also
        /// runs on postback before x_Click, the handler sees the loaded texts.
        /// </summary>
        private string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        private string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        private string rsSignOut = "sign out";
        private string rsAppTitle = "APS Web Panel";
        private string rsStatus = "Status";
        private string rsNoStatusesToDisplay = "There are no statuses to display.";
        private string rsRequestedFunctionNotFound = "Requested function was not found in the list of assigned functional buttons.";
        private string rsFunctionActivated = "Function \"{0}\" was activated.";
        #region PageLifeCycle

        /// <summary>
        /// Database connection
        /// </summary>
        private IDDatabase _database = null;

        /// <summary>
        /// Initialize the database connection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            bool APSOnline = false;
            bool DBVersionSufficent = false;
            bool APSVersionSufficent = false;

            try
            {
                // Both containers must be loaded before GetValue is called; any exception while
                // loading or reading a key ends the request with an error redirect to
                // Default.aspx.
                container.Load();
                generalContainer.Load();

                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");
                rsStatus = container.GetValue("Status");
                rsNoStatusesToDisplay = container.GetValue("NoStatusesToDisplay");
                rsRequestedFunctionNotFound = container.GetValue("RequestedFunctionNotFound");
                rsFunctionActivated = container.GetValue("FunctionActivated");
            }
            catch (Exception Exception)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", Exception.Message, Info.InfoTypes.Error);
                return;
            }

            try
            {
                // Read in a separate try so that a failure here is reported with its own exception
                // message rather than as a version or offline notice.
                APSOnline = Foundation.DatabaseCfg.APSServerOnline;
                DBVersionSufficent = DatabaseCfg.GetLltResult().DBVersionSufficient;
                APSVersionSufficent = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception Exception)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", Exception.Message, Info.InfoTypes.Error);
                return;
            }

            // Both version checks redirect with the LowDBVersion info type, while an offline
            // server is reported as a warning instead.
            if (!DBVersionSufficent)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            if (!APSVersionSufficent)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            if (!APSOnline)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);
            }

            // A database connection is needed here only to identify the user of the current
            // request.
            _database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
            _database.Open();
            IDPerson idPerson = null;

            try
            {
                // An exception redirects to Default.aspx with its message, while a null result
                // means nobody is signed in and leads to the Logout.aspx redirect at the end.
                idPerson = Foundation.App.GetLoggedInUserData(this, _database);
            }
            catch(Exception Exception)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", Exception.Message, Info.InfoTypes.Error);
                return;
            }
            

            if (idPerson != null)
            {
                // The page's _database is replaced by a new instance, opened with true, which
                // serves all remaining reads and the user lookup in x_Click's own connection
                // follows the same pattern.
                _database = new IDDatabase(Foundation.Cfg.APSConnectionString, true);
                _database.Open();

                // The shared layout pieces are filled first; the top bar shows the person's
                // display string next to the localized sign-out text.
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(idPerson.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);
                List<Foundation.MenuItem> menuItems = CommonResources.GetMenuItems();
                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(menuItems, Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(menuItems);
                MainHeading.Text = Foundation.CommonResources.GetHeading(rsStatus, 4, false);

                // All four lookups use the signed-in person's Id: icons keyed by icon id, resource
                // families with their resources and display rules, and the person's assigned
                // events.
                IDPerson person = _database.GetIDPerson(idPerson.Id);
                Dictionary<int, DRIcon> icons = _database.LoadDisplayResourceIcons(idPerson.Id);
                List<DRResourceFamily> list = _database.LoadDisplayResources(idPerson.Id);
                List<AssignedUserEvent> userEvents = _database.GetAssignedUserEvents(person);

                Literal lit = new Literal();

                
                // An empty family list produces a single "no statuses" heading and returns without
                // registering the client script.
                if (list.Count > 0)
                {
                    // Every icon is embedded once as a hidden PNG data URL with its own element
                    // id, so the client script can copy an icon's src into a resource image when
                    // an update names that icon.
                    foreach (var icon in icons)
                    {
                        Image image = new Image();
                        image.ID = icon.Value.GetHTMLIdentifier();
                        image.CssClass = "hide";
                        string imageString = Convert.ToBase64String(icon.Value.ImageBytes, 0, icon.Value.ImageBytes.Length);
                        image.ImageUrl = "data:image/png;base64," + imageString;
                        MainContent.Controls.Add(image);
                    }

                    // Each family gets a level-5 heading and then one row per resource with four
                    // columns: name, current icon, status headings and function buttons; the row
                    // markup is split over several Literal controls because the image and buttons
                    // are real server controls placed between them.
                    foreach(var Family in list)
                    {
                        lit = new Literal();
                        lit.Text = Foundation.CommonResources.GetHeading(Family.Name, 5, false, true);
                        MainContent.Controls.Add(lit);

                        foreach (var resource in Family.Resources)
                        {
                            lit = new Literal();
                            // The resource name is HTML-encoded because it is written straight
                            // into markup.
                            lit.Text = $@"
                                <div class=""row"">
                                    <div class=""large-3 medium-3 small-12 columns "">
                                        <h5>
                                            {HttpUtility.HtmlEncode(resource.Name)}
                                        </h5>
                                    </div>
                                    <div class=""large-1 medium-1 small-12 columns "">
                                    ";
                            MainContent.Controls.Add(lit);
                            Image imgBig = new Image();
                            imgBig.ID = resource.GetHTMLIdentifierImage();
                            // The first image shown is the icon of the status in the rule keyed
                            // -1, so each resource needs a rule with that key and its IdIcon must
                            // be present in icons, or these lookups fail.
                            string imageStringBig = Convert.ToBase64String(icons[resource.DisplayRules[-1].Status.IdIcon].ImageBytes, 0, icons[resource.DisplayRules[-1].Status.IdIcon].ImageBytes.Length);
                            imgBig.ImageUrl = "data:image/png;base64," + imageStringBig;
                            MainContent.Controls.Add(imgBig);
                            lit = new Literal();
                            lit.Text = @"
                                    </div>
                                    <div class=""large-3 medium-3 small-12 columns "">
                                ";
                            MainContent.Controls.Add(lit);
                            // One heading per display rule with an id built from the rule key;
                            // only the heading for key -1 starts visible, and the others wait for
                            // the script to reveal them.
                            foreach (var displayRule in resource.DisplayRules)
                            {
                                lit = new Literal();
                                lit.Text = $@"
                                        <h5 id=""{resource.GetHTMLIdentifierStatus(displayRule.Key)}"" {(displayRule.Key == -1 ? string.Empty : @"class=""hide""")}> 
                                            {HttpUtility.HtmlEncode(displayRule.Value.Status.Name)}
                                        </h5>
                                        ";
                                MainContent.Controls.Add(lit);
                            }
                            lit = new Literal();
                            lit.Text = @"
                                    </div>
                                    <div class=""large-5 medium-5 small-12 columns"">
                            ";
                            MainContent.Controls.Add(lit);
                            // A button is created only for rules that carry a user event, and each
                            // one is wrapped in a tooltip span that shows the event description.
                            foreach (var displayRule in resource.DisplayRules)
                            {
                                if(displayRule.Value.UserEvent != null)
                                {
                                    lit = new Literal();
                                    lit.Text = $@"<span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{HttpUtility.HtmlEncode(displayRule.Value.UserEvent.Description)}"">";
                                    MainContent.Controls.Add(lit);
                                    // The buttons are rebuilt on every request, postbacks
                                    // included, so ASP.NET can find the clicked control by its ID
                                    // and raise x_Click; changing the ID scheme or not reaching
                                    // this code on a postback would lose the click.
                                    LinkButton btn = new LinkButton();
                                    btn.ID = resource.GetHTMLIdentifierUserFunction(displayRule.Key);
                                    btn.Click += new EventHandler(this.x_Click);
                                    // The name is encoded here and decoded again in x_Click to
                                    // build the confirmation message.
                                    btn.Text = HttpUtility.HtmlEncode(displayRule.Value.UserEvent.Name);
                                    btn.CssClass = displayRule.Key == -1 ? @"button smallStatusVisualization" : @"hide";
                                    // SystemId and FunctionId travel as attributes on the button,
                                    // and x_Click reads them back from the sender.
                                    btn.Attributes.Add(@"SystemId", displayRule.Value.UserEvent.SystemId.ToString());
                                    btn.Attributes.Add(@"FunctionId", displayRule.Value.UserEvent.EventCode.ToString());
                                    MainContent.Controls.Add(btn);
                                    lit = new Literal();
                                    lit.Text = @"</span>";
                                    MainContent.Controls.Add(lit);
                                }
                            }

                            lit = new Literal();
                            lit.Text = @"
                                    </div>
                                </div>
                                ";
                            MainContent.Controls.Add(lit);
                            // The script is built from the whole list, so it is registered once
                            // under the key JSScript even though this check runs for every
                            // resource.
                            if (!ClientScript.IsStartupScriptRegistered("JSScript"))
                            {
                                ClientScript.RegisterStartupScript(this.GetType(), "JSScript", StatusJavascript.GetScript(list));
                            }
                        } 
                    }
                }
                else
                {
                    lit = new Literal();
                    lit.Text = Foundation.CommonResources.GetHeading(rsNoStatusesToDisplay, 6, false);
                    MainContent.Controls.Add(lit);
                    return;
                }
            }
            else
            {
                Response.Redirect("Logout.aspx");
            }
        }

        /// <summary>
        /// Handles a click on any function button. It identifies the user again, reads the system
        /// and function ids from the clicked button and runs the function only if that pair is
        /// among the user's assigned events.
        /// </summary>
        private void x_Click(object sender, EventArgs e)
        {
            int systemId = -1;
            int functionId = -1;
            string functionName = string.Empty;

            _database = new IDDatabase(Foundation.Cfg.APSConnectionString, true);
            _database.Open();
            IDPerson idPerson = null;
            bool allowedToExecute = false;

            try
            {
                idPerson = Foundation.App.GetLoggedInUserData(this, _database);
                // A missing or non-numeric attribute makes int.Parse throw, and the catch below
                // turns that into an error redirect.
                systemId = int.Parse((sender as LinkButton).Attributes[@"SystemId"]);
                functionId = int.Parse((sender as LinkButton).Attributes[@"FunctionId"]);
                functionName = HttpUtility.HtmlDecode((sender as LinkButton).Text);

                // With no signed-in user, allowedToExecute stays false, which ends in the
                // "function not found" warning.
                if (idPerson != null)
                {
                    List<AssignedUserEvent> assigned = _database.GetAssignedUserEvents(_database.GetIDPerson(idPerson.Id));
                    // Example: a button with SystemId 2 and FunctionId 5 is allowed only if some
                    // assigned event has SystemId 2 and EventCode 5; the first match ends the
                    // search.
                    foreach (var UE in assigned)
                    {
                        if(UE.SystemId == systemId && UE.EventCode == functionId)
                        {
                            allowedToExecute = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception Exception)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", App.FormatForUri(Exception.Message), Info.InfoTypes.Error);
                return;
            }

            if (allowedToExecute)
            {
                string message = string.Empty;
                // The stored procedure receives the system id, the function code and the person
                // id, and the connection is closed on both the success and the error path.
                SqlConnection Connection = new SqlConnection(Foundation.Cfg.APSConnectionString);
                SqlCommand Command = Connection.CreateCommand();
                Command.CommandText = "ExecuteUzivatelskaFunkce_Osoba";
                Command.CommandType = CommandType.StoredProcedure;
                Command.Parameters.AddWithValue("@HW_RidiciModul", systemId);
                Command.Parameters.AddWithValue("@KodFunkce", functionId);
                Command.Parameters.AddWithValue("@IdOsoba", idPerson.Id);

                try
                {
                    Connection.Open();
                    Command.ExecuteNonQuery();
                    Connection.Close();
                    // The confirmation is built only after the procedure returns without an
                    // exception.
                    message = string.Format(rsFunctionActivated, functionName);
                }
                catch (Exception Exception)
                {
                    Connection.Close();
                    Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", App.FormatForUri(Exception.Message), Info.InfoTypes.Error);
                    return;
                }
                // On success the user returns to this page after Cfg.DefaultStatusFunctionTimeout;
                // the message goes through FormatForUri like every other message in this handler.
                Info.Redirect(Response, Cfg.DefaultStatusFunctionTimeout, "Status.aspx", App.FormatForUri(message), Info.InfoTypes.Information);
            }
            else
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", App.FormatForUri(rsRequestedFunctionNotFound), Info.InfoTypes.Warning);
                return;
            }
        }
        #endregion
    }
}
