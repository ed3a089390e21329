using APS400nAdministrator.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace APS400nAdministrator.Database
{
    /// <summary>
    /// EHS činnosti (tabulka EHSPrace), jejich přiřazení složkám (EHSPraceUzly) a oprávnění schvalovatelů (EHSSchvalovatele)
    /// </summary>
    public partial class IDDatabase
    {
        /// <summary>
        /// Činnost podle id; činnost s Id 0, když není
        /// </summary>
        /// <param name="id">id činnosti</param>
        public EHSWork EHSWorkLoad(int id)
        {
            EHSWork work = new EHSWork();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select IDPrace, Nazev, PriraditAutomaticky, Smazano from EHSPrace where IDPrace = @IdPrace";
                cmd.Parameters.AddWithValue("@IdPrace", id);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        work.Id = reader.GetInt32(0);
                        work.Name = ReadString(reader, 1);
                        work.AssignAutomatically = reader.GetBoolean(2);
                        work.Deleted = reader.GetBoolean(3);
                    }
                }
            }

            return work;
        }

        /// <summary>
        /// Id všech činností
        /// </summary>
        /// <param name="includeDeleted">včetně smazaných</param>
        public List<int> EHSWorkGetIdList(bool includeDeleted)
        {
            return ReadIdList("select IDPrace from EHSPrace" + (includeDeleted ? string.Empty : " where Smazano = 0") + " order by Nazev", null, 0);
        }

        /// <summary>
        /// Činnosti přiřazené složce, nezměněné odkazy na ně
        /// </summary>
        /// <param name="idUzel">id složky</param>
        public List<Link> EHSWork_UzelLoad_idUzel(int idUzel)
        {
            return ReadLinkList("select ID_Prace from EHSPraceUzly where ID_Uzel = @IdUzel", "@IdUzel", idUzel);
        }

        /// <summary>
        /// Přiřadí činnost složce
        /// </summary>
        /// <param name="idWork">id činnosti</param>
        /// <param name="idUzel">id složky</param>
        public void EHSWork_UzelSave(int idWork, int idUzel)
        {
            ExecuteWorkFolder("insert into EHSPraceUzly (ID_Prace, ID_Uzel) select @IdPrace, @IdUzel where not exists (select * from EHSPraceUzly where ID_Prace = @IdPrace and ID_Uzel = @IdUzel)", idWork, idUzel);
        }

        /// <summary>
        /// Odebere činnost složce
        /// </summary>
        /// <param name="idWork">id činnosti</param>
        /// <param name="idUzel">id složky</param>
        public void EHSWork_UzelDelete(int idWork, int idUzel)
        {
            ExecuteWorkFolder("delete from EHSPraceUzly where ID_Prace = @IdPrace and ID_Uzel = @IdUzel", idWork, idUzel);
        }

        /// <summary>
        /// Oprávnění schvalovatele podle id
        /// </summary>
        /// <param name="id">id oprávnění (EHSSchvalovatele.IDSchvalovatel)</param>
        public EHSRequestPermission EHSRequestPermissionLoad(int id)
        {
            EHSRequestPermission permission = new EHSRequestPermission();
            List<int> works = ReadIdList("select IsNull(ID_Prace, 0) from EHSSchvalovatele where IDSchvalovatel = @IdSchvalovatel", "@IdSchvalovatel", id);
            if (works.Count > 0)
            {
                permission.Id_EHSWork = works[0];
            }

            return permission;
        }

        private void ExecuteWorkFolder(string sql, int idWork, int idUzel)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@IdPrace", idWork);
                cmd.Parameters.AddWithValue("@IdUzel", idUzel);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Nezměněné odkazy na id z prvního sloupce dotazu s nejvýš jedním parametrem
        /// </summary>
        private List<Link> ReadLinkList(string sql, string parameter, int value)
        {
            List<Link> links = new List<Link>();
            foreach (int id in ReadIdList(sql, parameter, value))
            {
                links.Add(new Link(id));
            }

            return links;
        }

        /// <summary>
        /// Celá čísla z prvního sloupce dotazu s nejvýš jedním parametrem
        /// </summary>
        private List<int> ReadIdList(string sql, string parameter, int value)
        {
            return ReadList(sql, parameter, value, reader => reader.GetInt32(0));
        }

        /// <summary>
        /// Řádky dotazu s nejvýš jedním parametrem, každý převedený funkcí read
        /// </summary>
        private List<T> ReadList<T>(string sql, string parameter, int value, Func<SqlDataReader, T> read)
        {
            List<T> rows = new List<T>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                if (parameter != null)
                {
                    cmd.Parameters.AddWithValue(parameter, value);
                }

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(read(reader));
                    }
                }
            }

            return rows;
        }
    }
}
