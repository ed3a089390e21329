using APS.Translation.Core;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Configuration;
using System.Web.UI.WebControls;

namespace APSWeb
{
    /// <summary>
    /// Foundation's page resources plus the panel's menu, translation names, pagination texts and
    /// the sort types of the EHS contract lists.
    /// </summary>
    public class CommonResources : Foundation.CommonResources
    {
        public enum SortOrder { Ascending, Descending }

        /// <summary>
        /// None is the default, so an order kept nowhere yet goes through the default branch.
        /// </summary>
        public enum EHSContractSortOptions { None, From, To, CompanyName, ContractName, Status, Users }

        /// <summary>
        /// Sort column and direction of the EHS contract lists, kept in Session.
        /// </summary>
        [Serializable]
        public class EHSContractsOrderBy
        {
            public EHSContractSortOptions sortOptions;
            public SortOrder sortOrder;
        }

        public static string WebTranslationAppName()
        {
            return "APSWebPanel";
        }

        public static string WebTranslationOptionsFrmName()
        {
            return "General";
        }

        /// <summary>
        /// Fills content of navbar from web.config from appSettings tags with keys
        /// MenuItem<number><property> (numbers from 0); the labels are keys of the General
        /// translations beginning with "Menu". A page whose Cfg switch is off is left out; with
        /// nobody signed in, the switches that need a user are off.
        /// </summary>
        public static List<Foundation.MenuItem> GetMenuItems()
        {
            List<Foundation.MenuItem> items = new List<Foundation.MenuItem>();
            StringsContainer container = new StringsContainer(WebTranslationAppName(), "General", Cfg.DefaultLanguage, Cfg.APSConnectionString);
            container.Load();

            bool signedIn = HttpContext.Current.User.Identity.Name != string.Empty;

            for (int i = 0; WebConfigurationManager.AppSettings["MenuItem" + i + "Link"] != null; i++)
            {
                string key = "MenuItem" + i;
                string link = WebConfigurationManager.AppSettings[key + "Link"];

                if (!MenuItemEnabled(link, signedIn))
                {
                    continue;
                }

                items.Add(new Foundation.MenuItem(
                    container.GetValue(WebConfigurationManager.AppSettings[key + "LeftName"]),
                    container.GetValue(WebConfigurationManager.AppSettings[key + "MobileName"]),
                    link,
                    WebConfigurationManager.AppSettings[key + "IconRef"],
                    bool.Parse(WebConfigurationManager.AppSettings[key + "UseInMobileMenu"]),
                    bool.Parse(WebConfigurationManager.AppSettings[key + "UseInLeftMenu"])));
            }

            return items;
        }

        /// <summary>
        /// The Cfg switch of the page behind a menu link.
        /// </summary>
        private static bool MenuItemEnabled(string link, bool signedIn)
        {
            switch (link)
            {
                case "Default.aspx":
                    return Cfg.EnablePresenceOverview;
                case "Schedules.aspx":
                    return signedIn && Cfg.EnableSchedules;
                case "Functions.aspx":
                    return signedIn && Cfg.EnableFunctions;
                case "Status.aspx":
                    return signedIn && Cfg.EnableStatus;
                case "UsersByFolder.aspx":
                    return signedIn && Cfg.EnableAdministration;
                case "EHSSetting.aspx":
                    return signedIn && Cfg.EHSEnabled;
                case "LTRList.aspx":
                    return signedIn && Cfg.LotteryEnabled;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Sends the response to the first menu page other than Default.aspx (Default.aspx itself
        /// calls this when presence is switched off).
        /// </summary>
        public static void RedirectDefault(HttpResponse response)
        {
            foreach (Foundation.MenuItem item in GetMenuItems())
            {
                if (!item.Link.Equals("Default.aspx", StringComparison.OrdinalIgnoreCase))
                {
                    response.Redirect(item.Link);
                    return;
                }
            }

            response.Redirect("UserSetting.aspx");
        }

        /// <summary>
        /// Foundation.Utilities.DisplayPagination with the page texts of the General translations.
        /// </summary>
        public static void DisplayPagination(ref int currentPageNumber, int recordsPerPage, int totalRecords, string hpId, string buttonChangePageId, Literal l)
        {
            StringsContainer container = new StringsContainer(WebTranslationAppName(), "General", Cfg.DefaultLanguage, Cfg.APSConnectionString);
            container.Load();

            Dictionary<string, string> stringsGeneral = new Dictionary<string, string>();
            stringsGeneral["General_Page"] = container.GetValue("Page");
            stringsGeneral["General_YouAreOnPage"] = container.GetValue("YouAreOnPage");

            Foundation.Utilities.DisplayPagination(ref currentPageNumber, recordsPerPage, totalRecords, hpId, buttonChangePageId, l, stringsGeneral);
        }
    }
}
