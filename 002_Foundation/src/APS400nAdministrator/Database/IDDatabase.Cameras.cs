/*
 * Reads cameras from the Kamery table as Camera objects, skipping rows with Smazano set unless
 * includeDeleted is true, and orders them by Nazev then IDKamera. When loadAssignedFolders is
 * true, each camera then gets its KameryUzly folder ids as Link objects; the one-argument overload
 * passes false. The folder lookups run only after the camera reader and connection have been
 * disposed, with one ReadIdList call per camera, so loading folders for N cameras issues N + 1
 * queries.
 */
using APS400nAdministrator.Core;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace APS400nAdministrator.Database
{
    /// <summary>
    /// IP kamery (tabulky Kamery, KameryUzly)
    /// </summary>
    public partial class IDDatabase
    {
        /// <summary>
        /// Kamery podle názvu
        /// </summary>
        /// <param name="includeDeleted">včetně smazaných</param>
        public List<Camera> GetCameras(bool includeDeleted)
        {
            return GetCameras(includeDeleted, false);
        }

        /// <summary>
        /// Kamery podle názvu, případně se složkami, jejichž správci je smějí použít
        /// </summary>
        /// <param name="includeDeleted">včetně smazaných</param>
        /// <param name="loadAssignedFolders">načíst i přiřazené složky (AssignedFolderIds)</param>
        public List<Camera> GetCameras(bool includeDeleted, bool loadAssignedFolders)
        {
            List<Camera> cameras = new List<Camera>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // IDKamera as the second sort key fixes the order of cameras that share a name.
                cmd.CommandText = "select IDKamera, Nazev, URL from Kamery" + (includeDeleted ? string.Empty : " where Smazano = 0") + " order by Nazev, IDKamera";

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Camera camera = new Camera();
                        camera.Id = reader.GetInt32(0);
                        // GetString throws on NULL, so Nazev and URL must be filled for every
                        // selected row.
                        camera.Name = reader.GetString(1);
                        camera.Url = reader.GetString(2);
                        cameras.Add(camera);
                    }
                }
            }

            if (loadAssignedFolders)
            {
                foreach (Camera camera in cameras)
                {
                    camera.AssignedFolderIds = new List<Link>();
                    foreach (int idFolder in ReadIdList("select ID_Uzel from KameryUzly where ID_Kamera = @IdKamera", "@IdKamera", camera.Id))
                    {
                        // The id constructor leaves Changed false, so each folder counts as an
                        // already stored assignment.
                        camera.AssignedFolderIds.Add(new Link(idFolder));
                    }
                }
            }

            return cameras;
        }
    }
}
