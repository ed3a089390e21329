/*
 * Reads lottery draws of random checks from LtrLosovani and the per-person results of a draw from
 * LtrVysledky, and writes an edited result back. Both draw queries select the fixed column list
 * LtrDrawColumns, which ReadLtrDraw decodes by position. Results are read with GetLtrResults and
 * updated in place with SaveLtrResult; no method here creates or removes result rows.
 */
using APS400nAdministrator.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace APS400nAdministrator.Database
{
    /// <summary>
    /// Losování namátkových kontrol (tabulka LtrLosovani) a jejich výsledky (tabulka LtrVysledky)
    /// </summary>
    public partial class IDDatabase
    {
        /// <summary>
        /// The order of these columns must match the indexes 0 to 3 used in ReadLtrDraw.
        /// </summary>
        private const string LtrDrawColumns = "IDLtrLosovani, DatumACas, ID_Manager, ID_Operator";

        /// <summary>
        /// Provedená losování od počátku dne from do konce dne to
        /// </summary>
        /// <param name="from">první den</param>
        /// <param name="to">poslední den; hodnota s časem v posledním dni roku 9999 se bere přesně</param>
        public IEnumerable<LtrDraw> GetLtrDraws_Executed(DateTime from, DateTime to)
        {
            List<LtrDraw> draws = new List<LtrDraw>();
            // The upper bound is exclusive. A to value at any time of day becomes the following
            // midnight, so the whole last day is included. On the last day of year 9999, adding a
            // day would overflow DateTime, so to is then used unchanged.
            DateTime toExclusive = to < DateTime.MaxValue.Date ? to.Date.AddDays(1) : to;

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // Only draws flagged Provedeno = 1 are returned, in no requested order.
                cmd.CommandText = "select " + LtrDrawColumns + " from LtrLosovani where Provedeno = 1 and DatumACas >= @From and DatumACas < @To";
                // from is cut to midnight, so its time of day is ignored.
                cmd.Parameters.AddWithValue("@From", from.Date);
                cmd.Parameters.AddWithValue("@To", toExclusive);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        draws.Add(ReadLtrDraw(reader));
                    }
                }
            }

            return draws;
        }

        /// <summary>
        /// Losování podle id, null když není
        /// </summary>
        /// <param name="idDraw">id losování</param>
        public LtrDraw GetLtrDraw(int idDraw)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "select " + LtrDrawColumns + " from LtrLosovani where IDLtrLosovani = @IdLtrLosovani";
                cmd.Parameters.AddWithValue("@IdLtrLosovani", idDraw);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // Only the first row is read. Leaving the using blocks disposes the reader and
                    // the connection, even though the method returns from inside them.
                    return reader.Read() ? ReadLtrDraw(reader) : null;
                }
            }
        }

        /// <summary>
        /// Výsledky všech osob vylosovaných v losování
        /// </summary>
        /// <param name="idDraw">id losování</param>
        public List<LtrResult> GetLtrResults(int idDraw)
        {
            List<LtrResult> results = new List<LtrResult>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // The rows come back in id order.
                cmd.CommandText = "select IDLtrVysledek, ID_Osoba, Vysledek, Poznamka, ID_Operator, DatumVlozeni from LtrVysledky where ID_LtrLosovani = @IdLtrLosovani order by IDLtrVysledek";
                cmd.Parameters.AddWithValue("@IdLtrLosovani", idDraw);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        LtrResult result = new LtrResult();
                        result.IdLtrResult = reader.GetInt32(0);
                        result.Id_Person = reader.GetInt32(1);
                        // The stored integer is cast straight to LtrResults.
                        result.Result = (LtrResults)reader.GetInt32(2);
                        result.Note = ReadString(reader, 3);
                        // A NULL operator becomes 0 and a NULL insert time becomes
                        // DateTime.MinValue.
                        result.Id_Operator = reader.IsDBNull(4) ? 0 : reader.GetInt32(4);
                        result.InsertDateTime = reader.IsDBNull(5) ? DateTime.MinValue : reader.GetDateTime(5);
                        results.Add(result);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Uloží výsledek, poznámku, operátora a čas zápisu do existujícího řádku výsledku
        /// </summary>
        /// <param name="result">výsledek načtený metodou GetLtrResults</param>
        public void SaveLtrResult(LtrResult result)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // Only an existing row is updated. An IdLtrResult with no matching row updates
                // nothing and raises no error.
                cmd.CommandText = "update LtrVysledky set Vysledek = @Vysledek, Poznamka = @Poznamka, ID_Operator = @IdOperator, DatumVlozeni = @DatumVlozeni where IDLtrVysledek = @IdLtrVysledek";
                cmd.Parameters.AddWithValue("@Vysledek", (int)result.Result);
                // A null note is written as NULL, but an empty note stays an empty string, unlike
                // the fields passed through DbText.
                cmd.Parameters.AddWithValue("@Poznamka", (object)result.Note ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@IdOperator", result.Id_Operator);
                // InsertDateTime is written exactly as the caller set it.
                cmd.Parameters.AddWithValue("@DatumVlozeni", result.InsertDateTime);
                cmd.Parameters.AddWithValue("@IdLtrVysledek", result.IdLtrResult);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Naplní losování ze sloupců LtrDrawColumns
        /// </summary>
        private static LtrDraw ReadLtrDraw(SqlDataReader reader)
        {
            LtrDraw draw = new LtrDraw();
            // Reads the four LtrDrawColumns in order, with no NULL handling.
            draw.IdLtrDraw = reader.GetInt32(0);
            draw.DrawTime = reader.GetDateTime(1);
            draw.Id_Manager = reader.GetInt32(2);
            draw.Id_Operator = reader.GetInt32(3);
            return draw;
        }
    }
}
