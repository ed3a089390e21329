/*
 * Gets database requirement results from Llt.GetLltResult, passing the APS connection string and
 * MinDBVersion; the two accessors differ only in the application mask they pass.
 */
using Foundation;
using System.Data.SqlClient;
using APS400nAdministrator.Core;
using TF.Llt;

namespace APSWeb
{
    public class DatabaseCfg : Foundation.DatabaseCfg
    {
        const int AppMask = 0;
        public const int MinDBVersion = 84;

        const int AppMaskEHS = 32;

        public static LltResult GetLltResult()
        {
            return Llt.GetLltResult(AppMask, MinDBVersion, Foundation.Cfg.APSConnectionString);
        }

        public static LltResult GetLltResultEHS()
        {
            return Llt.GetLltResult(AppMaskEHS, MinDBVersion, Foundation.Cfg.APSConnectionString);
        }
    }
}
