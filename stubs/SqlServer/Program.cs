// Stand-in for SQL Server, for the SqlClient connectors' tests. No SQL Server can be had here, so
// this small program listens on 127.0.0.1 at the port it is given and speaks the part of TDS 7.4
// that System.Data.SqlClient uses: prelogin (no encryption), login, SQL batch, RPC (sp_executesql
// and stored procedures) and transaction manager requests (begin, commit, rollback). Each
// statement runs on the local MariaDB through MySql.Data, in sql_mode MSSQL (so [bracket]
// identifiers work), in the database and as the user the login names; the answer carries the
// real columns, rows, row counts and errors.
// Usage: dotnet SqlServer.dll <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MySql.Data.MySqlClient;

namespace SqlServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>One client connection and the MariaDB session it runs on.</summary>
    class Session
    {
        const byte SqlBatch = 1, Rpc = 3, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
        const ushort DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttention = 0x20;
        const ushort SelectCommand = 0xC1, OtherCommand = 0xC3;
        const byte DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;
        const string MariaDb = "Server=127.0.0.1;Port=3306;SslMode=None;";
        static long transactionIds;

        readonly TcpClient client;
        readonly NetworkStream stream;
        MySqlConnection db;
        int packetSize = 4096;
        byte[] transaction;

        public Session(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(out type)) != null)
                {
                    BinaryReader request = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
                    switch (type)
                    {
                        // Only these packet types are served, and any other type, such as a bulk
                        // load request, ends the session; SQL Server itself accepts bulk loads.
                        case PreLogin: Send(PreLoginAnswer()); break;
                        case Login7: if (!Login(message)) return; break;
                        case SqlBatch: SkipHeaders(request); Execute(Text(request, message.Length), new List<KeyValuePair<string, object>>(), false); break;
                        case Rpc: SkipHeaders(request); RunProcedure(request); break;
                        case TransactionManager: SkipHeaders(request); ChangeTransaction(request); break;
                        case Attention: Token done = new Token(); done.Done(DoneToken, DoneAttention, 0, 0); Send(done.ToArray()); break;
                        default: return;
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            finally
            {
                if (db != null) db.Dispose();
                client.Dispose();
            }
        }

        /// <summary>Reads packets up to the one marked end of message; null when the client has gone.</summary>
        byte[] ReadMessage(out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadExactly(header)) return null;
                type = header[0];
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(payload)) return null;
                message.Write(payload, 0, payload.Length);
            }
            while ((header[1] & 1) == 0);
            return message.ToArray();
        }

        bool ReadExactly(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            }
            return true;
        }

        /// <summary>Sends a tabular result, cut into packets of the agreed size.</summary>
        void Send(byte[] data)
        {
            byte id = 1;
            int chunk = packetSize - 8;
            for (int offset = 0; offset == 0 || offset < data.Length; offset += chunk, id++)
            {
                int length = Math.Min(chunk, data.Length - offset);
                bool last = offset + length >= data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 4;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = id;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
            }
        }

        /// <summary>Version, then encryption not supported, so nothing after this is encrypted.</summary>
        static byte[] PreLoginAnswer()
        {
            // The encryption option always says encryption is not supported, so a client that
            // requires encryption cannot connect, whereas SQL Server can negotiate TLS at this
            // step.
            byte[][] options = { new byte[] { 15, 0, 7, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            MemoryStream answer = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                answer.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length }, 0, 5);
                offset += options[i].Length;
            }
            answer.WriteByte(0xFF);
            foreach (byte[] option in options) answer.Write(option, 0, option.Length);
            return answer.ToArray();
        }

        /// <summary>Opens the MariaDB session as the login's user and database; false when it refuses.</summary>
        bool Login(byte[] all)
        {
            Func<int, string> field = at => Encoding.Unicode.GetString(all, BitConverter.ToUInt16(all, at), 2 * BitConverter.ToUInt16(all, at + 2));
            byte[] password = new byte[2 * BitConverter.ToUInt16(all, 46)];
            for (int i = 0; i < password.Length; i++)
            {
                int b = all[BitConverter.ToUInt16(all, 44) + i] ^ 0xA5;
                password[i] = (byte)((b << 4 | b >> 4) & 0xFF);
            }
            string database = field(68);
            packetSize = BitConverter.ToInt32(all, 8);
            Token answer = new Token();
            try
            {
                // The user name and password are checked only by MariaDB, so the accounts that can
                // log in are MariaDB users rather than SQL Server logins.
                db = new MySqlConnection(new MySqlConnectionStringBuilder(MariaDb)
                {
                    UserID = field(40), Password = Encoding.Unicode.GetString(password), Database = database
                }.ConnectionString);
                db.Open();
                new MySqlCommand("SET SESSION sql_mode='MSSQL'", db).ExecuteNonQuery();
            }
            catch (MySqlException ex)
            {
                answer.Error(18456, 14, "Login failed: " + ex.Message);
                answer.Done(DoneToken, DoneError, 0, 0);
                Send(answer.ToArray());
                return false;
            }
            answer.EnvChange(1, Token.BVarchar(database), Token.BVarchar(""));
            answer.EnvChange(7, Token.BVarbyte(Token.Collation), Token.BVarbyte(new byte[0]));
            answer.LoginAck("SQL Server stand-in");
            answer.EnvChange(4, Token.BVarchar(packetSize.ToString()), Token.BVarchar(packetSize.ToString()));
            answer.Done(DoneToken, 0, 0, 0);
            Send(answer.ToArray());
            return true;
        }

        static void SkipHeaders(BinaryReader request)
        {
            request.BaseStream.Position = request.ReadUInt32();
        }

        static string Text(BinaryReader request, int end)
        {
            return new string(request.ReadChars((end - (int)request.BaseStream.Position) / 2));
        }

        /// <summary>sp_executesql (by id or name) runs its statement with the parameters after the first two; any other name is a procedure call.</summary>
        void RunProcedure(BinaryReader request)
        {
            ushort nameLength = request.ReadUInt16();
            // Of the numbered procedure ids, only 10 is taken as sp_executesql; SQL Server also
            // accepts the other well-known ids, such as sp_prepare and sp_execute.
            string name = nameLength == 0xFFFF ? (request.ReadUInt16() == 10 ? "sp_executesql" : "") : new string(request.ReadChars(nameLength));
            request.ReadUInt16();
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            try
            {
                while (request.BaseStream.Position < request.BaseStream.Length)
                {
                    string parameter = new string(request.ReadChars(request.ReadByte()));
                    // The parameter status byte is skipped, so output parameters are never filled
                    // in and no RETURNVALUE tokens are sent back, unlike SQL Server.
                    request.ReadByte();
                    parameters.Add(new KeyValuePair<string, object>(parameter, Value.Read(request)));
                }
            }
            catch (NotSupportedException ex)
            {
                Token error = new Token();
                error.Error(50000, 16, ex.Message);
                error.Done(DoneProcToken, DoneError, 0, 0);
                Send(error.ToArray());
                return;
            }
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                Execute((string)parameters[0].Value, parameters.GetRange(2, parameters.Count - 2), true);
                return;
            }
            List<string> markers = new List<string>();
            for (int i = 0; i < parameters.Count; i++)
            {
                string marker = "@" + parameters[i].Key.TrimStart('@');
                markers.Add(marker);
                parameters[i] = new KeyValuePair<string, object>(marker, parameters[i].Value);
            }
            // The procedure runs as a MariaDB CALL with its arguments in the order the client sent
            // them, whereas SQL Server matches named parameters to the procedure's declared ones
            // in any order.
            Execute("CALL " + name + "(" + string.Join(", ", markers) + ")", parameters, true);
        }

        /// <summary>
        /// Runs the text on MariaDB and answers with each result set and the rows affected. A
        /// procedure call (rpc) ends with a return status and DONEPROC, a batch with DONE.
        /// </summary>
        void Execute(string sql, List<KeyValuePair<string, object>> parameters, bool rpc)
        {
            Token answer = new Token();
            byte statementDone = rpc ? DoneInProcToken : DoneToken;
            try
            {
                using (MySqlCommand command = new MySqlCommand(sql, db))
                {
                    foreach (KeyValuePair<string, object> parameter in parameters)
                    {
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                    }
                    bool results = false;
                    int affected;
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0) continue;
                            results = true;
                            Column[] columns = answer.ColumnMetadata(reader);
                            long rows = 0;
                            for (; reader.Read(); rows++) answer.Row(columns, reader);
                            answer.Done(statementDone, DoneMore | DoneCount, SelectCommand, rows);
                        }
                        while (reader.NextResult());
                        affected = reader.RecordsAffected;
                    }
                    if (!results && affected >= 0)
                    {
                        answer.Done(statementDone, (ushort)(rpc ? DoneMore | DoneCount : DoneCount), OtherCommand, affected);
                    }
                    else if (!rpc)
                    {
                        answer.Done(DoneToken, 0, 0, 0);
                    }
                }
            }
            catch (Exception ex) when (ex is MySqlException || ex is NotSupportedException)
            {
                answer = new Token();
                // The error number is MariaDB's own error number, or 50000, not the SQL Server
                // error number a client might test for.
                answer.Error(ex is MySqlException ? ((MySqlException)ex).Number : 50000, 16, ex.Message);
                answer.Done(rpc ? DoneProcToken : DoneToken, DoneError, 0, 0);
                Send(answer.ToArray());
                return;
            }
            if (rpc)
            {
                // The return status is always 0, whatever the procedure did, while SQL Server
                // sends the value of the procedure's RETURN statement.
                answer.ReturnStatus(0);
                answer.Done(DoneProcToken, 0, 0, 0);
            }
            Send(answer.ToArray());
        }

        /// <summary>Begin, commit or rollback on the MariaDB session, answered with the transaction's descriptor.</summary>
        void ChangeTransaction(BinaryReader request)
        {
            ushort kind = request.ReadUInt16();
            Token answer = new Token();
            try
            {
                switch (kind)
                {
                    case 5:
                        new MySqlCommand("START TRANSACTION", db).ExecuteNonQuery();
                        transaction = BitConverter.GetBytes(Interlocked.Increment(ref transactionIds));
                        answer.EnvChange(8, Token.BVarbyte(transaction), Token.BVarbyte(new byte[0]));
                        break;
                    case 7:
                    case 8:
                        new MySqlCommand(kind == 7 ? "COMMIT" : "ROLLBACK", db).ExecuteNonQuery();
                        answer.EnvChange((byte)(kind == 7 ? 9 : 10), Token.BVarbyte(new byte[0]), Token.BVarbyte(transaction ?? new byte[8]));
                        transaction = null;
                        break;
                    default:
                        // Only begin, commit and rollback are handled; save points and the other
                        // transaction manager requests SQL Server supports get an error answer
                        // here.
                        throw new NotSupportedException("Transaction request " + kind + " is not supported.");
                }
                answer.Done(DoneToken, 0, 0, 0);
            }
            catch (Exception ex) when (ex is MySqlException || ex is NotSupportedException)
            {
                answer = new Token();
                answer.Error(50000, 16, ex.Message);
                answer.Done(DoneToken, DoneError, 0, 0);
            }
            Send(answer.ToArray());
        }
    }

    /// <summary>How one result column is sent: its TDS type and length.</summary>
    class Column
    {
        public byte Type;
        public int Length;
    }

    /// <summary>Builds the tokens of one answer.</summary>
    class Token
    {
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        readonly MemoryStream data = new MemoryStream();
        readonly BinaryWriter writer;

        public Token() { writer = new BinaryWriter(data); }

        public byte[] ToArray() { return data.ToArray(); }

        public static byte[] BVarchar(string text)
        {
            byte[] bytes = new byte[1 + 2 * text.Length];
            bytes[0] = (byte)text.Length;
            Encoding.Unicode.GetBytes(text, 0, text.Length, bytes, 1);
            return bytes;
        }

        public static byte[] BVarbyte(byte[] value)
        {
            byte[] bytes = new byte[1 + value.Length];
            bytes[0] = (byte)value.Length;
            value.CopyTo(bytes, 1);
            return bytes;
        }

        void UsVarchar(string text)
        {
            writer.Write((ushort)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            writer.Write((byte)0xE3);
            writer.Write((ushort)(1 + newValue.Length + oldValue.Length));
            writer.Write(type);
            writer.Write(newValue);
            writer.Write(oldValue);
        }

        public void LoginAck(string program)
        {
            byte[] name = BVarchar(program);
            writer.Write((byte)0xAD);
            writer.Write((ushort)(1 + 4 + name.Length + 4));
            writer.Write((byte)1);
            writer.Write(new byte[] { 0x74, 0, 0, 4 });
            writer.Write(name);
            writer.Write(new byte[] { 15, 0, 7, 0xD0 });
        }

        public void Error(int number, byte severity, string message)
        {
            byte[] server = BVarchar("stand-in"), procedure = BVarchar("");
            writer.Write((byte)0xAA);
            writer.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + server.Length + procedure.Length + 4));
            writer.Write(number);
            writer.Write((byte)1);
            writer.Write(severity);
            UsVarchar(message);
            writer.Write(server);
            writer.Write(procedure);
            writer.Write(1);
        }

        public void Done(byte token, ushort status, ushort command, long count)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write(command);
            writer.Write(count);
        }

        public void ReturnStatus(int value)
        {
            writer.Write((byte)0x79);
            writer.Write(value);
        }

        /// <summary>COLMETADATA for the reader's columns: whole numbers as INTN, fractions as FLTN,
        /// dates as DATETIMN, bits as BITN, bytes as VARBINARY and everything else as NVARCHAR.</summary>
        public Column[] ColumnMetadata(MySqlDataReader reader)
        {
            Column[] columns = new Column[reader.FieldCount];
            writer.Write((byte)0x81);
            writer.Write((ushort)columns.Length);
            for (int i = 0; i < columns.Length; i++)
            {
                Column column = columns[i] = ColumnFor(reader.GetFieldType(i));
                writer.Write(0);
                writer.Write((ushort)0x0009);
                writer.Write(column.Type);
                if (column.Length == 8000) writer.Write((ushort)8000); else writer.Write((byte)column.Length);
                if (column.Type == 0xE7) writer.Write(Collation);
                writer.Write(BVarchar(reader.GetName(i)));
            }
            return columns;
        }

        static Column ColumnFor(Type type)
        {
            if (type == typeof(long) || type == typeof(uint) || type == typeof(ulong)) return new Column { Type = 0x26, Length = 8 };
            if (type == typeof(int) || type == typeof(short) || type == typeof(ushort) || type == typeof(sbyte) || type == typeof(byte)) return new Column { Type = 0x26, Length = 4 };
            // Decimal values go out as 8-byte floats, so digits beyond double precision are lost,
            // unlike SQL Server, which sends DECIMAL columns exactly.
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal)) return new Column { Type = 0x6D, Length = 8 };
            if (type == typeof(DateTime)) return new Column { Type = 0x6F, Length = 8 };
            if (type == typeof(bool)) return new Column { Type = 0x68, Length = 1 };
            if (type == typeof(byte[])) return new Column { Type = 0xA5, Length = 8000 };
            // Every type not matched above, including GUIDs and times, is sent as NVARCHAR text of
            // at most 4000 characters.
            return new Column { Type = 0xE7, Length = 8000 };
        }

        public void Row(Column[] columns, MySqlDataReader reader)
        {
            writer.Write((byte)0xD1);
            for (int i = 0; i < columns.Length; i++)
            {
                Column column = columns[i];
                if (reader.IsDBNull(i))
                {
                    if (column.Length == 8000) writer.Write((ushort)0xFFFF); else writer.Write((byte)0);
                    continue;
                }
                object value = reader.GetValue(i);
                switch (column.Type)
                {
                    case 0x26:
                        writer.Write((byte)column.Length);
                        if (column.Length == 8) writer.Write(Convert.ToInt64(value)); else writer.Write(Convert.ToInt32(value));
                        break;
                    case 0x6D:
                        writer.Write((byte)8);
                        writer.Write(Convert.ToDouble(value));
                        break;
                    case 0x6F:
                        DateTime time = (DateTime)value;
                        writer.Write((byte)8);
                        writer.Write((time.Date - new DateTime(1900, 1, 1)).Days);
                        writer.Write((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3));
                        break;
                    case 0x68:
                        writer.Write((byte)1);
                        writer.Write((bool)value ? (byte)1 : (byte)0);
                        break;
                    case 0xA5:
                        byte[] bytes = (byte[])value;
                        writer.Write((ushort)bytes.Length);
                        writer.Write(bytes);
                        break;
                    default:
                        string text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                        // Longer text throws, and Execute turns that into an error for the whole
                        // statement; SQL Server would send such a value as NVARCHAR(MAX) in parts.
                        if (text.Length > 4000) throw new NotSupportedException("Values over 4000 characters are not supported by the stand-in.");
                        writer.Write((ushort)(2 * text.Length));
                        writer.Write(Encoding.Unicode.GetBytes(text));
                        break;
                }
            }
        }
    }

    /// <summary>Reads one RPC parameter value by its TYPE_INFO.</summary>
    static class Value
    {
        public static object Read(BinaryReader request)
        {
            byte type = request.ReadByte();
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
                    {
                        request.ReadByte();
                        byte length = request.ReadByte();
                        if (length == 0) return DBNull.Value;
                        byte[] bytes = request.ReadBytes(length);
                        switch (type)
                        {
                            case 0x26: return length == 8 ? BitConverter.ToInt64(bytes, 0) : length == 4 ? BitConverter.ToInt32(bytes, 0) : length == 2 ? BitConverter.ToInt16(bytes, 0) : (object)bytes[0];
                            case 0x68: return bytes[0] != 0;
                            case 0x6D: return length == 8 ? BitConverter.ToDouble(bytes, 0) : BitConverter.ToSingle(bytes, 0);
                            // A GUID parameter is handed on to MariaDB as its string form rather
                            // than as a uniqueidentifier.
                            case 0x24: return new Guid(bytes).ToString();
                            default: return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(bytes, 0)).AddMilliseconds(BitConverter.ToUInt32(bytes, 4) / 0.3);
                        }
                    }
                case 0x6A: case 0x6C:
                    {
                        request.ReadByte();
                        request.ReadByte();
                        byte scale = request.ReadByte();
                        byte length = request.ReadByte();
                        if (length == 0) return DBNull.Value;
                        bool positive = request.ReadByte() == 1;
                        byte[] magnitude = new byte[16];
                        request.ReadBytes(length - 1).CopyTo(magnitude, 0);
                        return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), !positive, scale);
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    {
                        ushort maximum = request.ReadUInt16();
                        bool text = type != 0xA5 && type != 0xAD;
                        if (text) request.ReadBytes(5);
                        byte[] bytes = maximum == 0xFFFF ? Plp(request) : Short(request);
                        if (bytes == null) return DBNull.Value;
                        if (!text) return bytes;
                        return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
                    }
                default:
                    // Any other parameter type, for example date, time, datetime2 or a
                    // table-valued parameter, is refused here, though SQL Server accepts these
                    // types.
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported by the stand-in.");
            }
        }

        static byte[] Short(BinaryReader request)
        {
            ushort length = request.ReadUInt16();
            return length == 0xFFFF ? null : request.ReadBytes(length);
        }

        /// <summary>A partly length-prefixed value: its total length, then chunks up to an empty one.</summary>
        static byte[] Plp(BinaryReader request)
        {
            if (request.ReadUInt64() == ulong.MaxValue) return null;
            MemoryStream value = new MemoryStream();
            for (uint chunk; (chunk = request.ReadUInt32()) != 0;)
            {
                value.Write(request.ReadBytes((int)chunk), 0, (int)chunk);
            }
            return value.ToArray();
        }
    }
}
