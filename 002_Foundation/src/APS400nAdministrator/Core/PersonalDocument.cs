using System;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Osobní doklad (tabulka OsobniDoklady) s údaji strojově čitelné zóny; změna údajů ho označí jako změněný
    /// </summary>
    [Serializable]
    public class PersonalDocument
    {
        private int _idPerson;
        private string _mrzLastName;
        private string _mrzFirstName;
        private string _mrzIssuingState;
        private char _mrzType;
        private string _number;
        private bool _deleted;

        /// <summary>
        /// OsobniDoklady.IDDoklad, 0 pro nový doklad
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Dočasný záporný klíč dokladu, který ještě není uložen
        /// </summary>
        public int? Tag { get; set; }

        public int IdPerson { get { return _idPerson; } set { _idPerson = value; Changed = true; } }

        public string MRZLastName { get { return _mrzLastName; } set { _mrzLastName = value; Changed = true; } }

        public string MRZFirstName { get { return _mrzFirstName; } set { _mrzFirstName = value; Changed = true; } }

        /// <summary>
        /// Kód vydávajícího státu (DokladyStaty.Kod)
        /// </summary>
        public string MRZPersonalDocumentIssuingState { get { return _mrzIssuingState; } set { _mrzIssuingState = value; Changed = true; } }

        /// <summary>
        /// Druh dokladu (DokladyTypy.Typ)
        /// </summary>
        public char MRZPersonalDocumentType { get { return _mrzType; } set { _mrzType = value; Changed = true; } }

        public string Number { get { return _number; } set { _number = value; Changed = true; } }

        public bool Deleted { get { return _deleted; } set { _deleted = value; Changed = true; } }

        /// <summary>
        /// Doklad se liší od uloženého
        /// </summary>
        public bool Changed { get; set; }

        /// <summary>
        /// Jde o týž doklad: stejný druh, vydávající stát a číslo
        /// </summary>
        /// <param name="other">porovnávaný doklad</param>
        public bool RelevantMatch(PersonalDocument other)
        {
            return other != null
                && MRZPersonalDocumentType == other.MRZPersonalDocumentType
                && string.Equals(MRZPersonalDocumentIssuingState, other.MRZPersonalDocumentIssuingState, StringComparison.OrdinalIgnoreCase)
                && string.Equals((Number ?? string.Empty).Trim(), (other.Number ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Text do seznamu: druh, stát, číslo a jméno
        /// </summary>
        public override string ToString()
        {
            return MRZPersonalDocumentType + " " + MRZPersonalDocumentIssuingState + " " + Number + " (" + MRZLastName + " " + MRZFirstName + ")";
        }
    }
}
