/*
 * Reads the whole folder tree from Uzly into IDFolder objects and decides whether a person may
 * administer a given folder. Loading runs in two passes. The reader pass creates every folder and
 * remembers its parent id. Parent references are linked only after the reader closes, because a
 * parent may have a higher id than its child. The authorization check takes such a loaded tree,
 * reads the person's direct grants and walks from the folder toward the root.
 */
using APS400nAdministrator.Core;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace APS400nAdministrator.Database
{
    /// <summary>
    /// Strom složek (tabulka Uzly) a práva osob ke složkám (tabulka UzlyPrava)
    /// </summary>
    public partial class IDDatabase
    {
        /// <summary>
        /// Všechny složky stromu s propojenými rodiči
        /// </summary>
        public IDFolderCollection LoadIDStromCollection()
        {
            IDFolderCollection folders = new IDFolderCollection();
            LoadIDStromCollection(folders);
            return folders;
        }

        /// <summary>
        /// Naplní kolekci všemi složkami stromu s propojenými rodiči
        /// </summary>
        /// <param name="folders">plněná kolekce</param>
        public void LoadIDStromCollection(IDFolderCollection folders)
        {
            // byId maps every folder read in this call to its object. parentIds keeps the raw
            // ID_Rodic of each folder that has one, because the parent object may not exist yet
            // while rows are still being read.
            Dictionary<int, IDFolder> byId = new Dictionary<int, IDFolder>();
            Dictionary<IDFolder, int> parentIds = new Dictionary<IDFolder, int>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select IDUzel, ID_Rodic, Nazev, Firma, FirmaNazev, FirmaPobocka, FirmaObor, FirmaIC, FirmaDIC, FirmaZeme, FirmaMesto, FirmaUlice, FirmaPSC, FirmaPoznamka from Uzly order by IDUzel";

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IDFolder folder = new IDFolder(null);
                        folder.Id = reader.GetInt32(0);
                        folder.Name = ReadString(reader, 2);
                        folder.CompanyFolder = reader.GetBoolean(3);
                        folder.CompanyName = ReadString(reader, 4);
                        folder.CompanyBranch = ReadString(reader, 5);
                        folder.CompanyFieldOfActivity = ReadString(reader, 6);
                        folder.CompanyId = ReadString(reader, 7);
                        folder.CompanyVatId = ReadString(reader, 8);
                        folder.CompanyCountry = ReadString(reader, 9);
                        folder.CompanyCity = ReadString(reader, 10);
                        folder.CompanyStreet = ReadString(reader, 11);
                        folder.CompanyPostalCode = ReadString(reader, 12);
                        folder.CompanyNote = ReadString(reader, 13);

                        byId[folder.Id] = folder;
                        if (!reader.IsDBNull(1))
                        {
                            parentIds[folder] = reader.GetInt32(1);
                        }
                        // Folders are appended to the caller's collection. Anything already in it
                        // stays there and is not used when linking parents.
                        folders.Add(folder);
                    }
                }
            }

            foreach (KeyValuePair<IDFolder, int> pair in parentIds)
            {
                IDFolder parent;
                // A parent id with no matching row leaves Parent null, so that folder behaves as a
                // root.
                if (byId.TryGetValue(pair.Value, out parent))
                {
                    pair.Key.Parent = parent;
                }
            }
        }

        /// <summary>
        /// Osoba smí spravovat složku: je správcem všech uživatelů, nebo má právo ke složce či k některé nadřazené
        /// </summary>
        /// <param name="person">osoba</param>
        /// <param name="folder">složka</param>
        /// <param name="folders">celý strom, podle kterého se hledají nadřazené složky</param>
        public bool IsAuthorizedUser(IDPerson person, IDFolder folder, IDFolderCollection folders)
        {
            // EditFolderCompanyData předá null, když nadřazená složka nové složky není
            if (folder == null)
            {
                // The null check comes before the administrator check, so even a global user
                // administrator gets false for a missing folder.
                return false;
            }

            if (person.IsGlobalUserAdministrator)
            {
                return true;
            }

            // The rights are read from the database on every call.
            List<int> rights = GetAssignedFolders(person);

            Dictionary<int, IDFolder> byId = new Dictionary<int, IDFolder>();
            foreach (IDFolder f in folders)
            {
                byId[f.Id] = f;
            }

            // When the folder is present in the given tree, its instance from the tree is used, so
            // the linked Parent chain is followed; otherwise the passed object's own Parent chain
            // is followed. Example: rights {5} and folder 12, whose parent is 7, whose parent is
            // 5: the loop checks 12, then 7, then 5, and returns true. If no folder on the way is
            // granted, the loop ends past the root and returns false.
            IDFolder current = byId.ContainsKey(folder.Id) ? byId[folder.Id] : folder;
            while (current != null)
            {
                if (rights.Contains(current.Id))
                {
                    return true;
                }
                current = current.Parent;
            }

            return false;
        }
    }
}
