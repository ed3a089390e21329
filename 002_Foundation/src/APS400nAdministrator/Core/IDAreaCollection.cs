/*
 * Collects areas in CollectionBase's inner list, appended in call order through Add.
 */
using System.Collections;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Kolekce oblastí
    /// </summary>
    public class IDAreaCollection : CollectionBase
    {
        public void Add(IDArea area)
        {
            List.Add(area);
        }
    }
}
