/*
 * Reads the issuing-state and document-type lookup lists and the personal documents stored in
 * OsobniDoklady, and writes a single document back. Both GetPersonalDocuments overloads funnel
 * into ReadPersonalDocuments, where a person id of 0 stands for all persons. Loaded documents come
 * back with Changed reset to false, and Save clears it again after writing, so Changed reflects
 * edits made since the last load or save. Every method opens its own connection and closes it
 * before returning.
 */
using APS400nAdministrator.Core;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace APS400nAdministrator.Database
{
    /// <summary>
    /// Osobní doklady (tabulky OsobniDoklady, DokladyStaty, DokladyTypy)
    /// </summary>
    public partial class IDDatabase
    {
        /// <summary>
        /// Státy vydávající doklady, podle názvu
        /// </summary>
        /// <param name="includeDeleted">včetně smazaných</param>
        public List<PersonalDocumentIssuingState> GetPersonalDocumentIssuingStates(bool includeDeleted)
        {
            List<PersonalDocumentIssuingState> states = new List<PersonalDocumentIssuingState>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // Without includeDeleted the where filter is appended; rows come sorted by Nazev.
                cmd.CommandText = "select Kod, Nazev from DokladyStaty" + (includeDeleted ? string.Empty : " where Smazano = 0") + " order by Nazev";

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        PersonalDocumentIssuingState state = new PersonalDocumentIssuingState();
                        state.StateCode = reader.GetString(0);
                        state.Name = reader.GetString(1);
                        states.Add(state);
                    }
                }
            }

            return states;
        }

        /// <summary>
        /// Druhy dokladů, podle názvu
        /// </summary>
        /// <param name="includeDeleted">včetně smazaných</param>
        public List<PersonalDocumentType> GetPersonalDocumentTypes(bool includeDeleted)
        {
            List<PersonalDocumentType> types = new List<PersonalDocumentType>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select Typ, Nazev from DokladyTypy" + (includeDeleted ? string.Empty : " where Smazano = 0") + " order by Nazev";

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        PersonalDocumentType type = new PersonalDocumentType();
                        // Typ is read as a string and only its first character is kept, so a value
                        // of "P" becomes 'P'; the column must hold at least one character here.
                        type.DocumentType = reader.GetString(0)[0];
                        type.Name = reader.GetString(1);
                        types.Add(type);
                    }
                }
            }

            return types;
        }

        /// <summary>
        /// Doklady osoby
        /// </summary>
        /// <param name="includeDeleted">včetně smazaných</param>
        /// <param name="person">osoba</param>
        public List<PersonalDocument> GetPersonalDocuments(bool includeDeleted, IDPerson person)
        {
            // person must not be null; only its Id is passed on.
            return ReadPersonalDocuments(includeDeleted, person.Id);
        }

        /// <summary>
        /// Doklady všech osob
        /// </summary>
        /// <param name="includeDeleted">včetně smazaných</param>
        public List<PersonalDocument> GetPersonalDocuments(bool includeDeleted)
        {
            // 0 selects every person, because the query's @IdOsoba = 0 branch is then true for all
            // rows.
            return ReadPersonalDocuments(includeDeleted, 0);
        }

        private List<PersonalDocument> ReadPersonalDocuments(bool includeDeleted, int idPerson)
        {
            List<PersonalDocument> documents = new List<PersonalDocument>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // With idPerson 17 the first condition keeps only that person's rows; with 0 the
                // second condition keeps all of them. The Smazano filter is added only when
                // includeDeleted is false, and IDDoklad sorts the result.
                cmd.CommandText = "select IDDoklad, ID_Osoba, Prijmeni, Jmeno, Stat, Typ, Cislo, Smazano from OsobniDoklady where (ID_Osoba = @IdOsoba or @IdOsoba = 0)" + (includeDeleted ? string.Empty : " and Smazano = 0") + " order by IDDoklad";
                cmd.Parameters.AddWithValue("@IdOsoba", idPerson);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        PersonalDocument document = new PersonalDocument();
                        document.Id = reader.GetInt32(0);
                        document.IdPerson = reader.GetInt32(1);
                        document.MRZLastName = ReadString(reader, 2);
                        document.MRZFirstName = ReadString(reader, 3);
                        document.MRZPersonalDocumentIssuingState = ReadString(reader, 4);
                        string type = ReadString(reader, 5);
                        // A char cannot be empty, so an empty Typ becomes a space; Save later
                        // writes that back as a one-character string.
                        document.MRZPersonalDocumentType = type.Length > 0 ? type[0] : ' ';
                        document.Number = reader.GetString(6);
                        document.Deleted = reader.GetBoolean(7);
                        // Each setter above set Changed to true, so without this reset every
                        // freshly loaded document would look edited.
                        document.Changed = false;
                        documents.Add(document);
                    }
                }
            }

            return documents;
        }

        /// <summary>
        /// Uloží doklad: nový (Id 0) se vloží a dostane Id, jinak se přepíše včetně příznaku smazání
        /// </summary>
        /// <param name="document">doklad</param>
        public void Save(PersonalDocument document)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // An Id above 0 selects an update of that row; 0 or a negative Id takes the insert
                // branch, which does not use Id.
                if (document.Id > 0)
                {
                    cmd.CommandText = "update OsobniDoklady set ID_Osoba = @IdOsoba, Prijmeni = @Prijmeni, Jmeno = @Jmeno, Stat = @Stat, Typ = @Typ, Cislo = @Cislo, Smazano = @Smazano where IDDoklad = @IdDoklad";
                    cmd.Parameters.AddWithValue("@IdDoklad", document.Id);
                }
                else
                {
                    cmd.CommandText = "insert into OsobniDoklady (ID_Osoba, Prijmeni, Jmeno, Stat, Typ, Cislo, Smazano) values (@IdOsoba, @Prijmeni, @Jmeno, @Stat, @Typ, @Cislo, @Smazano)";
                }
                cmd.Parameters.AddWithValue("@IdOsoba", document.IdPerson);
                cmd.Parameters.AddWithValue("@Prijmeni", DbText(document.MRZLastName));
                cmd.Parameters.AddWithValue("@Jmeno", DbText(document.MRZFirstName));
                cmd.Parameters.AddWithValue("@Stat", DbText(document.MRZPersonalDocumentIssuingState));
                // The char is sent as a one-character string, e.g. 'P' as "P".
                cmd.Parameters.AddWithValue("@Typ", document.MRZPersonalDocumentType.ToString());
                // A null Number is stored as an empty string; RelevantMatch likewise treats null
                // and empty numbers alike.
                cmd.Parameters.AddWithValue("@Cislo", document.Number ?? string.Empty);
                cmd.Parameters.AddWithValue("@Smazano", document.Deleted);
                // Deleted is written to Smazano in both branches, so marking a document deleted
                // and saving it keeps the row and sets the flag instead of removing it.
                cmd.ExecuteNonQuery();

                // The condition mirrors the insert branch exactly. The command and its open
                // connection are reused: parameters are cleared, SCOPE_IDENTITY() is queried, and
                // its result is converted to int and stored in Id.
                if (document.Id <= 0)
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = "select SCOPE_IDENTITY()";
                    document.Id = System.Convert.ToInt32(cmd.ExecuteScalar());
                }
                // Reached after either branch, so a saved document counts as unchanged.
                document.Changed = false;
            }
        }
    }
}
