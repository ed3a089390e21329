using APS400nAdministrator.Core;
using System;
using System.Data;
using System.Data.SqlClient;

namespace APS400nAdministrator.Database
{
    /// <summary>
    /// Datová vrstva panelu. Drží jen připojovací řetězec, každé volání si otevře a zavře vlastní spojení.
    /// </summary>
    public partial class IDDatabase
    {
        /// <summary>
        /// Sloupce osoby čtené metodou ReadIDPersonShort, v tomto pořadí
        /// </summary>
        private const string PersonShortColumns = "IDOsoba, ID_Uzel, TypKarty, Prijmeni, RodnePrijmeni, Jmeno, Titul, OsobniCislo, LoginJmeno, SpravceUzivatelu, EHSManager, EHSAdministrator, LtrVykonavatel, LtrOperator, LtrManager, NahravaniDat, Administrator, SpravceSlozky";

        private string _connectionString;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="connectionString">připojovací řetězec do databáze</param>
        public IDDatabase(string connectionString) : this(connectionString, false)
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="connectionString">připojovací řetězec do databáze</param>
        /// <param name="hardwareData">spojení pro čtení živých dat z hardware (stav, události)</param>
        public IDDatabase(string connectionString, bool hardwareData)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Připojovací řetězec do databáze
        /// </summary>
        public string ConnectionString { get { return _connectionString; } }

        /// <summary>
        /// Přihlášený uživatel, jehož jménem se provádí zápisy a kontroly práv
        /// </summary>
        public IDPerson LoggedInUser { get; set; }

        /// <summary>
        /// Verze databáze (Promenne DBVersion)
        /// </summary>
        public int Version { get { return ReadPromennaValue("DBVersion", 0); } }

        /// <summary>
        /// Hesla jsou uložena jako hash (Promenne PasswordsHashed = 1)
        /// </summary>
        public bool PasswordsHashed { get { return ReadPromennaValue("PasswordsHashed", 0) == 1; } }

        /// <summary>
        /// Ověří, že databáze odpovídá; spojení hned zavře
        /// </summary>
        public void Open()
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
            }
        }

        /// <summary>
        /// Číselná hodnota proměnné z tabulky Promenne
        /// </summary>
        /// <param name="name">název proměnné</param>
        /// <param name="defaultValue">hodnota, pokud proměnná není</param>
        public int ReadPromennaValue(string name, int defaultValue)
        {
            object value = ReadPromenna("Hodnota", name);
            return value is int ? (int)value : defaultValue;
        }

        /// <summary>
        /// Textová hodnota proměnné z tabulky Promenne
        /// </summary>
        /// <param name="name">název proměnné</param>
        /// <param name="defaultValue">hodnota, pokud proměnná není</param>
        public string ReadPromennaDescription(string name, string defaultValue)
        {
            object value = ReadPromenna("Popis", name);
            return value is string ? (string)value : defaultValue;
        }

        private object ReadPromenna(string column, string name)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select " + column + " from Promenne where Nazev = @Nazev";
                cmd.Parameters.AddWithValue("@Nazev", name);

                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Základní údaje osoby podle přihlašovacího jména, null když osoba není
        /// </summary>
        /// <param name="loginName">přihlašovací jméno</param>
        public IDPerson LoadIDPersonShort(string loginName)
        {
            return LoadIDPersonShort("LoginJmeno = @Key", loginName);
        }

        /// <summary>
        /// Základní údaje osoby podle id, null když osoba není
        /// </summary>
        /// <param name="id">id osoby</param>
        public IDPerson LoadIDPersonShort(int id)
        {
            return LoadIDPersonShort("IDOsoba = @Key", id);
        }

        private IDPerson LoadIDPersonShort(string condition, object key)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select " + PersonShortColumns + " from Osoby where " + condition + " and (Priznaky & 0x01) = 0x00";
                cmd.Parameters.AddWithValue("@Key", key);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    return reader.Read() ? ReadIDPersonShort(reader) : null;
                }
            }
        }

        /// <summary>
        /// Naplní osobu ze sloupců PersonShortColumns
        /// </summary>
        private static IDPerson ReadIDPersonShort(SqlDataReader reader)
        {
            IDPerson person = new IDPerson();
            person.Id = reader.GetInt32(0);
            person.IdFolder = reader.IsDBNull(1) ? -1 : reader.GetInt32(1);
            person.PersonalCardType = (PersonalCardTypes)reader.GetInt32(2);
            person.Family = ReadString(reader, 3);
            person.Surname = ReadString(reader, 4);
            person.Name = ReadString(reader, 5);
            person.Title = ReadString(reader, 6);
            person.PersonalNumber = ReadString(reader, 7);
            person.LoginName = ReadString(reader, 8);
            person.IsGlobalUserAdministrator = reader.GetBoolean(9);
            person.IsEHSManager = reader.GetBoolean(10);
            person.IsEHSAdministrator = reader.GetBoolean(11);
            person.IsLotteryExecutor = reader.GetBoolean(12);
            person.IsLotteryOperator = reader.GetBoolean(13);
            person.IsLotteryManager = reader.GetBoolean(14);
            person.DataUpload = reader.GetBoolean(15);
            person.Administrator = reader.GetBoolean(16);
            person.LocalPersonOperator = reader.GetBoolean(17);
            return person;
        }

        private static string ReadString(SqlDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? string.Empty : reader.GetString(i);
        }
    }
}
