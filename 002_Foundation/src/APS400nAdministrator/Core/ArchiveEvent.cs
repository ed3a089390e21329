using System;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Archivovaná událost průchodu (tabulka Udalosti) s texty řídicího modulu, modulu a události
    /// </summary>
    public class ArchiveEvent
    {
        public DateTime EventDateTime { get; set; }

        /// <summary>
        /// Adresa řídicího modulu (Udalosti.HW_RidiciModul)
        /// </summary>
        public int ControllerAddress { get; set; }

        /// <summary>
        /// Adresa modulu (čtečky) v řídicím modulu (Udalosti.HW_Modul)
        /// </summary>
        public int ModuleAddress { get; set; }

        /// <summary>
        /// Číslo systémové události modulu (Udalosti.CisloUdalosti)
        /// </summary>
        public int EventID { get; set; }

        /// <summary>
        /// Kód klávesy zadaný při průchodu (Udalosti.KodKlice)
        /// </summary>
        public int KeyCode { get; set; }

        public string ControllerName { get; set; }

        public string ModuleText { get; set; }

        public string EventText { get; set; }
    }
}
