// Stand-in for SQL Server: the TDS 7.4 protocol as SqlClient speaks it over TCP without encryption:
// pre-login, login, SQL batches, RPC requests (sp_executesql and procedures by name), and the
// token stream of the replies (column metadata, rows, done counts, errors, return status).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    public sealed class Col
    {
        public string Name; public SqlType Type;
        public Col(string name, SqlType type) { Name = name ?? ""; Type = type; }
    }

    public sealed class Param
    {
        public string Name; public SqlType Type; public object Value; public bool Default;
    }

    /// <summary>Where statements send what they produce.</summary>
    public interface ISink
    {
        void Result(List<Col> cols, List<object[]> rows);
        void Done(ushort curCmd, long count);
        void Error(SqlError e);
        void ReturnStatus(int v);
        bool InProc { get; set; }
    }

    public static class Cmd { public const ushort Select = 0xC1, Insert = 0xC3, Delete = 0xC4, Update = 0xC5, None = 0; }

    /// <summary>Writes the token stream of one reply into TDS packets.</summary>
    public sealed class TdsWriter : ISink
    {
        readonly MemoryStream buf = new MemoryStream();
        public bool InProc { get; set; }
        public bool HadError;

        void B(int b) => buf.WriteByte((byte)b);
        void U16(int v) { B(v); B(v >> 8); }
        void I32(int v) { B(v); B(v >> 8); B(v >> 16); B(v >> 24); }
        void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
        void Bytes(byte[] b) => buf.Write(b, 0, b.Length);
        void BVarChar(string s) { s = s ?? ""; B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        void UsVarChar(string s) { s = s ?? ""; U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public void EnvChange(byte type, string nv, string ov)
        {
            var body = new MemoryStream(); body.WriteByte(type);
            foreach (var s in new[] { nv, ov }) { body.WriteByte((byte)s.Length); var b = Encoding.Unicode.GetBytes(s); body.Write(b, 0, b.Length); }
            B(0xE3); U16((int)body.Length); Bytes(body.ToArray());
        }

        public void CollationChange()
        {
            B(0xE3); U16(1 + 1 + 5 + 1); B(7); B(5); Bytes(Collation); B(0);
        }

        public void LoginAck()
        {
            string prog = "Microsoft SQL Server";
            B(0xAD); U16(1 + 4 + 1 + prog.Length * 2 + 4);
            B(1); B(0x74); B(0); B(0); B(4); BVarChar(prog); B(15); B(0); B(0x07); B(0xD0);
        }

        void WriteMessage(byte token, int number, byte state, byte cls, string msg)
        {
            msg = msg ?? ""; if (msg.Length > 2000) msg = msg.Substring(0, 2000);
            string server = "STANDIN";
            B(token); U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            I32(number); B(state); B(cls); UsVarChar(msg); BVarChar(server); BVarChar(""); I32(1);
        }

        public void Error(SqlError e) { HadError = true; WriteMessage(0xAA, e.Number, 1, e.Class, e.Message); }

        public void Done(ushort curCmd, long count) =>
            DoneToken(InProc ? (byte)0xFF : (byte)0xFD, 0x0011, curCmd, count);

        public void DoneToken(byte token, ushort status, ushort curCmd, long count)
        {
            if (HadError && token != 0xFF) status |= 0x0002;
            B(token); U16(status); U16(curCmd); I64(count);
        }

        public void ReturnStatus(int v) { B(0x79); I32(v); }

        public void Result(List<Col> cols, List<object[]> rows)
        {
            var plp = new bool[cols.Count];
            for (int i = 0; i < cols.Count; i++)
            {
                var t = cols[i].Type;
                if (t.Kind == TK.NVarChar)
                    plp[i] = t.Len < 0 || t.Len > 4000 || rows.Exists(r => r[i] is string s && s.Length > 4000);
            }
            B(0x81); U16(cols.Count);
            for (int i = 0; i < cols.Count; i++)
            {
                I32(0); U16(0x0001 | 0x0008);
                var t = cols[i].Type;
                switch (t.Kind)
                {
                    case TK.Int: B(0x26); B(4); break;
                    case TK.BigInt: B(0x26); B(8); break;
                    case TK.TinyInt: B(0x26); B(1); break;
                    case TK.Bit: B(0x68); B(1); break;
                    case TK.Float: B(0x6D); B(8); break;
                    case TK.Decimal: B(0x6A); B(DecLen(t.Prec)); B(Math.Max((byte)1, t.Prec)); B(t.Scale); break;
                    case TK.DateTime: B(0x6F); B(8); break;
                    case TK.Guid: B(0x24); B(16); break;
                    default: B(0xE7); U16(plp[i] ? 0xFFFF : 8000); Bytes(Collation); break;
                }
                BVarChar(cols[i].Name);
            }
            foreach (var row in rows)
            {
                B(0xD1);
                for (int i = 0; i < cols.Count; i++) Value(cols[i].Type, row[i], plp[i]);
            }
        }

        static byte DecLen(byte prec) => prec <= 9 ? (byte)5 : prec <= 19 ? (byte)9 : prec <= 28 ? (byte)13 : (byte)17;

        void Value(SqlType t, object v, bool plp)
        {
            switch (t.Kind)
            {
                case TK.Int: if (v == null) B(0); else { B(4); I32((int)v); } return;
                case TK.BigInt: if (v == null) B(0); else { B(8); I64((long)v); } return;
                case TK.TinyInt: if (v == null) B(0); else { B(1); B((byte)v); } return;
                case TK.Bit: if (v == null) B(0); else { B(1); B((bool)v ? 1 : 0); } return;
                case TK.Float: if (v == null) B(0); else { B(8); Bytes(BitConverter.GetBytes((double)v)); } return;
                case TK.Guid: if (v == null) B(0); else { B(16); Bytes(((Guid)v).ToByteArray()); } return;
                case TK.DateTime:
                    if (v == null) { B(0); return; }
                    {
                        var d = (DateTime)v; var day = d.Date;
                        B(8); I32((int)(day - new DateTime(1900, 1, 1)).TotalDays);
                        I32((int)Math.Round((d - day).TotalMilliseconds * 0.3));
                    }
                    return;
                case TK.Decimal:
                    {
                        if (v == null) { B(0); return; }
                        decimal m = (decimal)v; byte len = DecLen(Math.Max((byte)1, t.Prec));
                        decimal scaled = decimal.Truncate(decimal.Round(m, Math.Min((int)t.Scale, 28), MidpointRounding.AwayFromZero) * Pow10(t.Scale));
                        int[] bits = decimal.GetBits(scaled);
                        B(len); B(scaled < 0 ? 0 : 1);
                        for (int k = 0; k < (len - 1) / 4; k++) I32(k < 3 ? bits[k] : 0);
                        return;
                    }
                default:
                    {
                        byte[] b = v == null ? null : Encoding.Unicode.GetBytes((string)v);
                        if (plp)
                        {
                            if (b == null) { I64(-1); return; }
                            I64(b.Length); if (b.Length > 0) { I32(b.Length); Bytes(b); }
                            I32(0);
                        }
                        else if (b == null) U16(0xFFFF);
                        else { U16(b.Length); Bytes(b); }
                        return;
                    }
            }
        }

        static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }

        /// <summary>Sends everything written so far as one message of the given packet type.</summary>
        public void Send(Stream s, int packetSize, byte type = 0x04)
        {
            byte[] data = buf.ToArray(); buf.SetLength(0);
            int max = packetSize - 8, off = 0; byte id = 1;
            do
            {
                int len = Math.Min(max, data.Length - off);
                bool last = off + len >= data.Length;
                var pk = new byte[len + 8];
                // The SPID bytes of the header stay zero, while SQL Server puts the session's SPID
                // in every reply packet.
                pk[0] = type; pk[1] = (byte)(last ? 1 : 0); pk[2] = (byte)((len + 8) >> 8); pk[3] = (byte)(len + 8); pk[6] = id++;
                Buffer.BlockCopy(data, off, pk, 8, len);
                s.Write(pk, 0, pk.Length);
                off += len;
            } while (off < data.Length);
            s.Flush();
        }

        public void Raw(byte[] b) => Bytes(b);
    }

    /// <summary>Reads the parts of a request message.</summary>
    sealed class TdsReader
    {
        readonly byte[] b; public int P;
        public TdsReader(byte[] data, int pos = 0) { b = data; P = pos; }
        public bool More => P < b.Length;
        public byte U8() => b[P++];
        public int U16() { int v = b[P] | b[P + 1] << 8; P += 2; return v; }
        public int I32() { int v = BitConverter.ToInt32(b, P); P += 4; return v; }
        public long I64() { long v = BitConverter.ToInt64(b, P); P += 8; return v; }
        public byte[] Take(int n) { var r = new byte[n]; Buffer.BlockCopy(b, P, r, 0, n); P += n; return r; }
        public string Ucs2(int chars) { string s = Encoding.Unicode.GetString(b, P, chars * 2); P += chars * 2; return s; }

        byte[] Plp()
        {
            long total = I64();
            if (total == -1) return null;
            var ms = new MemoryStream();
            for (int n = I32(); n != 0; n = I32()) ms.Write(Take(n), 0, n);
            return ms.ToArray();
        }

        /// <summary>Reads TYPE_INFO and the value of one RPC parameter, for the types SqlClient sends here
        /// (int, bigint, tinyint, bit, float, datetime, decimal, nvarchar (also MAX), nchar, ntext).</summary>
        public void ParamValue(Param p)
        {
            byte t = U8();
            switch (t)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F:
                    {
                        int tl = U8(); int l = U8(); if (l == 0) { p.Type = FixedType(t, tl); return; }
                        byte[] v = Take(l); p.Type = FixedType(t, l); p.Value = Fixed(t, v); return;
                    }
                case 0x6A: case 0x6C:
                    {
                        U8(); byte prec = U8(), scale = U8(); p.Type = new SqlType(TK.Decimal, 0, prec, scale);
                        int l = U8(); if (l == 0) return;
                        bool pos = U8() == 1; var mag = Take(l - 1); var ints = new int[4];
                        for (int i = 0; i < mag.Length / 4 && i < 4; i++) ints[i] = BitConverter.ToInt32(mag, i * 4);
                        p.Value = new decimal(ints[0], ints[1], ints[2], !pos, scale); return;
                    }
                case 0xE7: case 0xEF:
                    {
                        int max = U16(); Take(5);
                        p.Type = max == 0xFFFF ? SqlType.NVarMax : new SqlType(TK.NVarChar, max / 2);
                        byte[] v;
                        if (max == 0xFFFF) v = Plp(); else { int l = U16(); v = l == 0xFFFF ? null : Take(l); }
                        if (v != null) p.Value = Encoding.Unicode.GetString(v);
                        return;
                    }
                case 0x63:
                    {
                        I32(); Take(5);
                        int l = I32(); p.Type = SqlType.NVarMax;
                        if (l != -1) p.Value = Encoding.Unicode.GetString(Take(l));
                        return;
                    }
                // SQL Server accepts other parameter types, such as uniqueidentifier, varchar,
                // varbinary and datetime2, but here they end with error 8016.
                default: throw new SqlError(8016, "The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Parameter " + p.Name + ": data type 0x" + t.ToString("X2") + " is unknown.");
            }
        }

        static SqlType FixedType(byte t, int l) => t switch
        {
            0x26 => l == 8 ? SqlType.BigInt : l == 1 ? SqlType.TinyInt : SqlType.Int,
            0x68 => SqlType.Bit,
            0x6D => SqlType.Float,
            _ => SqlType.DateTime,
        };

        static object Fixed(byte t, byte[] v)
        {
            switch (t)
            {
                case 0x26: return v.Length == 8 ? BitConverter.ToInt64(v, 0) : v.Length == 4 ? BitConverter.ToInt32(v, 0) : (object)v[0];
                case 0x68: return v[0] != 0;
                case 0x6D: return BitConverter.ToDouble(v, 0);
                default: return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) / 0.3));
            }
        }
    }

    /// <summary>One client connection: reads requests, runs them, writes the replies.</summary>
    public sealed class TdsConnection
    {
        readonly NetworkStream s; readonly Engine engine; readonly Session session;
        int packetSize = 4096;

        public TdsConnection(TcpClient c, Engine e) { s = c.GetStream(); engine = e; session = new Session(e); }

        bool ReadFull(byte[] b, int n)
        {
            int off = 0;
            while (off < n) { int r = s.Read(b, off, n - off); if (r <= 0) return false; off += r; }
            return true;
        }

        byte[] ReadMessage(out byte type)
        {
            var ms = new MemoryStream(); var h = new byte[8]; type = 0;
            while (true)
            {
                if (!ReadFull(h, 8)) return null;
                type = h[0];
                int len = h[2] << 8 | h[3];
                var body = new byte[len - 8];
                if (!ReadFull(body, body.Length)) return null;
                ms.Write(body, 0, body.Length);
                if ((h[1] & 1) != 0) return ms.ToArray();
            }
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte[] msg = ReadMessage(out byte type);
                    if (msg == null) return;
                    var w = new TdsWriter();
                    switch (type)
                    {
                        case 0x12: PreLogin(w); break;
                        case 0x10: Login(msg, w); break;
                        case 0x01: Batch(msg, w); break;
                        case 0x03: Rpc(msg, w); break;
                        // Each request runs to completion before the next message is read. An
                        // attention therefore only gets its acknowledgement here and cancels
                        // nothing, unlike SQL Server, which stops the running request.
                        case 0x06: w.DoneToken(0xFD, 0x0020, 0, 0); break;
                        // Other message types get error 4002. These include the transaction
                        // manager requests SqlClient sends for BeginTransaction and the bulk load
                        // data of SqlBulkCopy, both of which SQL Server serves.
                        default: w.Error(new SqlError(4002, "The incoming tabular data stream (TDS) protocol stream is incorrect.", 20)); w.DoneToken(0xFD, 2, 0, 0); break;
                    }
                    w.Send(s, packetSize);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e) when (!(e is OutOfMemoryException)) { Console.Error.WriteLine(e); }
            finally { s.Dispose(); }
        }

        void PreLogin(TdsWriter w)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator.
            var opts = new (byte id, byte[] data)[] {
                (0, new byte[] { 12, 0, 0x10, 0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 }) };
            int off = opts.Length * 5 + 1; var head = new MemoryStream(); var data = new MemoryStream();
            foreach (var o in opts)
            {
                head.WriteByte(o.id); head.WriteByte((byte)(off >> 8)); head.WriteByte((byte)off); head.WriteByte(0); head.WriteByte((byte)o.data.Length);
                data.Write(o.data, 0, o.data.Length); off += o.data.Length;
            }
            head.WriteByte(0xFF);
            w.Raw(head.ToArray()); w.Raw(data.ToArray());
        }

        void Login(byte[] msg, TdsWriter w)
        {
            // Any login is accepted here. The user name and password are not checked, and the
            // database named in the login is not looked up, where SQL Server refuses bad
            // credentials and unknown databases.
            var r = new TdsReader(msg);
            r.P = 8; int ps = r.I32(); if (ps >= 512 && ps <= 32767) packetSize = ps;
            r.P = 68; int dbOff = r.U16(), dbLen = r.U16();
            string db = dbLen > 0 ? Encoding.Unicode.GetString(msg, dbOff, dbLen * 2) : "master";
            w.EnvChange(1, db, "master");
            w.CollationChange();
            w.EnvChange(2, "us_english", "");
            w.LoginAck();
            w.EnvChange(4, packetSize.ToString(), "4096");
            w.DoneToken(0xFD, 0, 0, 0);
        }

        static int SkipHeaders(byte[] msg)
        {
            if (msg.Length < 4) return 0;
            int total = BitConverter.ToInt32(msg, 0);
            return total >= 4 && total <= msg.Length ? total : 0;
        }

        void Batch(byte[] msg, TdsWriter w)
        {
            int p = SkipHeaders(msg);
            string sql = Encoding.Unicode.GetString(msg, p, msg.Length - p);
            engine.Batch(session, sql, w);
            w.DoneToken(0xFD, 0, 0, 0);
        }

        void Rpc(byte[] msg, TdsWriter w)
        {
            var r = new TdsReader(msg, SkipHeaders(msg));
            while (r.More)
            {
                string name; int nl = r.U16();
                if (nl == 0xFFFF)
                {
                    int id = r.U16();
                    // Only procedure id 10 is mapped to a name. The other well-known ids, such as
                    // those of sp_prepare and sp_execute, become #id names, though SQL Server runs
                    // them.
                    name = id == 10 ? "sp_executesql" : "#" + id;
                }
                else name = r.Ucs2(nl);
                // The option flags of the request, such as WITH RECOMPILE, are read and ignored.
                r.U16();
                var ps = new List<Param>();
                while (r.More)
                {
                    byte b0 = r.U8();
                    if (b0 == 0x80 || b0 == 0xFF) break;
                    r.P--;
                    var p = new Param { Name = r.Ucs2(r.U8()) };
                    // Only the default bit of the status is kept. Output parameters get no
                    // RETURNVALUE token back, though SQL Server returns their values after the
                    // procedure ends.
                    byte status = r.U8(); p.Default = (status & 2) != 0;
                    r.ParamValue(p);
                    ps.Add(p);
                }
                w.InProc = true;
                int rs = engine.Rpc(session, name, ps, w);
                w.InProc = false;
                if (!w.HadError) w.ReturnStatus(rs);
                w.DoneToken(0xFE, (ushort)(r.More ? 1 : 0), 0, 0);
            }
        }
    }
}
