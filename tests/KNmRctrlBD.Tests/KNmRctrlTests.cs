/*
 * Exercises KNmRctrl end to end against a live AppServer process. xUnit builds a new instance for
 * each test, so each test starts its own Servidor, points the client at it in the constructor, and
 * in Dispose closes the client before killing the server. The helpers log in as ADMIN, run SQL
 * through EjecutarSQL and flatten rows to "a|b" strings. They also build deltas in the
 * WriteXml-with-schema form the server reads, and parse returned packets back into rows. Tests of
 * the AS_ calls create their own tables first. Several tests pin down how failures surface: server
 * errors and timeouts arrive as COMException carrying the server's text, and DBNull arguments
 * reach the server as empty strings.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmRctrlBD.Tests
{
    // Each test has its own server: Mono's listener loses a client that connects while the server
    // is still closing the session of the client before.
    public class KNmRctrlTests : IDisposable
    {
        /// <summary>
        /// Field initializers run in declaration order, so the server is running and Puerto is
        /// known before the constructor gives the client its address.
        /// </summary>
        readonly Servidor servidor = new Servidor();
        readonly KNmRctrl cliente = new KNmRctrl();

        public KNmRctrlTests()
        {
            cliente.Set_Appserver("localhost:" + servidor.Puerto, "KNmRctrlWCF");
        }

        /// <summary>
        /// The client is disposed while its server still runs, and only then is the process killed.
        /// </summary>
        public void Dispose()
        {
            cliente.Dispose();
            servidor.Dispose();
        }

        /// <summary>
        /// ProgramLogin also makes the server remember ADMIN for the session; ActualizarSalidas,
        /// GenerarRMT and AsignaEmpresa write that user.
        /// </summary>
        static void Entrar(KNmRctrl cliente)
        {
            object datos;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ADMIN", "kactus" }, out datos, out error));
        }

        static object[] Sql(KNmRctrl cliente, params object[] sqlYValores)
        {
            object datos;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(sqlYValores, out datos, out error));
            return ((object[])datos).Cast<object[]>().Select(f => (object)string.Join("|", f)).ToArray();
        }

        /// <summary>
        /// Makes rows E1/Ana, E2/Luis and a row with an empty code, ''/Nadie.
        /// UnDBNullSeEnviaComoTextoVacio relies on that empty code.
        /// </summary>
        void ConTabla(string tabla)
        {
            Entrar(cliente);
            Sql(cliente, "CREATE TABLE " + tabla + " (codigo TEXT, nombre TEXT)");
            Sql(cliente, "INSERT INTO " + tabla + " VALUES (@p1, 'Ana'), (@p2, 'Luis'), ('', 'Nadie')", "E1", "E2");
        }

        /// <summary>
        /// Builds the string AS_ApplyUpdates expects: codigo/nombre rows written with their schema.
        /// The server reads them back with ReadXml and inserts them column by column.
        /// </summary>
        static string Delta(params object[][] filas)
        {
            var delta = new DataTable("Datos");
            delta.Columns.Add("codigo");
            delta.Columns.Add("nombre");
            foreach (object[] fila in filas)
                delta.Rows.Add(fila);
            var texto = new StringWriter();
            delta.WriteXml(texto, XmlWriteMode.WriteSchema);
            return texto.ToString();
        }

        /// <summary>
        /// Reverses the server's packet: ReadXml rebuilds the table from the embedded schema, and
        /// each row becomes its values joined by "|".
        /// </summary>
        static string[] Filas(object paquete)
        {
            var tabla = new DataTable();
            tabla.ReadXml(new StringReader((string)paquete));
            return tabla.Rows.Cast<DataRow>().Select(f => string.Join("|", f.ItemArray)).ToArray();
        }

        [Fact]
        public void Set_AppserverConectaYDisposeLiberaElCanal()
        {
            // A first successful call shows the channel worked, so the COMException after Dispose
            // comes from the released channel and not from a bad connection.
            cliente.BuscarFechaServidor();
            cliente.Dispose();
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLoginDevuelveUsuarioYEmpresa()
        {
            object datos;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ADMIN", "kactus" }, out datos, out error));
            // The server answers with the usuarios row's codigo and empresa, so two values come
            // back, user code first.
            Assert.Equal("ADMIN", ((object[])datos)[0]);
            Assert.Equal(2, ((object[])datos).Length);
        }

        [Fact]
        public void AS_ApplyUpdatesGuardaLoQueAS_GetRecordsDevuelve()
        {
            Entrar(cliente);
            Sql(cliente, "CREATE TABLE altas (codigo TEXT, nombre TEXT)");
            int errores;
            object dueno = "D";
            // With no failed rows the server returns null, which the client is expected to hand
            // back as DBNull.Value. With MaxErrors 0, the server stops after the first failed row.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("altas", Delta(new object[] { "A1", "Ana" }, new object[] { "A2", "Luis" }), 0, out errores, ref dueno));
            Assert.Equal(0, errores);

            int cuantos;
            object parametros = new object[0];
            // A Count of -1 reads every row. The server selects the whole table only when
            // CommandText is "", so this passes only if the client sends null as "".
            object paquete = cliente.AS_GetRecords("altas", -1, out cuantos, 0, null, ref parametros, ref dueno);
            Assert.Equal(2, cuantos);
            Assert.Equal(new[] { "A1|Ana", "A2|Luis" }, Filas(paquete));
            // OwnerData passed by ref comes back unchanged.
            Assert.Equal("D", dueno);
        }

        [Fact]
        public void UnaEscrituraQueVenceElTiempoNoSeRepite()
        {
            Entrar(cliente);
            // A trigger makes each insert into lentas outlast the client's one-minute timeout; the
            // server still saves the row.
            Sql(cliente, "CREATE TABLE vueltas (x)");
            // A recursive CTE fills vueltas with 2000 rows, so a three-way cross join offers up to
            // 2000³ = 8,000,000,000 rows. The LIMIT in cuenta then sets how long a count runs.
            Sql(cliente, "INSERT INTO vueltas WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 2000) SELECT x FROM c");
            string cuenta = "SELECT count(*) FROM (SELECT 1 FROM vueltas a, vueltas b, vueltas c LIMIT {0})";
            var reloj = Stopwatch.StartNew();
            Sql(cliente, string.Format(cuenta, 50000000));
            // Scales the measured run to about 80 seconds, past the one-minute timeout. For
            // example, if 50,000,000 rows took 2,000 ms, the limit is 50,000,000 × 80,000 / 2,000
            // = 2,000,000,000. The 50000000L keeps the 4×10¹² product from overflowing int.
            long ochentaSegundos = 50000000L * 80000 / reloj.ElapsedMilliseconds;
            Sql(cliente, "CREATE TABLE lentas (codigo TEXT, nombre TEXT)");
            // The trigger runs the long count on every insert into lentas.
            Sql(cliente, "CREATE TRIGGER lento AFTER INSERT ON lentas BEGIN " + string.Format(cuenta, ochentaSegundos) + "; END");

            object datos;
            string error;
            // On a timeout, EjecutarSQL throws rather than returning error text through pStError.
            var falla = Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "INSERT INTO lentas VALUES ('S1', 'Ana')" }, out datos, out error));
            Assert.Contains("El tiempo de inactividad ha sido superado", falla.Message);
            int errores;
            object dueno = null;
            falla = Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("lentas", Delta(new object[] { "A1", "Luis" }), 0, out errores, ref dueno));
            Assert.Contains("El tiempo de inactividad ha sido superado", falla.Message);
            // One copy of each row shows that neither timed-out write was sent again after the
            // client reconnected.
            Assert.Equal(new object[] { "S1|Ana", "A1|Luis" }, Sql(cliente, "SELECT * FROM lentas"));
        }

        [Fact]
        public void AS_GetProviderNamesYAS_GetParamsDescribenLasTablas()
        {
            Entrar(cliente);
            object dueno = null;
            Assert.Contains("programas", ((string)cliente.AS_GetProviderNames()).Split(','));
            // AS_GetParams lists a table's column names in order, and programas has codigo then
            // path.
            Assert.Equal("codigo,path", cliente.AS_GetParams("programas", ref dueno));
        }

        [Fact]
        public void AS_RowRequestDevuelveLaFila()
        {
            ConTabla("filas");
            object dueno = null;
            // AS_RowRequest matches Row against the table's first column, here codigo.
            Assert.Equal(new[] { "E2|Luis" }, Filas(cliente.AS_RowRequest("filas", "E2", 0, ref dueno)));
        }

        [Fact]
        public void AS_DataRequestCuentaLasFilasPedidas()
        {
            ConTabla("pedidos");
            // Counts rows whose first column is in the list: E1 and E2 exist and E9 does not,
            // giving 2. The count comes back as a long, hence 2L.
            Assert.Equal(2L, cliente.AS_DataRequest("pedidos", new object[] { "E1", "E2", "E9" }));
        }

        [Fact]
        public void AS_ExecuteCambiaLosDatos()
        {
            ConTabla("cambios");
            object codigo = "E1", dueno = null;
            // The single Params object is bound as @p1, so codigo picks the row to change.
            cliente.AS_Execute("cambios", "UPDATE cambios SET nombre = 'Eva' WHERE codigo = @p1", ref codigo, ref dueno);
            Assert.Equal(new object[] { "Eva" }, Sql(cliente, "SELECT nombre FROM cambios WHERE codigo = 'E1'"));
        }

        [Fact]
        public void GenericDevuelveLosDatos()
        {
            Entrar(cliente);
            object salida;
            // The server echoes the array and returns its length.
            Assert.Equal(2, cliente.Generic(new object[] { 7, "x" }, out salida));
            Assert.Equal(new object[] { 7, "x" }, salida);
        }

        [Fact]
        public void BuscarFechaServidorDevuelveLaFechaActual()
        {
            Entrar(cliente);
            // Server and test run on the same machine, so the dates should lie within a minute of
            // each other.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRegistraLaSalida()
        {
            Entrar(cliente);
            cliente.ActualizarSalidas("NMCONTROL");
            // The user comes from the session's login, not from the call's arguments.
            Assert.Contains("NMCONTROL|ADMIN", Sql(cliente, "SELECT programa, usuario FROM salidas"));
        }

        [Fact]
        public void BuscarPathProgramaArregloDevuelveLasRutas()
        {
            Entrar(cliente);
            object rutas;
            cliente.BuscarPathProgramaArreglo(new object[] { "NMNOMINA", "NADA" }, "", "", "ADMIN", out rutas);
            // An unknown code gives an empty string, so each output position still matches its
            // input code.
            Assert.Equal(new object[] { @"C:\Kactus\NmNomina.exe", "" }, rutas);
        }

        [Fact]
        public void GenerarRMTGuardaCadaDato()
        {
            Entrar(cliente);
            // One rmt row per element, each tagged with the logged-in user; the return value is
            // the element count.
            Assert.Equal(2, cliente.GenerarRMT(new object[] { "r1", "r2" }));
            Assert.Equal(new object[] { "r1|ADMIN", "r2|ADMIN" }, Sql(cliente, "SELECT dato, usuario FROM rmt"));
        }

        [Fact]
        public void AsignaEmpresaCambiaLaEmpresaDelUsuario()
        {
            Entrar(cliente);
            // Sets the empresa of the logged-in user to the first element.
            cliente.AsignaEmpresa(new object[] { "7" });
            Assert.Equal(new object[] { "7" }, Sql(cliente, "SELECT empresa FROM usuarios WHERE codigo = @p1", "ADMIN"));
        }

        [Fact]
        public void EjecutarSQLDevuelveLasFilas()
        {
            Entrar(cliente);
            Assert.Equal(new object[] { @"NMCONTROL|C:\Kactus\NmControl.exe" },
                Sql(cliente, "SELECT codigo, path FROM programas WHERE codigo = @p1", "NMCONTROL"));
        }

        [Fact]
        public void LosErroresDelServidorLleganConSuTexto()
        {
            object datos;
            string error;
            // A wrong password is an ordinary result, code 1 with the server's text, not an
            // exception.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ADMIN", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave incorrectos", error);

            object dueno = null;
            // Selecting from a missing table fails inside the server, and the fault's detail
            // carries SQLite's message into the COMException.
            var falla = Assert.Throws<COMException>(() => cliente.AS_GetParams("noexiste", ref dueno));
            Assert.Contains("no such table: noexiste", falla.Message);
        }

        [Fact]
        public void SinSet_AppserverLasLlamadasFallanConCOMException()
        {
            // This client never gets Set_Appserver, so both the out-parameter calls and the AS_
            // calls must raise COMException.
            var sinCanal = new KNmRctrl();
            object datos;
            string error;
            Assert.Throws<COMException>(() => sinCanal.ProgramLogin(new object[] { "ADMIN", "kactus" }, out datos, out error));
            Assert.Throws<COMException>(() => sinCanal.AS_GetProviderNames());
        }

        [Fact]
        public void UnDBNullSeEnviaComoTextoVacio()
        {
            ConTabla("vacios");
            int cuantos;
            object parametros = DBNull.Value, dueno = null;
            // DBNull as Params reaches the server as "", which matches only the ''/Nadie row, and
            // the ref value comes back as "".
            object paquete = cliente.AS_GetRecords("vacios", -1, out cuantos, 0, "SELECT * FROM vacios WHERE codigo = @p1", ref parametros, ref dueno);
            Assert.Equal(new[] { "|Nadie" }, Filas(paquete));
            Assert.Equal("", parametros);

            object salida;
            // The client sends DBNull as a one-element array holding "", so Generic echoes it with
            // length 1.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
            // Counts rows whose codigo is "": only the Nadie row.
            Assert.Equal(1L, cliente.AS_DataRequest("vacios", DBNull.Value));
        }

        [Fact]
        public void TrasReiniciarElServidorSeVuelveAConectar()
        {
            Entrar(cliente);
            // The restart drops the session. AS_GetRecords is still expected to succeed against
            // the new process, whose starting data has two programas rows.
            servidor.Reiniciar();
            int cuantos;
            object parametros = DBNull.Value, dueno = null;
            cliente.AS_GetRecords("programas", -1, out cuantos, 0, "", ref parametros, ref dueno);
            Assert.Equal(2, cuantos);

            // EjecutarSQL connects again on a timeout but does not run the statement again.
            servidor.Reiniciar();
            object datos;
            string error;
            var vencida = Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "SELECT * FROM programas" }, out datos, out error));
            Assert.Contains("El tiempo de inactividad ha sido superado", vencida.Message);
            // After the timeout, the reconnected channel serves the next call.
            Assert.Equal(2, Sql(cliente, "SELECT * FROM programas").Length);

            // AS_GetProviderNames does not retry on a timeout.
            servidor.Reiniciar();
            var falla = Assert.Throws<COMException>(() => cliente.AS_GetProviderNames());
            Assert.Contains("El tiempo de inactividad ha sido superado", falla.Message);
        }
    }
}
