namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Záznam historie stavů registrované návštěvy (tabulka EHSNavstevyStavy)
    /// </summary>
    public class EHSContractStatus
    {
        public int Id_EHSContract { get; set; }

        public EHSStatuses EHSStatus { get; set; }

        /// <summary>
        /// Okamžik změny stavu
        /// </summary>
        public System.DateTime DateTime { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Osoba, která stav zapsala
        /// </summary>
        public int Id_Person { get; set; }

        /// <summary>
        /// Texty stavů; stránky je berou z App.GetEHSStatusString, zde není co načíst
        /// </summary>
        public void LoadStrings()
        {
        }
    }
}
