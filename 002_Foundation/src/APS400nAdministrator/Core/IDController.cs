using System.Collections.Generic;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Řídicí modul (tabulka HWRidiciModuly) s jeho moduly
    /// </summary>
    public class IDController
    {
        /// <summary>
        /// Adresa řídicího modulu (HWRidiciModuly.HWAdresa)
        /// </summary>
        public int HWAddress { get; set; }

        public string Name { get; set; }

        public List<IDModuleDefinition> Modules { get; } = new List<IDModuleDefinition>();
    }
}
