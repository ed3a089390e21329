/*
 * Reads two server-side flags directly over SqlClient: whether stored passwords are hashed, and
 * whether the server reports itself online. Each getter opens a fresh connection and reads the
 * first value of the first row. It then closes the connection in finally, so the connection is
 * released even when the query throws.
 */
using System.Data.SqlClient;

namespace Foundation
{
    public class DatabaseCfg
    {
        /// <summary>
        /// getter pro způsob hašování hesel
        /// </summary>
        public static bool PasswordHashed
        {
            get
            {
                SqlConnection conn = new SqlConnection(Cfg.APSConnectionString);
                SqlCommand cmd = new SqlCommand
                {
                    Connection = conn
                };
                try
                {
                    conn.Open();

                    cmd.CommandText = "select Hodnota from Promenne where Nazev = 'PasswordsHashed'";

                    SqlDataReader reader = cmd.ExecuteReader();

                    int hashed = 0;

                    if (reader.Read())
                    {
                        // GetInt32 requires the Hodnota column to hold an int; any other type
                        // throws InvalidCastException.
                        hashed = reader.GetInt32(0);
                    }

                    reader.Close();
                    conn.Close();

                    // A missing row leaves hashed at 0, so only a stored 1 means hashed.
                    return hashed == 1;
                }
                catch
                {
                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// statická funkce pro načtení online stavu procesu APS400Server ze serveru (funkce)
        /// </summary>
        public static bool APSServerOnline
        {
            get
            {
                SqlConnection conn = new SqlConnection(Cfg.APSConnectionString);
                SqlCommand cmd = new SqlCommand
                {
                    Connection = conn
                };
                try
                {
                    conn.Open();

                    // Sent as plain command text; SQL Server runs a batch that starts with a
                    // procedure name as that procedure.
                    cmd.CommandText = "APSServerOnline";

                    SqlDataReader reader = cmd.ExecuteReader();

                    // Starting at int.MaxValue makes an empty result count as offline.
                    int online = int.MaxValue;

                    if (reader.Read())
                    {
                        online = reader.GetInt32(0);
                    }

                    reader.Close();
                    conn.Close();

                    // < 2 je online, ≥ 2 není online // 

                    return online < 2;
                }
                catch
                {
                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }
}
