namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Výsledek kontroly (LtrVysledky.Vysledek); nová vylosovaná osoba má Unknown
    /// </summary>
    public enum LtrResults
    {
        Unknown = 0,
        Negative = 1,
        Positive = 2
    }
}
