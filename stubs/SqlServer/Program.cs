// Stand-in for SQL Server: a small TDS 7.4 server on 127.0.0.1 that hands every statement, SQL
// batch or parameterised RPC (sp_executesql), to PostgreSQL through Npgsql. Its one translation:
// "exec name args" runs as "select * from name(args)". Every column goes back as NVARCHAR(MAX);
// a PostgreSQL error goes back as an ERROR token. No encryption, no login check.
// Settings: DOCGEN_SQL_PORT (port, 14330) and DOCGEN_PG (Npgsql connection string).
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

int port = int.Parse(Environment.GetEnvironmentVariable("DOCGEN_SQL_PORT") ?? "14330");
NpgsqlDataSource postgres = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("DOCGEN_PG") ?? "Host=127.0.0.1;Port=5433;Username=postgres;Database=docgen");
TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port);
while (true)
{
  TcpClient client = await listener.AcceptTcpClientAsync();
  _ = Task.Run(() => new Session(client.GetStream(), postgres).Run());
}

class Session(NetworkStream stream, NpgsqlDataSource postgres)
{
  // Replies go out in packets of at most this size, below SqlClient's default of 8000.
  const int PacketSize = 4096;
  readonly MemoryStream reply = new MemoryStream();

  public void Run()
  {
    using NpgsqlConnection connection = postgres.OpenConnection();
    try
    {
      while (true)
      {
        (byte type, byte[] data) = ReadMessage();
        if (type == 0x12)
        {
          // PRELOGIN: version, encryption NOT_SUP, instance, thread id, MARS off
          byte[] options = { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2, 0, 0 };
          reply.Write(options);
        }
        else if (type == 0x10)
        {
          // LOGIN7: the database, the default collation (SqlClient needs it for string
          // parameters), then LOGINACK for TDS 7.4
          EnvChange(1, "docgen", "master");
          Token(0xE3, w => w.Write(new byte[] { 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 }));
          byte[] name = Encoding.Unicode.GetBytes("DOCGEN SQL Server stand-in");
          Token(0xAD, w =>
          {
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 4 });
            w.Write((byte)(name.Length / 2));
            w.Write(name);
            w.Write(new byte[] { 15, 0, 0, 0 });
          });
          Done(0xFD, 0, 0);
        }
        else if (type == 0x01)
        {
          int headers = BitConverter.ToInt32(data, 0);
          Execute(connection, Encoding.Unicode.GetString(data, headers, data.Length - headers), new List<NpgsqlParameter>(), 0xFD);
        }
        else if (type == 0x03)
        {
          Rpc(connection, data);
        }
        else
        {
          // Every other message type, transaction manager requests included, gets only a DONE with
          // status 0x20 and no work done, where SQL Server would act on the request.
          Done(0xFD, 0x20, 0);
        }
        Send(type == 0x12 ? (byte)0x12 : (byte)0x04);
      }
    }
    catch (EndOfStreamException)
    {
    }
  }

  (byte, byte[]) ReadMessage()
  {
    MemoryStream message = new MemoryStream();
    byte[] header = new byte[8];
    do
    {
      stream.ReadExactly(header);
      byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
      stream.ReadExactly(body);
      message.Write(body);
    }
    while ((header[1] & 1) == 0);
    return (header[0], message.ToArray());
  }

  void Send(byte type)
  {
    byte[] data = reply.ToArray();
    reply.SetLength(0);
    int offset = 0;
    byte packet = 1;
    do
    {
      int length = Math.Min(PacketSize - 8, data.Length - offset);
      bool last = offset + length == data.Length;
      stream.Write(new byte[] { type, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packet++, 0 });
      stream.Write(data, offset, length);
      offset += length;
    }
    while (offset < data.Length);
  }

  void Token(byte token, Action<BinaryWriter> write)
  {
    MemoryStream body = new MemoryStream();
    write(new BinaryWriter(body));
    BinaryWriter w = new BinaryWriter(reply);
    w.Write(token);
    w.Write((ushort)body.Length);
    w.Write(body.ToArray());
  }

  void EnvChange(byte type, string value, string old)
  {
    Token(0xE3, w =>
    {
      w.Write(type);
      BVarChar(w, value);
      BVarChar(w, old);
    });
  }

  static void BVarChar(BinaryWriter w, string value)
  {
    w.Write((byte)value.Length);
    w.Write(Encoding.Unicode.GetBytes(value));
  }

  void Done(byte token, ushort status, long count)
  {
    BinaryWriter w = new BinaryWriter(reply);
    w.Write(token);
    w.Write(status);
    w.Write((ushort)0xC1);
    w.Write(count);
  }

  /// <summary>
  /// sp_executesql: the statement, the parameter list, then the parameters (NVARCHAR or INTN).
  /// </summary>
  void Rpc(NpgsqlConnection connection, byte[] data)
  {
    BinaryReader r = new BinaryReader(new MemoryStream(data));
    r.ReadBytes(r.ReadInt32() - 4);
    ushort nameLength = r.ReadUInt16();
    string procedure = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
    r.ReadUInt16();
    List<(string Name, object Value)> values = new List<(string, object)>();
    while (r.BaseStream.Position < r.BaseStream.Length)
    {
      string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
      r.ReadByte();
      byte type = r.ReadByte();
      if (type == 0x26)
      {
        r.ReadByte();
        int length = r.ReadByte();
        values.Add((name, length == 0 ? DBNull.Value : length == 8 ? r.ReadInt64() : length == 4 ? r.ReadInt32() : length == 2 ? r.ReadInt16() : (object)(int)r.ReadByte()));
      }
      else if (type == 0xE7)
      {
        ushort max = r.ReadUInt16();
        r.ReadBytes(5);
        values.Add((name, max == 0xFFFF ? ReadPlp(r) : ReadVarChar(r)));
      }
      else
      {
        // Any other parameter type throws here, where SQL Server accepts every TDS parameter type.
        throw new NotSupportedException("TDS type " + type);
      }
    }
    if (procedure != "sp_executesql")
    {
      Error("Only sp_executesql is supported, not " + procedure);
      Done(0xFE, 2, 0);
      return;
    }
    List<NpgsqlParameter> parameters = values.Skip(2).Select(v => v.Value is string ? new NpgsqlParameter(v.Name, NpgsqlDbType.Unknown) { Value = v.Value } : new NpgsqlParameter(v.Name, v.Value)).ToList();
    Execute(connection, (string)values[0].Value, parameters, 0xFE);
  }

  static object ReadVarChar(BinaryReader r)
  {
    ushort length = r.ReadUInt16();
    return length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(length));
  }

  static object ReadPlp(BinaryReader r)
  {
    if (r.ReadUInt64() == ulong.MaxValue)
    {
      return DBNull.Value;
    }
    MemoryStream text = new MemoryStream();
    for (int length = r.ReadInt32(); length != 0; length = r.ReadInt32())
    {
      text.Write(r.ReadBytes(length));
    }
    return Encoding.Unicode.GetString(text.ToArray());
  }

  void Execute(NpgsqlConnection connection, string sql, List<NpgsqlParameter> parameters, byte final)
  {
    Match exec = Regex.Match(sql, @"^\s*exec(ute)?\s+([\w.]+)\s*(.*?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    if (exec.Success)
    {
      sql = "select * from " + exec.Groups[2].Value + "(" + exec.Groups[3].Value + ")";
    }
    try
    {
      using NpgsqlCommand command = new NpgsqlCommand(sql, connection);
      command.Parameters.AddRange(parameters.ToArray());
      using NpgsqlDataReader reader = command.ExecuteReader();
      do
      {
        long rows = 0;
        if (reader.FieldCount > 0)
        {
          Columns(reader);
          while (reader.Read())
          {
            Row(reader);
            rows++;
          }
        }
        Done(0xFD, 0x11, reader.FieldCount > 0 ? rows : Math.Max(reader.RecordsAffected, 0));
      }
      while (reader.NextResult());
      Done(final, 0, 0);
    }
    catch (PostgresException e)
    {
      Error(e.MessageText);
      Done(final, 2, 0);
    }
  }

  void Columns(NpgsqlDataReader reader)
  {
    BinaryWriter w = new BinaryWriter(reply);
    w.Write((byte)0x81);
    w.Write((ushort)reader.FieldCount);
    for (int i = 0; i < reader.FieldCount; i++)
    {
      w.Write(0);
      w.Write((ushort)1);
      w.Write(new byte[] { 0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34 });
      BVarChar(w, reader.GetName(i));
    }
  }

  void Row(NpgsqlDataReader reader)
  {
    BinaryWriter w = new BinaryWriter(reply);
    w.Write((byte)0xD1);
    for (int i = 0; i < reader.FieldCount; i++)
    {
      object value = reader.GetValue(i);
      if (value is DBNull)
      {
        w.Write(ulong.MaxValue);
        continue;
      }
      byte[] text = Encoding.Unicode.GetBytes(value is DateTime time ? time.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value, CultureInfo.InvariantCulture));
      w.Write((ulong)text.Length);
      if (text.Length > 0)
      {
        w.Write(text.Length);
        w.Write(text);
      }
      w.Write(0);
    }
  }

  void Error(string message)
  {
    // Every PostgreSQL error goes out with number 50000, state 1, class 16 and server name docgen,
    // so clients never see the distinct error numbers SQL Server would report.
    Token(0xAA, w =>
    {
      w.Write(50000);
      w.Write((byte)1);
      w.Write((byte)16);
      w.Write((ushort)message.Length);
      w.Write(Encoding.Unicode.GetBytes(message));
      BVarChar(w, "docgen");
      BVarChar(w, "");
      w.Write(1);
    });
  }
}
