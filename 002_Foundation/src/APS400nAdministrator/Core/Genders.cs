namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Pohlaví osoby (Osoby.Pohlavi)
    /// </summary>
    public enum Genders
    {
        NotSet = 0,
        Male = 1,
        Female = 2
    }
}
