using APS400nAdministrator.Database;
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
    }
}
