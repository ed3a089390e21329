namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Druh karty: osoba nebo vozidlo (Osoby.TypKarty)
    /// </summary>
    public enum PersonalCardTypes
    {
        PersCard = 0,
        Vehicle = 1
    }
}
