// Stand-in for the closed licence and version library TF.Llt (see README): not the real library.
// It computes the two version flags from the database and refuses every licence.
using System.Data.SqlClient;

namespace TF.Llt
{
    public static class Llt
    {
        /// <summary>
        /// Database version (Promenne DBVersion) and the version the APS Server registered
        /// (APSServerStav.Verze) against minDBVersion; no licence for any application mask.
        /// </summary>
        public static LltResult GetLltResult(int appMask, int minDBVersion, string connectionString)
        {
            LltResult result = new LltResult();

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "select IsNull((select Hodnota from Promenne where Nazev = 'DBVersion'), 0), IsNull((select max(Verze) from APSServerStav), 0)";

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    result.DBVersionSufficient = reader.GetInt32(0) >= minDBVersion;
                    result.APSServerVersionSufficient = reader.GetInt32(1) >= minDBVersion;
                }
            }

            result.LicensesSufficient = false;
            return result;
        }
    }
}
