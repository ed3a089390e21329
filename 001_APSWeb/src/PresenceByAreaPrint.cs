/*
 * Renders a printer-friendly list of the people present in one area, taking the area only from the
 * AreaId query value that PresenceByArea's print button supplies. It repeats that page's
 * translation loading, server and version checks, and user lookup. It then writes plain paragraphs
 * and an HTML table into MainContent instead of navigation, drop-downs and links. An area id that
 * is missing or matches no area is sent to Logout.aspx, as is a missing user.
 */
using APS;
using APS.Translation.Core;
using Foundation;
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using APSWeb;
using APS400nAdministrator.Database;
using System.Collections.Generic;
using APS400nAdministrator.Core;

namespace APSWeb
{
    public partial class PresenceByAreaPrint : System.Web.UI.Page
    {
        /// <summary>
        /// Receives the print head markup from CommonResources; this page has no navigation
        /// literals.
        /// </summary>
        protected System.Web.UI.WebControls.Literal HeadContent;

        //PlaceHolder
        protected System.Web.UI.WebControls.PlaceHolder MainContent;

        //Load translation strings
        StringsContainer container = new StringsContainer("APSWebPanel", "PresenceByArea1", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        /// <summary>
        /// Uses the same two translation sets as PresenceByArea, including its page set
        /// PresenceByArea1, so both pages show the same texts.
        /// </summary>
        StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
        string rsMinDatabaseVersionFailed = @"Current database vesrion is less than required ({0}). Contact your system administrator please.";
        string rsMinAPSServerVersionFailed = @"Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        string rsSignOut = "sign out";
        string rsAppTitle = "APS Web Panel";
        /// <summary>
        /// As on PresenceByArea, the entity characters are copied literally into formatted times
        /// and shown as slashes.
        /// </summary>
        string rsDateTimeFormat = "yyyy&#47;MM&#47;dd hh:mm:ss";
        string rsPresenceByArea = "Presence by area";
        string rsNoAreasDefined = "No areas are defined.";
        string rsAreaTooltip = "Select area to display present users";
        string rsArea = "Area";
        string rsNoUsersInArea = "There are no users present in selected area.";
        string rsDisplayUserEvents = "Display events of the user";
        string rsDisplayFolder = "Display users in the folder";
        string rsListUser = "User";
        string rsListPersonalNumber = "Pers. numb.";
        string rsListFrom = "From";
        string rsListFolder = "Folder";
        string rsDisplayedUsers = "Displaying {0} of {1} present users.";

        protected void Page_Load(object sender, EventArgs e)
        {
            bool APSServerOnline = false;
            bool dbVersionSufficient = false;
            bool serverVersionSufficient = false;

            //Load translation
            try
            {
                // Loaded before the checks so that their messages are already translated.
                container.Load();
                generalContainer.Load();
                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");
                rsDateTimeFormat = container.GetValue("DateTimeFormat");
                rsPresenceByArea = container.GetValue("PresenceByArea");
                rsNoAreasDefined = container.GetValue("NoAreasDefined");
                rsAreaTooltip = container.GetValue("AreaTooltip");
                rsArea = container.GetValue("Area");
                rsNoUsersInArea = container.GetValue("NoUsersInArea");
                rsDisplayUserEvents = container.GetValue("DisplayUserEvents");
                rsDisplayFolder = container.GetValue("DisplayFolder");
                rsListUser = container.GetValue("ListUser");
                rsListPersonalNumber = container.GetValue("ListPersonalNumber");
                rsListFrom = container.GetValue("ListFrom");
                rsListFolder = container.GetValue("ListFolder");
                rsDisplayedUsers = container.GetValue("DisplayedUsers");
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            //check conditions
            try
            {
                // The same checks as PresenceByArea. A thrown exception redirects with its
                // message; a failed check calls Info.Redirect with the translated text.
                APSServerOnline = Foundation.DatabaseCfg.APSServerOnline;
                dbVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                serverVersionSufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            if (!dbVersionSufficient)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }
            if (!serverVersionSufficient)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }
            if (!APSServerOnline)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);
            }

            //create database instance
            var idd = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
            idd.Open();

            int selectedAreaId = -1;
            string selectedAreaName = string.Empty;

            // Only the query value is read, since this page has no post-back controls. A value
            // that fails to parse leaves 0.
            if (Request.Params["AreaId"] != null)
            {
                int.TryParse(Request.Params["AreaId"], out selectedAreaId);
            }

            //get user
            IDPerson user = null;
            try { user = Foundation.App.GetLoggedInUserData(this, idd); }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // Response.Redirect(string) ends the response here when the presence overview is
            // disabled.
            if (!Cfg.EnablePresenceOverview)
            {
                Response.Redirect("Default.aspx");
            }

            if (user != null)
            {
                HeadContent.Text = Foundation.CommonResources.GetPrintHeadContent(rsAppTitle);

                // Folders serve only to look up each person's folder name for the last column.
                var folders = idd.LoadIDStromCollection().Cast<IDFolder>().ToList();
                var areas = idd.LoadIDAreaCollection().Cast<IDArea>().ToList();

                Literal l = new Literal();

                // Without a selected area, or with one that does not exist, the request is sent to
                // Logout.aspx rather than showing an empty list.
                if (selectedAreaId > -1 && areas.Exists(a => a.Id == selectedAreaId))
                {
                    //username
                    l = new Literal();
                    // The first line names the printing user, HTML-encoded, followed by the
                    // server's current local time in its default culture format.
                    l.Text = string.Format(@"<p>{0} ({1})</p>", Server.HtmlEncode(user.ToString()), DateTime.Now.ToString());
                    MainContent.Controls.Add(l);

                    //area name
                    selectedAreaName = areas.Find(a => a.Id == selectedAreaId).Name;
                    // Both Find calls succeed because Exists matched the id above.
                    int countInArea = areas.Find(a => a.Id == selectedAreaId).PresentPersonsCount;

                    l = new Literal();
                    // The area name is HTML-encoded before output.
                    l.Text = string.Format(@"<p>{0}: {1}</p>", rsArea, Server.HtmlEncode(selectedAreaName));
                    MainContent.Controls.Add(l);

                    //Display all users present in area
                    List<PresentPerson> presence = App.GetUsersPresentInArea(selectedAreaId, this, idd);

                    if (countInArea > 0)
                    {
                        l = new Literal();
                        // The inner format fills the translated "Displaying {0} of {1}" text with
                        // the listed count and the area's count, for example 3 and 5. The outer
                        // format wraps it in a paragraph.
                        l.Text = string.Format(@"<p>{0}</p>", string.Format(rsDisplayedUsers, presence.Count, countInArea));
                        MainContent.Controls.Add(l);
                    }

                    l = new Literal();

                    if (presence.Count > 0)
                    {
                        //list columnsn
                        l.Text = string.Format(@"
                        <table>
                            <THEAD>
                                <tr>
                                    <th>{0}</th>
                                    <th>{1}</th>
                                    <th>{2}</th>
                                    <th>{3}</th>
                                </tr>
                            </THEAD>
                            <TBODY>
                                ", rsListUser, rsListPersonalNumber, rsListFrom, rsListFolder);
                        // The table is split across literals: this one opens the table and body,
                        // one literal per person adds a row, and a final one closes it. They must
                        // be added in this order.
                        MainContent.Controls.Add(l);

                        //get records
                        foreach (PresentPerson item in presence)
                        {
                            l = new Literal();
                            // The cells are the encoded name, the encoded personal number, the
                            // event time in the translated format, and the encoded folder name,
                            // which is empty when no folder matches.
                            l.Text = string.Format(@"
                                <tr>
                                    <td>{0}</td>
                                    <td>{1}</td>
                                    <td>{2}</td>
                                    <td>{3}</td>
                                </tr>
                                    ", Server.HtmlEncode(item.Person.ToString()), Server.HtmlEncode(Convert.ToString(item.Person.PersonalNumber)), item.Event.EventDateTime.ToString(rsDateTimeFormat), Server.HtmlEncode(folders.Find(a => a.Id == item.Person.IdFolder)?.Name));
                            MainContent.Controls.Add(l);
                        }
                        l = new Literal();
                        l.Text = @"
                            </TBODY>
                        </table>
                        ";
                        MainContent.Controls.Add(l);
                        return;
                    }
                    else if (countInArea == 0)
                    {
                        // Reuses the literal created before the branch. When the list is empty but
                        // the count is positive, only the count paragraph is shown.
                        l.Text = string.Format(@"<p>{0}</p>", rsNoUsersInArea);
                        MainContent.Controls.Add(l);
                        return;
                    }
                }
                else
                {
                    Response.Redirect("Logout.aspx");
                    return;
                }
            }
            else
            {
                // A null user is sent to Logout.aspx.
                Response.Redirect("Logout.aspx");
            }
        }
    }
}
