// Stand-in for Microsoft SQL Server: a TDS 7.4 listener (default 127.0.0.1:1433) that runs every statement on PostgreSQL via Npgsql.
// Run: dotnet run --project stubs/sqlserver [-- ADDRESS:PORT]
// Env: SQLSTANDIN_LISTEN (ADDRESS:PORT), SQLSTANDIN_PG (Npgsql connection string,
//      default Host=127.0.0.1;Port=5432;Username=aps;Password=aps;Database=aps).
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// Listens for TDS clients, each served on its own thread
    /// </summary>
    internal static class Program
    {
        public static string PgConnString;
        private static readonly object _functionsLock = new object();
        private static bool _functionsReady;

        /// <summary>
        /// T-SQL built-ins used by the application, created as PostgreSQL functions so the SQL text passes unchanged
        /// </summary>
        private static readonly string[] FunctionDdl = new string[]
        {
            "CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT localtimestamp'",
            "CREATE OR REPLACE FUNCTION isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)'",
            "CREATE OR REPLACE FUNCTION isnull(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)'",
            "CREATE OR REPLACE FUNCTION isnull(text, bigint) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2::text)'",
            "CREATE OR REPLACE FUNCTION isnull(bigint, text) RETURNS bigint LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2::bigint)'",
            "DO $$BEGIN IF to_regtype('citext') IS NOT NULL THEN " +
                "CREATE OR REPLACE FUNCTION isnull(citext, citext) RETURNS citext LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)'; END IF; END$$",
            "CREATE OR REPLACE FUNCTION scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS " +
                "$$BEGIN RETURN lastval(); EXCEPTION WHEN object_not_in_prerequisite_state THEN RETURN NULL; END$$",
        };

        public static void Log(string msg)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {msg}");
        }

        private static void Main(string[] args)
        {
            string listen = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SQLSTANDIN_LISTEN");
            if (string.IsNullOrEmpty(listen))
            {
                listen = "127.0.0.1:1433";
            }
            PgConnString = Environment.GetEnvironmentVariable("SQLSTANDIN_PG");
            if (string.IsNullOrEmpty(PgConnString))
            {
                PgConnString = "Host=127.0.0.1;Port=5432;Username=aps;Password=aps;Database=aps";
            }
            int colon = listen.LastIndexOf(':');
            IPAddress ip = colon > 0 ? IPAddress.Parse(listen.Substring(0, colon).Trim('[', ']')) : IPAddress.Loopback;
            int port = int.Parse(listen.Substring(colon + 1), CultureInfo.InvariantCulture);
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            TcpListener listener = new TcpListener(ip, port);
            listener.Start(256);
            Log($"SQL Server stand-in listening on {ip}:{port}, PostgreSQL: {Regex.Replace(PgConnString, "(?i)password=[^;]*", "Password=***")}");
            // Unlike SQL Server, where GETDATE, ISNULL and SCOPE_IDENTITY are built in, this stub
            // creates them as PostgreSQL functions. Its scope_identity() returns lastval(), the
            // last sequence value taken anywhere in the session. It is not limited to the identity
            // inserted in the current scope.
            Task.Run(EnsureFunctions);
            for (int id = 1; ; id++)
            {
                Session session = new Session(listener.AcceptTcpClient(), id);
                new Thread(session.Run) { IsBackground = true, Name = "tds-" + id }.Start();
            }
        }

        /// <summary>
        /// Creates the helper functions once (at start-up; retried at the next login if PostgreSQL was not reachable)
        /// </summary>
        public static void EnsureFunctions()
        {
            lock (_functionsLock)
            {
                if (_functionsReady)
                {
                    return;
                }
                try
                {
                    using (NpgsqlConnection c = new NpgsqlConnection(PgConnString))
                    {
                        c.Open();
                        foreach (string ddl in FunctionDdl)
                        {
                            try
                            {
                                new NpgsqlCommand(ddl, c).ExecuteNonQuery();
                            }
                            catch (PostgresException e)
                            {
                                Log($"start-up: could not create function ({e.MessageText}): {ddl.Substring(0, Math.Min(60, ddl.Length))}");
                            }
                        }
                    }
                    _functionsReady = true;
                    Log("start-up: helper functions getdate(), isnull(), scope_identity() are in place");
                }
                catch (Exception e)
                {
                    Log($"start-up: PostgreSQL not reachable, will retry at next login: {e.Message}");
                }
            }
        }
    }
}
