// Stand-in for the remote application server behind IKNmRctrlWCF, which cannot be had here. Started
// as "mono AppServer.exe PORT", it serves the contract at net.tcp://localhost:PORT/KNmRctrlWCF over
// an in-memory SQLite database made from AppServer.sql. A provider is a table, and a packet is rows
// written by DataTable.WriteXml with their schema.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmRctrlBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmRctrlWCF
    {
        static SqliteConnection db;
        string usuario;

        static void Main(string[] args)
        {
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.sql"));
            new SqliteCommand(script, db).ExecuteNonQuery();
            var host = new ServiceHost(typeof(AppServer));
            string direccion = "net.tcp://localhost:" + args[0] + "/KNmRctrlWCF";
            host.AddServiceEndpoint(typeof(IKNmRctrlWCF), new NetTcpBinding(SecurityMode.None), direccion);
            host.Open();
            Console.WriteLine("AppServer escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }

        // Runs sql with the values bound as @p1, @p2, ... and reads up to max rows (all when max < 0).
        static DataTable Consulta(string sql, IEnumerable<object> valores = null, int max = -1)
        {
            lock (db)
            using (var cmd = new SqliteCommand(sql, db))
            {
                int i = 0;
                foreach (object valor in valores ?? new object[0])
                    cmd.Parameters.AddWithValue("@p" + ++i, valor ?? DBNull.Value);
                var tabla = new DataTable("Datos");
                using (var reader = cmd.ExecuteReader())
                {
                    for (int c = 0; c < reader.FieldCount; c++)
                        tabla.Columns.Add(reader.GetName(c), reader.GetFieldType(c));
                    while ((max < 0 || tabla.Rows.Count < max) && reader.Read())
                    {
                        var fila = new object[reader.FieldCount];
                        reader.GetValues(fila);
                        tabla.Rows.Add(fila);
                    }
                }
                return tabla;
            }
        }

        static string Paquete(DataTable tabla)
        {
            var texto = new StringWriter();
            tabla.WriteXml(texto, XmlWriteMode.WriteSchema);
            return texto.ToString();
        }

        static string[] Columnas(string proveedor)
        {
            return Consulta("SELECT * FROM " + proveedor + " LIMIT 0").Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
        }

        static string Marcas(int cantidad)
        {
            return string.Join(", ", Enumerable.Range(1, cantidad).Select(i => "@p" + i));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var filas = Consulta("SELECT codigo, empresa FROM usuarios WHERE codigo = @p1 AND clave = @p2", pDataIN.Take(2));
            pDataOUT = null;
            pStError = null;
            if (filas.Rows.Count == 0)
            {
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = filas.Rows[0].ItemArray;
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = null;
            try
            {
                pDataOUT = Consulta((string)pDataIN[0], pDataIN.Skip(1)).Rows.Cast<DataRow>()
                    .Select(f => f.ItemArray.Select(v => v is DBNull ? null : v).ToArray()).ToArray<object>();
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Consulta("INSERT INTO salidas (programa, usuario, fecha) VALUES (@p1, @p2, @p3)", new object[] { pStCodProg, usuario, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo => Consulta("SELECT path FROM programas WHERE codigo = @p1", new[] { codigo })
                .Rows.Cast<DataRow>().Select(f => f[0]).FirstOrDefault() ?? "").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            foreach (object dato in pDataIN)
                Consulta("INSERT INTO rmt (dato, usuario) VALUES (@p1, @p2)", new[] { dato, usuario });
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Consulta("UPDATE usuarios SET empresa = @p1 WHERE codigo = @p2", new[] { pDataIN[0], usuario });
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Consulta("SELECT name FROM sqlite_master WHERE type = 'table'").Rows.Cast<DataRow>().Select(f => f[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var tabla = Consulta(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params, Count);
            RecsOut = tabla.Rows.Count;
            return Paquete(tabla);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var delta = new DataTable();
            delta.ReadXml(new StringReader((string)Delta));
            var columnas = delta.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            string sql = "INSERT INTO " + ProviderName + " (" + string.Join(", ", columnas) + ") VALUES (" + Marcas(columnas.Length) + ")";
            var errores = new List<string>();
            foreach (DataRow fila in delta.Rows)
            {
                if (MaxErrors >= 0 && errores.Count > MaxErrors)
                    break;
                try
                {
                    Consulta(sql, fila.ItemArray);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join(",", Columnas(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Paquete(Consulta("SELECT * FROM " + ProviderName + " WHERE " + Columnas(ProviderName)[0] + " = @p1", new[] { Row }));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Consulta("SELECT COUNT(*) FROM " + ProviderName + " WHERE " + Columnas(ProviderName)[0] + " IN (" + Marcas(Data.Length) + ")", Data).Rows[0][0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Consulta(CommandText, new[] { Params });
        }
    }
}
