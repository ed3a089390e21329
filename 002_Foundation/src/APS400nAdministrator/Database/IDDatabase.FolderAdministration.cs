/*
 * Writes the folder tree in table Uzly and the folder-administration rights in UzlyPrava, and
 * looks up a single folder. Each method opens its own connection, so the connection string is the
 * only thing the calls share. LoadIDStromItem builds on LoadIDStromCollection, so the folder it
 * returns has the same linked Parent chain as a full tree load. SaveIDStromItem writes the id of a
 * newly inserted folder back into the object, so the same object can then be passed to
 * SaveAuthorizedUser.
 */
using APS400nAdministrator.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace APS400nAdministrator.Database
{
    /// <summary>
    /// Správa složek (tabulka Uzly) a práv osob ke složkám (tabulka UzlyPrava)
    /// </summary>
    public partial class IDDatabase
    {
        /// <summary>
        /// Složka podle id s propojenými nadřazenými složkami, null když složka není
        /// </summary>
        /// <param name="id">id složky</param>
        public IDFolder LoadIDStromItem(int id)
        {
            // Every call loads and links the entire tree and then scans it linearly, so the
            // returned folder has its Parent chain filled in. An id that is not in Uzly falls
            // through to null.
            foreach (IDFolder folder in LoadIDStromCollection())
            {
                if (folder.Id == id)
                {
                    return folder;
                }
            }

            return null;
        }

        /// <summary>
        /// Uloží složku: nová (Id 0) se vloží pod svého rodiče a dostane Id, jinak se přepíše
        /// </summary>
        /// <param name="folder">složka</param>
        public void SaveIDStromItem(IDFolder folder)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // An Id above zero means an existing row. The update does not touch ID_Rodic, so
                // saving never moves a folder under another parent.
                if (folder.Id > 0)
                {
                    cmd.CommandText = "update Uzly set Nazev = @Nazev, Firma = @Firma, FirmaNazev = @FirmaNazev, FirmaPobocka = @FirmaPobocka, FirmaObor = @FirmaObor, FirmaIC = @FirmaIC, FirmaDIC = @FirmaDIC, FirmaZeme = @FirmaZeme, FirmaMesto = @FirmaMesto, FirmaUlice = @FirmaUlice, FirmaPSC = @FirmaPSC, FirmaPoznamka = @FirmaPoznamka where IDUzel = @IdUzel";
                    cmd.Parameters.AddWithValue("@IdUzel", folder.Id);
                }
                else
                {
                    cmd.CommandText = "insert into Uzly (ID_Rodic, Nazev, Firma, FirmaNazev, FirmaPobocka, FirmaObor, FirmaIC, FirmaDIC, FirmaZeme, FirmaMesto, FirmaUlice, FirmaPSC, FirmaPoznamka) values (@IdRodic, @Nazev, @Firma, @FirmaNazev, @FirmaPobocka, @FirmaObor, @FirmaIC, @FirmaDIC, @FirmaZeme, @FirmaMesto, @FirmaUlice, @FirmaPSC, @FirmaPoznamka)";
                    // A folder without a parent is inserted with ID_Rodic NULL, which makes it a
                    // root of the tree. Only Parent.Id is written, so the parent must already have
                    // been saved and have its Id.
                    cmd.Parameters.AddWithValue("@IdRodic", folder.Parent == null ? (object)DBNull.Value : folder.Parent.Id);
                }
                // The name is passed as given, while the company fields go through DbText, which
                // turns null or empty text into NULL.
                cmd.Parameters.AddWithValue("@Nazev", folder.Name);
                cmd.Parameters.AddWithValue("@Firma", folder.CompanyFolder);
                cmd.Parameters.AddWithValue("@FirmaNazev", DbText(folder.CompanyName));
                cmd.Parameters.AddWithValue("@FirmaPobocka", DbText(folder.CompanyBranch));
                cmd.Parameters.AddWithValue("@FirmaObor", DbText(folder.CompanyFieldOfActivity));
                cmd.Parameters.AddWithValue("@FirmaIC", DbText(folder.CompanyId));
                cmd.Parameters.AddWithValue("@FirmaDIC", DbText(folder.CompanyVatId));
                cmd.Parameters.AddWithValue("@FirmaZeme", DbText(folder.CompanyCountry));
                cmd.Parameters.AddWithValue("@FirmaMesto", DbText(folder.CompanyCity));
                cmd.Parameters.AddWithValue("@FirmaUlice", DbText(folder.CompanyStreet));
                cmd.Parameters.AddWithValue("@FirmaPSC", DbText(folder.CompanyPostalCode));
                cmd.Parameters.AddWithValue("@FirmaPoznamka", DbText(folder.CompanyNote));
                cmd.ExecuteNonQuery();

                if (folder.Id <= 0)
                {
                    // The parameters are cleared because the identity query takes none. The value
                    // that SCOPE_IDENTITY returns on this connection is stored in folder.Id, so
                    // the caller's object now points at the new row.
                    cmd.Parameters.Clear();
                    cmd.CommandText = "select SCOPE_IDENTITY()";
                    folder.Id = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Id složek, ke kterým má osoba práva správy
        /// </summary>
        /// <param name="person">osoba</param>
        public List<int> GetAssignedFolders(IDPerson person)
        {
            // Each UzlyPrava row that pairs the person with a folder yields one id. Only direct
            // grants are returned; rights inherited through parent folders are resolved in
            // IsAuthorizedUser.
            return ReadIdList("select ID_Uzel from UzlyPrava where ID_Osoba = @IdOsoba", "@IdOsoba", person.Id);
        }

        /// <summary>
        /// Udělí osobě práva správy složky
        /// </summary>
        /// <param name="folder">složka</param>
        /// <param name="person">osoba</param>
        public void SaveAuthorizedUser(IDFolder folder, IDPerson person)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // A grant on a folder also covers every folder below it, because IsAuthorizedUser
                // walks up the Parent chain looking for any granted id.
                cmd.CommandText = "insert into UzlyPrava (ID_Uzel, ID_Osoba) values (@IdUzel, @IdOsoba)";
                cmd.Parameters.AddWithValue("@IdUzel", folder.Id);
                cmd.Parameters.AddWithValue("@IdOsoba", person.Id);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
