using System;

namespace APSWeb.Tests
{
    /// <summary>A person of the folder 'Company' with a login of its own and the password "admin".</summary>
    public static class TestPerson
    {
        public const string Password = "admin";
        public const string PasswordHash = "0DPiKuNIrrVmD8IUCuw1hQxNqZc=";

        /// <summary>A name no other test uses.</summary>
        public static string UniqueName(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>Creates the person and returns its id.</summary>
        public static int Create(string login, bool dataUpload = false)
        {
            return Browser.Insert("insert into Osoby (ID_Uzel, Prijmeni, Jmeno, LoginJmeno, LoginHeslo, NahravaniDat) values (1, 'Test', @p0, @p0, @p1, @p2)", login, PasswordHash, dataUpload);
        }

        /// <summary>Creates a user function and assigns it to the person; returns its id.</summary>
        public static int AssignFunction(int idPerson, string name, int system, int code)
        {
            Browser.Sql("insert into UzivatelskeFunkce (HW_RidiciModul, KodFunkce, Nazev, Popis) values (@p0, @p1, @p2, 'Test function')", system, code, name);
            int id = (int)Browser.Sql("select IDUzivatelskaFunkce from UzivatelskeFunkce where Nazev = @p0", name);
            Browser.Sql("insert into OsobyUzivatelskeFunkce (ID_Osoba, ID_UzivatelskaFunkce) values (@p0, @p1)", idPerson, id);
            return id;
        }
    }
}
