using System;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Losování namátkové kontroly (tabulka LtrLosovani)
    /// </summary>
    public class LtrDraw
    {
        /// <summary>
        /// LtrLosovani.IDLtrLosovani
        /// </summary>
        public int IdLtrDraw { get; set; }

        /// <summary>
        /// Datum a čas losování
        /// </summary>
        public DateTime DrawTime { get; set; }

        /// <summary>
        /// Osoba, která losování zadala; seznam losování ji ukazuje ve sloupci Operátor a vykonavatel bez dalších rolí vidí a upravuje jen losování se svým id zde
        /// </summary>
        public int Id_Manager { get; set; }

        /// <summary>
        /// Operátor losování
        /// </summary>
        public int Id_Operator { get; set; }
    }
}
