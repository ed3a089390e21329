// Stand-in for Microsoft SQL Server: TDS 7.4 wire format (packets, tokens, type encodings), written from MS-TDS.
using System.Numerics;
using System.Text;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    /// <summary>
    /// One parameter of an RPC request, converted to a .NET value (null for SQL NULL)
    /// </summary>
    internal class RpcParam
    {
        public string Name;
        public object Value;
        public NpgsqlDbType DbType;
    }

    /// <summary>
    /// Reads a SQL batch or RPC request after its ALL_HEADERS (little-endian)
    /// </summary>
    internal class TdsReader
    {
        public readonly byte[] Data;
        public int Pos;
        private static readonly Encoding Ansi = Encoding.GetEncoding(Tds.CodePage);

        public TdsReader(byte[] data)
        {
            Data = data;
            int n = data.Length >= 4 ? BitConverter.ToInt32(data, 0) : 0;
            if (n >= 4 && n <= data.Length)
            {
                Pos = n;
            }
        }

        public bool Eof { get { return Pos >= Data.Length; } }

        public byte U8()
        {
            return Data[Pos++];
        }

        public int U16()
        {
            return (int)UInt(2);
        }

        public int I32()
        {
            return (int)UInt(4);
        }

        public byte[] Bytes(int n)
        {
            byte[] b = Data.AsSpan(Pos, n).ToArray();
            Pos += n;
            return b;
        }

        public string Ucs2(int chars)
        {
            return Encoding.Unicode.GetString(Bytes(chars * 2));
        }

        /// <summary>
        /// The procedure of an RPC: its name without schema, or sp_executesql given by id
        /// </summary>
        public string ProcName()
        {
            int len = U16();
            if (len != 0xFFFF)
            {
                // Schema and database parts are dropped and only the last name is kept, while SQL
                // Server resolves the procedure through them.
                return Ucs2(len).Split('.')[^1].Trim('[', ']');
            }
            int procId = U16();
            // Only id 10 is named here. SQL Server runs other well-known ids as procedures (such
            // as sp_prepare or sp_execute), but this stub just labels them.
            return procId == 10 ? "sp_executesql" : "system procedure id " + procId;
        }

        /// <summary>
        /// Reads the parameters of one RPC, up to the batch flag or the end
        /// </summary>
        public void Params(List<RpcParam> ps)
        {
            while (!Eof && Data[Pos] is not (0x80 or 0xFE or 0xFF))
            {
                RpcParam p = new RpcParam();
                p.Name = Ucs2(U8());
                U8();    // status flags
                p.Value = TypedValue(out p.DbType);
                ps.Add(p);
            }
        }

        private long UInt(int n)
        {
            long v = 0;
            for (int i = 0; i < n; i++)
            {
                v |= (long)Data[Pos++] << (8 * i);
            }
            return v;
        }

        private DateTime Date()
        {
            return Tds.Day0.AddDays(UInt(3));
        }

        /// <summary>
        /// Reads TYPE_INFO and the value that follows it
        /// </summary>
        private object TypedValue(out NpgsqlDbType t)
        {
            byte type = U8();
            int len;
            switch (type)
            {
                case 0x1F:    // NULLTYPE
                    t = NpgsqlDbType.Unknown;
                    return null;
                case 0x30:    // INT1
                    t = NpgsqlDbType.Smallint;
                    return (short)U8();
                case 0x34:    // INT2
                    t = NpgsqlDbType.Smallint;
                    return (short)U16();
                case 0x38:    // INT4
                    t = NpgsqlDbType.Integer;
                    return I32();
                case 0x7F:    // INT8
                    t = NpgsqlDbType.Bigint;
                    return UInt(8);
                case 0x32:    // BIT
                    t = NpgsqlDbType.Boolean;
                    return U8() != 0;
                case 0x3E:    // FLT8
                    t = NpgsqlDbType.Double;
                    return BitConverter.ToDouble(Bytes(8));
                case 0x3D:    // DATETIME
                    t = NpgsqlDbType.Timestamp;
                    return DateTimeV();
                case 0x26:    // INTN
                    U8();
                    len = U8();
                    t = len == 8 ? NpgsqlDbType.Bigint : len == 4 || len == 0 ? NpgsqlDbType.Integer : NpgsqlDbType.Smallint;
                    return len == 0 ? null : len == 8 ? UInt(8) : len == 4 ? I32() : (object)(short)UInt(len);
                case 0x68:    // BITN
                    U8();
                    t = NpgsqlDbType.Boolean;
                    return U8() == 0 ? null : U8() != 0;
                case 0x6D:    // FLTN
                    int fl = U8();
                    len = U8();
                    t = fl == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double;
                    return len == 0 ? null : len == 4 ? BitConverter.ToSingle(Bytes(4)) : BitConverter.ToDouble(Bytes(8));
                case 0x6F:    // DATETIMN
                    U8();
                    t = NpgsqlDbType.Timestamp;
                    return U8() == 0 ? null : DateTimeV();
                case 0x28:    // DATEN
                    t = NpgsqlDbType.Date;
                    return U8() == 0 ? null : Date();
                case 0x2A:    // DATETIME2N: time of the given scale, then date
                    int scale = U8();
                    t = NpgsqlDbType.Timestamp;
                    if (U8() == 0)
                    {
                        return null;
                    }
                    long time = UInt(scale <= 2 ? 3 : scale <= 4 ? 4 : 5);
                    for (int i = scale; i < 7; i++)
                    {
                        time *= 10;
                    }
                    return Date().AddTicks(time);
                case 0x6A:    // DECIMALN, NUMERICN, DECIMAL, NUMERIC
                case 0x6C:
                case 0x37:
                case 0x3F:
                    U8();
                    U8();
                    int sc = U8();
                    len = U8();
                    t = NpgsqlDbType.Numeric;
                    if (len == 0)
                    {
                        return null;
                    }
                    bool positive = U8() == 1;
                    BigInteger mag = new BigInteger(Bytes(len - 1), isUnsigned: true);
                    // Magnitudes beyond .NET decimal throw here, while SQL Server accepts decimals
                    // of up to 38 digits.
                    decimal v = mag <= new BigInteger(decimal.MaxValue) ? (decimal)mag : throw new NotSupportedException("decimal value too large");
                    v /= (decimal)BigInteger.Pow(10, sc);
                    return positive ? v : -v;
                case 0x24:    // GUIDTYPE
                    U8();
                    t = NpgsqlDbType.Uuid;
                    return U8() == 0 ? null : new Guid(Bytes(16));
                case 0xE7:    // NVARCHAR, NCHAR, VARCHAR, CHAR, VARBINARY, BINARY
                case 0xEF:
                case 0xA7:
                case 0xAF:
                case 0xA5:
                case 0xAD:
                    bool bin = type == 0xA5 || type == 0xAD;
                    int max = U16();
                    if (!bin)
                    {
                        Pos += 5;    // collation
                    }
                    byte[] b = max == 0xFFFF ? Plp() : (len = U16()) == 0xFFFF ? null : Bytes(len);
                    t = bin ? NpgsqlDbType.Bytea : NpgsqlDbType.Unknown;
                    return b == null ? null : bin ? b : type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(b) : Ansi.GetString(b);
                default:
                    // Parameter types not listed above, such as money, time or datetimeoffset,
                    // throw here, whereas SQL Server accepts them.
                    throw new NotSupportedException($"parameter type 0x{type:X2} is not supported by the stand-in");
            }
        }

        /// <summary>
        /// Partially length-prefixed (PLP) value: null, or all chunks joined
        /// </summary>
        private byte[] Plp()
        {
            if (UInt(8) == -1)
            {
                return null;
            }
            MemoryStream ms = new MemoryStream();
            for (int n = I32(); n != 0; n = I32())
            {
                ms.Write(Bytes(n));
            }
            return ms.ToArray();
        }

        /// <summary>
        /// DATETIME: days since 1900 and 1/300 seconds
        /// </summary>
        private DateTime DateTimeV()
        {
            int days = I32();
            return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(UInt(4) * 10 / 3.0));
        }
    }

    /// <summary>
    /// Builds a TDS response and sends it in packets of the negotiated size
    /// </summary>
    internal class TdsWriter
    {
        private readonly MemoryStream _ms = new MemoryStream();
        private byte _packetId = 1;

        public int Length { get { return (int)_ms.Length; } }

        public TdsWriter U8(int v)
        {
            _ms.WriteByte((byte)v);
            return this;
        }

        public TdsWriter U16(int v)
        {
            return UInt(v, 2);
        }

        public TdsWriter I32(int v)
        {
            return UInt(v, 4);
        }

        public TdsWriter UInt(long v, int n)
        {
            for (int i = 0; i < n; i++)
            {
                U8((int)(v >> (8 * i)));
            }
            return this;
        }

        public TdsWriter Bytes(byte[] b)
        {
            _ms.Write(b);
            return this;
        }

        public TdsWriter BVarchar(string s)
        {
            return U8(s.Length).Bytes(Encoding.Unicode.GetBytes(s));
        }

        public TdsWriter UsVarchar(string s)
        {
            return U16(s.Length).Bytes(Encoding.Unicode.GetBytes(s));
        }

        /// <summary>
        /// The content of another writer, after its length
        /// </summary>
        public TdsWriter Sized(TdsWriter inner)
        {
            return U16(inner.Length).Bytes(inner._ms.ToArray());
        }

        /// <summary>
        /// Sends whole packets; with final also the rest, the last packet marked end-of-message
        /// </summary>
        public void Send(Stream s, int packetSize, bool final)
        {
            byte[] buf = _ms.GetBuffer();
            int len = (int)_ms.Length;
            int body = packetSize - 8;
            int off = 0;
            while (len - off > body || (final && (off < len || len == 0)))
            {
                int n = Math.Min(body, len - off);
                bool last = final && off + n == len;
                byte[] pkt = new byte[n + 8];
                pkt[0] = 4;
                pkt[1] = (byte)(last ? 1 : 0);
                pkt[2] = (byte)((n + 8) >> 8);
                pkt[3] = (byte)(n + 8);
                // Every packet carries SPID 51, whereas SQL Server sends the session's own id.
                pkt[5] = 51;
                pkt[6] = _packetId++;
                Buffer.BlockCopy(buf, off, pkt, 8, n);
                s.Write(pkt);
                off += n;
                if (last)
                {
                    break;
                }
            }
            byte[] rest = buf.AsSpan(off, len - off).ToArray();
            _ms.SetLength(0);
            _ms.Write(rest);
            if (final)
            {
                _packetId = 1;
            }
        }
    }

    /// <summary>
    /// TDS constants and token writers
    /// </summary>
    internal static class Tds
    {
        // Default collation Czech_CI_AS (LCID 0x0405, case-insensitive, code page 1250): clients encode VARCHAR parameters with it.
        public const int CodePage = 1250;
        public const int DoneFinal = 0, DoneMore = 1, DoneError = 2, DoneCount = 0x10;
        public const byte TokDone = 0xFD, TokDoneProc = 0xFE, TokDoneInProc = 0xFF;
        public static readonly byte[] Collation = new byte[] { 0x05, 0x04, 0xD0, 0x00, 0x00 };
        public static readonly DateTime Day0 = new DateTime(1, 1, 1);

        /// <summary>
        /// PRELOGIN answer: option table (VERSION, ENCRYPTION, INSTOPT, THREADID, MARS), then the values: 16.0.1000, NOT_SUP, 0, 0, off
        /// </summary>
        public static readonly byte[] Prelogin = new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 4, 4, 0, 38, 0, 1, 0xFF, 16, 0, 3, 0xE8, 0, 0, 2, 0, 0, 0, 0, 0, 0 };

        /// <summary>
        /// Reads one whole message (all packets up to end-of-message)
        /// </summary>
        public static byte[] ReadMessage(Stream s, out byte type)
        {
            byte[] hdr = new byte[8];
            MemoryStream body = new MemoryStream();
            do
            {
                s.ReadExactly(hdr);
                int len = (hdr[2] << 8) | hdr[3];
                if (len < 8)
                {
                    throw new InvalidDataException("bad TDS packet length");
                }
                byte[] b = new byte[len - 8];
                s.ReadExactly(b);
                body.Write(b);
                type = hdr[0];
            }
            while ((hdr[1] & 1) == 0);
            return body.ToArray();
        }

        public static void Done(TdsWriter w, byte token, int status, long count, int curCmd = 0)
        {
            w.U8(token).U16(status).U16(curCmd).UInt(count, 8);
        }

        public static void Error(TdsWriter w, int number, byte cls, string msg)
        {
            msg = msg.Length > 4000 ? msg.Substring(0, 4000) : msg;
            w.U8(0xAA).Sized(new TdsWriter().I32(number).U8(1).U8(cls).UsVarchar(msg).BVarchar("SQLSTANDIN").BVarchar("").I32(1));
        }

        public static void EnvChange(TdsWriter w, int type, string newV, string oldV)
        {
            w.U8(0xE3).Sized(new TdsWriter().U8(type).BVarchar(newV).BVarchar(oldV));
        }
    }

    /// <summary>
    /// How one result column is sent: the TDS type chosen from the PostgreSQL column type
    /// </summary>
    internal enum ColKind { Int2, Int4, Int8, Bit, Float, Decimal, Text, Binary, Guid, Date, DateTime2 }

    internal class Column
    {
        public string Name;
        public ColKind Kind;
        public int Scale;    // DECIMALN only

        /// <summary>
        /// TYPE_INFO in ColKind order: INTN 2, 4, 8, BITN, FLTN 8, DECIMALN 38 (the scale follows),
        /// nvarchar(max) (the collation follows), varbinary(max), GUIDTYPE, DATEN, DATETIME2N 7
        /// </summary>
        private static readonly byte[][] TypeInfo = new byte[][]
        {
            new byte[] { 0x26, 2 }, new byte[] { 0x26, 4 }, new byte[] { 0x26, 8 }, new byte[] { 0x68, 1 }, new byte[] { 0x6D, 8 },
            new byte[] { 0x6A, 17, 38 }, new byte[] { 0xE7, 0xFF, 0xFF }, new byte[] { 0xA5, 0xFF, 0xFF }, new byte[] { 0x24, 16 },
            new byte[] { 0x28 }, new byte[] { 0x2A, 7 },
        };

        public void WriteMeta(TdsWriter w)
        {
            // Types come from the PostgreSQL column: every column is nullable, decimals are always
            // precision 38, and text is always nvarchar(max), unlike SQL Server, which sends each
            // column's declared type.
            w.I32(0).U16(0x0001).Bytes(TypeInfo[(int)Kind]);    // UserType, Flags: nullable, TYPE_INFO
            if (Kind == ColKind.Decimal)
            {
                w.U8(Scale);
            }
            if (Kind == ColKind.Text)
            {
                w.Bytes(Tds.Collation);
            }
            w.BVarchar(Name.Length > 128 ? Name.Substring(0, 128) : Name);
        }

        public void WriteValue(TdsWriter w, object v)
        {
            bool plp = Kind == ColKind.Text || Kind == ColKind.Binary;
            if (v == null)
            {
                w.UInt(plp ? -1 : 0, plp ? 8 : 1);    // PLP NULL, or length 0
                return;
            }
            switch (Kind)
            {
                case ColKind.Int2:
                    w.U8(2).U16(Convert.ToInt16(v));
                    break;
                case ColKind.Int4:
                    w.U8(4).I32(Convert.ToInt32(v));
                    break;
                case ColKind.Int8:
                    w.U8(8).UInt(Convert.ToInt64(v), 8);
                    break;
                case ColKind.Bit:
                    w.U8(1).U8((bool)v ? 1 : 0);
                    break;
                case ColKind.Float:
                    w.U8(8).Bytes(BitConverter.GetBytes((double)v));
                    break;
                case ColKind.Decimal:
                    int[] bits = decimal.GetBits((decimal)v);
                    int e = (bits[3] >> 16) & 0xFF;
                    BigInteger m = (new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0];
                    BigInteger p = BigInteger.Pow(10, Math.Abs(Scale - e));
                    m = Scale >= e ? m * p : (m + p / 2) / p;
                    byte[] digits = new byte[16];
                    m.TryWriteBytes(digits, out _, isUnsigned: true);
                    w.U8(17).U8(bits[3] < 0 ? 0 : 1).Bytes(digits);
                    break;
                case ColKind.Text:
                case ColKind.Binary:
                    byte[] b = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                    w.UInt(b.Length, 8);
                    if (b.Length > 0)
                    {
                        w.I32(b.Length).Bytes(b);
                    }
                    w.I32(0);
                    break;
                case ColKind.Guid:
                    w.U8(16).Bytes(((Guid)v).ToByteArray());
                    break;
                case ColKind.Date:
                    w.U8(3).UInt((((DateTime)v).Date - Tds.Day0).Days, 3);
                    break;
                case ColKind.DateTime2:
                    DateTime d = (DateTime)v;
                    w.U8(8).UInt(d.TimeOfDay.Ticks, 5).UInt((d.Date - Tds.Day0).Days, 3);
                    break;
            }
        }
    }
}
