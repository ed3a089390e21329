/*
 * Reads, writes and soft-deletes persons in table Osoby, and handles their login names, passwords
 * and consent records. A person is loaded in two parts: the short columns (PersonShortColumns) and
 * the rest (PersonRestColumns). ReadIDPersonRest decodes the rest from any starting column, so it
 * serves both the single-row query in LoadIDPerson and the combined query in
 * LoadIDPersonCollection. In Priznaky, bit 0x01 marks a deleted person and is filtered out by the
 * list and GUID lookups, and bit 0x02 holds the login block. SaveIDPerson writes the whole person,
 * hashing a new password when PasswordsHashed is on.
 */
using APS400nAdministrator.Core;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;

namespace APS400nAdministrator.Database
{
    /// <summary>
    /// Osoby (tabulka Osoby)
    /// </summary>
    public partial class IDDatabase
    {
        /// <summary>
        /// Sloupce osoby mimo PersonShortColumns, čtené metodou ReadIDPersonRest, v tomto pořadí
        /// </summary>
        private const string PersonRestColumns = "Funkce, Pracoviste, Telefon, Mobil, Email, Poznamka, Foto, Pohlavi, PristupBlokovan, LoginHeslo, Priznaky, PlatnostKarty";

        /// <summary>
        /// Úplné údaje osoby podle id; osoba s Id 0, když osoba není
        /// </summary>
        /// <param name="id">id osoby</param>
        public IDPerson GetIDPerson(int id)
        {
            // A null from LoadIDPersonShort becomes a fresh IDPerson instead of null.
            IDPerson person = LoadIDPersonShort(id);
            // EditUser.aspx čte osobu s Id 0 jako osobu, která není
            if (person == null)
            {
                return new IDPerson();
            }
            // The short part is loaded first because LoadIDPerson needs person.Id, and it fills in
            // the rest on the same object.
            LoadIDPerson(person);
            return person;
        }

        /// <summary>
        /// Údaje osoby podle id; příznaky vybírají související data, osoba ale žádná další nemá, načte se celá
        /// </summary>
        /// <param name="id">id osoby</param>
        public IDPerson GetIDPerson(int id, bool flag1, bool flag2, bool flag3)
        {
            // Delegates to the full load whatever the flags are.
            return GetIDPerson(id);
        }

        /// <summary>
        /// Doplní osobu načtenou metodou LoadIDPersonShort o ostatní údaje (PersonRestColumns) a její složku
        /// </summary>
        /// <param name="person">osoba, může být null</param>
        public void LoadIDPerson(IDPerson person)
        {
            // EventsByUser předá přihlášeného uživatele, null když už není, a pak ho odhlásí
            if (person == null)
            {
                return;
            }

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select " + PersonRestColumns + " from Osoby where IDOsoba = @IdOsoba";
                cmd.Parameters.AddWithValue("@IdOsoba", person.Id);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // If the row is gone, the rest fields keep their previous values, but
                    // ParentFolder is still recomputed below.
                    if (reader.Read())
                    {
                        ReadIDPersonRest(reader, 0, person);
                    }
                }
            }

            // The folder comes from a full tree load, so ParentFolder has its Parent chain linked.
            // An IdFolder of 0 or less means the person is in no folder.
            person.ParentFolder = person.IdFolder > 0 ? LoadIDStromItem(person.IdFolder) : null;
        }

        /// <summary>
        /// Osoby a vozidla ve složce, seřazené podle příjmení a jména
        /// </summary>
        /// <param name="folder">složka</param>
        public IDPersonCollection LoadIDPersonCollection(IDFolder folder)
        {
            IDPersonCollection persons = new IDPersonCollection();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // Deleted persons (bit 0x01) are excluded, and ordering by id as well makes the
                // order stable for equal names. The rest columns follow the short ones, which is
                // why ReadIDPersonRest starts at column 18.
                cmd.CommandText = "select " + PersonShortColumns + ", " + PersonRestColumns + " from Osoby where ID_Uzel = @IdUzel and (Priznaky & 0x01) = 0x00 order by Prijmeni, Jmeno, IDOsoba";
                cmd.Parameters.AddWithValue("@IdUzel", folder.Id);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IDPerson person = ReadIDPersonShort(reader);
                        ReadIDPersonRest(reader, 18, person);
                        // Every person gets the passed folder object itself, not an instance from
                        // a tree load.
                        person.ParentFolder = folder;
                        persons.Add(person);
                    }
                }
            }

            return persons;
        }

        /// <summary>
        /// Naplní osobu ze sloupců PersonRestColumns, které v řádku začínají sloupcem first
        /// </summary>
        private static void ReadIDPersonRest(SqlDataReader reader, int first, IDPerson person)
        {
            // Offsets 0 to 11 follow the order of PersonRestColumns; a column added there must be
            // read here at the same offset.
            person.WorkFunction = ReadString(reader, first);
            person.Workplace = ReadString(reader, first + 1);
            person.Telephone = ReadString(reader, first + 2);
            person.Mobile = ReadString(reader, first + 3);
            person.EMail = ReadString(reader, first + 4);
            person.Note = ReadString(reader, first + 5);
            // A NULL Foto leaves Portrait null.
            person.Portrait = reader.IsDBNull(first + 6) ? null : (byte[])reader.GetValue(first + 6);
            person.Gender = (Genders)reader.GetInt32(first + 7);
            person.AccessDenied = reader.GetBoolean(first + 8);
            person.LoginPassword = ReadString(reader, first + 9);
            // Only bit 0x02 of Priznaky is decoded here. The deleted bit 0x01 is checked by the
            // queries, not by this method.
            person.LoginBlocked = (reader.GetInt32(first + 10) & 0x02) != 0;
            // A NULL card validity is read as DateTime.MaxValue. SaveIDPerson writes MaxValue back
            // as NULL, so the value survives a load and save.
            person.CardExp = reader.IsDBNull(first + 11) ? DateTime.MaxValue : reader.GetDateTime(first + 11);
        }

        /// <summary>
        /// Uloží osobu: nová (Id 0) se vloží a dostane Id, jinak se přepíše. Je-li zapnuto hašování hesel
        /// (PasswordsHashed), uloží se nové heslo jako hash.
        /// </summary>
        /// <param name="person">osoba</param>
        public void SaveIDPerson(IDPerson person)
        {
            // The setting is read once, before any SQL runs.
            bool passwordsHashed = PasswordsHashed;

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;

                string password = person.LoginPassword;
                if (person.Id > 0)
                {
                    // For an existing person, the stored password is read first to tell an
                    // unchanged password from a new one.
                    cmd.CommandText = "select LoginHeslo from Osoby where IDOsoba = @IdOsoba";
                    cmd.Parameters.AddWithValue("@IdOsoba", person.Id);
                    object stored = cmd.ExecuteScalar();
                    // The parameters are cleared so the update starts from an empty list and
                    // @IdOsoba does not appear twice.
                    cmd.Parameters.Clear();
                    // A password equal to the stored value counts as already stored and is written
                    // back unchanged; any other non-empty password is hashed. Example: when other
                    // fields are saved and LoginPassword still holds the loaded hash, it matches
                    // and stays; a newly typed password differs and is hashed. An empty password
                    // is never hashed and becomes NULL through DbText.
                    if (passwordsHashed && !string.IsNullOrEmpty(password) && !(stored is string && (string)stored == password))
                    {
                        password = HashPassword(password);
                    }

                    // The update rewrites only bit 0x02 of Priznaky and keeps the other bits.
                    // Example: Priznaky 3 with LoginBlocked false gives (3 & ~2) | 0 = 1.
                    cmd.CommandText = "update Osoby set ID_Uzel = @IdUzel, TypKarty = @TypKarty, Prijmeni = @Prijmeni, RodnePrijmeni = @RodnePrijmeni, Jmeno = @Jmeno, Titul = @Titul, OsobniCislo = @OsobniCislo, Funkce = @Funkce, Pracoviste = @Pracoviste, Telefon = @Telefon, Mobil = @Mobil, Email = @Email, Poznamka = @Poznamka, Foto = @Foto, Pohlavi = @Pohlavi, PristupBlokovan = @PristupBlokovan, SpravceSlozky = @SpravceSlozky, LoginJmeno = @LoginJmeno, LoginHeslo = @LoginHeslo, Priznaky = (Priznaky & ~0x02) | @Blokovano, PlatnostKarty = @PlatnostKarty where IDOsoba = @IdOsoba";
                    cmd.Parameters.AddWithValue("@IdOsoba", person.Id);
                }
                else
                {
                    // A new person has no stored value to compare with, so any non-empty password
                    // is hashed.
                    if (passwordsHashed && !string.IsNullOrEmpty(password))
                    {
                        password = HashPassword(password);
                    }

                    // Priznaky of a new row is just the login-block bit, 0 or 2, so a new person
                    // never starts deleted.
                    cmd.CommandText = "insert into Osoby (ID_Uzel, TypKarty, Prijmeni, RodnePrijmeni, Jmeno, Titul, OsobniCislo, Funkce, Pracoviste, Telefon, Mobil, Email, Poznamka, Foto, Pohlavi, PristupBlokovan, SpravceSlozky, LoginJmeno, LoginHeslo, Priznaky, PlatnostKarty) values (@IdUzel, @TypKarty, @Prijmeni, @RodnePrijmeni, @Jmeno, @Titul, @OsobniCislo, @Funkce, @Pracoviste, @Telefon, @Mobil, @Email, @Poznamka, @Foto, @Pohlavi, @PristupBlokovan, @SpravceSlozky, @LoginJmeno, @LoginHeslo, @Blokovano, @PlatnostKarty)";
                }

                // A folder id of 0 or less is stored as NULL.
                cmd.Parameters.AddWithValue("@IdUzel", person.IdFolder > 0 ? (object)person.IdFolder : DBNull.Value);
                cmd.Parameters.AddWithValue("@TypKarty", (int)person.PersonalCardType);
                cmd.Parameters.AddWithValue("@Prijmeni", DbText(person.Family));
                cmd.Parameters.AddWithValue("@RodnePrijmeni", DbText(person.Surname));
                cmd.Parameters.AddWithValue("@Jmeno", DbText(person.Name));
                cmd.Parameters.AddWithValue("@Titul", DbText(person.Title));
                cmd.Parameters.AddWithValue("@OsobniCislo", DbText(person.PersonalNumber));
                cmd.Parameters.AddWithValue("@Funkce", DbText(person.WorkFunction));
                cmd.Parameters.AddWithValue("@Pracoviste", DbText(person.Workplace));
                cmd.Parameters.AddWithValue("@Telefon", DbText(person.Telephone));
                cmd.Parameters.AddWithValue("@Mobil", DbText(person.Mobile));
                cmd.Parameters.AddWithValue("@Email", DbText(person.EMail));
                cmd.Parameters.AddWithValue("@Poznamka", DbText(person.Note));
                // The parameter is typed explicitly as varbinary(max), so a NULL or large portrait
                // reaches the binary column with the right type.
                cmd.Parameters.Add("@Foto", SqlDbType.VarBinary, -1).Value = person.Portrait == null ? (object)DBNull.Value : person.Portrait;
                cmd.Parameters.AddWithValue("@Pohlavi", (int)person.Gender);
                cmd.Parameters.AddWithValue("@PristupBlokovan", person.AccessDenied);
                cmd.Parameters.AddWithValue("@SpravceSlozky", person.LocalPersonOperator);
                cmd.Parameters.AddWithValue("@LoginJmeno", DbText(person.LoginName));
                cmd.Parameters.AddWithValue("@LoginHeslo", DbText(password));
                cmd.Parameters.AddWithValue("@Blokovano", person.LoginBlocked ? 0x02 : 0x00);
                // DateTime.MaxValue, which ReadIDPersonRest produces for NULL, and
                // DateTime.MinValue, the default of a DateTime, are both written as NULL.
                cmd.Parameters.Add("@PlatnostKarty", SqlDbType.DateTime).Value = person.CardExp == DateTime.MaxValue || person.CardExp == DateTime.MinValue ? (object)DBNull.Value : person.CardExp;
                cmd.ExecuteNonQuery();

                if (person.Id <= 0)
                {
                    // As in SaveIDStromItem, the value that SCOPE_IDENTITY returns becomes the new
                    // person's Id.
                    cmd.Parameters.Clear();
                    cmd.CommandText = "select SCOPE_IDENTITY()";
                    person.Id = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Smaže osobu: označí ji jako smazanou (Priznaky 0x01) a uvolní její přihlašovací jméno
        /// </summary>
        /// <param name="person">osoba</param>
        public void DeleteIDPerson(IDPerson person)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // The row is kept. Setting bit 0x01 hides the person from LoadIDPersonCollection
                // and LoadIDPersonByGuid, and clearing LoginJmeno frees the name for
                // LoginNameUnique.
                cmd.CommandText = "update Osoby set Priznaky = Priznaky | 0x01, LoginJmeno = null where IDOsoba = @IdOsoba";
                cmd.Parameters.AddWithValue("@IdOsoba", person.Id);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Přihlašovací jméno nemá žádná jiná osoba
        /// </summary>
        /// <param name="idPerson">id osoby, které jméno patří (0 pro novou)</param>
        /// <param name="loginName">přihlašovací jméno</param>
        public bool LoginNameUnique(int idPerson, string loginName)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // The person's own row is excluded, so saving an unchanged name again counts as
                // unique. With idPerson 0, no row with a positive id is excluded. Deleted persons
                // have LoginJmeno NULL, and an equality test never matches NULL.
                cmd.CommandText = "select count(*) from Osoby where LoginJmeno = @LoginJmeno and IDOsoba <> @IdOsoba";
                cmd.Parameters.AddWithValue("@LoginJmeno", loginName);
                cmd.Parameters.AddWithValue("@IdOsoba", idPerson);
                return Convert.ToInt32(cmd.ExecuteScalar()) == 0;
            }
        }

        /// <summary>
        /// Id osoby podle GUID z odkazu pro souhlas se zpracováním osobních údajů, 0 když osoba není
        /// </summary>
        /// <param name="guid">GUID osoby (Osoby.GUID)</param>
        public int LoadIDPersonByGuid(Guid guid)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // A deleted person is not found, the same as an unknown GUID.
                cmd.CommandText = "select IDOsoba from Osoby where GUID = @Guid and (Priznaky & 0x01) = 0x00";
                cmd.Parameters.AddWithValue("@Guid", guid);
                object id = cmd.ExecuteScalar();
                // ExecuteScalar gives null when no row matches, and the type test turns that into
                // 0.
                return id is int ? (int)id : 0;
            }
        }

        /// <summary>
        /// Zaznamená souhlas osoby se zpracováním osobních údajů (čas posledního souhlasu)
        /// </summary>
        /// <param name="idPerson">id osoby</param>
        public void SaveGDPRConsent(int idPerson)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // The consent time comes from the database server's clock and replaces any earlier
                // value.
                cmd.CommandText = "update Osoby set GDPRSouhlas = GetDate() where IDOsoba = @IdOsoba";
                cmd.Parameters.AddWithValue("@IdOsoba", idPerson);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Hash hesla, jak ho porovnává přihlášení: Base64(SHA1(UTF8))
        /// </summary>
        private static string HashPassword(string password)
        {
            using (SHA1 sha1 = new SHA1CryptoServiceProvider())
            {
                // SHA-1 yields 20 bytes, so the result is always a 28-character Base64 string.
                return Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(password)));
            }
        }

        /// <summary>
        /// Prázdný text jako NULL
        /// </summary>
        private static object DbText(string value)
        {
            // Both null and empty text become DBNull.Value; any other string, including
            // whitespace, is written as is.
            return string.IsNullOrEmpty(value) ? (object)DBNull.Value : value;
        }
    }
}
