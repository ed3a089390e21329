using System.Collections.Generic;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Skupina zobrazovaných prostředků (tabulka DRSkupiny)
    /// </summary>
    public class DRResourceFamily
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public List<DRResource> Resources { get; } = new List<DRResource>();
    }
}
