using APS400nAdministrator.Core;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace APSAdministrator.GT.Database
{
    /// <summary>
    /// Datová vrstva obchůzek; panel z ní čte uložené soubory (tabulka Soubory)
    /// </summary>
    public class GTDatabase
    {
        private string _connectionString;

        /// <summary>
        /// Strážný, jehož jménem se pracuje
        /// </summary>
        public GTGuard loggedInGtGuard;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="connectionString">připojovací řetězec do databáze</param>
        /// <param name="guard">strážný, jehož jménem se pracuje</param>
        public GTDatabase(string connectionString, GTGuard guard)
        {
            _connectionString = connectionString;
            loggedInGtGuard = guard;
        }

        /// <summary>
        /// Strážný osoby
        /// </summary>
        /// <param name="idPerson">id osoby</param>
        public GTGuard GetGuard(int idPerson)
        {
            return new GTGuard();
        }

        /// <summary>
        /// Soubory daného druhu, bez obsahu
        /// </summary>
        /// <param name="type">druh souboru</param>
        /// <param name="includeDeleted">včetně smazaných</param>
        public List<IDFile> GetFiles(IDFile.FileTypes type, bool includeDeleted)
        {
            List<IDFile> files = new List<IDFile>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select IDSoubor, Nazev from Soubory where Typ = @Typ" + (includeDeleted ? string.Empty : " and Smazano = 0") + " order by Nazev";
                cmd.Parameters.AddWithValue("@Typ", (int)type);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IDFile file = new IDFile();
                        file.Id = reader.GetInt32(0);
                        file.Name = reader.GetString(1);
                        files.Add(file);
                    }
                }
            }

            return files;
        }

        /// <summary>
        /// Soubor s obsahem podle id, null když není
        /// </summary>
        /// <param name="id">id souboru</param>
        public IDFile GetFile(int id)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select IDSoubor, Nazev, Data from Soubory where IDSoubor = @IdSoubor";
                cmd.Parameters.AddWithValue("@IdSoubor", id);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }

                    IDFile file = new IDFile();
                    file.Id = reader.GetInt32(0);
                    file.Name = reader.GetString(1);
                    file.Data = (byte[])reader.GetValue(2);
                    return file;
                }
            }
        }
    }
}
