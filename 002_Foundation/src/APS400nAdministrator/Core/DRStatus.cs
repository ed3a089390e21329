namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Zobrazovaný stav (tabulka DRStavy)
    /// </summary>
    public class DRStatus
    {
        public int IdStatus { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Id ikony stavu, -1 když stav ikonu nemá
        /// </summary>
        public int IdIcon { get; set; }
    }
}
