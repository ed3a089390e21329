using System;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Absolvované školení osoby s platností (tabulka EHSUcastSkoleni)
    /// </summary>
    public class EHSAppliedTraining
    {
        /// <summary>
        /// EHSUcastSkoleni.IDUcast, 0 u nového záznamu
        /// </summary>
        public int Id { get; set; }

        public int Id_Person { get; set; }

        public int Id_EHSTraining { get; set; }

        /// <summary>
        /// Záznam školitele, který školení zapsal
        /// </summary>
        public int Id_EHSTrainer { get; set; }

        /// <summary>
        /// Školení platí do tohoto okamžiku včetně
        /// </summary>
        public DateTime ValidTo { get; set; }

        public string Description { get; set; }
    }
}
