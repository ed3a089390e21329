// Stand-in for Microsoft SQL Server: a TDS 7.4 listener (default 127.0.0.1:1433) that runs every statement on PostgreSQL via Npgsql.
// Run: dotnet run --project stubs/sqlserver [-- ADDRESS:PORT]
// Env: SQLSTANDIN_LISTEN (ADDRESS:PORT), SQLSTANDIN_PG (Npgsql connection string,
//      default Host=127.0.0.1;Port=5432;Username=aps;Password=aps;Database=aps).
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

static class Program
{
    public static string PgConnString = "";
    static volatile bool functionsReady;
    static readonly object functionsLock = new();
    static int nextId;

    public static void Log(string msg) => Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {msg}");

    static int Main(string[] args)
    {
        var listen = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SQLSTANDIN_LISTEN") is { Length: > 0 } l ? l : "127.0.0.1:1433";
        PgConnString = Environment.GetEnvironmentVariable("SQLSTANDIN_PG") is { Length: > 0 } pg ? pg
            : "Host=127.0.0.1;Port=5432;Username=aps;Password=aps;Database=aps";
        int colon = listen.LastIndexOf(':');
        var ip = colon > 0 ? IPAddress.Parse(listen[..colon].Trim('[', ']')) : IPAddress.Loopback;
        int port = int.Parse(colon >= 0 ? listen[(colon + 1)..] : listen, CultureInfo.InvariantCulture);
        Tds.Init();
        var listener = new TcpListener(ip, port);
        listener.Start(256);
        Log($"SQL Server stand-in listening on {ip}:{port}, PostgreSQL: {Regex.Replace(PgConnString, @"(?i)password=[^;]*", "Password=***")}");
        Task.Run(() => EnsureFunctions());
        while (true)
        {
            var client = listener.AcceptTcpClient();
            int id = Interlocked.Increment(ref nextId);
            new Thread(() => new Session(client, id).Run()) { IsBackground = true, Name = "tds-" + id }.Start();
        }
    }

    // T-SQL built-ins used by the application, created as PostgreSQL functions so the SQL text passes unchanged.
    static readonly string[] FunctionDdl =
    [
        "CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT localtimestamp'",
        "CREATE OR REPLACE FUNCTION isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)'",
        "CREATE OR REPLACE FUNCTION isnull(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)'",
        "CREATE OR REPLACE FUNCTION isnull(text, bigint) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2::text)'",
        "CREATE OR REPLACE FUNCTION isnull(bigint, text) RETURNS bigint LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2::bigint)'",
        "DO $$BEGIN IF to_regtype('citext') IS NOT NULL THEN " +
            "CREATE OR REPLACE FUNCTION isnull(citext, citext) RETURNS citext LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)'; END IF; END$$",
        "CREATE OR REPLACE FUNCTION scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS " +
            "$$BEGIN RETURN lastval(); EXCEPTION WHEN object_not_in_prerequisite_state THEN RETURN NULL; END$$",
    ];

    /// <summary>Creates the helper functions once (at start-up; retried at the next login if PostgreSQL was not reachable).</summary>
    public static void EnsureFunctions()
    {
        if (functionsReady) return;
        lock (functionsLock)
        {
            if (functionsReady) return;
            try
            {
                using var c = new NpgsqlConnection(PgConnString);
                c.Open();
                foreach (var ddl in FunctionDdl)
                    try { using var cmd = new NpgsqlCommand(ddl, c); cmd.ExecuteNonQuery(); }
                    catch (PostgresException e) { Log($"start-up: could not create function ({e.MessageText}): {ddl[..Math.Min(60, ddl.Length)]}"); }
                functionsReady = true;
                Log("start-up: helper functions getdate(), isnull(), scope_identity() are in place");
            }
            catch (Exception e) { Log($"start-up: PostgreSQL not reachable, will retry at next login: {e.Message}"); }
        }
    }
}

/// <summary>One TDS client connection and its own PostgreSQL connection.</summary>
sealed class Session(TcpClient client, int id)
{
    NetworkStream s;
    NpgsqlConnection pg;
    NpgsqlTransaction tx;
    volatile NpgsqlCommand running;
    volatile bool attention;
    int packetSize = 4096;
    readonly TdsWriter w = new();
    static readonly byte[] TxDescriptor = [1, 0, 0, 0, 0, 0, 0, 0];

    public void Run()
    {
        string peer = client.Client.RemoteEndPoint?.ToString();
        try
        {
            client.NoDelay = true;
            s = client.GetStream();
            // A reader thread, so that an ATTENTION arriving while PostgreSQL works cancels the running command.
            var queue = new BlockingCollection<(byte type, byte status, byte[] data)>();
            new Thread(() =>
            {
                try
                {
                    while (Tds.ReadMessage(s) is { } m)
                    {
                        if (m.type == 6) { attention = true; try { running?.Cancel(); } catch { } }
                        queue.Add(m);
                    }
                }
                catch (Exception) { }
                finally { queue.CompleteAdding(); try { running?.Cancel(); } catch { } }   // client gone: stop PostgreSQL too
            }) { IsBackground = true }.Start();
            foreach (var (type, status, data) in queue.GetConsumingEnumerable())
            {
                if ((status & 0x08) != 0 && tx != null) { try { tx.Rollback(); } catch { } tx = null; }   // reset connection
                switch (type)
                {
                    case 18: w.Bytes(Tds.PreloginResponse()); Send(); break;
                    case 16: if (!Login(data, peer)) return; break;
                    case 1: Batch(data); break;
                    case 3: Rpc(data); break;
                    case 6: attention = false; Tds.Done(w, Tds.TokDone, Tds.DoneAttn, 0, 0); Send(); break;
                    case 14: TransactionRequest(data); break;
                    default:
                        Tds.Error(w, 50000, 16, $"TDS packet type {type} is not supported by the SQL Server stand-in");
                        Tds.Done(w, Tds.TokDone, Tds.DoneError, 0, 0); Send(); break;
                }
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Program.Log($"#{id} connection error: {e}"); }
        finally
        {
            try { pg?.Dispose(); } catch { }
            client.Dispose();
            Program.Log($"#{id} disconnected");
        }
    }

    void Send() => w.Send(s, packetSize, true);

    bool Login(byte[] d, string peer)
    {
        int requested = BitConverter.ToInt32(d, 8);
        string Field(int at) { int off = BitConverter.ToUInt16(d, at), len = BitConverter.ToUInt16(d, at + 2); return System.Text.Encoding.Unicode.GetString(d, off, len * 2); }
        string user = Field(40), app = Field(48), db = Field(68);
        try
        {
            Program.EnsureFunctions();
            pg = new NpgsqlConnection(Program.PgConnString);
            pg.Open();
        }
        catch (Exception e)
        {
            Program.Log($"#{id} login from {peer} failed: PostgreSQL: {e.Message}");
            Tds.Error(w, 18456, 14, $"Login failed: the SQL Server stand-in cannot reach PostgreSQL: {e.Message}");
            Tds.Done(w, Tds.TokDone, Tds.DoneError, 0, 0); Send();
            return false;
        }
        if (db.Length == 0) db = pg.Database;
        Tds.EnvChange(w, 1, db, "master");
        Tds.EnvChangeBytes(w, 7, Tds.Collation, []);
        Tds.EnvChange(w, 2, "us_english", "");
        Tds.LoginAck(w);
        int size = requested == 0 ? 4096 : Math.Clamp(requested, 512, 32767);
        Tds.EnvChange(w, 4, size.ToString(CultureInfo.InvariantCulture), "4096");
        Tds.Done(w, Tds.TokDone, Tds.DoneFinal, 0, 0);
        Send();
        packetSize = size;
        Program.Log($"#{id} login from {peer}: user '{user}', app '{app}', database '{db}', packet size {size}");
        return true;
    }

    // ---- requests --------------------------------------------------------------------------------------------------

    void Batch(byte[] data)
    {
        var r = new TdsReader(data); r.SkipAllHeaders();
        string sql = r.Ucs2((data.Length - r.Pos) / 2);
        bool ok = Guard(() => RunText(sql, [], false));
        Tds.Done(w, Tds.TokDone, ok ? Tds.DoneFinal : Tds.DoneError, 0, 0);
        Send();
    }

    void Rpc(byte[] data)
    {
        var r = new TdsReader(data); r.SkipAllHeaders();
        while (!r.Eof)
        {
            int len = r.U16();
            string name = len == 0xFFFF ? r.U16() is var pid && pid == 10 ? "sp_executesql" : $"system procedure id {pid}" : r.Ucs2(len);
            r.U16();                                                                     // option flags
            var ps = new List<RpcParam>();
            bool ok = Guard(() =>
            {
                while (!r.Eof && r.Data[r.Pos] is not (0x80 or 0xFE or 0xFF))
                {
                    var p = new RpcParam { Name = r.BVarchar(), ByRef = (r.U8() & 1) != 0 };
                    p.Value = r.TypedValue(out p.DbType);
                    ps.Add(p);
                }
            });
            if (!r.Eof) r.U8();                                                          // batch flag: another RPC follows
            int status = 0;
            ok = ok && Guard(() => status = ExecRpc(name.Split('.')[^1].Trim('[', ']'), ps));
            if (!ok) r.Pos = r.Data.Length;                                              // parameters unreadable: drop the rest
            w.U8(0x79).I32(status);                                                      // RETURNSTATUS
            Tds.Done(w, Tds.TokDoneProc, (ok ? 0 : Tds.DoneError) | (r.Eof ? 0 : Tds.DoneMore), 0, 0);
        }
        Send();
    }

    int ExecRpc(string name, List<RpcParam> ps)
    {
        ps.RemoveAll(p => p.Name.TrimStart('@').Equals("RETURN_VALUE", StringComparison.OrdinalIgnoreCase));
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            if (ps.Count == 0 || ps[0].Value is not string sql) throw new InvalidOperationException("sp_executesql: missing statement");
            return RunText(sql, ps.Skip(2).ToList(), true);
        }
        var args = ps.Select(p => (p.Name.TrimStart('@'), "@" + PgName(p))).ToList();
        return CallProc(name, args, ps, true, true) ?? throw new StandInException($"Could not find stored procedure '{name}'.");
    }

    void TransactionRequest(byte[] data)
    {
        var r = new TdsReader(data); r.SkipAllHeaders();
        int req = r.U16();
        bool ok = Guard(() =>
        {
            switch (req)
            {
                case 5: tx?.Rollback(); tx = pg.BeginTransaction(); Tds.EnvChangeBytes(w, 8, TxDescriptor, []); break;   // begin
                case 7: tx?.Commit(); tx = null; Tds.EnvChangeBytes(w, 9, [], TxDescriptor); break;                       // commit
                case 8: tx?.Rollback(); tx = null; Tds.EnvChangeBytes(w, 10, [], TxDescriptor); break;                    // rollback
            }
        });
        Tds.Done(w, Tds.TokDone, ok ? Tds.DoneFinal : Tds.DoneError, 0, 0);
        Send();
    }

    /// <summary>Runs an action; a failure becomes an ERROR token (the connection stays usable).</summary>
    bool Guard(Action a)
    {
        try { a(); return true; }
        catch (Exception e) when (e is not IOException and not SocketException)
        {
            string msg = e is PostgresException pe ? pe.MessageText : e.Message;
            Program.Log($"#{id} {(attention ? "cancelled" : "error")}: {msg}");
            if (!attention) Tds.Error(w, 50000, 16, msg);
            if (pg != null && pg.State != System.Data.ConnectionState.Open)               // broken PostgreSQL connection: reopen
                try { pg.Dispose(); tx = null; pg = new NpgsqlConnection(Program.PgConnString); pg.Open(); } catch { }
            return false;
        }
        finally { running = null; }
    }

    // ---- execution -------------------------------------------------------------------------------------------------

    static string PgName(RpcParam p) => p.Name.TrimStart('@').ToLowerInvariant();

    /// <summary>Runs T-SQL text (a batch or the statement of sp_executesql). Returns the return status.</summary>
    int RunText(string sql, List<RpcParam> ps, bool inProc)
    {
        var names = ps.Select(PgName).ToHashSet();
        if (Translator.ParseExec(sql, names) is { } pc)
        {
            var status = CallProc(pc.Name, pc.Args, ps, pc.HasExec, inProc);
            if (status != null) { if (!inProc) { w.U8(0x79).I32(status.Value); } return status.Value; }
            if (pc.HasExec) throw new StandInException($"Could not find stored procedure '{pc.Name}'.");
        }
        RunQuery(Translator.Translate(sql, names), ps, inProc);
        return 0;
    }

    sealed class StandInException(string m) : Exception(m);

    /// <summary>Calls the PostgreSQL function standing for a stored procedure; null if there is none.</summary>
    int? CallProc(string name, List<(string Arg, string Value)> args, List<RpcParam> ps, bool anySchema, bool inProc)
    {
        const string lookup = @"SELECT n.nspname, p.proname, p.proretset, p.prorettype::regtype::text, p.prokind::text,
              coalesce(p.proargnames, '{}'), coalesce(p.proargmodes::text[], '{}')
            FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
            WHERE lower(p.proname) = lower(@n) AND pg_function_is_visible(p.oid) AND (@any OR n.nspname <> 'pg_catalog')
            ORDER BY abs(p.pronargs - @c), p.oid LIMIT 1";
        string schema, proc, retType, kind; bool retSet; string[] argNames, modes;
        using (var cmd = new NpgsqlCommand(lookup, pg))
        {
            cmd.Parameters.AddWithValue("n", name); cmd.Parameters.AddWithValue("any", anySchema); cmd.Parameters.AddWithValue("c", args.Count);
            using var rd = cmd.ExecuteReader();
            if (!rd.Read()) return null;
            (schema, proc, retSet, retType, kind) = (rd.GetString(0), rd.GetString(1), rd.GetBoolean(2), rd.GetString(3), rd.GetString(4));
            (argNames, modes) = ((string[])rd.GetValue(5), (string[])rd.GetValue(6));
        }
        var list = new List<string>();
        var byRef = ps.Where(p => p.ByRef).Select(p => p.Name.TrimStart('@')).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var (arg, value) in args)
        {
            if (arg == null) { list.Add(value); continue; }
            int k = Array.FindIndex(argNames, a => a.Equals(arg, StringComparison.OrdinalIgnoreCase) &&
                                                   (modes.Length == 0 || modes[Array.IndexOf(argNames, a)] is "i" or "b" or "v"));
            if (k < 0 && byRef.Contains(arg)) continue;                                   // output parameter: not passed
            list.Add(Quote(k >= 0 ? argNames[k] : arg.ToLowerInvariant()) + " => " + value);
        }
        string call = Quote(schema) + "." + Quote(proc) + "(" + string.Join(", ", list) + ")";
        if (kind == "p") { RunQuery("CALL " + call, ps, inProc); return 0; }
        if (retSet || retType is not ("integer" or "smallint" or "bigint" or "void"))
        {
            RunQuery("SELECT * FROM " + call, ps, inProc);
            return 0;
        }
        using var c2 = Command("SELECT " + call, ps);
        var v = c2.ExecuteScalar();
        running = null;
        return v is null or DBNull || retType == "void" ? 0 : (int)Convert.ToInt64(v, CultureInfo.InvariantCulture);
    }

    static string Quote(string ident) => "\"" + ident.Replace("\"", "\"\"") + "\"";

    NpgsqlCommand Command(string sql, List<RpcParam> ps)
    {
        var cmd = new NpgsqlCommand(sql, pg);
        running = cmd;
        if (attention) throw new OperationCanceledException("cancelled by the client");
        foreach (var p in ps)
        {
            var name = PgName(p);
            if (name.Length == 0 || cmd.Parameters.Contains(name)) continue;
            cmd.Parameters.Add(new NpgsqlParameter(name, p.DbType) { Value = p.Value ?? DBNull.Value });
        }
        return cmd;
    }

    /// <summary>Runs SQL on PostgreSQL and sends every result set; then the count of affected rows, if any.</summary>
    void RunQuery(string sql, List<RpcParam> ps, bool inProc)
    {
        byte doneTok = inProc ? Tds.TokDoneInProc : Tds.TokDone;
        using var cmd = Command(sql, ps);
        using var rd = cmd.ExecuteReader();
        do
        {
            if (rd.FieldCount == 0) continue;
            var cols = new Column[rd.FieldCount];
            var rows = new List<object[]>();
            for (int i = 0; i < cols.Length; i++) cols[i] = Describe(rd, i);
            while (rd.Read())
            {
                var row = new object[cols.Length];
                for (int i = 0; i < cols.Length; i++) row[i] = rd.IsDBNull(i) ? null : ToWire(rd.GetValue(i), cols[i]);
                rows.Add(row);
            }
            foreach (var c in cols.Where(c => c.Kind == ColKind.Decimal && c.Scale < 0))   // unconstrained numeric: max scale seen
                c.Scale = Math.Min(38, rows.Select(r => r[Array.IndexOf(cols, c)] is decimal d ? d.Scale : 0).DefaultIfEmpty(0).Max());
            w.U8(0x81).U16(cols.Length);
            foreach (var c in cols) c.WriteMeta(w);
            foreach (var row in rows)
            {
                w.U8(0xD1);
                for (int i = 0; i < cols.Length; i++) cols[i].WriteValue(w, row[i]);
                if (w.Length > 1 << 16) w.Send(s, packetSize, false);
            }
            Tds.Done(w, doneTok, Tds.DoneMore | Tds.DoneCount, 0xC1, rows.Count);
        } while (rd.NextResult());
        rd.Close();
        running = null;
        if (rd.RecordsAffected >= 0) Tds.Done(w, doneTok, Tds.DoneMore | Tds.DoneCount, 0, rd.RecordsAffected);
    }

    static Column Describe(NpgsqlDataReader rd, int i)
    {
        var c = new Column { Name = rd.GetName(i) };
        string pgType = rd.GetDataTypeName(i);
        Type t;
        try { t = rd.GetFieldType(i); } catch { t = typeof(string); }
        c.Kind = pgType == "date" ? ColKind.Date
            : t == typeof(short) || t == typeof(byte) ? ColKind.Int2
            : t == typeof(int) ? ColKind.Int4
            : t == typeof(long) || t == typeof(uint) ? ColKind.Int8
            : t == typeof(bool) ? ColKind.Bit
            : t == typeof(float) ? ColKind.Real
            : t == typeof(double) ? ColKind.Float
            : t == typeof(decimal) ? ColKind.Decimal
            : t == typeof(Guid) ? ColKind.Guid
            : t == typeof(byte[]) ? ColKind.Binary
            : t == typeof(DateTime) ? ColKind.DateTime2
            : t == typeof(DateOnly) ? ColKind.Date
            : t == typeof(TimeOnly) || t == typeof(TimeSpan) && pgType.StartsWith("time", StringComparison.Ordinal) ? ColKind.Time
            : ColKind.Text;
        if (c.Kind == ColKind.Decimal)
        {
            var m = Regex.Match(pgType, @"\(\d+,\s*(\d+)\)");
            c.Scale = m.Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : pgType == "money" ? 2 : -1;
        }
        return c;
    }

    static object ToWire(object v, Column c) => c.Kind switch
    {
        ColKind.Text => v as string ?? (v is Array a ? "{" + string.Join(",", a.Cast<object>().Select(Format)) + "}" : Format(v)),
        ColKind.DateTime2 or ColKind.Date => v switch
        {
            DateTime { Kind: DateTimeKind.Utc } d => d.ToLocalTime(),
            DateOnly d => d.ToDateTime(TimeOnly.MinValue),
            _ => v,
        },
        ColKind.Time => v is TimeOnly t ? t.ToTimeSpan() : v,
        _ => v,
    };

    static string Format(object v) => v switch
    {
        null or DBNull => "NULL",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => v.ToString(),
    };
}
