// Stands in for SQL Server's side of the TDS protocol (MS-TDS 7.2-7.4): packets, tokens and the
// wire forms of the data types that Mono's System.Data.SqlClient sends and reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    /// <summary>Reads little-endian TDS values out of one request's payload.</summary>
    class TdsReader
    {
        readonly byte[] _b;
        public int Pos;
        public TdsReader(byte[] b, int pos = 0) { _b = b; Pos = pos; }
        public int Remaining => _b.Length - Pos;
        public byte Peek() => _b[Pos];
        public byte Byte() => _b[Pos++];
        public ushort UShort() { var v = BitConverter.ToUInt16(_b, Pos); Pos += 2; return v; }
        public int Int() { var v = BitConverter.ToInt32(_b, Pos); Pos += 4; return v; }
        public ulong ULong() { var v = BitConverter.ToUInt64(_b, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n)
        {
            if (n < 0 || n > Remaining) throw new InvalidDataException("TDS request is shorter than it says");
            var v = new byte[n]; Buffer.BlockCopy(_b, Pos, v, 0, n); Pos += n; return v;
        }
        public string Ucs2(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
        public string BVarchar() => Ucs2(Byte());

        /// <summary>ALL_HEADERS (TDS 7.2+) in front of SQLBatch, RPC and TM requests: skipped.</summary>
        public void SkipAllHeaders()
        {
            // The headers are skipped unread, so a transaction descriptor sent with the request is
            // ignored, whereas SQL Server uses it to run the request inside that transaction.
            if (Remaining >= 4) { int total = BitConverter.ToInt32(_b, Pos); if (total >= 4 && total <= Remaining) Pos += total; }
        }
    }

    /// <summary>Builds the tokens of one response.</summary>
    class TokenWriter
    {
        readonly MemoryStream _ms = new MemoryStream();
        public byte[] ToArray() => _ms.ToArray();
        public void Byte(int v) => _ms.WriteByte((byte)v);
        public void Bytes(byte[] v) => _ms.Write(v, 0, v.Length);
        public void UShort(int v) => Bytes(BitConverter.GetBytes((ushort)v));
        public void Int(int v) => Bytes(BitConverter.GetBytes(v));
        public void Long(long v) => Bytes(BitConverter.GetBytes(v));
        public void BVarchar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarchar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void BVarbyte(byte[] b) { Byte(b.Length); Bytes(b); }

        /// <summary>Writes a token whose body is preceded by its USHORT length.</summary>
        public void Sized(int token, Action<TokenWriter> body)
        {
            var inner = new TokenWriter(); body(inner); var b = inner.ToArray();
            Byte(token); UShort(b.Length); Bytes(b);
        }

        public const int DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
        public void Done(int token, int status, int curCmd, long count) { Byte(token); UShort(status); UShort(curCmd); Long(count); }

        public void Message(int token, int number, int cls, string text, string proc) => Sized(token, w =>
        {
            // State is always 1, the server name is fixed and the line number is always 1, whereas
            // SQL Server reports the real state and line of the failing statement.
            w.Int(number); w.Byte(1); w.Byte(cls); w.UsVarchar(text); w.BVarchar("SqlServerStandIn"); w.BVarchar(proc ?? ""); w.Int(1);
        });
        public void Error(int number, int cls, string text, string proc = null) => Message(0xAA, number, cls, text, proc);
        public void EnvChange(int type, byte[] newValue, byte[] oldValue) => Sized(0xE3, w => { w.Byte(type); w.BVarbyte(newValue); w.BVarbyte(oldValue); });
        public void EnvChange(int type, string newValue, string oldValue) => Sized(0xE3, w => { w.Byte(type); w.BVarchar(newValue); w.BVarchar(oldValue); });

        public void ColMetadata(IList<string> names, IList<TypeInfo> types)
        {
            Byte(0x81); UShort(names.Count);
            // Every column is sent with user type 0 and only the nullable flag, whatever its real
            // definition, whereas SQL Server sets these flags from the column's definition, such
            // as identity, computed or non-nullable.
            for (int i = 0; i < names.Count; i++) { Int(0); UShort(0x0001 /* nullable */); types[i].WriteTypeInfo(this); BVarchar(names[i]); }
        }

        public void ReturnValue(int ordinal, string name, TypeInfo type, object value)
        {
            Byte(0xAC); UShort(ordinal); BVarchar(name); Byte(0x01); Int(0); UShort(0x0001); type.WriteTypeInfo(this); type.WriteValue(this, value);
        }
    }

    /// <summary>A TDS TYPE_INFO: the type of a parameter or column, with its length, precision,
    /// scale and collation. Fixed-length types are kept as their nullable (N) forms.</summary>
    class TypeInfo
    {
        public byte Type; public int MaxLen; public byte Precision, Scale; public byte[] Collation;

        // SQL_Latin1_General_CP1_CI_AS: LCID 0x409, ignore case/kana/width, sort id 52 (code page 1252).
        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        public const byte INTN = 0x26, BITN = 0x68, FLTN = 0x6D, MONEYN = 0x6E, DATETIMN = 0x6F, GUID = 0x24,
            DECIMALN = 0x6A, NUMERICN = 0x6C, DATEN = 0x28, TIMEN = 0x29, DATETIME2N = 0x2A, DATETIMEOFFSETN = 0x2B,
            BIGVARBIN = 0xA5, BIGVARCHR = 0xA7, BIGBINARY = 0xAD, BIGCHAR = 0xAF, NVARCHAR = 0xE7, NCHAR = 0xEF,
            IMAGE = 0x22, TEXT = 0x23, NTEXT = 0x63;

        bool IsAnsi => Type == BIGVARCHR || Type == BIGCHAR || Type == TEXT;
        bool IsUnicode => Type == NVARCHAR || Type == NCHAR || Type == NTEXT;
        bool IsBinary => Type == BIGVARBIN || Type == BIGBINARY || Type == IMAGE;
        bool IsUShortLen => Type == BIGVARBIN || Type == BIGVARCHR || Type == BIGBINARY || Type == BIGCHAR || Type == NVARCHAR || Type == NCHAR;
        bool IsLongLen => Type == IMAGE || Type == TEXT || Type == NTEXT;
        bool IsPlp => IsUShortLen && MaxLen == 0xFFFF;

        public static TypeInfo Of(byte type, int maxLen, byte precision = 0, byte scale = 0) =>
            new TypeInfo { Type = type, MaxLen = maxLen, Precision = precision, Scale = scale, Collation = DefaultCollation };

        public static TypeInfo Read(TdsReader r)
        {
            byte t = r.Byte();
            switch (t)
            {
                case 0x30: return Of(INTN, 1);    // tinyint
                case 0x34: return Of(INTN, 2);    // smallint
                case 0x38: return Of(INTN, 4);    // int
                case 0x7F: return Of(INTN, 8);    // bigint
                case 0x32: return Of(BITN, 1);    // bit
                case 0x3B: return Of(FLTN, 4);    // real
                case 0x3E: return Of(FLTN, 8);    // float
                case 0x3A: return Of(DATETIMN, 4); // smalldatetime
                case 0x3D: return Of(DATETIMN, 8); // datetime
                case 0x7A: return Of(MONEYN, 4);  // smallmoney
                case 0x3C: return Of(MONEYN, 8);  // money
                case INTN: case BITN: case FLTN: case MONEYN: case DATETIMN: case GUID: return Of(t, r.Byte());
                case DECIMALN: case NUMERICN: { int len = r.Byte(); byte p = r.Byte(); return Of(t, len, p, r.Byte()); }
                case DATEN: return Of(t, 3);
                case TIMEN: case DATETIME2N: case DATETIMEOFFSETN: return Of(t, 0, 0, r.Byte());
            }
            var ti = new TypeInfo { Type = t };
            if (ti.IsUShortLen) ti.MaxLen = r.UShort();
            else if (ti.IsLongLen) ti.MaxLen = r.Int();
            else throw new NotSupportedException("TDS data type 0x" + t.ToString("X2") + " is not supported by the stand-in");
            if (ti.IsAnsi || ti.IsUnicode) ti.Collation = r.Bytes(5);
            return ti;
        }

        /// <summary>The PostgreSQL type a parameter of this type is sent as.</summary>
        public NpgsqlDbType PgType
        {
            get
            {
                switch (Type)
                {
                    case INTN: return MaxLen <= 2 ? NpgsqlDbType.Smallint : MaxLen == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Bigint;
                    case BITN: return NpgsqlDbType.Boolean;
                    case FLTN: return MaxLen == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double;
                    case MONEYN: case DECIMALN: case NUMERICN: return NpgsqlDbType.Numeric;
                    case DATETIMN: case DATETIME2N: return NpgsqlDbType.Timestamp;
                    case DATETIMEOFFSETN: return NpgsqlDbType.TimestampTz;
                    case DATEN: return NpgsqlDbType.Date;
                    case TIMEN: return NpgsqlDbType.Time;
                    case GUID: return NpgsqlDbType.Uuid;
                }
                return IsBinary ? NpgsqlDbType.Bytea : NpgsqlDbType.Text;
            }
        }

        /// <summary>The type a result column of this CLR type is sent as.</summary>
        public static TypeInfo ForColumn(Type t, IEnumerable<object> values)
        {
            if (t == typeof(int)) return Of(INTN, 4);
            if (t == typeof(short) || t == typeof(byte)) return Of(INTN, 2);
            if (t == typeof(long)) return Of(INTN, 8);
            if (t == typeof(bool)) return Of(BITN, 1);
            if (t == typeof(double)) return Of(FLTN, 8);
            if (t == typeof(float)) return Of(FLTN, 4);
            if (t == typeof(Guid)) return Of(GUID, 16);
            // DateTimeOffset values go out as datetime, so the offset is lost and times are
            // rounded to 1/300 second, whereas SQL Server sends datetimeoffset and datetime2
            // columns in their own wire forms.
            if (t == typeof(DateTime) || t == typeof(DateTimeOffset)) return Of(DATETIMN, 8);
            if (t == typeof(byte[])) return Of(BIGVARBIN, 0xFFFF);
            if (t == typeof(decimal))
            {
                int scale = 0;
                foreach (var v in values) if (v is decimal d) scale = Math.Max(scale, (decimal.GetBits(d)[3] >> 16) & 0xFF);
                return Of(DECIMALN, 17, 38, (byte)scale);
            }
            return Of(NVARCHAR, 0xFFFF);
        }

        public void WriteTypeInfo(TokenWriter w)
        {
            w.Byte(Type);
            switch (Type)
            {
                case INTN: case BITN: case FLTN: case MONEYN: case DATETIMN: case GUID: w.Byte(MaxLen); return;
                case DECIMALN: case NUMERICN: w.Byte(MaxLen); w.Byte(Precision); w.Byte(Scale); return;
                case DATEN: return;
                case TIMEN: case DATETIME2N: case DATETIMEOFFSETN: w.Byte(Scale); return;
            }
            if (IsUShortLen) w.UShort(MaxLen); else w.Int(MaxLen);
            if (IsAnsi || IsUnicode) w.Bytes(Collation ?? DefaultCollation);
        }

        public object ReadValue(TdsReader r)
        {
            if (IsPlp)
            {
                if (r.ULong() == ulong.MaxValue) return null;
                var ms = new MemoryStream();
                for (int n; (n = r.Int()) != 0;) { var chunk = r.Bytes(n); ms.Write(chunk, 0, n); }
                return Decode(ms.ToArray());
            }
            int len;
            if (IsUShortLen) { len = r.UShort(); if (len == 0xFFFF) return null; }
            else if (IsLongLen) { len = r.Int(); if (len == -1) return null; }
            else { len = r.Byte(); if (len == 0) return null; }
            return Decode(r.Bytes(len));
        }

        object Decode(byte[] b)
        {
            switch (Type)
            {
                case INTN: return b.Length == 1 ? (object)(short)b[0] : b.Length == 2 ? (object)BitConverter.ToInt16(b, 0)
                        : b.Length == 4 ? (object)BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                case BITN: return b[0] != 0;
                case FLTN: return b.Length == 4 ? (object)BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                case MONEYN: return (b.Length == 4 ? BitConverter.ToInt32(b, 0) : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
                case DATETIMN:
                    if (b.Length == 4) return Epoch1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                    return Epoch1900.AddDays(BitConverter.ToInt32(b, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * 100000m / 3));
                case GUID: return new Guid(b);
                case DECIMALN: case NUMERICN:
                    {
                        var mag = new byte[b.Length]; Buffer.BlockCopy(b, 1, mag, 0, b.Length - 1); // trailing 0 keeps it positive
                        decimal d = (decimal)new BigInteger(mag);
                        for (int i = 0; i < Scale; i++) d /= 10;
                        return b[0] == 1 ? d : -d;
                    }
                case DATEN: return DateTime.MinValue.AddDays(Int24(b, 0));
                case TIMEN: return new TimeSpan(TimeUnits(b, b.Length));
                case DATETIME2N: return DateTime.MinValue.AddDays(Int24(b, b.Length - 3)).AddTicks(TimeUnits(b, b.Length - 3));
                case DATETIMEOFFSETN:
                    {
                        var offset = TimeSpan.FromMinutes(BitConverter.ToInt16(b, b.Length - 2));
                        var utc = DateTime.MinValue.AddDays(Int24(b, b.Length - 5)).AddTicks(TimeUnits(b, b.Length - 5));
                        return new DateTimeOffset(utc + offset, offset);
                    }
            }
            // Ansi text is decoded as code page 1252 whatever collation came with the type,
            // whereas SQL Server takes the code page from that collation.
            if (IsAnsi) return Ansi.GetString(b);
            if (IsUnicode) return Encoding.Unicode.GetString(b);
            return b;
        }

        static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
        static int Int24(byte[] b, int at) => b[at] | b[at + 1] << 8 | b[at + 2] << 16;
        int TimeBytes => Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
        long TimeUnits(byte[] b, int len)
        {
            long units = 0;
            for (int i = len - 1; i >= 0; i--) units = units << 8 | b[i];
            for (int i = Scale; i < 7; i++) units *= 10;
            return units;
        }

        /// <summary>Writes a value (a row's column or an output parameter) converted to this type.</summary>
        public void WriteValue(TokenWriter w, object v)
        {
            if (v is DBNull) v = null;
            if (IsPlp)
            {
                if (v == null) { w.Long(-1); return; }
                var data = Encode(v);
                w.Long(data.Length);
                if (data.Length > 0) { w.Int(data.Length); w.Bytes(data); }
                w.Int(0);
            }
            else if (IsUShortLen)
            {
                if (v == null) { w.UShort(0xFFFF); return; }
                var data = Encode(v); w.UShort(data.Length); w.Bytes(data);
            }
            else if (IsLongLen) throw new NotSupportedException("text, ntext and image values are only read, not sent, by the stand-in");
            else
            {
                if (v == null) { w.Byte(0); return; }
                var data = Encode(v); w.Byte(data.Length); w.Bytes(data);
            }
        }

        byte[] Encode(object v)
        {
            var inv = CultureInfo.InvariantCulture;
            if (v is DateTimeOffset dto && Type != DATETIMEOFFSETN) v = dto.DateTime;
            switch (Type)
            {
                case INTN:
                    return MaxLen == 1 ? new[] { Convert.ToByte(v, inv) } : MaxLen == 2 ? BitConverter.GetBytes(Convert.ToInt16(v, inv))
                        : MaxLen == 4 ? BitConverter.GetBytes(Convert.ToInt32(v, inv)) : BitConverter.GetBytes(Convert.ToInt64(v, inv));
                case BITN: return new[] { (byte)(Convert.ToBoolean(v, inv) ? 1 : 0) };
                case FLTN: return MaxLen == 4 ? BitConverter.GetBytes(Convert.ToSingle(v, inv)) : BitConverter.GetBytes(Convert.ToDouble(v, inv));
                case MONEYN:
                    {
                        long units = (long)Math.Round(Convert.ToDecimal(v, inv) * 10000m);
                        if (MaxLen == 4) return BitConverter.GetBytes((int)units);
                        var b = new byte[8];
                        Buffer.BlockCopy(BitConverter.GetBytes((int)(units >> 32)), 0, b, 0, 4);
                        Buffer.BlockCopy(BitConverter.GetBytes((uint)units), 0, b, 4, 4);
                        return b;
                    }
                case DATETIMN:
                    {
                        var dt = Convert.ToDateTime(v, inv);
                        if (MaxLen == 4)
                        {
                            var b4 = new byte[4];
                            Buffer.BlockCopy(BitConverter.GetBytes((ushort)(dt.Date - Epoch1900).Days), 0, b4, 0, 2);
                            Buffer.BlockCopy(BitConverter.GetBytes((ushort)Math.Round(dt.TimeOfDay.TotalMinutes)), 0, b4, 2, 2);
                            return b4;
                        }
                        int days = (dt.Date - Epoch1900).Days;
                        long ticks300 = (long)Math.Round(dt.TimeOfDay.Ticks * 3m / 100000m);
                        if (ticks300 >= 300L * 86400) { days++; ticks300 = 0; }
                        var b = new byte[8];
                        Buffer.BlockCopy(BitConverter.GetBytes(days), 0, b, 0, 4);
                        Buffer.BlockCopy(BitConverter.GetBytes((uint)ticks300), 0, b, 4, 4);
                        return b;
                    }
                case GUID: return (v is Guid g ? g : Guid.Parse(Convert.ToString(v, inv))).ToByteArray();
                case DECIMALN: case NUMERICN:
                    {
                        decimal d = Math.Round(Convert.ToDecimal(v, inv), Math.Min((int)Scale, 28));
                        int[] bits = decimal.GetBits(d);
                        var mag = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                        int have = (bits[3] >> 16) & 0xFF;
                        mag *= BigInteger.Pow(10, Scale - have);
                        int len = MaxLen > 0 ? MaxLen : 17;
                        var b = new byte[len];
                        b[0] = (byte)(d < 0 ? 0 : 1);
                        var m = mag.ToByteArray();
                        Buffer.BlockCopy(m, 0, b, 1, Math.Min(m.Length, len - 1));
                        return b;
                    }
                case DATEN: return Date3(Convert.ToDateTime(v, inv));
                case TIMEN: return Time(v is TimeSpan ts ? ts.Ticks : Convert.ToDateTime(v, inv).TimeOfDay.Ticks);
                case DATETIME2N: { var dt = Convert.ToDateTime(v, inv); return Concat(Time(dt.TimeOfDay.Ticks), Date3(dt)); }
                case DATETIMEOFFSETN:
                    {
                        var o = v is DateTimeOffset x ? x : new DateTimeOffset(Convert.ToDateTime(v, inv));
                        var utc = o.UtcDateTime;
                        return Concat(Concat(Time(utc.TimeOfDay.Ticks), Date3(utc)), BitConverter.GetBytes((short)o.Offset.TotalMinutes));
                    }
            }
            if (IsBinary) return v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, inv));
            string s = v is DateTime when ? when.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", inv) : Convert.ToString(v, inv);
            if (Type == BIGCHAR || Type == NCHAR) s = s.PadRight(IsUnicode ? MaxLen / 2 : MaxLen);
            return IsUnicode ? Encoding.Unicode.GetBytes(s) : Ansi.GetBytes(s);
        }

        static byte[] Date3(DateTime dt) { int days = (dt.Date - DateTime.MinValue).Days; return new[] { (byte)days, (byte)(days >> 8), (byte)(days >> 16) }; }
        byte[] Time(long ticks)
        {
            for (int i = Scale; i < 7; i++) ticks /= 10;
            var b = new byte[TimeBytes];
            for (int i = 0; i < b.Length; i++) b[i] = (byte)(ticks >> (8 * i));
            return b;
        }
        static byte[] Concat(byte[] a, byte[] b) { var r = new byte[a.Length + b.Length]; a.CopyTo(r, 0); b.CopyTo(r, a.Length); return r; }
    }
}
