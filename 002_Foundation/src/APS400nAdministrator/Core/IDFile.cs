namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Soubor uložený v databázi (tabulka Soubory)
    /// </summary>
    public class IDFile
    {
        /// <summary>
        /// Druh souboru (Soubory.Typ)
        /// </summary>
        public enum FileTypes
        {
            /// <summary>
            /// Šablona e-mailu, text v UTF-16
            /// </summary>
            EMailTemplate = 0
        }

        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Obsah souboru; při načtení seznamu souborů null
        /// </summary>
        public byte[] Data { get; set; }
    }
}
