namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Systémová událost modulu (tabulka HWSystemoveUdalosti)
    /// </summary>
    public class IDSystemEvent
    {
        /// <summary>
        /// Číslo události v modulu (HWSystemoveUdalosti.CisloUdalosti)
        /// </summary>
        public int EventID { get; set; }

        public string Description { get; set; }
    }
}
