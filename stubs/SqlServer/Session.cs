// Stands in for one SQL Server client connection: PRELOGIN and LOGIN7, SQL batches, RPC calls of
// stored procedures and sp_executesql, and transaction-manager requests, each handed to the
// PostgreSQL database named by the login through Npgsql.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>An RPC parameter as the client sent it; Value receives the output value.</summary>
    class Param { public int Ordinal; public string Name; public bool Output, Default; public TypeInfo Type; public object Value; }

    /// <summary>One PostgreSQL result set, read whole.</summary>
    class ResultSet
    {
        public List<string> Names = new List<string>(), PgTypes = new List<string>();
        public List<Type> Types = new List<Type>();
        public List<object[]> Rows = new List<object[]>();

        public static ResultSet Read(NpgsqlDataReader reader)
        {
            var rs = new ResultSet();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                rs.Names.Add(reader.GetName(i)); rs.PgTypes.Add(reader.GetDataTypeName(i)); rs.Types.Add(reader.GetFieldType(i));
            }
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++) row[i] = rs.PgTypes[i] == "void" || reader.IsDBNull(i) ? null : reader.GetValue(i);
                rs.Rows.Add(row);
            }
            return rs;
        }

        public int Find(string name) => Names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
    }

    class Session
    {
        const int DONE = TokenWriter.DONE, DONEPROC = TokenWriter.DONEPROC, DONEINPROC = TokenWriter.DONEINPROC;
        const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;

        readonly TcpClient _client;
        readonly Stream _stream;
        readonly string _pgBase;
        readonly int _id;
        NpgsqlConnection _pg;
        NpgsqlTransaction _tx;
        long _txId;
        int _packetSize = 4096;
        byte _packetId;

        public static bool Trace;

        public Session(TcpClient client, string pgBase, int id)
        {
            _client = client; _stream = client.GetStream(); _pgBase = pgBase; _id = id;
        }

        void Log(string text) => Console.Error.WriteLine("[" + _id + "] " + (text.Length > 2000 ? text.Substring(0, 2000) + "..." : text));
        static string Show(object v) { var s = Convert.ToString(v ?? "NULL"); return s.Length > 100 ? s.Substring(0, 100) + "..." : s; }

        public void Run()
        {
            try
            {
                for (byte[] payload; (payload = Receive(out int type, out int status)) != null;)
                {
                    var w = new TokenWriter();
                    if ((type == 1 || type == 3 || type == 14) && (status & 0x18) != 0)
                    {
                        // RESETCONNECTION: the pool hands the connection to a new user; an open transaction ends.
                        if (Trace) Log("reset connection");
                        // Only an open transaction is rolled back, and only when the full reset
                        // bit 0x08 is set. SQL Server also clears session state such as temporary
                        // tables and SET options, but here the PostgreSQL session keeps everything
                        // else.
                        if (_tx != null && (status & 0x08) != 0) { _tx.Rollback(); _tx.Dispose(); _tx = null; }
                        w.EnvChange(18, new byte[0], new byte[0]);
                    }
                    try
                    {
                        switch (type)
                        {
                            case 18: Send(PreloginAnswer()); continue;
                            case 16: if (!Login(payload, w)) { Send(w.ToArray()); return; } break;
                            case 1: Batch(payload, w); break;
                            case 3: Rpc(payload, w); break;
                            case 14: TransactionManager(payload, w); break;
                            // An attention is answered at once with DONE and the attention bit.
                            // Requests are handled one at a time on this thread, so no request is
                            // running to cancel, whereas SQL Server stops the current request
                            // first.
                            case 6: w.Done(DONE, DoneAttn, 0, 0); break;
                            default: throw new NotSupportedException("TDS message type " + type + " is not supported by the stand-in");
                        }
                    }
                    catch (Exception e) when (!(e is IOException || e is SocketException))
                    {
                        w = new TokenWriter();          // a request that could not be read: report it, keep the connection
                        Fail(w, e, null);
                        w.Done(DONE, DoneError, 0, 0);
                    }
                    Send(w.ToArray());
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
            catch (Exception e) { Log("connection failed: " + e); }
            finally
            {
                _tx?.Dispose();
                _pg?.Dispose();
                _client.Close();
            }
        }

        // ---- packets -------------------------------------------------------------------------

        byte[] Receive(out int type, out int status)
        {
            type = -1; status = 0;
            var message = new MemoryStream();
            var header = new byte[8];
            for (;;)
            {
                if (!ReadFully(header, 8)) return null;
                int length = header[2] << 8 | header[3];
                var body = new byte[Math.Max(0, length - 8)];
                if (!ReadFully(body, body.Length)) return null;
                if (type < 0) { type = header[0]; status = header[1]; }
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        bool ReadFully(byte[] b, int n)
        {
            for (int got = 0, k; got < n; got += k)
                if ((k = _stream.Read(b, got, n - got)) <= 0) return false;
            return true;
        }

        void Send(byte[] payload)
        {
            int chunk = _packetSize - 8, offset = 0;
            do
            {
                int n = Math.Min(chunk, payload.Length - offset);
                bool last = offset + n >= payload.Length;
                var packet = new byte[n + 8];
                packet[0] = 4; packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
                // The SPID is 50 plus the session id modulo 200, so sessions 1 and 201 both report
                // 51. Unlike SQL Server, this number is not unique among live connections and
                // belongs to no PostgreSQL backend.
                packet[4] = 0; packet[5] = (byte)(50 + _id % 200);
                packet[6] = ++_packetId; packet[7] = 0;
                Buffer.BlockCopy(payload, offset, packet, 8, n);
                _stream.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < payload.Length);
            _stream.Flush();
        }

        // ---- login ---------------------------------------------------------------------------

        /// <summary>PRELOGIN answer: version 11.0, ENCRYPT_NOT_SUP, no instance, no MARS.</summary>
        static byte[] PreloginAnswer()
        {
            // Unlike SQL Server, this answer never offers encryption, so a client whose connection
            // string demands encryption fails at prelogin.
            var options = new[] { new byte[] { 11, 0, 0x0B, 0xB8, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            var b = new List<byte>();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                b.AddRange(new[] { (byte)i, (byte)(offset >> 8), (byte)offset, (byte)0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            b.Add(0xFF);
            foreach (var o in options) b.AddRange(o);
            return b.ToArray();
        }

        bool Login(byte[] p, TokenWriter w)
        {
            string Field(int at) => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
            uint tdsVersion = BitConverter.ToUInt32(p, 4);
            int packetSize = BitConverter.ToInt32(p, 8);
            bool featureExt = (p[27] & 0x10) != 0;
            string user = Field(40), app = Field(48), database = Field(68);
            var pw = new byte[BitConverter.ToUInt16(p, 46) * 2];
            Buffer.BlockCopy(p, BitConverter.ToUInt16(p, 44), pw, 0, pw.Length);
            for (int i = 0; i < pw.Length; i++) { int x = pw[i] ^ 0xA5; pw[i] = (byte)((x << 4 | x >> 4) & 0xFF); }
            // An empty database name falls back to the PostgreSQL database named postgres, not to
            // the login's default database as in SQL Server.
            if (database.Length == 0) database = "postgres";
            Log("login user=" + user + " database=" + database + " app=" + app + " tds=0x" + tdsVersion.ToString("X8") + " packet=" + packetSize);

            // The login's user and decoded password become PostgreSQL credentials, so PostgreSQL
            // does the authentication. Unlike SQL Server, no SQL Server logins are checked here.
            var csb = new NpgsqlConnectionStringBuilder(_pgBase) { Database = database, Username = user, Password = Encoding.Unicode.GetString(pw) };
            try
            {
                _pg = new NpgsqlConnection(csb.ConnectionString);
                _pg.Open();
            }
            catch (Exception e)
            {
                var pe = e as PostgresException;
                int number = pe != null && pe.SqlState == "3D000" ? 4060 : 18456;
                string text = number == 4060 ? "Cannot open database \"" + database + "\" requested by the login. The login failed."
                    : "Login failed for user '" + user + "'.";
                Log(text + " " + e.Message);
                w.Error(number, 14, text + " (" + (pe?.MessageText ?? e.Message) + ")");
                w.Done(DONE, DoneError, 0, 0);
                return false;
            }

            w.EnvChange(1, database, "master");
            w.EnvChange(7, TypeInfo.DefaultCollation, new byte[0]);
            w.EnvChange(2, "us_english", "");
            w.Sized(0xAD, a =>
            {
                a.Byte(1);
                a.Byte((int)(tdsVersion >> 24)); a.Byte((int)(tdsVersion >> 16)); a.Byte((int)(tdsVersion >> 8)); a.Byte((int)tdsVersion);
                a.BVarchar("Microsoft SQL Server"); a.Byte(11); a.Byte(0); a.Byte(0x0B); a.Byte(0xB8);
            });
            _packetSize = Math.Max(512, Math.Min(32767, packetSize > 0 ? packetSize : 4096));
            w.EnvChange(4, _packetSize.ToString(), "4096");
            // The feature-extension acknowledgement lists no features, so every feature the client
            // asked for counts as refused, where SQL Server acknowledges the ones it supports.
            if (featureExt) { w.Byte(0xAE); w.Byte(0xFF); }
            w.Done(DONE, 0, 0, 0);
            return true;
        }

        // ---- requests ------------------------------------------------------------------------

        void Batch(byte[] p, TokenWriter w)
        {
            var r = new TdsReader(p);
            r.SkipAllHeaders();
            string sql = r.Ucs2(r.Remaining / 2);
            if (Trace) Log("batch: " + sql);
            try
            {
                long count = ExecuteText(sql, new List<Param>(), w, DONE);
                w.Done(DONE, count >= 0 ? DoneCount : 0, 0, Math.Max(0, count));
            }
            catch (Exception e) { Fail(w, e, null); w.Done(DONE, DoneError, 0, 0); }
        }

        void Rpc(byte[] p, TokenWriter w)
        {
            var r = new TdsReader(p);
            r.SkipAllHeaders();
            while (r.Remaining > 0)
            {
                string name = null;
                int nameLength = r.UShort(), procId = 0;
                if (nameLength == 0xFFFF) procId = r.UShort(); else name = r.Ucs2(nameLength);
                r.UShort(); // option flags (WithRecomp, NoMetaData)
                var ps = new List<Param>();
                while (r.Remaining > 0 && r.Peek() != 0xFF && r.Peek() != 0xFE)
                {
                    var prm = new Param { Ordinal = ps.Count, Name = r.BVarchar() };
                    int status = r.Byte();
                    prm.Output = (status & 1) != 0; prm.Default = (status & 2) != 0;
                    prm.Type = TypeInfo.Read(r);
                    prm.Value = prm.Type.ReadValue(r);
                    ps.Add(prm);
                }
                if (r.Remaining > 0) r.Byte(); // batch separator between RPCs
                int more = r.Remaining > 0 ? DoneMore : 0;
                if (Trace) Log("rpc " + (name ?? "#" + procId) + "(" + string.Join(", ", ps.Select(x => x.Name + (x.Output ? " out" : "") + "=" + Show(x.Value))) + ")");
                try
                {
                    int ret;
                    // Of the numbered system procedures, only id 10 (sp_executesql) is handled.
                    // Any other procedure id raises an error, while SQL Server runs its other
                    // numbered system procedures.
                    if (procId == 10 || (name != null && SqlText.ProcName(name) == "sp_executesql")) ret = ExecuteSql(ps, w);
                    else if (name != null) ret = Procedure(name, ps, w);
                    else throw new NotSupportedException("RPC procedure id " + procId + " is not supported by the stand-in");
                    w.Byte(0x79); w.Int(ret);
                    foreach (var o in ps.Where(x => x.Output)) w.ReturnValue(o.Ordinal, o.Name, o.Type, o.Value);
                    w.Done(DONEPROC, more, 0, 0);
                }
                catch (Exception e) { Fail(w, e, name); w.Done(DONEPROC, DoneError | more, 0, 0); }
            }
        }

        /// <summary>A stored procedure called by RPC: input parameters become named arguments of the
        /// PostgreSQL function; output parameters are read from its result columns.</summary>
        int Procedure(string name, List<Param> ps, TokenWriter w)
        {
            var args = new List<string>();
            var pars = new List<NpgsqlParameter>();
            var outs = new List<KeyValuePair<string, Param>>();
            foreach (var prm in ps)
            {
                string pn = prm.Name.TrimStart('@').ToLowerInvariant();
                if (prm.Output) outs.Add(new KeyValuePair<string, Param>(pn, prm));
                else if (!prm.Default)
                {
                    string placeholder = "@p" + pars.Count;
                    args.Add(pn.Length == 0 ? placeholder : Quote(pn) + " => " + placeholder);
                    pars.Add(PgParam("p" + pars.Count, prm));
                }
            }
            return CallFunction(SqlText.ProcName(name), args, pars, outs, w, DONEINPROC);
        }

        /// <summary>sp_executesql @stmt, @params, @p1...: plain SQL, or LINQ to SQL's EXEC form.</summary>
        int ExecuteSql(List<Param> ps, TokenWriter w)
        {
            if (ps.Count == 0) throw new ArgumentException("sp_executesql needs a statement");
            string stmt = Convert.ToString(ps[0].Value);
            var actual = ps.Skip(2).ToList();
            if (Trace) Log("sp_executesql: " + stmt);
            ExecuteText(stmt, actual, w, DONEINPROC);
            return 0;
        }

        /// <summary>Runs T-SQL text: `EXEC proc ...` calls the function, anything else goes through as SQL.
        /// Returns the rows affected (-1 when unknown or only rows were read).</summary>
        long ExecuteText(string sql, List<Param> ps, TokenWriter w, int doneToken)
        {
            sql = SqlText.StripSetOptions(sql);
            if (sql.Trim().Trim(';').Trim().Length == 0) return -1;
            var byName = new Dictionary<string, Param>();
            foreach (var prm in ps) byName[prm.Name.TrimStart('@').ToLowerInvariant()] = prm;

            if (SqlText.TryParseExec(sql, out string returnVar, out string proc, out var execArgs))
            {
                var args = new List<string>();
                var pars = new List<NpgsqlParameter>();
                var outs = new List<KeyValuePair<string, Param>>();
                foreach (var a in execArgs)
                {
                    string expr = a.Expr.Trim();
                    byName.TryGetValue(expr.TrimStart('@').ToLowerInvariant(), out Param src);
                    if (!expr.StartsWith("@")) src = null;
                    if (a.Output) { if (src != null) outs.Add(new KeyValuePair<string, Param>(a.Name ?? src.Name.TrimStart('@').ToLowerInvariant(), src)); continue; }
                    string value;
                    if (src != null) { value = "@p" + pars.Count; pars.Add(PgParam("p" + pars.Count, src)); }
                    else value = SqlText.ToPostgres(expr, null);
                    args.Add(a.Name == null ? value : Quote(a.Name) + " => " + value);
                }
                int ret = CallFunction(proc, args, pars, outs, w, doneToken);
                if (returnVar != null && byName.TryGetValue(returnVar.TrimStart('@').ToLowerInvariant(), out Param rv)) rv.Value = ret;
                return -1;
            }

            var spellings = new Dictionary<string, string>();
            string text = SqlText.ToPostgres(sql, spellings);
            if (Trace) Log("postgres: " + text);
            using (var cmd = new NpgsqlCommand(text, _pg, _tx))
            {
                foreach (var kv in byName) cmd.Parameters.Add(PgParam(kv.Key, kv.Value));
                using (var reader = cmd.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0) continue;
                        var rs = ResultSet.Read(reader);
                        // PostgreSQL folds unquoted names to lower case; give them back the query's spelling.
                        for (int i = 0; i < rs.Names.Count; i++)
                            if (rs.Names[i] == rs.Names[i].ToLowerInvariant() && spellings.TryGetValue(rs.Names[i], out string spelled)) rs.Names[i] = spelled;
                        WriteResultSet(w, rs, Enumerable.Range(0, rs.Names.Count).Where(c => rs.PgTypes[c] != "void").ToList(), doneToken);
                    } while (reader.NextResult());
                    return reader.RecordsAffected;
                }
            }
        }

        /// <summary>SELECT * FROM fn(args): return_value is the return status, output columns fill the
        /// output parameters (from the first row, NULL when there is none), the rest is a result set
        /// (not sent when no column is left).</summary>
        int CallFunction(string fn, List<string> args, List<NpgsqlParameter> pars, List<KeyValuePair<string, Param>> outs, TokenWriter w, int doneToken)
        {
            string sql = "select * from " + Quote(fn) + "(" + string.Join(", ", args) + ")";
            if (Trace) Log("postgres: " + sql);
            ResultSet rs;
            using (var cmd = new NpgsqlCommand(sql, _pg, _tx))
            {
                cmd.Parameters.AddRange(pars.ToArray());
                using (var reader = cmd.ExecuteReader()) rs = ResultSet.Read(reader);
            }
            var first = rs.Rows.Count > 0 ? rs.Rows[0] : null;
            var used = new HashSet<int>();
            int ret = 0, retCol = rs.Find("return_value");
            if (retCol >= 0) { used.Add(retCol); if (first?[retCol] != null) ret = Convert.ToInt32(first[retCol]); }
            foreach (var o in outs)
            {
                int c = rs.Find(o.Key);
                if (c >= 0) used.Add(c);
                else if (Trace) Log("no result column for output parameter " + o.Key);
                o.Value.Value = c >= 0 && first != null ? first[c] : null;
            }
            var rest = Enumerable.Range(0, rs.Names.Count).Where(c => !used.Contains(c) && rs.PgTypes[c] != "void").ToList();
            // A row that carries only outputs (every other column NULL) is not a data row: it lets an
            // empty page still return its total.
            if (used.Count > 0) rs.Rows.RemoveAll(row => rest.All(c => row[c] == null));
            if (rest.Count > 0) WriteResultSet(w, rs, rest, doneToken);
            return ret;
        }

        static void WriteResultSet(TokenWriter w, ResultSet rs, List<int> cols, int doneToken)
        {
            var types = cols.Select(c => TypeInfo.ForColumn(rs.Types[c], rs.Rows.Select(row => row[c]))).ToList();
            w.ColMetadata(cols.Select(c => rs.Names[c]).ToList(), types);
            foreach (var row in rs.Rows)
            {
                w.Byte(0xD1);
                for (int k = 0; k < cols.Count; k++) types[k].WriteValue(w, row[cols[k]]);
            }
            w.Done(doneToken, DoneMore | DoneCount, 0xC1, rs.Rows.Count);
        }

        // ---- transactions (TM requests: SqlConnection.BeginTransaction, Commit, Rollback) --------

        void TransactionManager(byte[] p, TokenWriter w)
        {
            var r = new TdsReader(p);
            r.SkipAllHeaders();
            int request = r.UShort();
            if (Trace) Log("transaction manager request " + request);
            try
            {
                switch (request)
                {
                    case 5: Begin(w); break;                     // TM_BEGIN_XACT
                    case 7: case 8:                              // TM_COMMIT_XACT, TM_ROLLBACK_XACT
                        {
                            if (r.Remaining > 0) r.BVarchar();
                            bool beginAgain = r.Remaining > 0 && (r.Byte() & 1) != 0;
                            var old = BitConverter.GetBytes(_txId);
                            if (_tx != null) { if (request == 7) _tx.Commit(); else _tx.Rollback(); _tx.Dispose(); _tx = null; }
                            w.EnvChange(request == 7 ? 9 : 10, new byte[0], old);
                            if (beginAgain) Begin(w);
                            break;
                        }
                    case 9: _tx?.Save(r.BVarchar()); break;      // TM_SAVE_XACT
                    default: throw new NotSupportedException("transaction manager request " + request + " is not supported by the stand-in");
                }
                w.Done(DONE, 0, 0, 0);
            }
            catch (Exception e) { Fail(w, e, null); w.Done(DONE, DoneError, 0, 0); }
        }

        void Begin(TokenWriter w)
        {
            _tx = _pg.BeginTransaction();
            w.EnvChange(8, BitConverter.GetBytes(++_txId), new byte[0]);
        }

        // ---- helpers -------------------------------------------------------------------------

        static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

        static NpgsqlParameter PgParam(string name, Param p) =>
            new NpgsqlParameter(name, p.Type.PgType) { Value = p.Value ?? DBNull.Value };

        /// <summary>An error as SQL Server reports it: a PostgreSQL error whose HINT is a number
        /// (RAISE ... USING HINT = '50003') carries that number, any other error 50000.</summary>
        void Fail(TokenWriter w, Exception e, string proc)
        {
            int number = 50000;
            string text = e.Message;
            if (e is PostgresException pe)
            {
                text = pe.MessageText;
                if (!int.TryParse(pe.Hint, out number)) number = 50000;
            }
            Log("error " + number + ": " + text);
            // Every request error goes out with severity 16, and login failures with 14. Unlike
            // SQL Server, severity does not vary with the kind of failure.
            w.Error(number, 16, text, proc);
        }
    }
}
