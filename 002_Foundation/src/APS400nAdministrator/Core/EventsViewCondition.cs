namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Podmínky výběru událostí
    /// </summary>
    public static class EventsViewCondition
    {
        /// <summary>
        /// Druh podmínky; Normal se připojí k ostatním přes and
        /// </summary>
        public enum ConditionTypes
        {
            Normal
        }
    }
}
