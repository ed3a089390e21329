// Stand-in for Microsoft SQL Server: one client connection, its requests run on PostgreSQL.
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// One TDS client connection and its own PostgreSQL connection
    /// </summary>
    internal class Session
    {
        private readonly TcpClient _client;
        private readonly int _id;
        private readonly TdsWriter _w = new TdsWriter();
        private NetworkStream _s;
        private NpgsqlConnection _pg;
        private int _packetSize = 4096;

        public Session(TcpClient client, int id)
        {
            _client = client;
            _id = id;
        }

        public void Run()
        {
            string peer = _client.Client.RemoteEndPoint.ToString();
            try
            {
                _client.NoDelay = true;
                _s = _client.GetStream();
                while (true)
                {
                    byte[] data = Tds.ReadMessage(_s, out byte type);
                    switch (type)
                    {
                        case 18:
                            // Every PRELOGIN gets the same fixed reply, and the client's options
                            // in data are never read. SQL Server instead answers according to what
                            // the client asks for, encryption included.
                            _w.Bytes(Tds.Prelogin);
                            Send();
                            break;
                        case 16:
                            if (!Login(data, peer))
                            {
                                return;
                            }
                            break;
                        case 1:
                            Batch(data);
                            break;
                        case 3:
                            Rpc(data);
                            break;
                        default:
                            // Other packet types get an error here, including attention (type 6),
                            // which a client sends to cancel a running request; SQL Server handles
                            // attention by cancelling instead.
                            Tds.Error(_w, 50000, 16, $"TDS packet type {type} is not supported by the SQL Server stand-in");
                            Tds.Done(_w, Tds.TokDone, Tds.DoneError, 0);
                            Send();
                            break;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                Program.Log($"#{_id} connection error: {e}");
            }
            finally
            {
                try
                {
                    _pg?.Dispose();
                }
                catch
                {
                }
                _client.Dispose();
                Program.Log($"#{_id} disconnected");
            }
        }

        private void Send()
        {
            _w.Send(_s, _packetSize, true);
        }

        private static string LoginField(byte[] d, int at)
        {
            return Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
        }

        /// <summary>
        /// This login checks no user name or password, so any credentials are accepted once
        /// PostgreSQL opens, whereas SQL Server rejects bad ones with error 18456. The requested
        /// database is only echoed back, and every session works in the one PostgreSQL database
        /// named by PgConnString.
        /// </summary>
        private bool Login(byte[] d, string peer)
        {
            int requested = BitConverter.ToInt32(d, 8);
            string db = LoginField(d, 68);
            try
            {
                Program.EnsureFunctions();
                _pg = new NpgsqlConnection(Program.PgConnString);
                _pg.Open();
            }
            catch (Exception e)
            {
                Program.Log($"#{_id} login from {peer} failed: PostgreSQL: {e.Message}");
                Tds.Error(_w, 18456, 14, $"Login failed: the SQL Server stand-in cannot reach PostgreSQL: {e.Message}");
                Tds.Done(_w, Tds.TokDone, Tds.DoneError, 0);
                Send();
                return false;
            }
            if (db.Length == 0)
            {
                db = _pg.Database;
            }
            int size = requested == 0 ? 4096 : Math.Clamp(requested, 512, 32767);
            Tds.EnvChange(_w, 1, db, "master");
            _w.U8(0xE3).Sized(new TdsWriter().U8(7).U8(Tds.Collation.Length).Bytes(Tds.Collation).U8(0));
            Tds.EnvChange(_w, 2, "us_english", "");
            _w.U8(0xAD).Sized(new TdsWriter().U8(1).Bytes(new byte[] { 0x74, 0, 0, 4 }).BVarchar("Microsoft SQL Server").Bytes(new byte[] { 16, 0, 3, 0xE8 }));
            Tds.EnvChange(_w, 4, size.ToString(CultureInfo.InvariantCulture), "4096");
            Tds.Done(_w, Tds.TokDone, Tds.DoneFinal, 0);
            Send();
            _packetSize = size;
            Program.Log($"#{_id} login from {peer}: user '{LoginField(d, 40)}', app '{LoginField(d, 48)}', database '{db}', packet size {size}");
            return true;
        }

        private void Batch(byte[] data)
        {
            TdsReader r = new TdsReader(data);
            string sql = r.Ucs2((data.Length - r.Pos) / 2);
            bool ok = Guard(() => RunText(sql, new List<RpcParam>(), false));
            Tds.Done(_w, Tds.TokDone, ok ? Tds.DoneFinal : Tds.DoneError, 0);
            Send();
        }

        private void Rpc(byte[] data)
        {
            TdsReader r = new TdsReader(data);
            while (!r.Eof)
            {
                string name = r.ProcName();
                r.U16();    // option flags
                List<RpcParam> ps = new List<RpcParam>();
                bool ok = Guard(() => r.Params(ps));
                if (!r.Eof)
                {
                    r.U8();    // batch flag: another RPC follows
                }
                int status = 0;
                ok = ok && Guard(() => status = ExecRpc(name, ps));
                if (!ok)
                {
                    r.Pos = r.Data.Length;    // parameters unreadable: drop the rest
                }
                _w.U8(0x79).I32(status);    // RETURNSTATUS
                Tds.Done(_w, Tds.TokDoneProc, (ok ? 0 : Tds.DoneError) | (r.Eof ? 0 : Tds.DoneMore), 0);
            }
            Send();
        }

        private int ExecRpc(string name, List<RpcParam> ps)
        {
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                if (ps.Count == 0 || !(ps[0].Value is string sql))
                {
                    throw new InvalidOperationException("sp_executesql: missing statement");
                }
                // The second sp_executesql parameter, the T-SQL parameter declarations, is
                // skipped. Parameter types therefore come from the RPC values the client sent, not
                // from those declarations as in SQL Server.
                return RunText(sql, ps.Skip(2).ToList(), true);
            }
            // Any other name is not looked up among stored procedures but among PostgreSQL
            // functions, in every schema. The function with the argument count nearest to the
            // parameters given is called.
            int? status = CallProc(name, ps.Select(p => (p.Name.TrimStart('@'), "@" + PgName(p))).ToList(), ps, true, true);
            return status ?? throw NoProcedure(name);
        }

        private static Exception NoProcedure(string name)
        {
            return new InvalidOperationException($"Could not find stored procedure '{name}'.");
        }

        /// <summary>
        /// Runs an action; a failure becomes an ERROR token (the connection stays usable)
        /// </summary>
        private bool Guard(Action a)
        {
            try
            {
                a();
                return true;
            }
            catch (Exception e) when (!(e is IOException) && !(e is SocketException))
            {
                string msg = e is PostgresException pe ? pe.MessageText : e.Message;
                Program.Log($"#{_id} error: {msg}");
                // Every failure is reported as error 50000 with severity 16 and PostgreSQL's
                // message text, not with the error number and message SQL Server would raise.
                Tds.Error(_w, 50000, 16, msg);
                return false;
            }
        }

        private static string PgName(RpcParam p)
        {
            return p.Name.TrimStart('@').ToLowerInvariant();
        }

        private static string Quote(string ident)
        {
            return "\"" + ident.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Runs T-SQL text (a batch or the statement of sp_executesql); returns the return status
        /// </summary>
        private int RunText(string sql, List<RpcParam> ps, bool inProc)
        {
            HashSet<string> names = ps.Select(PgName).ToHashSet();
            ProcCall pc = Translator.ParseExec(sql, names);
            if (pc != null)
            {
                int? status = CallProc(pc.Name, pc.Args, ps, pc.HasExec, inProc);
                if (status != null)
                {
                    if (!inProc)
                    {
                        _w.U8(0x79).I32(status.Value);
                    }
                    return status.Value;
                }
                if (pc.HasExec)
                {
                    throw NoProcedure(pc.Name);
                }
            }
            RunQuery(Translator.Translate(sql, names), ps, inProc);
            return 0;
        }

        /// <summary>
        /// Calls the PostgreSQL function standing for a stored procedure; null if there is none
        /// </summary>
        private int? CallProc(string name, List<(string Arg, string Value)> args, List<RpcParam> ps, bool anySchema, bool inProc)
        {
            const string lookup = @"SELECT n.nspname, p.proname, p.proretset, p.prorettype::regtype::text, coalesce(p.proargnames, '{}')
                FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
                WHERE lower(p.proname) = lower(@n) AND pg_function_is_visible(p.oid) AND (@any OR n.nspname <> 'pg_catalog')
                ORDER BY abs(p.pronargs - @c), p.oid LIMIT 1";
            string call;
            bool retSet;
            string retType;
            using (NpgsqlCommand cmd = new NpgsqlCommand(lookup, _pg))
            {
                cmd.Parameters.AddWithValue("n", name);
                cmd.Parameters.AddWithValue("any", anySchema);
                cmd.Parameters.AddWithValue("c", args.Count);
                using (NpgsqlDataReader rd = cmd.ExecuteReader())
                {
                    if (!rd.Read())
                    {
                        return null;
                    }
                    string[] argNames = (string[])rd.GetValue(4);
                    List<string> list = new List<string>();
                    foreach ((string arg, string value) in args)
                    {
                        list.Add(arg == null ? value : Quote(argNames.FirstOrDefault(a => a.Equals(arg, StringComparison.OrdinalIgnoreCase)) ?? arg.ToLowerInvariant()) + " => " + value);
                    }
                    call = Quote(rd.GetString(0)) + "." + Quote(rd.GetString(1)) + "(" + string.Join(", ", list) + ")";
                    retSet = rd.GetBoolean(2);
                    retType = rd.GetString(3);
                }
            }
            if (retSet || retType is not ("integer" or "smallint" or "bigint" or "void"))
            {
                RunQuery("SELECT * FROM " + call, ps, inProc);
                return 0;
            }
            using (NpgsqlCommand cmd = Command("SELECT " + call, ps))
            {
                object v = cmd.ExecuteScalar();
                return v == null || v is DBNull || retType == "void" ? 0 : (int)Convert.ToInt64(v, CultureInfo.InvariantCulture);
            }
        }

        private NpgsqlCommand Command(string sql, List<RpcParam> ps)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, _pg);
            foreach (RpcParam p in ps)
            {
                string name = PgName(p);
                if (name.Length > 0 && !cmd.Parameters.Contains(name))
                {
                    cmd.Parameters.Add(new NpgsqlParameter(name, p.DbType) { Value = p.Value ?? DBNull.Value });
                }
            }
            return cmd;
        }

        /// <summary>
        /// Runs SQL on PostgreSQL and sends every result set; then the count of affected rows, if any
        /// </summary>
        private void RunQuery(string sql, List<RpcParam> ps, bool inProc)
        {
            byte doneTok = inProc ? Tds.TokDoneInProc : Tds.TokDone;
            using (NpgsqlCommand cmd = Command(sql, ps))
            using (NpgsqlDataReader rd = cmd.ExecuteReader())
            {
                do
                {
                    if (rd.FieldCount == 0)
                    {
                        continue;
                    }
                    Column[] cols = new Column[rd.FieldCount];
                    for (int i = 0; i < cols.Length; i++)
                    {
                        cols[i] = Describe(rd, i);
                    }
                    // Each result set is read completely into memory before any of its rows are
                    // sent, whereas SQL Server streams rows as it produces them.
                    List<object[]> rows = new List<object[]>();
                    while (rd.Read())
                    {
                        object[] row = new object[cols.Length];
                        for (int i = 0; i < cols.Length; i++)
                        {
                            row[i] = rd.IsDBNull(i) ? null : ToWire(rd.GetValue(i), cols[i]);
                        }
                        rows.Add(row);
                    }
                    for (int i = 0; i < cols.Length; i++)
                    {
                        if (cols[i].Kind == ColKind.Decimal && cols[i].Scale < 0)    // unconstrained numeric: the largest scale seen
                        {
                            cols[i].Scale = Math.Min(38, rows.Select(r => r[i] is decimal d ? d.Scale : 0).DefaultIfEmpty(0).Max());
                        }
                    }
                    _w.U8(0x81).U16(cols.Length);
                    foreach (Column c in cols)
                    {
                        c.WriteMeta(_w);
                    }
                    foreach (object[] row in rows)
                    {
                        _w.U8(0xD1);
                        for (int i = 0; i < cols.Length; i++)
                        {
                            cols[i].WriteValue(_w, row[i]);
                        }
                        if (_w.Length > 1 << 16)
                        {
                            _w.Send(_s, _packetSize, false);
                        }
                    }
                    Tds.Done(_w, doneTok, Tds.DoneMore | Tds.DoneCount, rows.Count, 0xC1);
                }
                while (rd.NextResult());
                rd.Close();
                if (rd.RecordsAffected >= 0)
                {
                    Tds.Done(_w, doneTok, Tds.DoneMore | Tds.DoneCount, rd.RecordsAffected);
                }
            }
        }

        private static Column Describe(NpgsqlDataReader rd, int i)
        {
            Column c = new Column();
            c.Name = rd.GetName(i);
            string pgType = rd.GetDataTypeName(i);
            Type t;
            try
            {
                t = rd.GetFieldType(i);
            }
            catch
            {
                t = typeof(string);
            }
            c.Kind = pgType == "date" || t == typeof(DateOnly) ? ColKind.Date
                : t == typeof(short) || t == typeof(byte) ? ColKind.Int2
                : t == typeof(int) ? ColKind.Int4
                : t == typeof(long) || t == typeof(uint) ? ColKind.Int8
                : t == typeof(bool) ? ColKind.Bit
                : t == typeof(double) ? ColKind.Float
                : t == typeof(decimal) ? ColKind.Decimal
                : t == typeof(Guid) ? ColKind.Guid
                : t == typeof(byte[]) ? ColKind.Binary
                : t == typeof(DateTime) ? ColKind.DateTime2
                : ColKind.Text;
            if (c.Kind == ColKind.Decimal)
            {
                Match m = Regex.Match(pgType, @"\(\d+,\s*(\d+)\)");
                c.Scale = m.Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : -1;
            }
            return c;
        }

        private static object ToWire(object v, Column c)
        {
            if (c.Kind == ColKind.Text && !(v is string))
            {
                return v is Array a ? "{" + string.Join(",", a.Cast<object>().Select(Format)) + "}" : Format(v);
            }
            if (v is DateTime d && d.Kind == DateTimeKind.Utc)
            {
                return d.ToLocalTime();
            }
            return v is DateOnly day ? day.ToDateTime(TimeOnly.MinValue) : v;
        }

        private static string Format(object v)
        {
            return v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v == null || v is DBNull ? "NULL" : v.ToString();
        }
    }
}
