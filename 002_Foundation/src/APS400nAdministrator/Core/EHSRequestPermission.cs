namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Oprávnění osoby schvalovat žádosti o EHS činnost (tabulka EHSSchvalovatele)
    /// </summary>
    public class EHSRequestPermission
    {
        /// <summary>
        /// Činnost, ke které oprávnění patří (EHSSchvalovatele.ID_Prace)
        /// </summary>
        public int Id_EHSWork { get; set; }
    }
}
