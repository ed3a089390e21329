/*
 * Stores persons in CollectionBase's inner list, appended by Add and read back by position.
 */
using System.Collections;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Kolekce osob
    /// </summary>
    public class IDPersonCollection : CollectionBase
    {
        /// <summary>
        /// Casts the stored object back to IDPerson.
        /// </summary>
        public IDPerson this[int index] { get { return (IDPerson)List[index]; } }

        public void Add(IDPerson person)
        {
            List.Add(person);
        }
    }
}
