// Stand-in for Microsoft SQL Server: TDS 7.4 wire format (packets, tokens, type encodings), written from MS-TDS.
using System.Numerics;
using System.Text;
using NpgsqlTypes;

namespace SqlServerStandIn;

/// <summary>One parameter of an RPC request, converted to a .NET value.</summary>
sealed class RpcParam
{
    public string Name = "";
    public bool ByRef;
    public object Value;          // null for SQL NULL
    public NpgsqlDbType DbType;
}

/// <summary>Reads the payload of one TDS message (little-endian unless noted).</summary>
sealed class TdsReader(byte[] data, int pos = 0)
{
    public readonly byte[] Data = data;
    public int Pos = pos;
    public bool Eof => Pos >= Data.Length;
    public byte U8() => Data[Pos++];
    public ushort U16() { var v = BitConverter.ToUInt16(Data, Pos); Pos += 2; return v; }
    public int I32() { var v = BitConverter.ToInt32(Data, Pos); Pos += 4; return v; }
    public uint U32() => (uint)I32();
    public long I64() { var v = BitConverter.ToInt64(Data, Pos); Pos += 8; return v; }
    public byte[] Bytes(int n) { var b = Data.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string Ucs2(int chars) { var s = Encoding.Unicode.GetString(Data, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarchar() => Ucs2(U8());
    public string UsVarchar() => Ucs2(U16());
    public void SkipAllHeaders() { if (Data.Length - Pos >= 4) { int n = BitConverter.ToInt32(Data, Pos); if (n >= 4 && n <= Data.Length - Pos) Pos += n; } }

    /// <summary>Partially length-prefixed (PLP) value: null, or all chunks joined.</summary>
    public byte[] Plp()
    {
        ulong total = (ulong)I64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream(total < 0x7FFFFFFF ? (int)total : 0);
        for (int n; (n = I32()) != 0;) { ms.Write(Data, Pos, n); Pos += n; }
        return ms.ToArray();
    }

    static readonly DateTime Day0 = new(1, 1, 1), Day1900 = new(1900, 1, 1);
    static readonly Encoding Ansi = Encoding.GetEncoding(Tds.CodePage);
    static int TimeLen(int scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
    long UInt(int n) { long v = 0; for (int i = 0; i < n; i++) v |= (long)Data[Pos + i] << (8 * i); Pos += n; return v; }
    TimeSpan Time(int scale) { long v = UInt(TimeLen(scale)); for (int i = scale; i < 7; i++) v *= 10; return new TimeSpan(v); }
    DateTime Date() => Day0.AddDays(UInt(3));

    /// <summary>Reads TYPE_INFO and the value that follows it (a parameter of an RPC).</summary>
    public object TypedValue(out NpgsqlDbType t)
    {
        byte type = U8();
        int len;
        switch (type)
        {
            case 0x1F: t = NpgsqlDbType.Unknown; return null;                                   // NULLTYPE
            case 0x30: t = NpgsqlDbType.Smallint; return (short)U8();                           // INT1
            case 0x34: t = NpgsqlDbType.Smallint; return (short)U16();                          // INT2
            case 0x38: t = NpgsqlDbType.Integer; return I32();                                  // INT4
            case 0x7F: t = NpgsqlDbType.Bigint; return I64();                                   // INT8
            case 0x32: t = NpgsqlDbType.Boolean; return U8() != 0;                              // BIT
            case 0x3B: t = NpgsqlDbType.Real; return BitConverter.ToSingle(Bytes(4));          // FLT4
            case 0x3E: t = NpgsqlDbType.Double; return BitConverter.ToDouble(Bytes(8));        // FLT8
            case 0x3C: t = NpgsqlDbType.Numeric; return Money(8);                               // MONEY
            case 0x7A: t = NpgsqlDbType.Numeric; return Money(4);                               // MONEY4
            case 0x3D: t = NpgsqlDbType.Timestamp; return DateTimeV(8);                         // DATETIME
            case 0x3A: t = NpgsqlDbType.Timestamp; return DateTimeV(4);                         // DATETIM4
            case 0x26:                                                                          // INTN
                U8(); len = U8();
                t = len == 8 ? NpgsqlDbType.Bigint : len == 4 || len == 0 ? NpgsqlDbType.Integer : NpgsqlDbType.Smallint;
                return len switch { 0 => null, 1 => (short)U8(), 2 => (short)U16(), 4 => I32(), _ => I64() };
            case 0x68: U8(); t = NpgsqlDbType.Boolean; return U8() == 0 ? null : U8() != 0;    // BITN
            case 0x6D:                                                                          // FLTN
                int fl = U8(); len = U8();
                t = fl == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double;
                return len == 0 ? null : len == 4 ? BitConverter.ToSingle(Bytes(4)) : BitConverter.ToDouble(Bytes(8));
            case 0x6E: U8(); len = U8(); t = NpgsqlDbType.Numeric; return len == 0 ? null : Money(len);  // MONEYN
            case 0x6F: U8(); len = U8(); t = NpgsqlDbType.Timestamp; return len == 0 ? null : DateTimeV(len); // DATETIMN
            case 0x28: t = NpgsqlDbType.Date; return U8() == 0 ? null : Date();                 // DATEN
            case 0x29: { int sc = U8(); t = NpgsqlDbType.Time; return U8() == 0 ? null : Time(sc); } // TIMEN
            case 0x2A:                                                                          // DATETIME2N
            {
                int sc = U8(); t = NpgsqlDbType.Timestamp;
                if (U8() == 0) return null;
                var tm = Time(sc); return Date() + tm;
            }
            case 0x2B:                                                                          // DATETIMEOFFSETN
            {
                int sc = U8(); t = NpgsqlDbType.TimestampTz;
                if (U8() == 0) return null;
                var tm = Time(sc); var d = Date() + tm; U16();
                return DateTime.SpecifyKind(d, DateTimeKind.Utc);
            }
            case 0x6A: case 0x6C: case 0x37: case 0x3F:                                         // DECIMALN/NUMERICN
            {
                U8(); U8(); int sc = U8(); len = U8(); t = NpgsqlDbType.Numeric;
                if (len == 0) return null;
                bool pos = U8() == 1;
                var mag = new BigInteger(Bytes(len - 1), isUnsigned: true);
                decimal v = mag <= new BigInteger(decimal.MaxValue) ? (decimal)mag : throw new NotSupportedException("decimal value too large");
                v /= (decimal)BigInteger.Pow(10, sc);
                return pos ? v : -v;
            }
            case 0x24: U8(); t = NpgsqlDbType.Uuid; return U8() == 0 ? null : new Guid(Bytes(16)); // GUIDTYPE
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:                  // (N)VARCHAR/(N)CHAR/VARBINARY/BINARY
            {
                bool bin = type == 0xA5 || type == 0xAD, uni = type == 0xE7 || type == 0xEF;
                int max = U16(); if (!bin) Pos += 5;                                            // collation
                byte[] b;
                if (max == 0xFFFF) b = Plp();
                else { len = U16(); b = len == 0xFFFF ? null : Bytes(len); }
                t = bin ? NpgsqlDbType.Bytea : NpgsqlDbType.Unknown;
                return b == null ? null : bin ? b : uni ? Encoding.Unicode.GetString(b) : Ansi.GetString(b);
            }
            case 0x63: case 0x23: case 0x22:                                                    // NTEXT/TEXT/IMAGE
            {
                I32(); if (type != 0x22) Pos += 5;
                len = I32(); t = type == 0x22 ? NpgsqlDbType.Bytea : NpgsqlDbType.Unknown;
                if (len < 0) return null;
                var b = Bytes(len);
                return type == 0x22 ? b : type == 0x63 ? Encoding.Unicode.GetString(b) : Ansi.GetString(b);
            }
            case 0xF1:                                                                          // XML
            {
                if (U8() != 0) { BVarchar(); BVarchar(); UsVarchar(); }
                var b = Plp(); t = NpgsqlDbType.Unknown;
                return b == null ? null : Encoding.Unicode.GetString(b);
            }
            default: throw new NotSupportedException($"parameter type 0x{type:X2} is not supported by the stand-in");
        }
    }

    decimal Money(int len)
    {
        long v = len == 4 ? I32() : ((long)I32() << 32) | U32();
        return v / 10000m;
    }

    DateTime DateTimeV(int len)
    {
        if (len == 4) { int days = U16(), mins = U16(); return Day1900.AddDays(days).AddMinutes(mins); }
        int d = I32(); uint ticks = U32();
        return Day1900.AddDays(d).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
    }
}

/// <summary>Builds a TDS response and sends it in packets of the negotiated size.</summary>
sealed class TdsWriter
{
    readonly MemoryStream ms = new();
    public int Length => (int)ms.Length;
    public byte[] ToArray() => ms.ToArray();
    public TdsWriter U8(int v) { ms.WriteByte((byte)v); return this; }
    public TdsWriter U16(int v) { Span<byte> b = stackalloc byte[2]; BitConverter.TryWriteBytes(b, (ushort)v); ms.Write(b); return this; }
    public TdsWriter I32(int v) { Span<byte> b = stackalloc byte[4]; BitConverter.TryWriteBytes(b, v); ms.Write(b); return this; }
    public TdsWriter I64(long v) { Span<byte> b = stackalloc byte[8]; BitConverter.TryWriteBytes(b, v); ms.Write(b); return this; }
    public TdsWriter Bytes(ReadOnlySpan<byte> b) { ms.Write(b); return this; }
    public TdsWriter Ucs2(string s) => Bytes(Encoding.Unicode.GetBytes(s));
    public TdsWriter BVarchar(string s) { U8(s.Length); return Ucs2(s); }
    public TdsWriter UsVarchar(string s) { U16(s.Length); return Ucs2(s); }
    public TdsWriter Sized(TdsWriter inner) { U16(inner.Length); return Bytes(inner.ToArray()); }
    public TdsWriter UInt(long v, int n) { for (int i = 0; i < n; i++) U8((int)(v >> (8 * i))); return this; }

    byte packetId = 1;
    /// <summary>Sends whole packets; with final=true also the rest, the last packet marked end-of-message.</summary>
    public void Send(Stream s, int packetSize, bool final)
    {
        var buf = ms.GetBuffer(); int len = (int)ms.Length, body = packetSize - 8, off = 0;
        while (len - off > body || (final && (off < len || len == 0)))
        {
            int n = Math.Min(body, len - off);
            bool last = final && off + n == len;
            var pkt = new byte[n + 8];
            pkt[0] = 4; pkt[1] = (byte)(last ? 1 : 0); pkt[2] = (byte)((n + 8) >> 8); pkt[3] = (byte)(n + 8);
            pkt[4] = 0; pkt[5] = 51; pkt[6] = packetId++;
            Buffer.BlockCopy(buf, off, pkt, 8, n);
            s.Write(pkt);
            off += n;
            if (last) break;
        }
        var rest = buf.AsSpan(off, len - off).ToArray();
        ms.SetLength(0); ms.Write(rest);
        if (final) packetId = 1;
    }
}

/// <summary>TDS constants and token writers shared by the server.</summary>
static class Tds
{
    // Default collation Czech_CI_AS (LCID 0x0405, case-insensitive, code page 1250): clients encode VARCHAR parameters with it.
    public const int CodePage = 1250;
    public static readonly byte[] Collation = [0x05, 0x04, 0xD0, 0x00, 0x00];
    public const int DoneFinal = 0, DoneMore = 1, DoneError = 2, DoneInXact = 4, DoneCount = 0x10, DoneAttn = 0x20;
    public const byte TokDone = 0xFD, TokDoneProc = 0xFE, TokDoneInProc = 0xFF;

    static Tds() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    public static void Init() { }

    /// <summary>Reads one whole message (all packets up to end-of-message). Returns null at end of stream.</summary>
    public static (byte type, byte status, byte[] data)? ReadMessage(Stream s)
    {
        var hdr = new byte[8]; var body = new MemoryStream();
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            if (!ReadExact(s, hdr)) return null;
            int len = (hdr[2] << 8) | hdr[3];
            if (len < 8) throw new InvalidDataException("bad TDS packet length");
            var b = new byte[len - 8];
            if (!ReadExact(s, b)) return null;
            if (first) { type = hdr[0]; status = hdr[1]; }
            body.Write(b);
            if ((hdr[1] & 1) != 0) return (type, status, body.ToArray());
        }
    }

    static bool ReadExact(Stream s, byte[] b)
    {
        for (int off = 0, n; off < b.Length; off += n)
            if ((n = s.Read(b, off, b.Length - off)) <= 0) return false;
        return true;
    }

    public static void Done(TdsWriter w, byte token, int status, int curCmd, long count) =>
        w.U8(token).U16(status).U16(curCmd).I64(count);

    public static void Error(TdsWriter w, int number, byte cls, string msg, string proc = "")
    {
        if (msg.Length > 4000) msg = msg[..4000];
        var t = new TdsWriter().I32(number).U8(1).U8(cls).UsVarchar(msg).BVarchar("SQLSTANDIN").BVarchar(proc).I32(1);
        w.U8(0xAA).Sized(t);
    }

    public static void EnvChange(TdsWriter w, int type, string newV, string oldV) =>
        w.U8(0xE3).Sized(new TdsWriter().U8(type).BVarchar(newV).BVarchar(oldV));

    public static void EnvChangeBytes(TdsWriter w, int type, byte[] newV, byte[] oldV) =>
        w.U8(0xE3).Sized(new TdsWriter().U8(type).U8(newV.Length).Bytes(newV).U8(oldV.Length).Bytes(oldV));

    public static byte[] PreloginResponse()
    {
        // options: VERSION, ENCRYPTION, INSTOPT, THREADID, MARS, terminator; data follows the 26-byte option table
        byte[][] vals = [[16, 0, 0x03, 0xE8, 0, 0], [0x02], [0x00], [0, 0, 0, 0], [0x00]];
        var w = new TdsWriter(); int off = vals.Length * 5 + 1;
        for (int i = 0; i < vals.Length; i++) { w.U8(i).U8(off >> 8).U8(off).U8(0).U8(vals[i].Length); off += vals[i].Length; }
        w.U8(0xFF);
        foreach (var v in vals) w.Bytes(v);
        return w.ToArray();
    }

    public static void LoginAck(TdsWriter w) =>
        w.U8(0xAD).Sized(new TdsWriter().U8(1).Bytes([0x74, 0x00, 0x00, 0x04]).BVarchar("Microsoft SQL Server").Bytes([16, 0, 0x03, 0xE8]));
}

/// <summary>How one result column is sent: the TDS type chosen from the PostgreSQL column type.</summary>
enum ColKind { Int2, Int4, Int8, Bit, Real, Float, Decimal, Text, Binary, Guid, Date, DateTime2, Time }

sealed class Column
{
    public string Name = "";
    public ColKind Kind;
    public int Scale;     // DECIMALN only

    static readonly DateTime Day0 = new(1, 1, 1);

    public void WriteMeta(TdsWriter w)
    {
        w.I32(0).U16(0x0001);                                          // UserType, Flags: nullable
        switch (Kind)
        {
            case ColKind.Int2: w.U8(0x26).U8(2); break;
            case ColKind.Int4: w.U8(0x26).U8(4); break;
            case ColKind.Int8: w.U8(0x26).U8(8); break;
            case ColKind.Bit: w.U8(0x68).U8(1); break;
            case ColKind.Real: w.U8(0x6D).U8(4); break;
            case ColKind.Float: w.U8(0x6D).U8(8); break;
            case ColKind.Decimal: w.U8(0x6A).U8(17).U8(38).U8(Scale); break;
            case ColKind.Text: w.U8(0xE7).U16(0xFFFF).Bytes(Tds.Collation); break;   // nvarchar(max)
            case ColKind.Binary: w.U8(0xA5).U16(0xFFFF); break;                        // varbinary(max)
            case ColKind.Guid: w.U8(0x24).U8(16); break;
            case ColKind.Date: w.U8(0x28); break;
            case ColKind.DateTime2: w.U8(0x2A).U8(7); break;
            case ColKind.Time: w.U8(0x29).U8(7); break;
        }
        w.BVarchar(Name.Length > 128 ? Name[..128] : Name);
    }

    public void WriteValue(TdsWriter w, object v)
    {
        bool plp = Kind is ColKind.Text or ColKind.Binary;
        if (v == null) { if (plp) w.I64(-1); else w.U8(0); return; }
        switch (Kind)
        {
            case ColKind.Int2: w.U8(2).U16(Convert.ToInt16(v)); break;
            case ColKind.Int4: w.U8(4).I32(Convert.ToInt32(v)); break;
            case ColKind.Int8: w.U8(8).I64(Convert.ToInt64(v)); break;
            case ColKind.Bit: w.U8(1).U8((bool)v ? 1 : 0); break;
            case ColKind.Real: w.U8(4).Bytes(BitConverter.GetBytes((float)v)); break;
            case ColKind.Float: w.U8(8).Bytes(BitConverter.GetBytes((double)v)); break;
            case ColKind.Decimal:
            {
                var bits = decimal.GetBits((decimal)v); int e = (bits[3] >> 16) & 0xFF;
                var m = (new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0];
                if (Scale >= e) m *= BigInteger.Pow(10, Scale - e);
                else { var p = BigInteger.Pow(10, e - Scale); m = (m + p / 2) / p; }
                var b = new byte[16]; m.TryWriteBytes(b, out _, isUnsigned: true);
                w.U8(17).U8(bits[3] < 0 ? 0 : 1).Bytes(b); break;
            }
            case ColKind.Text: case ColKind.Binary:
            {
                var b = v as byte[] ?? System.Text.Encoding.Unicode.GetBytes((string)v);
                w.I64(b.Length);
                if (b.Length > 0) w.I32(b.Length).Bytes(b);
                w.I32(0); break;
            }
            case ColKind.Guid: w.U8(16).Bytes(((Guid)v).ToByteArray()); break;
            case ColKind.Date: w.U8(3).UInt((((DateTime)v).Date - Day0).Days, 3); break;
            case ColKind.DateTime2: { var d = (DateTime)v; w.U8(8).UInt(d.TimeOfDay.Ticks, 5).UInt((d.Date - Day0).Days, 3); break; }
            case ColKind.Time: w.U8(5).UInt(((TimeSpan)v).Ticks, 5); break;
        }
    }
}
