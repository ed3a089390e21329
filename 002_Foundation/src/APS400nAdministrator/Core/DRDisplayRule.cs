namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Pravidlo zobrazení prostředku (tabulka DRPravidla): stav zobrazený pro hodnotu stavu prostředku
    /// </summary>
    public class DRDisplayRule
    {
        public DRStatus Status { get; set; }

        /// <summary>
        /// Uživatelská funkce nabízená v tomto stavu, null když žádná
        /// </summary>
        public AssignedUserEvent UserEvent { get; set; }
    }
}
