/*
 * Builds the list page for registered visits: each visit gets a row with its dates, name, company,
 * current status and member count, and the list can be sorted by column and filtered by dates,
 * company and status. Page_Load loads the translated strings, checks the server state and the
 * signed-in user, then loads every visit with its members, statuses and activities. It sorts the
 * visits by the order stored in Session, filters them by the filter values stored in Session, and
 * emits one HTML Literal per row. The header, Apply and Cancel buttons post back, and their
 * handlers write the sort and filter choices into Session through SetSortOrder, ApplyFilter or
 * ClearFilter. Each handler then redirects to the same URL, so the next Page_Load renders with the
 * new state. The Session keys that start with EHSContractList_ are the only state carried between
 * requests.
 */
using APS.Translation.Core;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Database = APS400nAdministrator.Database;

namespace APSWeb
{
    public partial class EHSContractList : Page
    {
        /// <summary>
        /// Holds the strings of the ContractList section in the default language, read through the
        /// APS connection string. Page_Load calls Load on it before any GetValue.
        /// </summary>
        private StringsContainer container = new StringsContainer("APSWebPanel", "ContractList", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        /// <summary>
        /// Same source but the General section. It supplies the shared messages (server offline,
        /// version checks), the sign-out text, the app title and all calendar labels.
        /// </summary>
        private StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        /// <summary>
        /// English defaults. Page_Load overwrites each of these from the two containers before it
        /// is used in any output.
        /// </summary>
        private string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
        /// <summary>
        /// The {0} slot is filled through String.Format when the database version check fails.
        /// </summary>
        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        private string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        private string rsSignOut = "sign out";
        private string rsAppTitle = "APS Web Panel";
        /// <summary>
        /// Used in the "-- all --" placeholder of both date boxes and in the first dropdown
        /// entries, which all stand for no filter on that field.
        /// </summary>
        private string rsAll = "all";
        private string rsUserContractsOverview = "Registered visits overview";
        private string rsNoContracts = "There are no ongoing or scheduled registered visits.";
        /// <summary>
        /// Label for the From date in the stacked rows used on smaller screens (slot 4 of the row
        /// markup).
        /// </summary>
        private string rsListTerm = "Term";
        private string rsListFrom = "From";
        private string rsListTo = "To";
        private string rsListContractName = "Contract";
        private string rsListCompanyName = "Company";
        private string rsListStatus = "Status";
        private string rsListUsers = "Users";
        private string rsApply = "Apply";
        /// <summary>
        /// A row tooltip starts with this text when the user holds a permission for every activity
        /// of the visit, and with rsViewContract otherwise. The link target is the same in both
        /// cases.
        /// </summary>
        private string rsEditContract = "Edit registered visit";
        private string rsViewContract = "View registered visit";
        private string rsNewContract = "New registered visit";
        /// <summary>
        /// These prefixes are followed by comma-separated names. The No... variants replace them
        /// when the visit has no activities or no members.
        /// </summary>
        private string rsActivitiesToolTip = "Activities: ";
        private string rsMembersToolTip = "Members: ";
        private string rsNoActivitiesToolTip = "No activities assigned";
        private string rsNoMembersToolTip = "No members assigned";

        /// <summary>
        /// Calendar labels. Page_Load reads them from the General container and copies each into
        /// the matching hpRDT control.
        /// </summary>
        private string rsRDTDone = "Done";
        private string rsRDTPrev = "Prev";
        private string rsRDTNext = "Next";
        private string rsRDTToday = "Today";
        private string rsRDTJanuary = "January";
        private string rsRDTFebruary = "February";
        private string rsRDTMarch = "March";
        private string rsRDTApril = "April";
        private string rsRDTMay = "May";
        private string rsRDTJune = "June";
        private string rsRDTJuly = "July";
        private string rsRDTAugust = "August";
        private string rsRDTSeptember = "September";
        private string rsRDTOctober = "October";
        private string rsRDTNovember = "November";
        private string rsRDTDecember = "December";
        private string rsRDTJan_3l = "Jan";
        private string rsRDTFeb_3l = "Feb";
        private string rsRDTMar_3l = "Mar";
        private string rsRDTApr_3l = "Apr";
        private string rsRDTMay_3l = "May";
        private string rsRDTJun_3l = "Jun";
        private string rsRDTJul_3l = "Jul";
        private string rsRDTAug_3l = "Aug";
        private string rsRDTSep_3l = "Sep";
        private string rsRDTOct_3l = "Oct";
        private string rsRDTNov_3l = "Nov";
        private string rsRDTDec_3l = "Dec";
        private string rsRDTMonday = "Monday";
        private string rsRDTTuesday = "Tuesday";
        private string rsRDTWednesday = "Wednesday";
        private string rsRDTThursday = "Thursday";
        private string rsRDTFriday = "Friday";
        private string rsRDTSaturday = "Saturday";
        private string rsRDTSunday = "Sunday";
        private string rsRDTMon_3l = "Mon";
        private string rsRDTTue_3l = "Tue";
        private string rsRDTWed_3l = "Wed";
        private string rsRDTThu_3l = "Thu";
        private string rsRDTFri_3l = "Fri";
        private string rsRDTSat_3l = "Sat";
        private string rsRDTSun_3l = "Sun";
        private string rsRDTMo_2l = "Mo";
        private string rsRDTTu_2l = "Tu";
        private string rsRDTWe_2l = "We";
        private string rsRDTTh_2l = "Th";
        private string rsRDTFr_2l = "Fr";
        private string rsRDTSa_2l = "Sa";
        private string rsRDTSu_2l = "Su";
        private string rsRDTWeek_2l = "Wk";

        //---------------------------------------------------------------------------
        protected void Page_Load(object sender, EventArgs e)
        {
            bool isOnline = false;
            bool minDBVersionCorrect = false;
            bool minAppVersionCorrect = false;
            try
            {
                // Both containers must load before any GetValue call. A failure in either load, or
                // in any lookup in this block, redirects to Default.aspx with the exception text
                // and stops the method.
                container.Load();
                generalContainer.Load();
                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");

                // Page-specific texts come from the ContractList container; the general texts
                // above come from General.
                rsUserContractsOverview = container.GetValue("UserContractsOverview");
                rsNoContracts = container.GetValue("NoContracts");
                rsListTerm = container.GetValue("ListTerm");
                rsListFrom = container.GetValue("ListFrom");
                rsListTo = container.GetValue("ListTo");
                rsAll = container.GetValue("all");
                rsApply = container.GetValue("Apply");
                rsListContractName = container.GetValue("ListContractName");
                rsListCompanyName = container.GetValue("ListCompanyName");
                rsListStatus = container.GetValue("ListStatus");
                rsListUsers = container.GetValue("ListUsers");
                rsEditContract = container.GetValue("EditContract");
                rsViewContract = container.GetValue("ViewContract");
                rsNewContract = container.GetValue("NewContract");
                rsActivitiesToolTip = container.GetValue("ActivitiesToolTip");
                rsMembersToolTip = container.GetValue("MembersToolTip");
                rsNoActivitiesToolTip = container.GetValue("NoActivitiesToolTip");
                rsNoMembersToolTip = container.GetValue("NoMembersToolTip");
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            try
            {
                // Reads the server's online flag and the two version flags. GetLltResult is called
                // once for each flag, and any exception redirects to Default.aspx like the string
                // loading above.
                isOnline = Foundation.DatabaseCfg.APSServerOnline;
                minDBVersionCorrect = DatabaseCfg.GetLltResult().DBVersionSufficient;
                minAppVersionCorrect = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // Each failed check is handed to Info.Redirect with its own message type: LowDBVersion
            // for both version checks, and Warning for an offline server.
            if (!minDBVersionCorrect)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", String.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            if (!minAppVersionCorrect)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", String.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            if (!isOnline)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);
            }

            // When APSWeb.Cfg.EHSEnabled is false, the user is sent back to Default.aspx instead
            // of seeing this page.
            if (!APSWeb.Cfg.EHSEnabled)
            {
                Response.Redirect("Default.aspx");
            }

            // This one database object serves every load in this request. It is opened here
            // because the user lookup below needs it.
            IDDatabase database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
            database.Open();

            IDPerson loggedInsUser = null;
            try
            {
                // Reads the signed-in person for this request. An exception redirects with its
                // message; a null result leads to the Logout.aspx branch at the end.
                loggedInsUser = Foundation.App.GetLoggedInUserData(this, database);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }
            // Stored on the database object that every load below then uses.
            database.LoggedInUser = loggedInsUser;

            if (loggedInsUser != null)
            {
                // The top bar shows the person's ToString text next to the translated sign-out
                // text and the application name.
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(loggedInsUser.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);

                var menuItems = CommonResources.GetMenuItems();

                // The mobile bar and the side bar are built from the same menu items; the mobile
                // bar also gets the translation options string.
                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(menuItems, Foundation.CommonResources.OptionsString(
                    CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(menuItems);

                // The page heading is rendered at level 4, not as a link.
                MainHeading.Text = Foundation.CommonResources.GetHeading(rsUserContractsOverview, 4, false);

                // This Literal is used only by the empty-list branch; the row loop creates a fresh
                // Literal for each row.
                Literal literal = new Literal();

                new EHSContractStatus().LoadStrings();


                // Every id the query returns is loaded in full, with no paging. Each visit costs
                // one load plus separate queries for its members, statuses, activities and folder.
                List<int> contractIds = database.EHSContractGetIdList(false, true, false);
                List<EHSContract> contracts = new List<EHSContract>();

                foreach (int id in contractIds)
                {
                    EHSContract contract = database.EHSContractLoad(id);
                    // The three link lists are rebuilt here from their own tables, replacing
                    // whatever EHSContractLoad put in them.
                    contract.Id_EHSContractStatusList = new List<Link>();
                    contract.Id_MemberList = new List<Link>();

                    // Each member relationship contributes its IdRight as a person id. The rows
                    // later count these ids and resolve each one with GetIDPerson for the tooltip.
                    var members = database.EHSContractMemberGetIdList_idContract(false, contract.Id);
                    foreach (var member in members)
                    {
                        contract.Id_MemberList.Add(new Link(member.IdRight));
                    }

                    foreach (int statusId in database.EHSContractStatusGetIdList_idContract(contract.Id, false))
                    {
                        // Each status link keeps the loaded EHSContractStatus in Tag. That way the
                        // current-status pick below can read EHSStatus and DateTime without
                        // another query.
                        Link contractStatusLink = new Link();
                        contractStatusLink.Id = statusId;
                        contractStatusLink.Tag = database.EHSContractStatusLoad(statusId);
                        contract.Id_EHSContractStatusList.Add(contractStatusLink);
                    }

                    // Activity relationships carry the activity id on their IdLeft side. These ids
                    // are later checked against permissionIds and loaded again by name for the
                    // tooltip.
                    List<Relationship> links = database.EHSWork_ContractLoad_Contract(contract.Id);
                    contract.Id_EHSWorkList = new List<Link>();
                    foreach (Relationship rel in links)
                    {
                        contract.Id_EHSWorkList.Add(new Link(rel.IdLeft));
                    }

                    // Picks the current status: the latest DateTime among the statuses other than
                    // Created, then the first status in list order with that DateTime. With
                    // Created at day 1, Suggestion at day 3 and Accepted at day 5, maxDateTime is
                    // day 5 and Tag becomes the Accepted status. Each visit needs at least one
                    // non-Created status, or Max gets an empty sequence and throws
                    // InvalidOperationException.
                    DateTime maxDateTime = contract.Id_EHSContractStatusList.Where(x => (((EHSContractStatus)x.Tag).EHSStatus != EHSStatuses.Created)).Max(x => ((EHSContractStatus)x.Tag).DateTime);
                    contract.Tag = ((EHSContractStatus)contract.Id_EHSContractStatusList.First(x => ((EHSContractStatus)x.Tag).DateTime == maxDateTime).Tag);

                    // Tag2 keeps the folder's Name and is used only by the company sort. The rows
                    // and the company dropdown show CompanyName instead whenever it is set.
                    contract.Tag2 = database.LoadIDStromItem(contract.Id_Folder).Name;

                    contracts.Add(contract);
                }

                // The loop below adds each permission's Id_EHSWork to permissionIds, and the rows
                // check their activity ids against that list.
                List<int> filteredContractsIds = database.EHSRequestPermissionGetIdList_idOsoba(loggedInsUser.Id, false, true);
                var permissionIds = new List<int>();
                // Each permission is loaded separately. Duplicate activity ids in permissionIds
                // make no difference because the list is only searched with Contains.
                foreach (int filteredContractsId in filteredContractsIds)
                {
                    EHSRequestPermission filteredContract = database.EHSRequestPermissionLoad(filteredContractsId);
                    permissionIds.Add(filteredContract.Id_EHSWork);
                }

                CommonResources.EHSContractsOrderBy orderBy;
                // The sort state comes from Session, where SetSortOrder writes it. Without it a
                // new EHSContractsOrderBy is used, and any option the switch does not list falls
                // to its default branch.
                if (Session["EHSContractList_OrderBy"] != null)
                {
                    orderBy = (CommonResources.EHSContractsOrderBy)Session["EHSContractList_OrderBy"];
                }
                else
                {
                    orderBy = new CommonResources.EHSContractsOrderBy();
                }

                // The header captions start plain. Only the active sort column gets " ▼" or " ▲"
                // appended, and these captions go onto the header buttons further down.
                string fromTermString = rsListFrom;
                string toTermString = rsListTo;
                string companyString = rsListCompanyName;
                string contractNameString = rsListContractName;
                string statusString = rsListStatus;
                string usersString = rsListUsers;
                switch (orderBy.sortOptions)
                {
                    case CommonResources.EHSContractSortOptions.From:
                        if (orderBy.sortOrder == CommonResources.SortOrder.Descending)
                        {
                            // Descending by From puts the latest start first; the To case below
                            // works the same way on end dates.
                            contracts = contracts.OrderByDescending(x => x.From).ToList();
                            fromTermString = fromTermString + " ▼";
                        }
                        else
                        {
                            contracts = contracts.OrderBy(x => x.From).ToList();
                            fromTermString = fromTermString + " ▲";
                        }
                        break;
                    case CommonResources.EHSContractSortOptions.To:
                        if (orderBy.sortOrder == CommonResources.SortOrder.Descending)
                        {
                            contracts = contracts.OrderByDescending(x => x.To).ToList();
                            toTermString = toTermString + " ▼";
                        }
                        else
                        {
                            contracts = contracts.OrderBy(x => x.To).ToList();
                            toTermString = toTermString + " ▲";
                        }
                        break;
                    case CommonResources.EHSContractSortOptions.CompanyName:
                        if (orderBy.sortOrder == CommonResources.SortOrder.Descending)
                        {
                            // Cast to string because Tag2 is an object. OrderBy then compares the
                            // strings with the default culture-aware comparer.
                            contracts = contracts.OrderByDescending(x => (string)x.Tag2).ToList();
                            companyString = companyString + " ▼";
                        }
                        else
                        {
                            contracts = contracts.OrderBy(x => (string)x.Tag2).ToList();
                            companyString = companyString + " ▲";
                        }
                        break;
                    case CommonResources.EHSContractSortOptions.ContractName:
                        if (orderBy.sortOrder == CommonResources.SortOrder.Descending)
                        {
                            // Sorts by the visit's own Name, the same text shown in the name
                            // column.
                            contracts = contracts.OrderByDescending(x => x.Name).ToList();
                            contractNameString = contractNameString + " ▼";
                        }
                        else
                        {
                            contracts = contracts.OrderBy(x => x.Name).ToList();
                            contractNameString = contractNameString + " ▲";
                        }
                        break;
                    case CommonResources.EHSContractSortOptions.Status:
                        if (orderBy.sortOrder == CommonResources.SortOrder.Descending)
                        {
                            // Status sorts only on whether the status is Accepted (key 1) or not
                            // (key 0). Ascending puts every non-Accepted visit before the Accepted
                            // ones. Inside each group the loaded order is kept, because LINQ
                            // OrderBy is stable.
                            contracts = contracts.OrderByDescending(x => ((EHSContractStatus)x.Tag).EHSStatus == EHSStatuses.Accepted ? 1 : 0).ToList();
                            statusString = statusString + " ▼";
                        }
                        else
                        {
                            contracts = contracts.OrderBy(x => ((EHSContractStatus)x.Tag).EHSStatus == EHSStatuses.Accepted ? 1 : 0).ToList();
                            statusString = statusString + " ▲";
                        }
                        break;
                    case CommonResources.EHSContractSortOptions.Users:
                        if (orderBy.sortOrder == CommonResources.SortOrder.Descending)
                        {
                            // Sorts by member count only, so visits with equal counts keep their
                            // relative order.
                            contracts = contracts.OrderByDescending(x => x.Id_MemberList.Count).ToList();
                            usersString = usersString + " ▼";
                        }
                        else
                        {
                            contracts = contracts.OrderBy(x => x.Id_MemberList.Count).ToList();
                            usersString = usersString + " ▲";
                        }
                        break;
                    default:
                        // With no column chosen, non-Accepted visits come first, then Accepted
                        // ones, each group ordered by From ascending, and no header gets an arrow.
                        // For example, Accepted from day 2, Suggestion from day 5 and Suggestion
                        // from day 1 come out as day 1, day 5, day 2.
                        contracts = contracts.OrderBy(x => ((EHSContractStatus)x.Tag).EHSStatus == EHSStatuses.Accepted ? 1 : 0).ThenBy(x => x.From).ToList();
                        break;
                }


                // Calendar labels are read from the General container that was loaded at the top
                // of Page_Load.
                rsRDTDone = generalContainer.GetValue("Calendar_Done");
                rsRDTPrev = generalContainer.GetValue("Calendar_Previous");
                rsRDTNext = generalContainer.GetValue("Calendar_Next");
                rsRDTToday = generalContainer.GetValue("Calendar_Today");

                rsRDTJanuary = generalContainer.GetValue("January");
                rsRDTFebruary = generalContainer.GetValue("February");
                rsRDTMarch = generalContainer.GetValue("March");
                rsRDTApril = generalContainer.GetValue("April");
                rsRDTMay = generalContainer.GetValue("May");
                rsRDTJune = generalContainer.GetValue("June");
                rsRDTJuly = generalContainer.GetValue("July");
                rsRDTAugust = generalContainer.GetValue("August");
                rsRDTSeptember = generalContainer.GetValue("September");
                rsRDTOctober = generalContainer.GetValue("October");
                rsRDTNovember = generalContainer.GetValue("November");
                rsRDTDecember = generalContainer.GetValue("December");

                rsRDTJan_3l = generalContainer.GetValue("January_3l");

                rsRDTFeb_3l = generalContainer.GetValue("February_3l");

                rsRDTMar_3l = generalContainer.GetValue("March_3l");

                rsRDTApr_3l = generalContainer.GetValue("April_3l");

                rsRDTMay_3l = generalContainer.GetValue("May_3l");

                rsRDTJun_3l = generalContainer.GetValue("June_3l");

                rsRDTJul_3l = generalContainer.GetValue("July_3l");

                rsRDTAug_3l = generalContainer.GetValue("August_3l");

                rsRDTSep_3l = generalContainer.GetValue("September_3l");

                rsRDTOct_3l = generalContainer.GetValue("October_3l");

                rsRDTNov_3l = generalContainer.GetValue("November_3l");

                rsRDTDec_3l = generalContainer.GetValue("December_3l");

                rsRDTMonday = generalContainer.GetValue("Monday");
                rsRDTTuesday = generalContainer.GetValue("Tuesday");
                rsRDTWednesday = generalContainer.GetValue("Wednesday");
                rsRDTThursday = generalContainer.GetValue("Thursday");
                rsRDTFriday = generalContainer.GetValue("Friday");
                rsRDTSaturday = generalContainer.GetValue("Saturday");
                rsRDTSunday = generalContainer.GetValue("Sunday");

                rsRDTMon_3l = generalContainer.GetValue("Monday_3l");

                rsRDTTue_3l = generalContainer.GetValue("Tuesday_3l");

                rsRDTWed_3l = generalContainer.GetValue("Wednesday_3l");

                rsRDTThu_3l = generalContainer.GetValue("Thursday_3l");

                rsRDTFri_3l = generalContainer.GetValue("Friday_3l");

                rsRDTSat_3l = generalContainer.GetValue("Saturday_3l");

                rsRDTSun_3l = generalContainer.GetValue("Sunday_3l");

                rsRDTMo_2l = generalContainer.GetValue("Monday_2l");

                rsRDTTu_2l = generalContainer.GetValue("Tuesday_2l");

                rsRDTWe_2l = generalContainer.GetValue("Wednesday_2l");

                rsRDTTh_2l = generalContainer.GetValue("Thursday_2l");

                rsRDTFr_2l = generalContainer.GetValue("Friday_2l");

                rsRDTSa_2l = generalContainer.GetValue("Saturday_2l");

                rsRDTSu_2l = generalContainer.GetValue("Sunday_2l");

                rsRDTWeek_2l = generalContainer.GetValue("Calendar_Week_2l");


                // Copying the labels into the hpRDT controls' Value puts the translated calendar
                // texts into the rendered page for the client side to use.
                hpRDTDone.Value = rsRDTDone;
                hpRDTPrev.Value = rsRDTPrev;
                hpRDTNext.Value = rsRDTNext;
                hpRDTToday.Value = rsRDTToday;

                hpRDTJanuary.Value = rsRDTJanuary;
                hpRDTFebruary.Value = rsRDTFebruary;
                hpRDTMarch.Value = rsRDTMarch;
                hpRDTApril.Value = rsRDTApril;
                hpRDTMay.Value = rsRDTMay;
                hpRDTJune.Value = rsRDTJune;
                hpRDTJuly.Value = rsRDTJuly;
                hpRDTAugust.Value = rsRDTAugust;
                hpRDTSeptember.Value = rsRDTSeptember;
                hpRDTOctober.Value = rsRDTOctober;
                hpRDTNovember.Value = rsRDTNovember;
                hpRDTDecember.Value = rsRDTDecember;

                hpRDTJan_3l.Value = rsRDTJan_3l;
                hpRDTFeb_3l.Value = rsRDTFeb_3l;
                hpRDTMar_3l.Value = rsRDTMar_3l;
                hpRDTApr_3l.Value = rsRDTApr_3l;
                hpRDTMay_3l.Value = rsRDTMay_3l;
                hpRDTJun_3l.Value = rsRDTJun_3l;
                hpRDTJul_3l.Value = rsRDTJul_3l;
                hpRDTAug_3l.Value = rsRDTAug_3l;
                hpRDTSep_3l.Value = rsRDTSep_3l;
                hpRDTOct_3l.Value = rsRDTOct_3l;
                hpRDTNov_3l.Value = rsRDTNov_3l;
                hpRDTDec_3l.Value = rsRDTDec_3l;

                hpRDTSunday.Value = rsRDTSunday;
                hpRDTMonday.Value = rsRDTMonday;
                hpRDTTuesday.Value = rsRDTTuesday;
                hpRDTWednesday.Value = rsRDTWednesday;
                hpRDTThursday.Value = rsRDTThursday;
                hpRDTFriday.Value = rsRDTFriday;
                hpRDTSaturday.Value = rsRDTSaturday;

                hpRDTSun_3l.Value = rsRDTSun_3l;
                hpRDTMon_3l.Value = rsRDTMon_3l;
                hpRDTTue_3l.Value = rsRDTTue_3l;
                hpRDTWed_3l.Value = rsRDTWed_3l;
                hpRDTThu_3l.Value = rsRDTThu_3l;
                hpRDTFri_3l.Value = rsRDTFri_3l;
                hpRDTSat_3l.Value = rsRDTSat_3l;

                hpRDTSu_2l.Value = rsRDTSu_2l;
                hpRDTMo_2l.Value = rsRDTMo_2l;
                hpRDTTu_2l.Value = rsRDTTu_2l;
                hpRDTWe_2l.Value = rsRDTWe_2l;
                hpRDTTh_2l.Value = rsRDTTh_2l;
                hpRDTFr_2l.Value = rsRDTFr_2l;
                hpRDTSa_2l.Value = rsRDTSa_2l;
                hpRDTWeek_2l.Value = rsRDTWeek_2l;

                // This checks the unfiltered list. With no visits at all, the filter row is hidden
                // and a message heading is shown. If visits exist but the filter matches none, the
                // headers and filter stay and no rows follow.
                if (contracts.Count > 0)
                {
                    //Sorting
                    fromButton.Text = fromTermString;
                    // Captions computed by the sort switch, so the active column shows its arrow.
                    toButton.Text = toTermString;
                    contractNameButton.Text = contractNameString;
                    companyNameButton.Text = companyString;
                    statusButton.Text = statusString;
                    usersButton.Text = usersString;

                    //Filtering
                    if (!IsPostBack)
                    {
                        // The filter controls are filled only on the first GET. On a postback, the
                        // user's entries must stay until the click handler reads them, because
                        // Page_Load runs before that handler. The handlers then redirect to a
                        // fresh GET, which restores the controls from Session here.
                        tbFrom.Attributes.Add("placeholder", "-- " + rsAll + " --");
                        // The new-password value keeps browsers from offering saved entries in the
                        // date boxes.
                        tbFrom.Attributes.Add("autocomplete", "new-password");
                        if (Session["EHSContractList_Filter_From"] != null)
                        {
                            // The date is shown in the same invariant yyyy/MM/dd form that
                            // ApplyFilter parses, so an unchanged box parses back to the same
                            // date.
                            tbFrom.Text = ((DateTime)Session["EHSContractList_Filter_From"]).ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                        }

                        tbTo.Attributes.Add("placeholder", "-- " + rsAll + " --");
                        tbTo.Attributes.Add("autocomplete", "new-password");
                        if (Session["EHSContractList_Filter_To"] != null)
                        {
                            tbTo.Text = ((DateTime)Session["EHSContractList_Filter_To"]).ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                        }

                        // The list holds one entry per distinct folder among all loaded visits,
                        // not only the filtered ones, so it stays complete while a filter is
                        // active. Find on Item1 skips folders already added.
                        List<Tuple<int, string>> companies = new List<Tuple<int, string>>();
                        foreach (EHSContract visit in contracts)
                        {
                            if (companies.Find(x => x.Item1 == visit.Id_Folder) == null)
                            {
                                IDFolder folder = database.LoadIDStromItem(visit.Id_Folder);
                                // Shows CompanyName, or the folder Name when CompanyName is empty,
                                // matching the company column of the rows.
                                companies.Add(new Tuple<int, string>(folder.Id, (string.IsNullOrEmpty(folder.CompanyName) ? folder.Name : folder.CompanyName)));
                            }
                        }
                        // The names are sorted before the all entry with id 0 is inserted, so the
                        // all entry stays first.
                        companies = companies.OrderBy(x => x.Item2).ToList();
                        companies.Insert(0, new Tuple<int, string>(0, "-- " + rsAll + " --"));
                        ddlCompanyName.DataSource = companies;
                        ddlCompanyName.DataTextField = "Item2";
                        ddlCompanyName.DataValueField = "Item1";
                        ddlCompanyName.DataBind();
                        // A stored company id that no longer matches any visit's folder is removed
                        // from Session, and the dropdown falls back to all. The company filter
                        // below is then skipped as well.
                        if (Session["EHSContractList_Filter_CompanyId"] != null)
                        {
                            int selectedId = (int)Session["EHSContractList_Filter_CompanyId"];
                            if (companies.Find(x => x.Item1 == selectedId) != null)
                            {
                                // Appending "" turns the id into the same value string that
                                // DataValueField produced from Item1.
                                ddlCompanyName.SelectedValue = selectedId + "";
                            }
                            else
                            {
                                Session["EHSContractList_Filter_CompanyId"] = null;
                                ddlCompanyName.SelectedValue = "0";
                            }
                        }
                        else
                        {
                            ddlCompanyName.SelectedValue = "0";
                        }

                        // Only Accepted and Suggestion can be chosen. The id 0 stands for all, and
                        // the filter below skips it.
                        List<Tuple<int, string>> status = new List<Tuple<int, string>>();
                        status.Add(new Tuple<int, string>(0, "-- " + rsAll + " --"));
                        status.Add(new Tuple<int, string>((int)EHSStatuses.Accepted, App.GetEHSStatusString(container, EHSStatuses.Accepted)));
                        status.Add(new Tuple<int, string>((int)EHSStatuses.Suggestion, App.GetEHSStatusString(container, EHSStatuses.Suggestion)));
                        ddlStatus.DataSource = status;
                        ddlStatus.DataTextField = "Item2";
                        ddlStatus.DataValueField = "Item1";
                        ddlStatus.DataBind();
                        if (Session["EHSContractList_Filter_StatusId"] != null)
                        {
                            int selectedId = (int)Session["EHSContractList_Filter_StatusId"];
                            if (status.Find(x => x.Item1 == selectedId) != null)
                            {
                                ddlStatus.SelectedValue = selectedId + "";
                            }
                            else
                            {
                                Session["EHSContractList_Filter_StatusId"] = null;
                                ddlStatus.SelectedValue = "0";
                            }
                        }
                        else
                        {
                            ddlStatus.SelectedValue = "0";
                        }
                    }

                    // The Apply caption is set on every load, postbacks included.
                    buttonApply.Text = rsApply;

                    // The filters run on the already sorted list, so the rows keep the chosen
                    // order. Each stored value narrows the list in turn; a null value, or 0 for
                    // company and status, leaves it unchanged.
                    List<EHSContract> filteredContracts = new List<EHSContract>();
                    if (Session["EHSContractList_Filter_From"] != null)
                    {
                        // Keeps visits that start on or after the From date. The To check below
                        // keeps visits that end on or before the To date, so only visits lying
                        // wholly inside the range remain. With From on the 10th and To on the
                        // 20th, a visit from the 9th to the 12th is dropped. Both bounds are
                        // midnight values from the parse, so a To that carries a later time on the
                        // 20th compares as greater.
                        filteredContracts = contracts.Where(x => x.From >= (DateTime)Session["EHSContractList_Filter_From"]).ToList();
                    }
                    else
                    {
                        filteredContracts = contracts;
                    }

                    if (Session["EHSContractList_Filter_To"] != null)
                    {
                        filteredContracts = filteredContracts.Where(x => x.To <= (DateTime)Session["EHSContractList_Filter_To"]).ToList();
                    }

                    if (Session["EHSContractList_Filter_CompanyId"] != null && (int)Session["EHSContractList_Filter_CompanyId"] != 0)
                    {
                        // The company filter matches on the folder id, the Item1 of the chosen
                        // dropdown entry.
                        filteredContracts = filteredContracts.Where(x => x.Id_Folder == (int)Session["EHSContractList_Filter_CompanyId"]).ToList();
                    }

                    if (Session["EHSContractList_Filter_StatusId"] != null && (int)Session["EHSContractList_Filter_StatusId"] != 0)
                    {
                        // Compares against the current status held in Tag, the same status the
                        // Status column shows.
                        filteredContracts = filteredContracts.Where(x => (int)((EHSContractStatus)x.Tag).EHSStatus == (int)Session["EHSContractList_Filter_StatusId"]).ToList();
                    }


                    // Flipped before each row is built, so the first row gets row_odd, the second
                    // row_even, and so on.
                    bool changer = true;
                    foreach (EHSContract contract in filteredContracts)
                    {
                        // Starts true and turns false as soon as one activity is missing from
                        // permissionIds, so a visit with no activities stays fully editable.
                        bool isFullyEditable = true;
                        IDFolder folder = database.LoadIDStromItem(contract.Id_Folder);
                        // The company shown in the row uses the same fallback as the dropdown.
                        string companyName = (string.IsNullOrEmpty(folder.CompanyName) ? folder.Name : folder.CompanyName);

                        // Each name is HTML-encoded and appended with ", ", and the last two
                        // characters are then cut. Activities A and B give "Activities: A, B, ",
                        // and Substring leaves "Activities: A, B". The cut runs only when at least
                        // one name was added, so the no-activities text stays whole.
                        string tooltipActivities = (contract.Id_EHSWorkList.Count > 0 ? rsActivitiesToolTip : rsNoActivitiesToolTip);
                        if (contract.Id_EHSWorkList.Count > 0)
                        {
                            foreach (Link workId in contract.Id_EHSWorkList)
                            {
                                // Each activity is loaded again by id just for its name, and the
                                // same loop decides isFullyEditable.
                                tooltipActivities = tooltipActivities + System.Web.HttpUtility.HtmlEncode(database.EHSWorkLoad(workId.Id).Name) + ", ";
                                if (!permissionIds.Contains(workId.Id))
                                {
                                    isFullyEditable = false;
                                }
                            }
                            tooltipActivities = tooltipActivities.Substring(0, tooltipActivities.Length - 2);
                        }

                        // Built like the activity tooltip. Both tooltips are later placed after
                        // the edit or view text and a <br/>, then encoded with HtmlAttributeEncode
                        // for the title attribute.
                        string tooltipUsers = (contract.Id_MemberList.Count > 0 ? rsMembersToolTip : rsNoMembersToolTip);
                        if (contract.Id_MemberList.Count > 0)
                        {
                            foreach (Link memberId in contract.Id_MemberList)
                            {
                                // Members are shown by GetIDPerson(...).ToString(), the same form
                                // the top bar uses for the signed-in user.
                                tooltipUsers = tooltipUsers + System.Web.HttpUtility.HtmlEncode(database.GetIDPerson(memberId.Id).ToString()) + ", ";
                            }
                            tooltipUsers = tooltipUsers.Substring(0, tooltipUsers.Length - 2);
                        }
                        changer = !changer;
                        // Each row's markup covers two layouts: a wide row for large screens, and
                        // stacked label/value rows hidden there. Each field appears once as a
                        // tooltip span for non-touch devices and once as a plain link for touch
                        // devices.
                        literal = new Literal();
                        // The string is interpolated ($) and then passed to string.Format. {{n}}
                        // is the interpolation escape, so interpolation yields plain {n} slots
                        // that string.Format then fills, and a literal brace in this markup would
                        // need four braces. Slots: 0 From, 14 To, 1 name, 16 company, 2 status
                        // text, 3 member count, 4–7 and 15 the stacked-row labels, 8 row class, 10
                        // and 13 the activity and member tooltips, 11 an empty string, 12 the
                        // EditEHSContract.aspx link with the visit id.
                        literal.Text = string.Format($@"
                            <div class=""row show-for-large-up {{8}}"">
                                <div class=""large-2 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{{10}}"">
                                            <a href=""{{12}}"">{{11}}</a>
                                            <a class=""LinkInH5"" href=""{{12}}"">{{0}}</a>
                                        </span>
                                    </h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6>
                                        <a href=""{{12}}"">{{11}}</a>
                                        <a class=""LinkInH5"" href=""{{12}}"">{{0}}</a>
                                    </h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{{10}}"">
                                            <a href=""{{12}}"">{{11}}</a>
                                            <a class=""LinkInH5"" href=""{{12}}"">{{14}}</a>
                                        </span>
                                    </h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6>
                                        <a href=""{{12}}"">{{11}}</a>
                                        <a class=""LinkInH5"" href=""{{12}}"">{{14}}</a>
                                    </h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{{10}}""><a class=""LinkInH5"" href=""{{12}}"">{{16}}</a></span></h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{{12}}"">{{16}}</a></h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{{10}}""><a class=""LinkInH5"" href=""{{12}}"">{{1}}</a></span></h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{{12}}"">{{1}}</a></h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{{10}}""><a class=""LinkInH5"" href=""{{12}}"">{{2}}</a></span></h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{{12}}"">{{2}}</a></h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{{13}}""><a class=""LinkInH5"" href=""{{12}}"">{{3}}</a></span></h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{{12}}"">{{3}}</a></h6>
                                </div>
                            </div>

                            <div class=""row hide-for-large-up {{8}}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{{4}}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{{10}}""><a class=""LinkInH5"" href=""{{12}}"">{{0}}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6>
                                        <a href=""{{12}}"">{{11}}</a>
                                        <a class=""LinkInH5"" href=""{{12}}"">{{0}}</a>
                                    </h6>
                                </div>
                            </div>

                            <div class=""row hide-for-large-up {{8}}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{{15}}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{{10}}""><a class=""LinkInH5"" href=""{{12}}"">{{16}}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{{12}}"">{{16}}</a></h6>
                                </div>
                            </div>

                            <div class=""row hide-for-large-up {{8}}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{{5}}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{{10}}""><a class=""LinkInH5"" href=""{{12}}"">{{1}}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{{12}}"">{{1}}</a></h6>
                                </div>
                            </div>

                            <div class=""row hide-for-large-up {{8}}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{{6}}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{{10}}""><a class=""LinkInH5"" href=""{{12}}"">{{2}}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{{12}}"">{{2}}</a></h6>
                                </div>

                            </div>
                            <div class=""row hide-for-large-up {{8}}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{{7}}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{{13}}""><a class=""LinkInH5"" href=""{{12}}"">{{3}}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{{12}}"">{{3}}</a></h6>
                                </div>
                            </div>
                        ", contract.From.ToShortDateString(), System.Web.HttpUtility.HtmlEncode(contract.Name), App.GetEHSStatusString(container, ((EHSContractStatus)contract.Tag).EHSStatus), contract.Id_MemberList.Count, rsListTerm, rsListCompanyName, rsListStatus, rsListUsers, (changer ? "row_even" : "row_odd"), contract.Id, System.Web.HttpUtility.HtmlAttributeEncode(isFullyEditable ? rsEditContract + "<br/>" + tooltipActivities : rsViewContract + "<br/>" + tooltipActivities), string.Empty, String.Format("EditEHSContract.aspx?ContractId={0}", contract.Id), System.Web.HttpUtility.HtmlAttributeEncode(isFullyEditable ? rsEditContract + "<br/>" + tooltipUsers : rsViewContract + "<br/>" + tooltipUsers), contract.To.ToShortDateString(), rsListCompanyName, System.Web.HttpUtility.HtmlEncode(companyName));
                        // Rows are added as separate controls in the order of filteredContracts.
                        MainContent.Controls.Add(literal);
                    }
                }
                else
                {
                    // Hides the filter controls. The dropdowns then stay unbound, which
                    // ApplyFilter detects through their item counts.
                    filterRow.Attributes["class"] = "hide";
                    // Shows the no-visits text as a level 6 heading in the shared Literal.
                    literal.Text = Foundation.CommonResources.GetHeading(rsNoContracts, 6, false);
                    MainContent.Controls.Add(literal);
                }

                // The New button's handler is attached on every load, postbacks included. ASP.NET
                // raises Click after Page_Load, so the handler must be present by then.
                newButton.Text = rsNewContract;
                newButton.Click += new EventHandler(NewButton_Click);
            }
            else
            {
                // No signed-in person was found, so the session is ended through Logout.aspx.
                Response.Redirect("Logout.aspx");
            }
        }

        //---------------------------------------------------------------------------
        void NewButton_Click(object sender, EventArgs e)
        {
            // Opens the edit page with ContractId=0, the id this page passes for a new visit.
            Response.Redirect("EditEHSContract.aspx?ContractId=0");
        }

        /// <summary>
        /// Each header click saves the sort and any filter entries typed but not yet applied. It
        /// then redirects to the same URL: Page_Load already ran for this postback with the old
        /// state, and the GET renders again with the new state.
        /// </summary>
        protected void fromButton_Click(object sender, EventArgs e)
        {
            SetSortOrder(CommonResources.EHSContractSortOptions.From);
            ApplyFilter();
            Response.Redirect(Request.RawUrl);
        }

        protected void toButton_Click(object sender, EventArgs e)
        {
            SetSortOrder(CommonResources.EHSContractSortOptions.To);
            ApplyFilter();
            Response.Redirect(Request.RawUrl);
        }

        protected void companyNameButton_Click(object sender, EventArgs e)
        {
            SetSortOrder(CommonResources.EHSContractSortOptions.CompanyName);
            ApplyFilter();
            Response.Redirect(Request.RawUrl);
        }

        protected void contractNameButton_Click(object sender, EventArgs e)
        {
            SetSortOrder(CommonResources.EHSContractSortOptions.ContractName);
            ApplyFilter();
            Response.Redirect(Request.RawUrl);
        }

        protected void statusButton_Click(object sender, EventArgs e)
        {
            SetSortOrder(CommonResources.EHSContractSortOptions.Status);
            ApplyFilter();
            Response.Redirect(Request.RawUrl);
        }

        protected void usersButton_Click(object sender, EventArgs e)
        {
            // The Users header works like the others; its first click sorts by member count
            // descending.
            SetSortOrder(CommonResources.EHSContractSortOptions.Users);
            ApplyFilter();
            Response.Redirect(Request.RawUrl);
        }

        /// <summary>
        /// Clicking the active column flips its direction. Clicking another column switches to it
        /// with that column's first direction: descending for From, To and Users (latest dates and
        /// largest counts first), ascending for company, name and status. For example, the first
        /// click on From gives ▼, the next ▲, the next ▼ again.
        /// </summary>
        private void SetSortOrder(CommonResources.EHSContractSortOptions type)
        {
            CommonResources.EHSContractsOrderBy orderBy;
            if (Session["EHSContractList_OrderBy"] != null)
            {
                orderBy = (CommonResources.EHSContractsOrderBy)Session["EHSContractList_OrderBy"];
            }
            else
            {
                orderBy = new CommonResources.EHSContractsOrderBy();
            }

            // The comparison is with the column stored in Session, or with whatever option a new
            // EHSContractsOrderBy starts with.
            if (orderBy.sortOptions == type)
            {
                if (orderBy.sortOrder == CommonResources.SortOrder.Descending)
                {
                    orderBy.sortOrder = CommonResources.SortOrder.Ascending;
                }
                else
                {
                    orderBy.sortOrder = CommonResources.SortOrder.Descending;
                }
            }
            else
            {
                switch (type)
                {
                    case CommonResources.EHSContractSortOptions.From:
                        orderBy.sortOrder = CommonResources.SortOrder.Descending;
                        break;
                    case CommonResources.EHSContractSortOptions.To:
                        orderBy.sortOrder = CommonResources.SortOrder.Descending;
                        break;
                    case CommonResources.EHSContractSortOptions.CompanyName:
                        orderBy.sortOrder = CommonResources.SortOrder.Ascending;
                        break;
                    case CommonResources.EHSContractSortOptions.ContractName:
                        orderBy.sortOrder = CommonResources.SortOrder.Ascending;
                        break;
                    case CommonResources.EHSContractSortOptions.Status:
                        orderBy.sortOrder = CommonResources.SortOrder.Ascending;
                        break;
                    case CommonResources.EHSContractSortOptions.Users:
                        orderBy.sortOrder = CommonResources.SortOrder.Descending;
                        break;
                    default:
                        orderBy.sortOrder = CommonResources.SortOrder.Ascending;
                        break;
                }

                // The column is stored only when it changes; the toggle branch above keeps it.
                orderBy.sortOptions = type;
            }
            // Written back to Session, where Page_Load reads it on the next request.
            Session["EHSContractList_OrderBy"] = orderBy;
        }

        protected void buttonApply_Click(object sender, EventArgs e)
        {
            ApplyFilter();
            Response.Redirect(Request.RawUrl);
        }

        /// <summary>
        /// Copies the filter controls into Session for the next Page_Load. The item-count guard
        /// skips everything when the dropdowns were never bound, which is the case when the page
        /// had no visits. A date box whose text does not parse exactly as yyyy/MM/dd in the
        /// invariant culture is cleared, and its bound is removed; text with dashes, for example,
        /// drops that bound instead of failing.
        /// </summary>
        private void ApplyFilter()
        {
            if (ddlCompanyName.Items.Count > 0 && ddlStatus.Items.Count > 0)
            {
                string dateFormat = "yyyy/MM/dd";
                DateTime dateFrom;
                DateTime dateTo;
                if (!(DateTime.TryParseExact(tbFrom.Text, dateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateFrom)))
                {
                    tbFrom.Text = string.Empty;
                    Session["EHSContractList_Filter_From"] = null;
                }
                else
                {
                    Session["EHSContractList_Filter_From"] = dateFrom;
                }
                if (!(DateTime.TryParseExact(tbTo.Text, dateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateTo)))
                {
                    tbTo.Text = string.Empty;
                    Session["EHSContractList_Filter_To"] = null;
                }
                else
                {
                    Session["EHSContractList_Filter_To"] = dateTo;
                }

                // Int32.Parse works on the selected values because they are the Item1 ids bound in
                // Page_Load. The all entry stores 0, which Page_Load treats as no filter.
                Session["EHSContractList_Filter_CompanyId"] = Int32.Parse(ddlCompanyName.SelectedValue);
                Session["EHSContractList_Filter_StatusId"] = Int32.Parse(ddlStatus.SelectedValue);
            }
        }

        /// <summary>
        /// Cancel clears every filter through ClearFilter, which also redirects.
        /// </summary>
        protected void buttonCancel_Click(object sender, EventArgs e)
        {
            ClearFilter();
        }

        /// <summary>
        /// Removes the filter from session and shows the page again with every contract.
        /// </summary>
        private void ClearFilter()
        {
            // All four filter keys are cleared, so the next Page_Load neither filters nor fills
            // the boxes. The sort order in EHSContractList_OrderBy is kept.
            Session["EHSContractList_Filter_From"] = null;
            Session["EHSContractList_Filter_To"] = null;
            Session["EHSContractList_Filter_CompanyId"] = null;
            Session["EHSContractList_Filter_StatusId"] = null;
            // The redirect is needed because this postback's Page_Load already rendered the rows
            // with the old filter.
            Response.Redirect(Request.RawUrl);
        }
    }
}
