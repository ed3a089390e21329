namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Pracoviště obsluhy (recepce), kde je návštěva dostupná (tabulka PracovisteObsluhy)
    /// </summary>
    public class IDAttendantWorkplace
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
