namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Oblast (tabulka Oblasti)
    /// </summary>
    public class IDArea
    {
        /// <summary>
        /// Oblasti.IDOblast
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Počet osob, které jsou právě v oblasti (Oblasti.PocetOsob)
        /// </summary>
        public int PresentPersonsCount { get; set; }
    }
}
