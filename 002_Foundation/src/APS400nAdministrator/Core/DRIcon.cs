namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Ikona stavu (tabulka DRIkony)
    /// </summary>
    public class DRIcon
    {
        public int Id { get; set; }

        /// <summary>
        /// Obrázek PNG
        /// </summary>
        public byte[] ImageBytes { get; set; }

        /// <summary>
        /// Id skrytého obrázku ikony na stránce
        /// </summary>
        public string GetHTMLIdentifier()
        {
            return "ICO_ICO" + Id;
        }
    }
}
