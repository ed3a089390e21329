namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Školitel: osoba smí zapisovat jedno školení ostatním (tabulka EHSSkolitele)
    /// </summary>
    public class EHSTrainer
    {
        /// <summary>
        /// EHSSkolitele.IDSkolitel, 0 když záznam není
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Školení, které školitel zapisuje (EHSSkolitele.ID_Skoleni)
        /// </summary>
        public int Id_EHSTraining { get; set; }
    }
}
