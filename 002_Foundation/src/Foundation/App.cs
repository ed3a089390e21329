using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;

namespace Foundation
{
    /// <summary>
    /// Static helpers for the signed-in person: loading their data and changing login name,
    /// password and PIN. The change methods return a numeric status and put the exception text in
    /// errorMessage instead of throwing.
    /// </summary>
    public class App
    {
        /// <summary>
        /// Funkce, která zjistí, zda je uživatel přihlášen na stránce Foudation a pokud ano, tak volá funkci pro načtení dat z databáze, která naplní datový objekt IDPerson.
        /// Používá se na obsluhu událostí Page_Load
        /// </summary>
        /// <param name="page">stránka s přihlášeným uživatelem</param>
        /// <param name="database">reference na databázové připojení</param>
        /// <returns>vrací uložené údaje o přihlášeném uživateli</returns>
        public static IDPerson GetLoggedInUserData(Page page, IDDatabase database)
        {
            IDPerson person = null;

            // Only an empty name returns null. Exceptions from LoadIDPersonShort are rethrown
            // unchanged to the caller.
            if (page.User.Identity.Name != string.Empty)
            {
                try
                {
                    person = database.LoadIDPersonShort(page.User.Identity.Name);
                }
                catch
                {
                    throw;
                }
            }
            else
            {
                return null;
            }

            return person;
        }

        /// <summary>
        /// Funkce, která prověří existenci přihláoeného uživatele podle jména a pokud existuje, tak volá funkci pro načtení dat z databáze, která naplní datový objekt IDPerson.
        /// </summary>
        /// <param name="name">jméno přihlášeného uživatele potřebné pro SQL dotaz na existenci</param>
        /// <param name="database">reference na databázové připojení</param>
        /// <returns>vrací uložené údaje o přihlášeném uživateli</returns>
        public static IDPerson GetLoggedInUserData(string name, IDDatabase database)
        {
            IDPerson person = null;

            // A null name is not equal to string.Empty, so it is passed on to LoadIDPersonShort.
            if (name != string.Empty)
            {
                try
                {
                    person = database.LoadIDPersonShort(name);
                }
                catch
                {
                    throw;
                }
            }
            else
            {
                return null;
            }

            return person;
        }

        /// <summary>
        /// Funkce, která provede kontrolu a uloží nové jméno uživatele pro přihlášení do systému, včetně zápisu operace do LogProgramu.
        /// </summary>
        /// <param name="NewLoginName1">zadané jméno v prvním poli</param>
        /// <param name="NewLoginName2">zadané jméno v druhém poli</param>
        /// <param name="person">aktuální osoba, reference od stránek</param>
        /// <param name="page">stránka pro načtení aktuálního jména přihlášeného uživatele</param>
        /// <param name="errorMessage">popis chyby</param>
        /// <returns>vrací číslo 0 - OK; 1 - chyba v potvrzení jména; 2 - příliš krátké jméno; 3 - jméno již používá jiná osoba; 4 - chyby kódu</returns>
        public static int SaveNewLoginName(string NewLoginName1, string NewLoginName2, IDPerson person, Page page, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // Confirmation is checked before length, so two different short names report 1,
                // not 2. Two null values pass this check, then fail on Length and give 4.
                if (NewLoginName1 != NewLoginName2)
                {
                    return 1;
                }

                // The minimum is 5 characters: "abcd" gives 2 and "abcde" passes.
                if (NewLoginName1.Length < 5)
                {
                    return 2;
                }

                // This must stay before the uniqueness query, which would find the user's own row
                // and return 3. Returning 0 without writing lets the caller redirect as it does
                // after a save.
                if (page.User.Identity.Name == NewLoginName1)
                {
                    return 0; // chceme uložit pře jako OK aby se provedl redirect
                }

                // kontrola, zda nové jméno již nepoužívá jiná osoba
                int change = 0;
                using (SqlConnection loginSelect = new SqlConnection(Cfg.APSConnectionString))
                {
                    loginSelect.Open();
                    SqlCommand cmd = loginSelect.CreateCommand();
                    cmd.CommandType = CommandType.Text;
                    // IsNull turns a NULL id into 0, which counts as free. With no matching row,
                    // change stays 0. Only the first row is read.
                    cmd.CommandText = "select IsNull(IDOsoba,0) from Osoby where LoginJmeno = @LoginJmeno";
                    cmd.Parameters.AddWithValue("@LoginJmeno", NewLoginName1);
                    SqlDataReader read = cmd.ExecuteReader();
                    if (read.Read())
                    {
                        change = read.GetInt32(0);
                    }
                    read.Close();
                    loginSelect.Close();
                }
                if (change > 0)
                {
                    return 3; // 3 - jméno již používá jiná osoba
                }

                // uložení nového jména a zalogování do tabulky LogProgramu
                using (SqlConnection loginC = new SqlConnection(Cfg.APSConnectionString))
                {
                    loginC.Open();

                    // The update and the log insert share one connection with no transaction. If
                    // the insert fails, the new name stays saved and 4 is returned.
                    SqlCommand cmd = loginC.CreateCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "update Osoby set LoginJmeno = @LoginNew where IDOsoba = @IdOsoba";
                    cmd.Parameters.AddWithValue("@IdOsoba", person.Id);
                    cmd.Parameters.AddWithValue("@LoginNew", NewLoginName1);
                    cmd.ExecuteNonQuery();
                    // The command is reused for the log insert, so the update parameters are
                    // dropped first.
                    cmd.Parameters.Clear();

                    // logování změny do LogProgramu
                    cmd.CommandText = "insert into LogProgramu (DatumACas, Kod, ID_Osoba, ID_Polozka, ID_Tabulka) values (GetDate(), 22, @ID_Osoba, @ID_Osoba, 2)";
                    // All three change methods write the same log row: code 22, the person's id as
                    // both ID_Osoba and ID_Polozka, and ID_Tabulka 2.
                    cmd.Parameters.AddWithValue("ID_Osoba", person.Id);
                    cmd.ExecuteNonQuery();
                    loginC.Close();
                }

                return 0; // kód pro úspěch s uložením
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return 4; // vypsaní chyby
            }
        }

        /// <summary>
        /// Funkce, která provede kontrolu a uloží nové heslo uživatele pro přihlášení do systému, včetně zápisu operace do LogProgramu.
        /// </summary>
        /// <param name="NewPassword1">zadané heslo v prvním poli</param>
        /// <param name="NewPassword2">zadané heslo v druhém poli</param>
        /// <param name="person">aktuální osoba, reference od stránek</param>
        /// <param name="errorMessage">popis chyby</param>
        /// <returns>vrací číslo 0 - OK; 1 - chyba v potvrzení hesla; 2 - příliš krátké heslo; 3 - chyby kódu</returns>
        public static int SaveNewPassword(string NewPassword1, string NewPassword2, IDPerson person, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                if (NewPassword1 != NewPassword2)
                {
                    return 1;
                }

                // Length is checked on the plain text, before any hashing.
                if (NewPassword1.Length < 5)
                {
                    return 2;
                }

                // kontrola hašovaní a pokud je zapnuto, tak transformace
                if (DatabaseCfg.PasswordHashed)
                {
                    // The stored form is Base64 of the SHA-1 of the UTF-8 bytes, always 28
                    // characters for the 20-byte digest. VerifyCurrentPassword must transform its
                    // input the same way.
                    NewPassword1 = Convert.ToBase64String(new SHA1CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(NewPassword1)));
                }

                // The status codes differ from SaveNewLoginName: here 3 means an exception was
                // caught.
                using (SqlConnection rfidC = new SqlConnection(Cfg.APSConnectionString))
                {
                    rfidC.Open();

                    SqlCommand cmd = rfidC.CreateCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "update Osoby set LoginHeslo = @LoginHeslo where IDOsoba = @IdOsoba";
                    cmd.Parameters.AddWithValue("@IdOsoba", person.Id);
                    cmd.Parameters.AddWithValue("@LoginHeslo", NewPassword1);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();

                    // logování změny do LogProgramu
                    cmd.CommandText = "insert into LogProgramu (DatumACas, Kod, ID_Osoba, ID_Polozka, ID_Tabulka) values (GetDate(), 22, @ID_Osoba, @ID_Osoba, 2)";
                    cmd.Parameters.AddWithValue("ID_Osoba", person.Id);
                    cmd.ExecuteNonQuery();
                    rfidC.Close();
                }

                return 0;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return 3;
            }
        }

        /// <summary>
        /// Funkce, která provede kontrolu zadaného aktuálního hesla uživatele.
        /// </summary>
        /// <param name="Password">zadané heslo</param>
        /// <param name="person">aktuální osoba, reference od stránek</param>
        /// <param name="errorMessage">popis chyby</param>
        /// <returns>vrací číslo 0 - OK; 1 - heslo nesouhlasí; 2 - chyby kódu</returns>
        public static int VerifyCurrentPassword(string Password, IDPerson person, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // The input is transformed by the same rule as in SaveNewPassword so it compares
                // against the stored form. A password saved under the other PasswordsHashed
                // setting will not match.
                if (DatabaseCfg.PasswordHashed)
                {
                    Password = Convert.ToBase64String(new SHA1CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(Password)));
                }

                // kontrola aktuálního hesla
                using (SqlConnection rfidC = new SqlConnection(Cfg.APSConnectionString))
                {
                    rfidC.Open();

                    SqlCommand cmd = rfidC.CreateCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "SELECT LoginHeslo FROM Osoby where IDOsoba = @IdOsoba";
                    cmd.Parameters.AddWithValue("@IdOsoba", person.Id);
                    // With no row for person.Id, ExecuteScalar returns null and ToString throws,
                    // which gives 2.
                    string currentPassword = cmd.ExecuteScalar().ToString();
                    cmd.Parameters.Clear();
                    rfidC.Close();

                    // Ordinal, case-sensitive comparison.
                    if (Password == currentPassword)
                    {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return 2;
            }
        }

        /// <summary>
        /// Funkce, která provede kontrolu a uloží nové PIN kód uživatele pro otevření prostředku, včetně zápisu operace do LogProgramu.
        /// </summary>
        /// <param name="NewPIN1">zadaný PIN v prvním poli</param>
        /// <param name="NewPIN2">zadaný PIN v druhém poli</param>
        /// <param name="person">aktuální osoba, reference od stránek</param>
        /// <param name="errorMessage">popis chyby</param>
        /// <returns>vrací číslo 0 - OK; 1 - chyba v potvrzení PIN; 2 - PIN neobsahuje čtyři čísla; 3 - chyba kódu</returns>
        public static int SaveNewPIN(string NewPIN1, string NewPIN2, IDPerson person, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                if (NewPIN1 != NewPIN2)
                {
                    return 1;
                }

                // [0-9] accepts only ASCII digits, whereas \d would also accept other Unicode
                // digits. Exactly four are required: "0123" passes, while "123" and "12345" give
                // 2.
                Regex PINRegex = new Regex(@"^[0-9][0-9][0-9][0-9]$");
                // IsMatch throws on null, so two null PINs give 3.
                if (!PINRegex.IsMatch(NewPIN1))
                {
                    return 2;
                }

                using (SqlConnection rfidC = new SqlConnection(Cfg.APSConnectionString))
                {
                    rfidC.Open();

                    SqlCommand cmd = rfidC.CreateCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "update Osoby set PIN = @PIN where IDOsoba = @IdOsoba";
                    cmd.Parameters.AddWithValue("@IdOsoba", person.Id);
                    // Sent as a string, so leading zeros stay in the parameter value.
                    cmd.Parameters.AddWithValue("@PIN", NewPIN1);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();

                    // logování změny do LogProgramu
                    cmd.CommandText = "insert into LogProgramu (DatumACas, Kod, ID_Osoba, ID_Polozka, ID_Tabulka) values (GetDate(), 22, @ID_Osoba, @ID_Osoba, 2)";
                    cmd.Parameters.AddWithValue("ID_Osoba", person.Id);
                    cmd.ExecuteNonQuery();
                    rfidC.Close();
                }

                return 0;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return 3;
            }
        }
    }
}
