/*
 * Static settings for the web pages. The connection string comes from web configuration, and the
 * other values are read through IDDatabase on every access, with each getter opening its own
 * database object. EHSEnabled combines a global switch with the current user's EHS roles, looked
 * up by the logged-in name from the HTTP context.
 */
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using System.Web;
using System.Web.Configuration;

namespace Foundation
{
    public class Cfg
    {
        /// <summary>
        /// Statická vlastnost vracející připojovací řetězec do databáze.
        /// </summary>
        public static string APSConnectionString
        {
            get
            {
                // A missing APSConnectionString entry yields a null settings object, so this line
                // throws NullReferenceException.
                return WebConfigurationManager.ConnectionStrings["APSConnectionString"].ConnectionString;
            }
        }

        /// <summary>
        /// Getter na promněnnou WebLanguage
        /// </summary>
        public static string DefaultLanguage
        {
            get
            {
                IDDatabase database = new IDDatabase(APSConnectionString, false);
                database.Open();

                // Passes "EN" along with the variable name; the two timeout getters follow the
                // same pattern with 5 and 15.
                return database.ReadPromennaDescription("WebLanguage", "EN");
            }
        }

        /// <summary>
        /// Getter na promněnnou WebInfoTimeout
        /// </summary>
        public static int DefaultInformationTimeout
        {
            get
            {
                IDDatabase database = new IDDatabase(APSConnectionString, false);
                database.Open();

                return database.ReadPromennaValue("WebInfoTimeout", 5);
            }
        }

        /// <summary>
        /// Getter na promněnnou WebErrorTimeout
        /// </summary>
        public static int DefaultErrorTimeout
        {
            get
            {
                IDDatabase database = new IDDatabase(APSConnectionString, false);
                database.Open();

                return database.ReadPromennaValue("WebErrorTimeout", 15);
            }
        }

        public static bool EHSEnabled
        {
            get
            {
                bool retVal = false;

                IDDatabase database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
                database.Open();

                IDPerson loggedUser = null;
                try
                {
                    // Any failure while loading the user makes the property report false instead
                    // of propagating.
                    loggedUser = Foundation.App.GetLoggedInUserData(HttpContext.Current.User.Identity.Name, database);
                }
                catch
                {
                    return false;
                }

                // Only a stored value of exactly 1 switches EHS on; any other value leaves retVal
                // false and skips the role check.
                retVal = (int)database.ReadPromennaValue("EHSEnabled", 0) == 1;

                if (retVal)
                {
                    // With the switch on, the result is true only when the user's ID appears in at
                    // least one of the two ID lists.
                    if (database.EHSTrainerGetIdList_idOsoba(loggedUser.Id, false, true).Count > 0 || database.EHSRequestPermissionGetIdList_idOsoba(loggedUser.Id, false, true).Count > 0)
                    {
                        retVal = true; //uzivatel je EHS admin nebo schvalovatel pro alespon jedno misto
                    }
                    else
                    {
                        retVal = false;
                    }
                }

                return retVal;
            }
        }
    }
}
