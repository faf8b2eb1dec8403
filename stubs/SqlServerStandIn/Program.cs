// Stand-in for SQL Server, for tests and tries only: speaks TDS 7.4 to System.Data.SqlClient (only what it sends
// for the ELMERA library) and runs each stored procedure on MariaDB, one MariaDB connection a client connection.
// Settings: TDS_PUERTO (port on 127.0.0.1) and TDS_MARIADB (MariaDB connection string, without database).
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using MySqlConnector;

var escucha = new TcpListener(IPAddress.Loopback, int.Parse(Environment.GetEnvironmentVariable("TDS_PUERTO")!));
escucha.Start();
while (true)
{
    var cliente = await escucha.AcceptTcpClientAsync();
    _ = Task.Run(() => new Sesion(cliente.GetStream()).Atender());
}

class Sesion(NetworkStream red)
{
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    static readonly DateTime Base = new(1900, 1, 1);
    MySqlConnection? maria;
    MemoryStream resp = new();
    BinaryWriter w = BinaryWriter.Null;
    long transaccion;

    public void Atender()
    {
        try
        {
            while (true)
            {
                byte tipo;
                BinaryReader r;
                try { (tipo, r) = Leer(); }
                catch (IOException) { break; }
                resp = new MemoryStream();
                w = new BinaryWriter(resp);
                try
                {
                    switch (tipo)
                    {
                        case 0x12: w.Write(new byte[] { 0x01, 0, 6, 0, 1, 0xFF, 0x02 }); break; // ENCRYPTION: not supported
                        case 0x10: Login(r); break;
                        case 0x03: Rpc(r); break;
                        case 0x0E: Transaccion(r); break;
                        default: throw new NotSupportedException($"packet type 0x{tipo:X2}");
                    }
                }
                catch (Exception ex) when (ex is MySqlException or NotSupportedException)
                {
                    // Every MariaDB or unsupported-feature error is sent only as its message, with
                    // number 50000, state 1 and class 16. SQL Server instead sends the error's own
                    // number, state and severity. Any other exception ends the session with no
                    // reply.
                    Token(0xAA, () =>
                    {
                        w.Write(50000); w.Write((byte)1); w.Write((byte)16);
                        w.Write((ushort)ex.Message.Length); w.Write(Encoding.Unicode.GetBytes(ex.Message));
                        Cadena(""); Cadena(""); w.Write(0);
                    });
                    Done(0xFE, 2, 0);
                }
                Enviar();
            }
        }
        finally
        {
            maria?.Dispose();
            red.Dispose();
        }
    }

    (byte, BinaryReader) Leer()
    {
        var datos = new MemoryStream();
        var cabecera = new byte[8];
        do
        {
            red.ReadExactly(cabecera);
            var cuerpo = new byte[(cabecera[2] << 8 | cabecera[3]) - 8];
            red.ReadExactly(cuerpo);
            datos.Write(cuerpo);
        } while ((cabecera[1] & 1) == 0);
        datos.Position = 0;
        return (cabecera[0], new BinaryReader(datos, Encoding.Unicode));
    }

    void Enviar()
    {
        var datos = resp.ToArray();
        for (int i = 0; ; i += 4088)
        {
            int n = Math.Min(4088, datos.Length - i);
            bool ultimo = i + n == datos.Length;
            red.Write([0x04, (byte)(ultimo ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0]);
            red.Write(datos, i, n);
            if (ultimo) return;
        }
    }

    void Login(BinaryReader r)
    {
        // Only the database name is read from the login; its offset and length sit at byte 68.
        // User name and password are ignored, unlike SQL Server, which rejects a login it cannot
        // authenticate.
        r.BaseStream.Position = 68;
        int inicio = r.ReadUInt16(), largo = r.ReadUInt16();
        r.BaseStream.Position = inicio;
        var cadena = new MySqlConnectionStringBuilder(Environment.GetEnvironmentVariable("TDS_MARIADB"))
        {
            Database = new string(r.ReadChars(largo))
        };
        maria = new MySqlConnection(cadena.ConnectionString);
        maria.Open();
        Token(0xE3, () => { w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0); });
        Token(0xAD, () => { w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 }); Cadena("ELMERA"); w.Write(0); });
        Done(0xFD, 0, 0);
    }

    void Rpc(BinaryReader r)
    {
        r.BaseStream.Position = r.ReadInt32();
        var procedimiento = new string(r.ReadChars(r.ReadUInt16()));
        r.ReadUInt16();
        var valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            var nombre = new string(r.ReadChars(r.ReadByte())).TrimStart('@');
            r.ReadByte();
            valores[nombre] = Valor(r);
        }

        using var cmd = new MySqlCommand("SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE()"
            + " AND SPECIFIC_NAME = @p ORDER BY ORDINAL_POSITION", maria);
        cmd.Parameters.AddWithValue("@p", procedimiento);
        var nombres = new List<string>();
        using (var lector = cmd.ExecuteReader())
            while (lector.Read()) nombres.Add(lector.GetString(0));

        cmd.Parameters.Clear();
        cmd.CommandText = $"CALL `{procedimiento}`({string.Join(", ", nombres.Select((_, i) => "@p" + i))})";
        // Parameters the procedure has but the client did not send are passed as NULL. Parameters
        // the client sent but the procedure lacks are dropped. SQL Server instead fails the call
        // for a missing parameter without a default or for too many arguments.
        for (int i = 0; i < nombres.Count; i++)
            cmd.Parameters.AddWithValue("@p" + i, valores.GetValueOrDefault(nombres[i], DBNull.Value));
        using (var lector = cmd.ExecuteReader())
            do Resultado(lector); while (lector.NextResult());
        Done(0xFE, 0, 0);
    }

    static object Valor(BinaryReader r)
    {
        byte tipo = r.ReadByte(), escala = 0;
        if (tipo == 0xE7)
        {
            r.ReadBytes(7); // max length, collation
            int bytes = r.ReadUInt16();
            return bytes == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(bytes));
        }
        if (tipo is 0x6A or 0x6C) { r.ReadBytes(2); escala = r.ReadByte(); } // length, precision, scale
        else if (tipo is 0x26 or 0x6F) r.ReadByte(); // length
        else throw new NotSupportedException($"parameter type 0x{tipo:X2}");

        int largo = r.ReadByte();
        if (largo == 0) return DBNull.Value;
        if (tipo == 0x26) return largo == 4 ? r.ReadInt32() : r.ReadInt64();
        if (tipo == 0x6F) return Base.AddDays(r.ReadInt32()).AddTicks(r.ReadUInt32() * 100000L / 3);
        bool negativo = r.ReadByte() == 0;
        var magnitud = r.ReadBytes(largo - 1);
        Array.Resize(ref magnitud, 16);
        return new decimal(BitConverter.ToInt32(magnitud, 0), BitConverter.ToInt32(magnitud, 4),
            BitConverter.ToInt32(magnitud, 8), negativo, escala);
    }

    // A column is sent as 'e' (INTN 8), 'd' (DECIMALN), 'f' (DATETIMN) or 's' (NVARCHAR).
    static char Clase(Type tipo) => Type.GetTypeCode(tipo) switch
    {
        >= TypeCode.SByte and <= TypeCode.UInt64 => 'e',
        TypeCode.Decimal => 'd',
        TypeCode.DateTime => 'f',
        _ => 's'
    };

    void Resultado(MySqlDataReader lector)
    {
        var columnas = lector.GetColumnSchema();
        var clases = columnas.Select(c => Clase(c.DataType!)).ToArray();
        w.Write((byte)0x81); w.Write((ushort)columnas.Count);
        for (int i = 0; i < columnas.Count; i++)
        {
            var c = columnas[i];
            w.Write(0); w.Write((ushort)1); // user type, nullable
            switch (clases[i])
            {
                // Every integer column is described as an 8-byte INTN, so int and smallint columns
                // arrive as bigint. SQL Server keeps the declared width.
                case 'e': w.Write(new byte[] { 0x26, 8 }); break;
                case 'd': w.Write(new byte[] { 0x6A, 17, (byte)c.NumericPrecision!, (byte)c.NumericScale! }); break;
                case 'f': w.Write(new byte[] { 0x6F, 8 }); break;
                default: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); break;
            }
            Cadena(c.ColumnName);
        }
        long filas = 0;
        for (; lector.Read(); filas++)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < columnas.Count; i++)
            {
                var v = lector.GetValue(i);
                var clase = clases[i];
                if (v is DBNull) w.Write(clase == 's' ? new byte[] { 0xFF, 0xFF } : [0]);
                else if (clase == 'e') { w.Write((byte)8); w.Write(Convert.ToInt64(v)); }
                else if (clase == 'f')
                {
                    var fecha = (DateTime)v;
                    w.Write((byte)8); w.Write((fecha.Date - Base).Days); w.Write((uint)(fecha.TimeOfDay.Ticks * 3 / 100000));
                }
                else if (clase == 'd')
                {
                    var d = (decimal)v;
                    var magnitud = new BigInteger(Math.Abs(d) * (decimal)Math.Pow(10, (int)columnas[i].NumericScale!)).ToByteArray();
                    Array.Resize(ref magnitud, 16);
                    w.Write((byte)17); w.Write((byte)(d < 0 ? 0 : 1)); w.Write(magnitud);
                }
                else
                {
                    var bytes = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture)!);
                    w.Write((ushort)bytes.Length); w.Write(bytes);
                }
            }
        }
        Done(0xFF, 0x10, filas);
    }

    // Transaction Manager request: 5 begin, 7 commit, 8 rollback, each with its ENVCHANGE (8, 9, 10).
    void Transaccion(BinaryReader r)
    {
        r.BaseStream.Position = r.ReadInt32();
        int pedido = r.ReadUInt16();
        var sql = pedido switch { 5 => "START TRANSACTION", 7 => "COMMIT", 8 => "ROLLBACK", _ => throw new NotSupportedException($"transaction request {pedido}") };
        using (var cmd = new MySqlCommand(sql, maria)) cmd.ExecuteNonQuery();
        Token(0xE3, () =>
        {
            if (pedido == 5) { w.Write((byte)8); w.Write((byte)8); w.Write(++transaccion); w.Write((byte)0); }
            else { w.Write((byte)(pedido + 2)); w.Write((byte)0); w.Write((byte)8); w.Write(transaccion); }
        });
        Done(0xFD, 0, 0);
    }

    void Token(byte tipo, Action cuerpo)
    {
        w.Write(tipo);
        long inicio = resp.Position;
        w.Write((ushort)0);
        cuerpo();
        long fin = resp.Position;
        resp.Position = inicio;
        w.Write((ushort)(fin - inicio - 2));
        resp.Position = fin;
    }

    void Cadena(string texto) { w.Write((byte)texto.Length); w.Write(Encoding.Unicode.GetBytes(texto)); }

    void Done(byte token, ushort estado, long filas) { w.Write(token); w.Write(estado); w.Write((ushort)0); w.Write(filas); }
}
