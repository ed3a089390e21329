namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Uživatelská funkce přiřazená osobě (tabulka UzivatelskeFunkce)
    /// </summary>
    public class AssignedUserEvent
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Adresa řídicího modulu (HW_RidiciModul)
        /// </summary>
        public int SystemId { get; set; }

        /// <summary>
        /// Kód funkce v řídicím modulu (KodFunkce)
        /// </summary>
        public int EventCode { get; set; }

        public int Order { get; set; }
    }
}
