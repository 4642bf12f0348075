// Stand-in for SQL Server, which can't be had here: listens on 127.0.0.1:1433 and speaks enough of the TDS protocol
// for what SqlConn sends through Mono's SqlClient (PRELOGIN, LOGIN7, RPC sp_executesql with "EXEC name @A, @B",
// transaction begin / commit / rollback). Each EXEC runs on PostgreSQL as SELECT * FROM name(@A, @B); it knows no
// procedure by name. ZEUS_POSTGRES sets where PostgreSQL is.
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

string postgres = Environment.GetEnvironmentVariable("ZEUS_POSTGRES")
    ?? "Host=127.0.0.1;Port=5432;Database=zeus;Username=zeus;Password=zeus";
TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
listener.Start();
Console.WriteLine("listening on 127.0.0.1:1433, PostgreSQL: " + new NpgsqlConnectionStringBuilder(postgres).Host);
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client, postgres).Run());
}

/// <summary>
/// One client connection, with its own PostgreSQL connection, so a transaction maps onto PostgreSQL's.
/// </summary>
class TdsSession
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    const int PacketSize = 4096;

    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly string postgres;
    NpgsqlConnection pg;
    NpgsqlTransaction tx;
    long txId;
    byte packetId;

    public TdsSession(TcpClient client, string postgres)
    {
        this.client = client;
        this.stream = client.GetStream();
        this.postgres = postgres;
    }

    public void Run()
    {
        try
        {
            while (ReadMessage(out byte type, out bool reset, out byte[] data))
            {
                // The first request on a pooled connection handed out again: drop the session's state.
                if (reset && tx != null)
                {
                    // Only an open transaction is dropped here, while SQL Server's connection
                    // reset also clears other session state such as temporary tables and SET
                    // options.
                    tx.Rollback();
                    tx = null;
                }
                TokenWriter w = new TokenWriter();
                try
                {
                    switch (type)
                    {
                        case 0x12: Prelogin(w); break;
                        case 0x10: Login(w); break;
                        case 0x03: Rpc(w, data); break;
                        case 0x0E: Transaction(w, data); break;
                        // Any message kind other than these four comes back as an error token,
                        // whereas SQL Server also accepts plain SQL batches and other requests.
                        default: throw new NotSupportedException("TDS message type " + type + " is not supported");
                    }
                }
                catch (Exception e) when (e is NpgsqlException || e is NotSupportedException || e is InvalidOperationException)
                {
                    w = new TokenWriter();
                    w.Error(e is PostgresException p ? p.MessageText : e.Message);
                    w.Done(0x0002, 0);
                }
                Send(w.ToArray());
            }
        }
        catch (IOException) { }
        finally
        {
            pg?.Dispose();
            client.Dispose();
        }
    }

    bool ReadMessage(out byte type, out bool reset, out byte[] data)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        reset = false;
        bool first = true;
        while (true)
        {
            if (!ReadFully(header, 8))
            {
                data = null;
                return false;
            }
            if (first)
            {
                type = header[0];
                reset = (header[1] & 0x08) != 0;
                first = false;
            }
            byte[] payload = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadFully(payload, payload.Length)) throw new IOException("connection closed in a packet");
            message.Write(payload);
            if ((header[1] & 0x01) != 0) break;
        }
        data = message.ToArray();
        return true;
    }

    bool ReadFully(byte[] buffer, int count)
    {
        int read = 0;
        while (read < count)
        {
            int n = stream.Read(buffer, read, count - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    void Send(byte[] payload)
    {
        int offset = 0;
        do
        {
            int n = Math.Min(PacketSize - 8, payload.Length - offset);
            byte[] packet = new byte[n + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(offset + n == payload.Length ? 0x01 : 0x00);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[6] = ++packetId;
            Array.Copy(payload, offset, packet, 8, n);
            stream.Write(packet);
            offset += n;
        } while (offset < payload.Length);
    }

    void Prelogin(TokenWriter w)
    {
        // VERSION at offset 11 (6 bytes), ENCRYPTION at 17 (1 byte: not supported), terminator
        w.Bytes(0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF);
        w.Bytes(0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02);
    }

    /// <summary>
    /// The login request's contents are never read, so any user name and password are accepted,
    /// unlike SQL Server, which checks them; each login opens a new PostgreSQL connection.
    /// </summary>
    void Login(TokenWriter w)
    {
        pg = new NpgsqlConnection(postgres);
        pg.Open();
        w.EnvChange(7, Collation, new byte[0]);
        byte[] name = Encoding.Unicode.GetBytes("SqlServer");
        w.Byte(0xAD);
        w.UShort(1 + 4 + 1 + name.Length + 4);
        w.Bytes(0x01, 0x74, 0x00, 0x00, 0x04);
        w.BVarchar("SqlServer");
        w.Bytes(0x0F, 0x00, 0x07, 0xD0);
        w.Done(0, 0);
    }

    void Transaction(TokenWriter w, byte[] data)
    {
        int p = BitConverter.ToInt32(data, 0);
        byte[] descriptor = BitConverter.GetBytes(txId);
        switch (BitConverter.ToUInt16(data, p))
        {
            case 5:
                tx = pg.BeginTransaction();
                descriptor = BitConverter.GetBytes(++txId);
                w.EnvChange(8, descriptor, new byte[0]);
                break;
            case 7:
                tx.Commit();
                tx = null;
                w.EnvChange(9, new byte[0], descriptor);
                break;
            case 8:
                tx?.Rollback();
                tx = null;
                w.EnvChange(10, new byte[0], descriptor);
                break;
            default:
                // Only begin, commit and rollback are handled, so other transaction requests such
                // as saving a savepoint fail here, though SQL Server supports them.
                throw new NotSupportedException("transaction request " + BitConverter.ToUInt16(data, p) + " is not supported");
        }
        w.Done(0, 0);
    }

    void Rpc(TokenWriter w, byte[] data)
    {
        int p = BitConverter.ToInt32(data, 0);
        ushort nameLength = BitConverter.ToUInt16(data, p);
        p += 2 + (nameLength == 0xFFFF ? 2 : nameLength * 2);
        p += 2;

        List<(string Name, string Value)> values = new List<(string, string)>();
        while (p < data.Length)
        {
            string name = Encoding.Unicode.GetString(data, p + 1, data[p] * 2);
            p += 1 + data[p] * 2 + 1;
            // Only nvarchar parameters are read, so a parameter of any other type raises an error,
            // though SQL Server accepts them.
            if (data[p] != 0xE7) throw new NotSupportedException("parameter type " + data[p] + " is not supported");
            ushort max = BitConverter.ToUInt16(data, p + 1);
            p += 1 + 2 + 5;
            string value = null;
            if (max == 0xFFFF)
            {
                ulong total = BitConverter.ToUInt64(data, p);
                p += 8;
                if (total != ulong.MaxValue)
                {
                    MemoryStream chunks = new MemoryStream();
                    for (int n = BitConverter.ToInt32(data, p); n != 0; n = BitConverter.ToInt32(data, p))
                    {
                        chunks.Write(data, p + 4, n);
                        p += 4 + n;
                    }
                    p += 4;
                    value = Encoding.Unicode.GetString(chunks.ToArray());
                }
            }
            else
            {
                ushort n = BitConverter.ToUInt16(data, p);
                p += 2;
                if (n != 0xFFFF)
                {
                    value = Encoding.Unicode.GetString(data, p, n);
                    p += n;
                }
            }
            values.Add((name, value));
        }

        Match m = Regex.Match(values[0].Value ?? "", @"^\s*EXEC(?:UTE)?\s+(\w+)\s*(.*?)\s*;?\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        if (!m.Success) throw new NotSupportedException("only EXEC name @A, @B is supported: " + values[0].Value);
        string[] args = m.Groups[2].Value.Length == 0 ? new string[0] : m.Groups[2].Value.Split(',').Select(a => a.Trim()).ToArray();

        using NpgsqlCommand cmd = new NpgsqlCommand(
            "SELECT * FROM " + m.Groups[1].Value + "(" + string.Join(", ", args.Select((a, i) => "@p" + i)) + ")", pg, tx);
        for (int i = 0; i < args.Length; i++)
        {
            (string Name, string Value) v = values.Skip(2).FirstOrDefault(x => string.Equals(x.Name, args[i], StringComparison.OrdinalIgnoreCase));
            if (v.Name == null) throw new NotSupportedException("Must declare the scalar variable \"" + args[i] + "\".");
            cmd.Parameters.Add(new NpgsqlParameter("p" + i, NpgsqlDbType.Text) { Value = (object)v.Value ?? DBNull.Value });
        }

        using NpgsqlDataReader reader = cmd.ExecuteReader();
        List<object[]> rows = new List<object[]>();
        while (reader.Read())
        {
            object[] row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        w.Result(reader, rows);
        w.Done(0x0010, rows.Count);
    }

    /// <summary>
    /// Builds the tokens of one answer.
    /// </summary>
    class TokenWriter
    {
        readonly MemoryStream s = new MemoryStream();

        public byte[] ToArray() => s.ToArray();
        public void Byte(byte b) => s.WriteByte(b);
        public void Bytes(params byte[] b) => s.Write(b);
        public void UShort(int v) => s.Write(BitConverter.GetBytes((ushort)v));

        public void BVarchar(string v)
        {
            Byte((byte)v.Length);
            Bytes(Encoding.Unicode.GetBytes(v));
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort(1 + 1 + newValue.Length + 1 + oldValue.Length);
            Byte(type);
            Byte((byte)newValue.Length);
            Bytes(newValue);
            Byte((byte)oldValue.Length);
            Bytes(oldValue);
        }

        public void Done(int status, long count)
        {
            Byte(0xFD);
            UShort(status);
            UShort(0);
            Bytes(BitConverter.GetBytes(count));
        }

        public void Error(string message)
        {
            byte[] text = Encoding.Unicode.GetBytes(message);
            byte[] server = Encoding.Unicode.GetBytes("SqlServer");
            Byte(0xAA);
            UShort(4 + 1 + 1 + 2 + text.Length + 1 + server.Length + 1 + 4);
            // Every error goes out with the same number, severity and state, where SQL Server
            // reports each error's own number.
            Bytes(BitConverter.GetBytes(50000));
            Bytes(0x01, 16);
            UShort(message.Length);
            Bytes(text);
            BVarchar("SqlServer");
            BVarchar("");
            Bytes(BitConverter.GetBytes(1));
        }

        /// <summary>
        /// Column metadata and rows: integers as int, numeric as decimal(38, the largest scale in the column), date
        /// as date, anything else as nvarchar.
        /// </summary>
        public void Result(NpgsqlDataReader reader, List<object[]> rows)
        {
            int count = reader.FieldCount;
            char[] kinds = new char[count];
            byte[] scales = new byte[count];
            Byte(0x81);
            UShort(count);
            for (int c = 0; c < count; c++)
            {
                Type t = reader.GetFieldType(c);
                // Columns are narrowed to int, decimal, date and nvarchar, so PostgreSQL types
                // such as bigint or boolean reach the client as text, unlike SQL Server, which
                // sends each column's own type.
                kinds[c] = reader.GetDataTypeName(c) == "date" ? 'd'
                    : t == typeof(int) || t == typeof(short) ? 'i'
                    : t == typeof(decimal) ? 'm' : 's';
                Bytes(0, 0, 0, 0, 0x01, 0x00);
                switch (kinds[c])
                {
                    case 'i': Bytes(0x26, 0x04); break;
                    case 'd': Byte(0x28); break;
                    case 'm':
                        scales[c] = rows.Select(r => r[c] is decimal d ? d.Scale : (byte)0).DefaultIfEmpty((byte)0).Max();
                        Bytes(0x6A, 17, 38, scales[c]);
                        break;
                    default: Byte(0xE7); UShort(8000); Bytes(Collation); break;
                }
                BVarchar(reader.GetName(c));
            }

            foreach (object[] row in rows)
            {
                Byte(0xD1);
                for (int c = 0; c < count; c++)
                {
                    object v = row[c];
                    if (v is DBNull)
                    {
                        if (kinds[c] == 's') UShort(0xFFFF); else Byte(0);
                        continue;
                    }
                    switch (kinds[c])
                    {
                        case 'i':
                            Byte(4);
                            Bytes(BitConverter.GetBytes(Convert.ToInt32(v)));
                            break;
                        case 'd':
                            int days = v is DateOnly o ? o.DayNumber : (int)(((DateTime)v).Ticks / TimeSpan.TicksPerDay);
                            Bytes(3, (byte)days, (byte)(days >> 8), (byte)(days >> 16));
                            break;
                        case 'm':
                            decimal m = (decimal)v;
                            BigInteger unscaled = Unscaled(m) * BigInteger.Pow(10, scales[c] - m.Scale);
                            byte[] b = new byte[16];
                            unscaled.TryWriteBytes(b, out _, isUnsigned: true);
                            Bytes(17, (byte)(m < 0 ? 0 : 1));
                            Bytes(b);
                            break;
                        default:
                            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                            UShort(text.Length);
                            Bytes(text);
                            break;
                    }
                }
            }
        }

        static BigInteger Unscaled(decimal m)
        {
            int[] bits = decimal.GetBits(m);
            return ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
        }
    }
}
