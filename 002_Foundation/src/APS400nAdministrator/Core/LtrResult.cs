using System;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Výsledek kontroly jedné vylosované osoby (tabulka LtrVysledky)
    /// </summary>
    public class LtrResult
    {
        /// <summary>
        /// LtrVysledky.IDLtrVysledek
        /// </summary>
        public int IdLtrResult { get; set; }

        /// <summary>
        /// Vylosovaná osoba
        /// </summary>
        public int Id_Person { get; set; }

        public LtrResults Result { get; set; }

        public string Note { get; set; }

        /// <summary>
        /// Kdo výsledek naposledy zapsal
        /// </summary>
        public int Id_Operator { get; set; }

        /// <summary>
        /// Kdy byl výsledek naposledy zapsán
        /// </summary>
        public DateTime InsertDateTime { get; set; }
    }
}
