// Stand-in for SQL Server: a plain TDS 7.4 server that takes SqlClient's login and hands every SQL batch and
// RPC (stored procedure, sp_executesql) to MariaDB through MySqlConnector, with the login's user, password and
// database. It is not SQL Server: SQL text and procedures are MariaDB's. Parameters: int, bigint, nvarchar;
// result columns as INTN, FLTN or nvarchar (anything else as text).
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

static class Tds
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public static async Task Run(int port, int mariaDbPort)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => Serve(client, mariaDbPort));
        }
    }

    static void Serve(TcpClient client, int mariaDbPort)
    {
        MySqlConnection? db = null;
        try
        {
            var stream = client.GetStream();
            while (true)
            {
                var (type, m) = Read(stream);
                var w = new BinaryWriter(new MemoryStream());
                if (type == 0x12) // PRELOGIN: version, and encryption not supported
                {
                    w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2 });
                }
                else if (type == 0x10) // LOGIN7
                {
                    var password = Bytes(m, 44).Select(b => (byte)((b ^ 0xA5) << 4 | (b ^ 0xA5) >> 4)).ToArray();
                    try
                    {
                        db = new MySqlConnection($"Server=127.0.0.1;Port={mariaDbPort};User ID={Text(Bytes(m, 40))};" +
                            $"Password={Text(password)};Database={Text(Bytes(m, 68))}");
                        db.Open();
                        w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0);
                        w.Write((byte)0xAD); w.Write((ushort)(10 + 2 * 7)); w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 });
                        BVarChar(w, "MariaDB"); w.Write(new byte[] { 10, 0, 0, 0 });
                        Done(w, 0xFD, 0, 0, 0);
                    }
                    catch (MySqlException e)
                    {
                        // A failed MariaDB connection is reported as login error 18456, but with
                        // MariaDB's message text.
                        Error(w, 18456, e.Message);
                        Done(w, 0xFD, 2, 0, 0);
                    }
                }
                else
                {
                    Execute(db!, type == 0x03, m, w);
                }
                Send(stream, ((MemoryStream)w.BaseStream).ToArray());
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    // Runs a SQL batch, or an RPC: a stored procedure by name, or sp_executesql (ProcID 10).
    static void Execute(MySqlConnection db, bool rpc, byte[] m, BinaryWriter w)
    {
        int p = BitConverter.ToInt32(m, 0); // past ALL_HEADERS
        try
        {
            var cmd = new MySqlCommand("", db);
            var outs = new List<(MySqlParameter Parameter, byte[] TypeInfo, ushort Ordinal)>();
            if (!rpc) cmd.CommandText = Encoding.Unicode.GetString(m, p, m.Length - p);
            else
            {
                int nameLength = BitConverter.ToUInt16(m, p);
                // Any RPC that gives a ProcID instead of a name is run as sp_executesql, whatever
                // the ID; SQL Server runs the procedure the ID stands for.
                bool executeSql = nameLength == 0xFFFF;
                if (executeSql) p += 4;
                else
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = Encoding.Unicode.GetString(m, p + 2, nameLength * 2);
                    p += 2 + nameLength * 2;
                }
                p += 2; // option flags
                for (ushort ordinal = 0; p < m.Length; ordinal++)
                {
                    var name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                    p += 1 + m[p] * 2;
                    byte status = m[p++];
                    int typeStart = p;
                    object value;
                    if (m[p] == 0xE7 && BitConverter.ToUInt16(m, p + 1) != 0xFFFF)
                    {
                        p += 8;
                        int length = BitConverter.ToUInt16(m, p);
                        value = length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(m, p + 2, length);
                        p += 2 + (length == 0xFFFF ? 0 : length);
                    }
                    else if (m[p] == 0x26)
                    {
                        int length = m[p + 2];
                        value = length == 0 ? DBNull.Value : length == 8 ? BitConverter.ToInt64(m, p + 3) : BitConverter.ToInt32(m, p + 3);
                        p += 3 + length;
                    }
                    else throw new NotSupportedException($"Parameter {name}: TDS type 0x{m[p]:X2} is not supported.");

                    if (executeSql && ordinal == 0) cmd.CommandText = (string)value;
                    else if (!executeSql || ordinal > 1)
                    {
                        var parameter = cmd.Parameters.AddWithValue(name, value);
                        if ((status & 1) != 0) outs.Add((parameter, m[typeStart..(m[typeStart] == 0x26 ? typeStart + 2 : typeStart + 8)], ordinal));
                    }
                }
            }

            int affected;
            using (var reader = cmd.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0) continue;
                    var kinds = new byte[reader.FieldCount];
                    w.Write((byte)0x81); w.Write((ushort)kinds.Length);
                    for (int i = 0; i < kinds.Length; i++)
                    {
                        var code = Type.GetTypeCode(reader.GetFieldType(i));
                        // Decimal columns go out as 8-byte floats and dates or anything else as
                        // nvarchar, where SQL Server sends its own types; Int64 lies in the UInt32
                        // to UInt64 TypeCode range, so a COUNT(*) is an 8-byte INTN, and MariaDB's
                        // decimal SUM of copies 2, 3 and 1 reaches the client as 6.0.
                        kinds[i] = code <= TypeCode.Int32 && code >= TypeCode.SByte ? (byte)4 : code <= TypeCode.UInt64 && code >= TypeCode.UInt32 ? (byte)8
                            : code <= TypeCode.Decimal && code >= TypeCode.Single ? (byte)'F' : (byte)0;
                        w.Write(0); w.Write((ushort)1);
                        if (kinds[i] == 0) { w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); }
                        else w.Write(kinds[i] == 'F' ? new byte[] { 0x6D, 8 } : new byte[] { 0x26, kinds[i] });
                        BVarChar(w, reader.GetName(i));
                    }
                    long rows = 0;
                    for (; reader.Read(); rows++)
                    {
                        w.Write((byte)0xD1);
                        for (int i = 0; i < kinds.Length; i++) Value(w, kinds[i], reader.GetValue(i));
                    }
                    Done(w, rpc ? (byte)0xFF : (byte)0xFD, 0x11, 0xC1, rows);
                } while (reader.NextResult());
                affected = reader.RecordsAffected;
            }
            foreach (var (parameter, typeInfo, ordinal) in outs)
            {
                w.Write((byte)0xAC); w.Write(ordinal); BVarChar(w, parameter.ParameterName); w.Write((byte)1);
                w.Write(0); w.Write((ushort)0); w.Write(typeInfo);
                Value(w, typeInfo[0] == 0x26 ? typeInfo[1] : (byte)0, parameter.Value);
            }
            Done(w, rpc ? (byte)0xFE : (byte)0xFD, affected >= 0 ? (ushort)0x10 : (ushort)0, 0, Math.Max(affected, 0));
        }
        catch (Exception e)
        {
            w.BaseStream.SetLength(0);
            // Errors keep MariaDB's number, unlike SQL Server's numbering; other exceptions get
            // 50000.
            Error(w, e is MySqlException me ? me.Number : 50000, e.Message);
            Done(w, rpc ? (byte)0xFE : (byte)0xFD, 2, 0, 0);
        }
    }

    // One value as INTN (kind 4 or 8), FLTN (kind 'F') or nvarchar (kind 0); null as the type's null.
    static void Value(BinaryWriter w, byte kind, object? v)
    {
        if (v == null || v is DBNull) { if (kind == 0) w.Write((ushort)0xFFFF); else w.Write((byte)0); }
        else if (kind == 4) { w.Write((byte)4); w.Write(Convert.ToInt32(v)); }
        else if (kind == 8) { w.Write((byte)8); w.Write(Convert.ToInt64(v)); }
        else if (kind == 'F') { w.Write((byte)8); w.Write(Convert.ToDouble(v)); }
        else { var text = Encoding.Unicode.GetBytes(Convert.ToString(v)!); w.Write((ushort)text.Length); w.Write(text); }
    }

    static void Error(BinaryWriter w, int number, string message)
    {
        w.Write((byte)0xAA); w.Write((ushort)(14 + message.Length * 2)); w.Write(number); w.Write((byte)1); w.Write((byte)16);
        w.Write((ushort)message.Length); w.Write(Encoding.Unicode.GetBytes(message)); w.Write((ushort)0); w.Write(0);
    }

    static void Done(BinaryWriter w, byte token, ushort status, ushort command, long count)
    {
        w.Write(token); w.Write(status); w.Write(command); w.Write(count);
    }

    static void BVarChar(BinaryWriter w, string s)
    {
        w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s));
    }

    // The offset and length pair at `at` in a LOGIN7 message: its UTF-16 bytes.
    static byte[] Bytes(byte[] m, int at) => m[BitConverter.ToUInt16(m, at)..(BitConverter.ToUInt16(m, at) + BitConverter.ToUInt16(m, at + 2) * 2)];

    static string Text(byte[] utf16) => Encoding.Unicode.GetString(utf16);

    // One message, from as many packets as it spans.
    static (byte Type, byte[] Message) Read(Stream s)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        do
        {
            s.ReadExactly(header);
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            s.ReadExactly(body);
            message.Write(body);
        } while ((header[1] & 1) == 0);
        return (header[0], message.ToArray());
    }

    static void Send(Stream s, byte[] payload)
    {
        for (int at = 0, packet = 1; ; packet++)
        {
            // Replies use packets of at most 4088 payload bytes plus the 8-byte header, whatever
            // packet size the client negotiated.
            int length = Math.Min(4088, payload.Length - at);
            bool last = at + length == payload.Length;
            s.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)packet, 0 });
            s.Write(payload, at, length);
            at += length;
            if (last) return;
        }
    }
}
