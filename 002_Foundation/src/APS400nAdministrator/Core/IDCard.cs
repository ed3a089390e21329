namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Karta osoby (tabulka Karty)
    /// </summary>
    public class IDCard
    {
        public int Id { get; set; }

        /// <summary>
        /// Id osoby, které karta patří (Karty.ID_Osoba)
        /// </summary>
        public int IDPerson { get; set; }
    }
}
