using System.Collections.Generic;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Modul (čtečka) řídicího modulu (tabulka HWModuly) s jeho systémovými událostmi
    /// </summary>
    public class IDModuleDefinition
    {
        /// <summary>
        /// Adresa modulu v řídicím modulu (HWModuly.HWAdresa)
        /// </summary>
        public int HWAddress { get; set; }

        public string Text { get; set; }

        public List<IDSystemEvent> SystemEvents { get; } = new List<IDSystemEvent>();
    }
}
