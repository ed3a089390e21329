using System.Collections.Generic;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Podmínka výběru událostí: kus SQL za where a jeho parametry
    /// </summary>
    public class WhereClause
    {
        public EventsViewCondition.ConditionTypes ConditionType { get; set; }

        /// <summary>
        /// Podmínka v SQL, parametry zapsané jako @jméno
        /// </summary>
        public string Clause { get; set; }

        /// <summary>
        /// Parametry podmínky: jméno včetně @ a hodnota
        /// </summary>
        public List<KeyValuePair<string, object>> Parameters { get; } = new List<KeyValuePair<string, object>>();
    }
}
