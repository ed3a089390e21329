using System.Collections.Generic;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// EHS činnost (tabulka EHSPrace), kterou smí vykonávat firmy ve složkách
    /// </summary>
    public class EHSWork
    {
        /// <summary>
        /// EHSPrace.IDPrace, 0 když činnost není
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Činnost se sama přiřadí nové složce dodavatele
        /// </summary>
        public bool AssignAutomatically { get; set; }

        /// <summary>
        /// Činnost je smazaná (EHSPrace.Smazano)
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Školení, která činnost vyžaduje; plní volající z EHSWork_EHSTrainingLoad_idWork
        /// </summary>
        public List<Link> Id_EHSTrainingList { get; set; }
    }
}
