// Stand-in for Microsoft SQL Server: it speaks just enough TDS 7.4 over plain TCP for Microsoft.Data.SqlClient
// to call the stored procedures of src/.../Infrastructure/DataBase/Schema.sql, and runs them as that file
// defines them on tables held in memory for the life of the process. Any login is accepted.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    public static class TdsServer
    {
        const byte Int = 0x26, NVarChar = 0xE7, DateTimeN = 0x6F;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        static readonly DateTime Epoch = new(1900, 1, 1);

        // The tables of Schema.sql: column name and type; an identity column counts up from 1.
        static readonly Dictionary<string, Table> Tables = new()
        {
            ["HelpAndSupport"] = new("QueryId:identity UserId:int ManuScriptId:nvarchar Subject:nvarchar Description:nvarchar PriorityLevel:nvarchar Attachments:nvarchar CreatedOn:datetime QueryAbout:nvarchar"),
            ["InviteAndRefer"] = new("UserId:int UserEmail:nvarchar Email:nvarchar DateInvited:datetime DateJoined:datetime Status:nvarchar PointEarned:nvarchar"),
            ["PointsTransaction"] = new("UserId:int UserEmail:nvarchar Description:nvarchar Date:datetime Points:nvarchar PointsBalance:nvarchar"),
        };

        // The procedures of Schema.sql: the statement each runs, on which table, and its parameters, each named
        // as the column it fills (INSERT) or compares with (SELECT, DELETE); "=NULL" marks a default of NULL.
        static readonly Dictionary<string, (string Statement, string Table, string Parameters)> Procedures = new(StringComparer.OrdinalIgnoreCase)
        {
            ["spInsertHelpAndSupportDetails"] = ("INSERT", "HelpAndSupport", "UserId ManuScriptId Subject Description PriorityLevel Attachments CreatedOn QueryAbout"),
            ["spGetHelpAndSupportDetails"] = ("SELECT", "HelpAndSupport", "UserId"),
            ["spInsertInviteReferDetails"] = ("INSERT", "InviteAndRefer", "UserId UserEmail Email DateInvited DateJoined=NULL Status=NULL PointEarned=NULL"),
            ["spGetInviteReferDetails"] = ("SELECT", "InviteAndRefer", "UserEmail"),
            ["spInsertPointsTransaction"] = ("INSERT", "PointsTransaction", "UserId UserEmail Description Date Points PointsBalance"),
            ["spGetPointsTransaction"] = ("SELECT", "PointsTransaction", "UserEmail"),
            ["spTruncateInviteAndRefer"] = ("DELETE", "InviteAndRefer", "UserId"),
        };

        class Table(string columns)
        {
            public readonly (string Name, byte Type, bool Identity)[] Columns = columns.Split(' ').Select(c => c.Split(':')).Select(c =>
                (c[0], c[1] switch { "nvarchar" => NVarChar, "datetime" => DateTimeN, _ => Int }, c[1] == "identity")).ToArray();
            public readonly List<object?[]> Rows = new();
            public int Identity;
        }

        class SqlError(int number, string message) : Exception(message)
        {
            public readonly int Number = number;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            Start(port);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        static void Serve(TcpClient client)
        {
            using var stream = client.GetStream();
            int packetSize = 4096;
            try
            {
                while (true)
                {
                    var (type, message) = ReadMessage(stream);
                    var o = new BinaryWriter(new MemoryStream());
                    if (type == 0x12) // PRELOGIN: VERSION 16.0, ENCRYPTION not supported
                        o.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                    else if (type == 0x10) // LOGIN7
                    {
                        packetSize = BitConverter.ToInt32(message, 8);
                        Token(o, 0xE3, () => { o.Write((byte)4); BVarChar(o, packetSize.ToString()); BVarChar(o, "4096"); });
                        Token(o, 0xE3, () => { o.Write((byte)7); o.Write((byte)5); o.Write(Collation); o.Write((byte)0); });
                        Token(o, 0xAD, () => { o.Write((byte)1); o.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar(o, "SQL Server stand-in"); o.Write(new byte[] { 16, 0, 0, 0 }); });
                        Done(o, 0xFD, 0, 0, 0);
                    }
                    else
                    {
                        try
                        {
                            // Only RPC requests (packet type 3) are run. A SQL batch or a
                            // transaction-manager request gets error 40000 here, where SQL Server
                            // would run it.
                            if (type != 0x03) throw new SqlError(40000, "The stand-in runs stored procedure calls (RPC) only.");
                            Execute(message, o);
                            o.Write((byte)0x79); o.Write(0); // RETURNSTATUS 0
                            Done(o, 0xFE, 0, 0xE0, 0);
                        }
                        catch (Exception e)
                        {
                            Token(o, 0xAA, () =>
                            {
                                o.Write(e is SqlError s ? s.Number : 50000); o.Write((byte)1); o.Write((byte)16);
                                o.Write((ushort)e.Message.Length); o.Write(Encoding.Unicode.GetBytes(e.Message));
                                BVarChar(o, "stand-in"); BVarChar(o, ""); o.Write(1);
                            });
                            Done(o, 0xFE, 2, 0xE0, 0);
                        }
                    }
                    Send(stream, ((MemoryStream)o.BaseStream).ToArray(), packetSize);
                }
            }
            catch (IOException) { }
        }

        // A message is one or more packets, the last with the end-of-message bit; the reset bit needs no action here.
        static (byte Type, byte[] Message) ReadMessage(Stream stream)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                stream.ReadExactly(header);
                var payload = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(payload);
                message.Write(payload);
                if ((header[1] & 1) == 1) return (header[0], message.ToArray());
            }
        }

        static void Send(Stream stream, byte[] data, int packetSize)
        {
            byte id = 1;
            for (int at = 0; ; at += packetSize - 8)
            {
                int n = Math.Min(packetSize - 8, data.Length - at);
                bool last = at + n == data.Length;
                stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
                stream.Write(data, at, n);
                if (last) return;
            }
        }

        // An RPC request: ALL_HEADERS, the procedure's name, option flags, then each parameter's name, status and value.
        static void Execute(byte[] message, BinaryWriter o)
        {
            var r = new BinaryReader(new MemoryStream(message));
            r.ReadBytes(r.ReadInt32() - 4);
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadUInt16() * 2));
            r.ReadUInt16();
            var args = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string parameter = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                bool useDefault = (r.ReadByte() & 2) != 0;
                object? value = ReadValue(r);
                if (!useDefault) args[parameter.TrimStart('@')] = value;
            }

            if (!Procedures.TryGetValue(name, out var procedure))
                throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
            var values = new Dictionary<string, object?>();
            foreach (var parameter in procedure.Parameters.Split(' '))
            {
                string column = parameter.Split('=')[0];
                if (!args.TryGetValue(column, out var value) && !parameter.EndsWith("=NULL"))
                    throw new SqlError(201, $"Procedure or function '{name}' expects parameter '@{column}', which was not supplied.");
                values[column] = value;
            }

            var table = Tables[procedure.Table];
            lock (table)
            {
                if (procedure.Statement == "INSERT")
                {
                    table.Rows.Add(table.Columns.Select(c => c.Identity ? ++table.Identity : Convert(values.GetValueOrDefault(c.Name), c.Type)).ToArray());
                    Done(o, 0xFF, 0x11, 0xC3, 1);
                    if (table.Columns.Any(c => c.Identity)) // SELECT CAST(SCOPE_IDENTITY() AS INT)
                        Select(o, new[] { (table.Columns[0].Name, Int, false) }, new List<object?[]> { new object?[] { table.Identity } });
                    return;
                }
                var (key, value) = values.Single();
                int index = Array.FindIndex(table.Columns, c => c.Name == key);
                object? wanted = Convert(value, table.Columns[index].Type);
                Predicate<object?[]> match = row => row[index] is string s ? string.Equals(s, wanted as string, StringComparison.OrdinalIgnoreCase) : row[index] != null && row[index]!.Equals(wanted);
                if (procedure.Statement == "DELETE")
                    Done(o, 0xFF, 0x11, 0xC4, table.Rows.RemoveAll(match));
                else
                    Select(o, table.Columns, table.Rows.FindAll(match));
            }
        }

        static object? Convert(object? value, byte type) => value == null ? null : type switch
        {
            Int => System.Convert.ToInt32(value, CultureInfo.InvariantCulture),
            DateTimeN => System.Convert.ToDateTime(value, CultureInfo.InvariantCulture),
            _ => System.Convert.ToString(value, CultureInfo.InvariantCulture),
        };

        // TYPE_INFO and value of the types SqlClient sends: INTN, DATETIMN, NVARCHAR (with PLP for nvarchar(max)).
        static object? ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            if (type == Int || type == DateTimeN)
            {
                r.ReadByte();
                int length = r.ReadByte();
                if (length == 0) return null;
                if (type == DateTimeN) return Epoch.AddDays(r.ReadInt32()).AddMilliseconds(Math.Round(r.ReadUInt32() * 10 / 3.0));
                return r.ReadInt32();
            }
            if (type != NVarChar) throw new SqlError(8016, $"The stand-in does not take parameters of TDS type 0x{type:X2}.");
            ushort maxLength = r.ReadUInt16();
            r.ReadBytes(5);
            if (maxLength != 0xFFFF)
            {
                ushort length = r.ReadUInt16();
                return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
            }
            if (r.ReadUInt64() == ulong.MaxValue) return null;
            var text = new MemoryStream();
            for (int chunk; (chunk = r.ReadInt32()) != 0;) text.Write(r.ReadBytes(chunk));
            return Encoding.Unicode.GetString(text.ToArray());
        }

        // COLMETADATA, a ROW for each row, and DONEINPROC with the row count.
        static void Select(BinaryWriter o, (string Name, byte Type, bool Identity)[] columns, List<object?[]> rows)
        {
            o.Write((byte)0x81); o.Write((ushort)columns.Length);
            foreach (var c in columns)
            {
                o.Write(0); o.Write((ushort)1); o.Write(c.Type);
                // Every nvarchar column is described as 8000 bytes (4000 characters), whatever
                // length the table declares, whereas SQL Server reports each column's declared
                // length.
                if (c.Type == NVarChar) { o.Write((ushort)8000); o.Write(Collation); }
                else o.Write((byte)(c.Type == Int ? 4 : 8));
                BVarChar(o, c.Name);
            }
            foreach (var row in rows)
            {
                o.Write((byte)0xD1);
                for (int i = 0; i < columns.Length; i++)
                {
                    object? value = row[i];
                    if (columns[i].Type == NVarChar)
                    {
                        var bytes = value == null ? null : Encoding.Unicode.GetBytes((string)value);
                        o.Write((ushort)(bytes?.Length ?? 0xFFFF)); if (bytes != null) o.Write(bytes);
                    }
                    else if (value == null) o.Write((byte)0);
                    else if (value is int n) { o.Write((byte)4); o.Write(n); }
                    else
                    {
                        var time = (DateTime)value - Epoch;
                        int days = (int)Math.Floor(time.TotalDays);
                        o.Write((byte)8); o.Write(days); o.Write((uint)Math.Round((time.TotalMilliseconds - days * 86400000.0) * 0.3));
                    }
                }
            }
            Done(o, 0xFF, 0x11, 0xC1, rows.Count);
        }

        static void Done(BinaryWriter o, byte token, ushort status, ushort command, long count)
        {
            o.Write(token); o.Write(status); o.Write(command); o.Write(count);
        }

        // A token whose body follows a two-byte length.
        static void Token(BinaryWriter o, byte token, Action body)
        {
            o.Write(token);
            long at = o.BaseStream.Position;
            o.Write((ushort)0);
            body();
            long end = o.BaseStream.Position;
            o.Seek((int)at, SeekOrigin.Begin);
            o.Write((ushort)(end - at - 2));
            o.Seek((int)end, SeekOrigin.Begin);
        }

        static void BVarChar(BinaryWriter o, string text)
        {
            o.Write((byte)text.Length); o.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
