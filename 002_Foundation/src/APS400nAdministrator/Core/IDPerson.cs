using System;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Osoba nebo vozidlo (tabulka Osoby)
    /// </summary>
    public class IDPerson
    {
        private string _title = string.Empty;

        /// <summary>
        /// Osoby.IDOsoba, 0 pro novou osobu
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Osoby.ID_Uzel, -1 když osoba není ve složce
        /// </summary>
        public int IdFolder { get; set; }

        public PersonalCardTypes PersonalCardType { get; set; }

        /// <summary>
        /// Příjmení, u vozidla SPZ
        /// </summary>
        public string Family { get; set; }

        /// <summary>
        /// Rodné příjmení, u vozidla značka
        /// </summary>
        public string Surname { get; set; }

        /// <summary>
        /// Jméno, u vozidla model
        /// </summary>
        public string Name { get; set; }

        public string Title { get { return _title; } set { _title = value ?? string.Empty; } }

        public string PersonalNumber { get; set; }

        public string LoginName { get; set; }

        public bool IsGlobalUserAdministrator { get; set; }

        public bool IsEHSManager { get; set; }

        public bool IsEHSAdministrator { get; set; }

        public bool IsLotteryExecutor { get; set; }

        public bool IsLotteryOperator { get; set; }

        public bool IsLotteryManager { get; set; }

        /// <summary>
        /// Právo spustit nahrání dat do řídicích modulů (Osoby.NahravaniDat)
        /// </summary>
        public bool DataUpload { get; set; }

        /// <summary>
        /// Osoba smí spustit nahrání dat; příkaz pro nahrání zná databáze od verze 68
        /// </summary>
        /// <param name="dbVersion">verze databáze</param>
        public bool CanUploadData(int dbVersion)
        {
            return DataUpload && dbVersion >= 68;
        }

        /// <summary>
        /// Zobrazované jméno: příjmení, jméno a titul; u vozidla značka a model
        /// </summary>
        public override string ToString()
        {
            if (PersonalCardType == PersonalCardTypes.APSCard)
            {
                return Family + " " + Name + (Title == string.Empty ? string.Empty : ", " + Title);
            }

            return Surname + " " + Name;
        }
    }
}
