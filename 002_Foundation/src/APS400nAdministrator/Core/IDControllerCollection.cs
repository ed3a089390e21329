/*
 * Collects controllers in CollectionBase's inner list, appended in call order.
 */
using System.Collections;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Kolekce řídicích modulů
    /// </summary>
    public class IDControllerCollection : CollectionBase
    {
        /// <summary>
        /// Duplicates are not checked, so adding the same controller twice stores two entries.
        /// </summary>
        public void Add(IDController controller)
        {
            List.Add(controller);
        }
    }
}
