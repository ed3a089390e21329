namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Stav registrované návštěvy (EHS). Stránky používají pro tytéž stavy různá jména, proto mají
    /// jména stejného stavu stejnou hodnotu; pořadí hodnot odpovídá průběhu návštěvy
    /// (zadaná &lt; schválená &lt; probíhající &lt; ukončená, prošlá, smazaná).
    /// </summary>
    public enum EHSStatuses
    {
        Unknown = 0,

        /// <summary>
        /// Uložení nebo úprava záznamu; při určení aktuálního stavu se přeskakuje
        /// </summary>
        Edited = 1,
        Created = Edited,
        SavedAsNew = Edited,

        /// <summary>
        /// Zadaná, čeká na schválení
        /// </summary>
        Inserted = 2,
        Enqueued = Inserted,
        Suggestion = Inserted,
        Requested = Inserted,

        /// <summary>
        /// Schválená
        /// </summary>
        Approved = 3,
        Accepted = Approved,
        Scheduled = Approved,

        /// <summary>
        /// Probíhající, návštěva je na místě
        /// </summary>
        Started = 4,
        Onsite = Started,
        Dispersed = Started,

        Finished = 5,

        Expired = 6,

        Deleted = 7
    }
}
