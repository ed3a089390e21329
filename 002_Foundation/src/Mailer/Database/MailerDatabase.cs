using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Mailer.Core;

namespace Mailer.Database
{
    /// <summary>
    /// Fronta mailů v databázi: mail (Maily) a jeho příjemci (MailyUlohy). Odesílá je služba mimo webový panel.
    /// </summary>
    public static class MailerDatabase
    {
        /// <summary>
        /// Mail podle id; mail s IdMail 0, když není
        /// </summary>
        /// <param name="connectionString">připojovací řetězec do databáze</param>
        /// <param name="idMail">id mailu</param>
        public static Mail GetMail(string connectionString, int idMail)
        {
            Mail mail = new Mail();

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select IDMail, Smazano, Odesilani, Odeslano, OdeslatV, (select count(*) from MailyUlohy where ID_Mail = IDMail and Chyba = 1) from Maily where IDMail = @IdMail";
                cmd.Parameters.AddWithValue("@IdMail", idMail);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        mail.IdMail = reader.GetInt32(0);
                        mail.Deleted = reader.GetBoolean(1);
                        mail.Sending = reader.GetBoolean(2);
                        mail.Sent = reader.GetBoolean(3);
                        mail.DateTimeSendAt = reader.GetDateTime(4);
                        mail.AnyTaskFailed = Convert.ToInt32(reader.GetValue(5)) > 0;
                    }
                }
            }

            return mail;
        }

        /// <summary>
        /// Id příjemců (úloh) mailu
        /// </summary>
        /// <param name="connectionString">připojovací řetězec do databáze</param>
        /// <param name="idMail">id mailu</param>
        public static List<int> GetIdTaskList(string connectionString, int idMail)
        {
            List<int> ids = new List<int>();

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select IDUloha from MailyUlohy where ID_Mail = @IdMail order by IDUloha";
                cmd.Parameters.AddWithValue("@IdMail", idMail);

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
        /// Úloha (příjemce mailu) podle id; prázdná úloha, když není
        /// </summary>
        /// <param name="connectionString">připojovací řetězec do databáze</param>
        /// <param name="idTask">id úlohy</param>
        public static Task GetTask(string connectionString, int idTask)
        {
            Task task = new Task();

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select ID_Osoba, Odeslano, Chyba, PosledniPokus from MailyUlohy where IDUloha = @IdUloha";
                cmd.Parameters.AddWithValue("@IdUloha", idTask);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        task.Id_Person = reader.GetInt32(0);
                        task.Sent = reader.GetBoolean(1);
                        task.Failed = reader.GetBoolean(2);
                        task.LastAttempt = reader.IsDBNull(3) ? (DateTime?)null : reader.GetDateTime(3);
                    }
                }
            }

            return task;
        }

        /// <summary>
        /// Zařadí mail do fronty s jednou úlohou pro každého příjemce; vrátí id mailu
        /// </summary>
        /// <param name="connectionString">připojovací řetězec do databáze</param>
        /// <param name="subject">předmět</param>
        /// <param name="body">text mailu</param>
        /// <param name="sendAt">kdy se má mail odeslat</param>
        /// <param name="idAuthor">osoba, která mail vyvolala</param>
        /// <param name="idPersons">příjemci (id osob)</param>
        public static int AddMail(string connectionString, string subject, string body, DateTime sendAt, int idAuthor, IEnumerable<int> idPersons)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "insert into Maily (Predmet, Telo, OdeslatV, ID_Autor) values (@Predmet, @Telo, @OdeslatV, @IdAutor)";
                cmd.Parameters.AddWithValue("@Predmet", subject);
                cmd.Parameters.AddWithValue("@Telo", body);
                cmd.Parameters.AddWithValue("@OdeslatV", sendAt);
                cmd.Parameters.AddWithValue("@IdAutor", idAuthor);
                cmd.ExecuteNonQuery();

                cmd.Parameters.Clear();
                cmd.CommandText = "select SCOPE_IDENTITY()";
                int idMail = Convert.ToInt32(cmd.ExecuteScalar());

                cmd.CommandText = "insert into MailyUlohy (ID_Mail, ID_Osoba) values (@IdMail, @IdOsoba)";
                cmd.Parameters.AddWithValue("@IdMail", idMail);
                SqlParameter person = cmd.Parameters.Add("@IdOsoba", SqlDbType.Int);
                foreach (int idPerson in idPersons)
                {
                    person.Value = idPerson;
                    cmd.ExecuteNonQuery();
                }

                return idMail;
            }
        }

        /// <summary>
        /// Stáhne z fronty mail, který ještě není odeslaný (označí ho jako smazaný)
        /// </summary>
        /// <param name="connectionString">připojovací řetězec do databáze</param>
        /// <param name="idMail">id mailu</param>
        public static void DeleteMail(string connectionString, int idMail)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "update Maily set Smazano = @Smazano where IDMail = @IdMail and Odeslano = 0";
                cmd.Parameters.AddWithValue("@Smazano", true);
                cmd.Parameters.AddWithValue("@IdMail", idMail);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
