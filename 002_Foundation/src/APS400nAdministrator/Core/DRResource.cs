using System.Collections.Generic;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Zobrazovaný prostředek (tabulka DRProstredky)
    /// </summary>
    public class DRResource
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Pravidla zobrazení podle hodnoty stavu prostředku; pravidlo -1 platí pro hodnotu bez vlastního pravidla
        /// </summary>
        public Dictionary<int, DRDisplayRule> DisplayRules { get; } = new Dictionary<int, DRDisplayRule>();

        /// <summary>
        /// Id velké ikony prostředku na stránce
        /// </summary>
        public string GetHTMLIdentifierImage()
        {
            return "IMG_RES" + Id;
        }

        /// <summary>
        /// Id nadpisu se stavem pravidla na stránce
        /// </summary>
        /// <param name="ruleKey">klíč pravidla v DisplayRules</param>
        public string GetHTMLIdentifierStatus(int ruleKey)
        {
            return "ST_RES" + Id + "ST" + DisplayRules[ruleKey].Status.IdStatus;
        }

        /// <summary>
        /// Id tlačítka uživatelské funkce pravidla na stránce
        /// </summary>
        /// <param name="ruleKey">klíč pravidla v DisplayRules</param>
        public string GetHTMLIdentifierUserFunction(int ruleKey)
        {
            return "UF_RES" + Id + "ST" + DisplayRules[ruleKey].Status.IdStatus;
        }

        /// <summary>
        /// Název proměnné skriptu se stavy prostředku
        /// </summary>
        public string GetHTMLIdentifierResource()
        {
            return "RES_RES" + Id;
        }
    }
}
