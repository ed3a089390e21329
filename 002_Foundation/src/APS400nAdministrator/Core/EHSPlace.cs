using System;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Místo návštěvy (tabulka EHSMista): skupina osob informovaných o stavu návštěv
    /// </summary>
    [Serializable]
    public class EHSPlace
    {
        private int _id;
        private bool _deleted;

        public int Id
        {
            get { return _id; }
            set { _id = value; Changed = true; }
        }

        public string Name { get; set; }

        /// <summary>
        /// Místo se má při uložení odebrat z návštěvy
        /// </summary>
        public bool Deleted
        {
            get { return _deleted; }
            set { _deleted = value; Changed = true; }
        }

        /// <summary>
        /// Přiřazení místa se liší od uloženého
        /// </summary>
        public bool Changed { get; set; }
    }
}
