/*
 * Collects cards in CollectionBase's inner list; Add appends each card at the end.
 */
using System.Collections;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Kolekce karet
    /// </summary>
    public class IDCardCollection : CollectionBase
    {
        public void Add(IDCard card)
        {
            List.Add(card);
        }
    }
}
