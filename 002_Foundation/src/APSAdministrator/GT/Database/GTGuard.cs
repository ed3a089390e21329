namespace APSAdministrator.GT.Database
{
    /// <summary>
    /// Strážný, jehož jménem GTDatabase pracuje; panel o něm nic dalšího nepotřebuje
    /// </summary>
    public class GTGuard
    {
    }
}
