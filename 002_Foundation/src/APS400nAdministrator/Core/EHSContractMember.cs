using System;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Účastník registrované návštěvy (tabulka EHSNavstevyOsoby); změna údajů ho označí jako změněného
    /// </summary>
    [Serializable]
    public class EHSContractMember
    {
        private int _idEHSContract;
        private int _idPerson;
        private DateTime _from;
        private DateTime _to;
        private string _description;
        private bool _deleted;

        /// <summary>
        /// Vazba návštěva (IdLeft) - osoba (IdRight)
        /// </summary>
        public Relationship Id { get; set; }

        public int Id_EHSContract
        {
            get { return _idEHSContract; }
            set { _idEHSContract = value; Changed = true; }
        }

        public int Id_Person
        {
            get { return _idPerson; }
            set { _idPerson = value; Changed = true; }
        }

        public DateTime From
        {
            get { return _from; }
            set { _from = value; Changed = true; }
        }

        public DateTime To
        {
            get { return _to; }
            set { _to = value; Changed = true; }
        }

        /// <summary>
        /// Poznámka
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; Changed = true; }
        }

        /// <summary>
        /// Účastník se má při uložení odebrat
        /// </summary>
        public bool Deleted
        {
            get { return _deleted; }
            set { _deleted = value; Changed = true; }
        }

        /// <summary>
        /// Účastník se liší od uloženého
        /// </summary>
        public bool Changed { get; set; }

        /// <summary>
        /// Účastník už vstoupil
        /// </summary>
        public bool Entered { get; set; }

        public object Tag { get; set; }
    }
}
