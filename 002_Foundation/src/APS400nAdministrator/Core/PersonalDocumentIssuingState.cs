namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Stát vydávající osobní doklady (tabulka DokladyStaty)
    /// </summary>
    public class PersonalDocumentIssuingState
    {
        /// <summary>
        /// Kód státu ve strojově čitelné zóně (např. CZE)
        /// </summary>
        public string StateCode { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name + " (" + StateCode + ")";
        }
    }
}
