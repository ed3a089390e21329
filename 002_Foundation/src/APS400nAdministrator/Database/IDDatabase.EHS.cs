using System.Collections.Generic;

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
            return ReadIdList("select " + idColumn + " from " + table + " where ID_Osoba = @IdOsoba"
                + (includeDeleted ? string.Empty : " and Smazano = 0")
                + (onlyValid ? " and (PlatnostDo is null or PlatnostDo >= GetDate())" : string.Empty), "@IdOsoba", idOsoba);
        }
    }
}
