using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using Mailer.Database;

namespace APSAdministrator.Mailing
{
    /// <summary>
    /// Maily o registrovaných návštěvách zařazené do fronty mailů; id mailů se ukládají k návštěvě (EHSNavstevy.ID_Mail...)
    /// </summary>
    public static class Mailing
    {
        /// <summary>
        /// Kolik dní před koncem návštěvy jde mail o blížícím se konci
        /// </summary>
        private const int NearEndDays = 7;

        /// <summary>
        /// Nová návštěva: mail o vytvoření hned, o zahájení k jejímu začátku, o blížícím se konci a o vypršení k jejímu konci
        /// </summary>
        /// <param name="connectionString">připojovací řetězec do databáze</param>
        /// <param name="idContract">id návštěvy</param>
        /// <param name="idPerson">přihlášená osoba, která návštěvu vytvořila</param>
        public static void EHSMail_ContractCreated(string connectionString, int idContract, int idPerson)
        {
            string company;
            EHSContract contract = ReadContract(connectionString, idContract, out company);
            List<int> recipients = ReadRecipients(connectionString, idContract);
            DateTime now = DateTime.Now;

            contract.Id_MailCreated = Queue(connectionString, "Visit created", contract, company, now, idPerson, recipients);
            contract.Id_MailStarted = Queue(connectionString, "Visit starts", contract, company, Later(now, contract.From), idPerson, recipients);
            QueueEnd(connectionString, contract, company, now, idPerson, recipients);
            SaveMailIds(connectionString, contract);
        }

        /// <summary>
        /// Změněný konec návštěvy: neodeslané maily o blížícím se konci a o vypršení nahradí novými
        /// </summary>
        /// <param name="connectionString">připojovací řetězec do databáze</param>
        /// <param name="idContract">id návštěvy</param>
        /// <param name="idPerson">přihlášená osoba, která konec změnila</param>
        public static void EHSMail_ContractNearEnd(string connectionString, int idContract, int idPerson)
        {
            string company;
            EHSContract contract = ReadContract(connectionString, idContract, out company);

            MailerDatabase.DeleteMail(connectionString, contract.Id_MailNearEnd);
            MailerDatabase.DeleteMail(connectionString, contract.Id_MailExpired);
            QueueEnd(connectionString, contract, company, DateTime.Now, idPerson, ReadRecipients(connectionString, idContract));
            SaveMailIds(connectionString, contract);
        }

        /// <summary>
        /// Ukončená návštěva: mail o ukončení hned; neodeslané maily o zahájení, blížícím se konci a vypršení stáhne
        /// </summary>
        /// <param name="connectionString">připojovací řetězec do databáze</param>
        /// <param name="idContract">id návštěvy</param>
        /// <param name="idPerson">přihlášená osoba, která návštěvu ukončila</param>
        public static void EHSMail_ContractEnd(string connectionString, int idContract, int idPerson)
        {
            string company;
            EHSContract contract = ReadContract(connectionString, idContract, out company);

            MailerDatabase.DeleteMail(connectionString, contract.Id_MailStarted);
            MailerDatabase.DeleteMail(connectionString, contract.Id_MailNearEnd);
            MailerDatabase.DeleteMail(connectionString, contract.Id_MailExpired);
            contract.Id_MailEnded = Queue(connectionString, "Visit closed", contract, company, DateTime.Now, idPerson, ReadRecipients(connectionString, idContract));
            SaveMailIds(connectionString, contract);
        }

        /// <summary>
        /// Zařadí maily o blížícím se konci (NearEndDays dní před ním) a o vypršení návštěvy
        /// </summary>
        private static void QueueEnd(string connectionString, EHSContract contract, string company, DateTime now, int idPerson, List<int> recipients)
        {
            contract.Id_MailNearEnd = Queue(connectionString, "Visit ends soon", contract, company, Later(now, contract.To.Date.AddDays(-NearEndDays)), idPerson, recipients);
            contract.Id_MailExpired = Queue(connectionString, "Visit expired", contract, company, Later(now, contract.To), idPerson, recipients);
        }

        /// <summary>
        /// Zařadí mail o návštěvě; vrátí jeho id
        /// </summary>
        private static int Queue(string connectionString, string title, EHSContract contract, string company, DateTime sendAt, int idPerson, List<int> recipients)
        {
            string body = string.Format(CultureInfo.InvariantCulture, "{0}\r\n\r\nVisit: {1}\r\nCompany: {2}\r\nPlace: {3}\r\nFrom: {4:yyyy/MM/dd}\r\nTo: {5:yyyy/MM/dd}",
                                        title, contract.Name, company, contract.Place, contract.From, contract.To);

            return MailerDatabase.AddMail(connectionString, title + ": " + contract.Name, body, sendAt, idPerson, recipients);
        }

        private static DateTime Later(DateTime first, DateTime second)
        {
            return first > second ? first : second;
        }

        /// <summary>
        /// Návštěva s id jejích mailů (0, když mail není) a název firmy její složky (název složky, když firma název nemá)
        /// </summary>
        private static EHSContract ReadContract(string connectionString, int idContract, out string company)
        {
            IDDatabase database = new IDDatabase(connectionString);
            EHSContract contract = database.EHSContractLoad(idContract);
            IDFolder folder = database.LoadIDStromItem(contract.Id_Folder);
            company = string.IsNullOrWhiteSpace(folder.CompanyName) ? folder.Name : folder.CompanyName;

            return contract;
        }

        /// <summary>
        /// Příjemci mailů návštěvy: osoby informované o jejích místech, odpovědná osoba a zadavatel; jen nesmazané osoby s e-mailem
        /// </summary>
        private static List<int> ReadRecipients(string connectionString, int idContract)
        {
            List<int> ids = new List<int>();

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select IDOsoba from Osoby where (Priznaky & 0x01) = 0x00 and Email <> '' and IDOsoba in ("
                                + "select ID_Osoba from EHSMistaOsoby where ID_Misto in (select ID_Misto from EHSNavstevyMista where ID_Navsteva = @IdNavsteva) "
                                + "union select ID_OdpovednaOsoba from EHSNavstevy where IDNavsteva = @IdNavsteva "
                                + "union select ID_Zadavatel from EHSNavstevy where IDNavsteva = @IdNavsteva) order by IDOsoba";
                cmd.Parameters.AddWithValue("@IdNavsteva", idContract);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(reader.GetInt32(0));
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Uloží k návštěvě id jejích mailů
        /// </summary>
        private static void SaveMailIds(string connectionString, EHSContract contract)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "update EHSNavstevy set ID_MailVytvoreni = @Vytvoreni, ID_MailZahajeni = @Zahajeni, ID_MailBlizkyKonec = @BlizkyKonec, ID_MailVyprseni = @Vyprseni, ID_MailUkonceni = @Ukonceni where IDNavsteva = @IdNavsteva";
                cmd.Parameters.AddWithValue("@Vytvoreni", contract.Id_MailCreated);
                cmd.Parameters.AddWithValue("@Zahajeni", contract.Id_MailStarted);
                cmd.Parameters.AddWithValue("@BlizkyKonec", contract.Id_MailNearEnd);
                cmd.Parameters.AddWithValue("@Vyprseni", contract.Id_MailExpired);
                cmd.Parameters.AddWithValue("@Ukonceni", contract.Id_MailEnded);
                cmd.Parameters.AddWithValue("@IdNavsteva", contract.Id);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
