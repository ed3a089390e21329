namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Druh osobního dokladu (tabulka DokladyTypy)
    /// </summary>
    public class PersonalDocumentType
    {
        /// <summary>
        /// Znak druhu ve strojově čitelné zóně (např. P pas)
        /// </summary>
        public char DocumentType { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
