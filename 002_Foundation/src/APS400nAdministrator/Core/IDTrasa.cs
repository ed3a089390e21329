namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Trasa návštěvy (tabulka Trasy)
    /// </summary>
    public class IDTrasa
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool Deleted { get; set; }

        /// <summary>
        /// Trasa je zakázaná a nenabízí se
        /// </summary>
        public bool IsDisabled { get; set; }
    }
}
