namespace Mailer.Database
{
    /// <summary>
    /// Fronta e-mailů (Mailer)
    /// </summary>
    public static class MailerDatabase
    {
    }
}
