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

        /// <summary>
        /// Osoby.LoginHeslo: heslo, nebo jeho hash když Promenne PasswordsHashed = 1
        /// </summary>
        public string LoginPassword { get; set; }

        /// <summary>
        /// Přihlášení zablokováno (Osoby.Priznaky 0x02)
        /// </summary>
        public bool LoginBlocked { get; set; }

        /// <summary>
        /// Složka osoby, null když osoba není ve složce
        /// </summary>
        public IDFolder ParentFolder { get; set; }

        /// <summary>
        /// Funkce, u vozidla barva
        /// </summary>
        public string WorkFunction { get; set; }

        public string Workplace { get; set; }

        public string Telephone { get; set; }

        public string Mobile { get; set; }

        public string EMail { get; set; }

        /// <summary>
        /// Poznámka (HTML)
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Fotografie (JPEG), null když není
        /// </summary>
        public byte[] Portrait { get; set; }

        public Genders Gender { get; set; }

        /// <summary>
        /// Přístup (průchod) zablokován
        /// </summary>
        public bool AccessDenied { get; set; }

        /// <summary>
        /// Správce osob ve složkách, ke kterým má práva (UzlyPrava)
        /// </summary>
        public bool LocalPersonOperator { get; set; }

        /// <summary>
        /// Platnost karty (Osoby.PlatnostKarty), DateTime.MaxValue když není omezena
        /// </summary>
        public DateTime CardExp { get; set; }

        /// <summary>
        /// Správce systému (Osoby.Administrator)
        /// </summary>
        public bool Administrator { get; set; }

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
        /// Osoba je správcem systému
        /// </summary>
        public bool IsAdministrator()
        {
            return Administrator;
        }

        /// <summary>
        /// Osoba spravuje osoby ve svých složkách
        /// </summary>
        public bool IsPersonOperator()
        {
            return LocalPersonOperator;
        }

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
            if (PersonalCardType == PersonalCardTypes.PersCard)
            {
                return Family + " " + Name + (Title == string.Empty ? string.Empty : ", " + Title);
            }

            return Surname + " " + Name;
        }
    }
}
