namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Zobrazovaný prostředek (tabulka DRProstredky)
    /// </summary>
    public class DRResource
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
