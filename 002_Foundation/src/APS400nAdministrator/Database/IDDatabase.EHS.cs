using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace APS400nAdministrator.Database
{
    /// <summary>
    /// EHS: školitelé a schvalovatelé
    /// </summary>
    public partial class IDDatabase
    {
        /// <summary>
        /// Id záznamů školitele osoby
        /// </summary>
        /// <param name="idOsoba">id osoby</param>
        /// <param name="includeDeleted">včetně smazaných</param>
        /// <param name="onlyValid">jen platné (dosud nevypršelé)</param>
        public List<int> EHSTrainerGetIdList_idOsoba(int idOsoba, bool includeDeleted, bool onlyValid)
        {
            return GetIdList_idOsoba("IDSkolitel", "EHSSkolitele", idOsoba, includeDeleted, onlyValid);
        }

        /// <summary>
        /// Id oprávnění osoby schvalovat žádosti
        /// </summary>
        /// <param name="idOsoba">id osoby</param>
        /// <param name="includeDeleted">včetně smazaných</param>
        /// <param name="onlyValid">jen platné (dosud nevypršelé)</param>
        public List<int> EHSRequestPermissionGetIdList_idOsoba(int idOsoba, bool includeDeleted, bool onlyValid)
        {
            return GetIdList_idOsoba("IDSchvalovatel", "EHSSchvalovatele", idOsoba, includeDeleted, onlyValid);
        }

        /// <summary>
        /// Id řádků tabulky se sloupci ID_Osoba, Smazano a PlatnostDo
        /// </summary>
        private List<int> GetIdList_idOsoba(string idColumn, string table, int idOsoba, bool includeDeleted, bool onlyValid)
        {
            List<int> ids = new List<int>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select " + idColumn + " from " + table + " where ID_Osoba = @IdOsoba"
                    + (includeDeleted ? string.Empty : " and Smazano = @Smazano")
                    + (onlyValid ? " and (PlatnostDo is null or PlatnostDo >= GetDate())" : string.Empty);
                cmd.Parameters.AddWithValue("@IdOsoba", idOsoba);
                cmd.Parameters.AddWithValue("@Smazano", false);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(reader.GetInt32(0));
                    }
                }
            }

            return ids;
        }
    }
}
