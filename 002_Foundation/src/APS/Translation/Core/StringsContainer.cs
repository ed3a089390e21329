using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace APS.Translation.Core
{
    /// <summary>
    /// Texty jedné sekce aplikace v jednom jazyce, načtené z tabulky Preklady.
    /// </summary>
    public class StringsContainer
    {
        /// <summary>
        /// Text vrácený pro klíč, který v databázi není.
        /// </summary>
        public const string NotDefined = "Not Defined";

        private string _appName;
        private string _frmName;
        private string _language;
        private string _connectionString;
        private Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="appName">aplikace (APSWebPanel)</param>
        /// <param name="frmName">sekce aplikace, zpravidla stránka</param>
        /// <param name="language">kód jazyka (EN)</param>
        /// <param name="connectionString">připojovací řetězec do databáze</param>
        public StringsContainer(string appName, string frmName, string language, string connectionString)
        {
            _appName = appName;
            _frmName = frmName;
            _language = language;
            _connectionString = connectionString;
        }

        /// <summary>
        /// Načte všechny texty aplikace, sekce a jazyka z databáze
        /// </summary>
        public void Load()
        {
            _values.Clear();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select Klic, Hodnota from Preklady where Aplikace = @Aplikace and Sekce = @Sekce and Jazyk = @Jazyk";
                cmd.Parameters.AddWithValue("@Aplikace", _appName);
                cmd.Parameters.AddWithValue("@Sekce", _frmName);
                cmd.Parameters.AddWithValue("@Jazyk", _language);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        _values[reader.GetString(0)] = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                    }
                }
            }
        }

        /// <summary>
        /// Vrátí text pro klíč, nebo "Not Defined", pokud klíč není přeložen
        /// </summary>
        /// <param name="key">klíč textu</param>
        /// <returns>text</returns>
        public string GetValue(string key)
        {
            string value;
            return _values.TryGetValue(key, out value) ? value : NotDefined;
        }
    }
}
