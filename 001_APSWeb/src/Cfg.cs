/*
 * Settings for the web pages: fixed photo sizes, page lengths, the photo background colour and
 * feature switches. Each switch opens a new IDDatabase on every read. Its value comes from a
 * stored setting read through ReadPromennaValue, or from the logged-in user found through
 * HttpContext.Current. Getters that look up the user return false when that lookup throws, so a
 * failed lookup hides the feature.
 */
using System;
using System.Drawing;
using System.Web;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;

namespace APSWeb
{
    /// <summary>
    /// Extends Foundation.Cfg, so Foundation.Cfg.APSConnectionString is reachable from here and
    /// from App through this class.
    /// </summary>
    public class Cfg : Foundation.Cfg
    {
        /// <summary>
        /// The display size below is exactly one fifth of this maximum: 1080 / 5 = 216 and 840 / 5
        /// = 168.
        /// </summary>
        public const int fotoMaxHeight = 1080;
        public const int fotoMaxWidth = 840;

        public const int fotoDisplayHeight = 216;
        public const int fotoDisplayWidth = 168;

        public const int ehsContractHistoryRecordsPerPage = 20;
        public const int ltrListRecordsPerPage = 20;

        /// <summary>
        /// App.ResizeCanvas fills the padding around fitted photos with this colour. Because the
        /// field is static and mutable, a change affects every later request.
        /// </summary>
        public static Color backgroundColor = Color.FromArgb(0xf8,0xf8,0xf8);

        public static int DefaultStatusFunctionTimeout
        {
            get
            {
                IDDatabase database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
                database.Open();

                // The stored value is cast to int, with 2 given as the second argument of
                // ReadPromennaValue.
                return (int)database.ReadPromennaValue("WebAWPFunctionTO", 2);
            }
        }

        public static bool EnableSchedules
        {
            get
            {
                IDDatabase database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
                database.Open();

                // Only a stored value of exactly 1 enables schedule editing, and any other number
                // disables it.
                return (int)database.ReadPromennaValue("WebAWPScheduleEdit", 0) == 1;
            }
        }
        
        public static bool EnableFunctions
        {
            get
            {
                IDDatabase database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
                database.Open();

                IDPerson loggedUser = null;
                try
                {
                    loggedUser = Foundation.App.GetLoggedInUserData(HttpContext.Current.User.Identity.Name, database);
                }
                catch
                {
                    return false;
                }

                
                database.LoggedInUser = loggedUser;
                // A user with assigned events always gets functions. Without any, the choice falls
                // to CanUploadData for the database version.
                if (database.GetAssignedUserEvents(loggedUser).Count == 0)
                {
                    return loggedUser.CanUploadData(database.Version);
                }
                else
                {
                    return true;
                }
            }
        }


        public static bool EnableAdministration
        {
            get
            {
                IDDatabase database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
                database.Open();

                IDPerson loggedUser = null;
                try
                {
                    loggedUser = Foundation.App.GetLoggedInUserData(HttpContext.Current.User.Identity.Name, database);
                }
                catch
                {
                    // error reading user data - do not display
                    return false;
                }

                database.LoggedInUser = loggedUser;
                IDFolderCollection folders = new IDFolderCollection();
                database.LoadIDStromCollection(folders);

                // Returns true at the first folder, scanned from the last, for which
                // IsAuthorizedUser holds. An empty folder list gives false.
                for (int i = folders.Count - 1; i >= 0; i--)
                {
                    if (database.IsAuthorizedUser(loggedUser, folders[i], folders))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public static bool EnableStatus
        {
            get
            {
                IDDatabase database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
                database.Open();

                IDPerson loggedUser = null;
                try
                {
                    loggedUser = Foundation.App.GetLoggedInUserData(HttpContext.Current.User.Identity.Name, database);
                }
                catch
                {
                    // error reading user data - do not display
                    return false;
                }

                // True when the user has at least one display resource.
                return (database.LoadDisplayResources(loggedUser.Id).Count > 0);
            }
        }

        public static bool EnablePresenceOverview
        {
            get
            {
                IDDatabase database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
                database.Open();

                return (int)database.ReadPromennaValue("WebAWPPresence", 1) == 1;
            }
        }

        public static bool LotteryEnabled
        {
            get
            {
                IDDatabase database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
                database.Open();

                IDPerson loggedUser = null;
                try
                {
                    loggedUser = Foundation.App.GetLoggedInUserData(HttpContext.Current.User.Identity.Name, database);
                }
                catch
                {
                    return false;
                }

                // Any one of the three lottery roles is enough to enable the feature.
                return loggedUser.IsLotteryExecutor || loggedUser.IsLotteryOperator || loggedUser.IsLotteryManager;
            }
        }

        public static int RefreshRate
        {
            get
            {
                IDDatabase database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
                database.Open();

                return (int)database.ReadPromennaValue("WebAWPRefreshRate", 1000);
            }
        }

    }
}
