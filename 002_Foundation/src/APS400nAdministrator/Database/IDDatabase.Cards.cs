/*
 * Loads cards from the Karty table into an IDCardCollection, keeping only each card's id and the
 * id of the person it belongs to.
 */
using APS400nAdministrator.Core;
using System.Data;
using System.Data.SqlClient;

namespace APS400nAdministrator.Database
{
    /// <summary>
    /// Karty osob (tabulka Karty)
    /// </summary>
    public partial class IDDatabase
    {
        /// <summary>
        /// Všechny karty
        /// </summary>
        /// <param name="includeDeleted">i smazané karty</param>
        public IDCardCollection LoadIDCardCollection(bool includeDeleted)
        {
            IDCardCollection cards = new IDCardCollection();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // One fixed SQL text serves both cases: @SmazaneTaky = 1 makes the or-branch true
                // for every row, while 0 lets only rows with Smazano = 0 through. IsNull turns a
                // card with no person into IDPerson 0.
                cmd.CommandText = "select IDKarta, IsNull(ID_Osoba, 0) from Karty where Smazano = 0 or @SmazaneTaky = 1";
                cmd.Parameters.AddWithValue("@SmazaneTaky", includeDeleted ? 1 : 0);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IDCard card = new IDCard();
                        card.Id = reader.GetInt32(0);
                        card.IDPerson = reader.GetInt32(1);
                        cards.Add(card);
                    }
                }
            }

            return cards;
        }
    }
}
