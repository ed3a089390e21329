namespace APS400nAdministrator.Core
{
    /// <summary>
    /// EHS školení (kvalifikace) s délkou platnosti (tabulka EHSSkoleni)
    /// </summary>
    public class EHSTraining
    {
        /// <summary>
        /// Jednotka délky platnosti školení (hodnoty 1 a 3 stránky nepoužívají)
        /// </summary>
        public enum EHSTrainingUnit
        {
            Years = 0,
            Months = 2,
            Days = 4
        }

        /// <summary>
        /// EHSSkoleni.IDSkoleni, 0 když školení není
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Jednotka, ve které je udána délka platnosti
        /// </summary>
        public EHSTrainingUnit Unit { get; set; }

        /// <summary>
        /// Délka platnosti v jednotkách Unit
        /// </summary>
        public int Validity { get; set; }

        /// <summary>
        /// Volná data volajícího (např. datum, do kdy školení ještě platí)
        /// </summary>
        public object Tag { get; set; }
    }
}
