using System;
using System.Collections.Generic;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Registrovaná návštěva dodavatele (tabulka EHSNavstevy)
    /// </summary>
    public class EHSContract
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Place { get; set; }

        /// <summary>
        /// Poznámka
        /// </summary>
        public string Description { get; set; }

        public DateTime From { get; set; }

        /// <summary>
        /// Konec, poslední sekunda posledního dne
        /// </summary>
        public DateTime To { get; set; }

        /// <summary>
        /// Složka firmy dodavatele
        /// </summary>
        public int Id_Folder { get; set; }

        public int Id_Route { get; set; }

        public int Id_ResponsiblePerson { get; set; }

        /// <summary>
        /// Osoba, která návštěvu zadala
        /// </summary>
        public int Id_ContractingPerson { get; set; }

        /// <summary>
        /// Zařazené maily návštěvy (Maily.IDMail), 0 když není
        /// </summary>
        public int Id_MailCreated { get; set; }

        public int Id_MailStarted { get; set; }

        public int Id_MailNearEnd { get; set; }

        public int Id_MailExpired { get; set; }

        public int Id_MailEnded { get; set; }

        public bool Closed { get; set; }

        public bool Changed { get; set; }

        /// <summary>
        /// Seznamy vyplňují stránky, databáze je neukládá
        /// </summary>
        public List<Link> Id_EHSContractStatusList { get; set; }

        public List<Link> Id_MemberList { get; set; }

        public List<Link> Id_EHSWorkList { get; set; }

        public List<Link> Id_AttendantWorkplaceList { get; set; }

        public object Tag { get; set; }

        public object Tag2 { get; set; }
    }
}
