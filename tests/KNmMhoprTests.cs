using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KNmMhoprBD.Tests
{
    /// <summary>
    /// Drives a real KNmMhopr against the stand-in server, hosted here on a free loopback port.
    /// </summary>
    public class KNmMhoprTests
    {
        /// <summary>
        /// Static fields are initialized in textual order, so g_puerto is set before AbrirServidor
        /// reads it; swapping these two lines would open the host on port 0.
        /// </summary>
        private static readonly int g_puerto = PuertoLibre();
        private static ServiceHost g_host = AbrirServidor();

        /// <summary>
        /// Abrir makes the database only when none exists yet, so reopening keeps every table made
        /// so far, and it resets the accepted user and password to usuario/clave.
        /// </summary>
        private static ServiceHost AbrirServidor()
        {
            return ServidorApp.Abrir(g_puerto, "usuario", "clave");
        }

        /// <summary>
        /// Port 0 lets the system choose a free port. The listener is stopped right away so that
        /// the service host can bind that port.
        /// </summary>
        private static int PuertoLibre()
        {
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        private static KNmMhopr Nuevo()
        {
            KNmMhopr objKNmMhopr = new KNmMhopr();
            objKNmMhopr.Set_Appserver("localhost:" + g_puerto, "AppServer");
            return objKNmMhopr;
        }

        /// <summary>
        /// A 0 from login sets the stub session's user, which its Sesion check needs before any
        /// other operation.
        /// </summary>
        private static KNmMhopr Conectar()
        {
            KNmMhopr objKNmMhopr = Nuevo();
            object pDataOUT;
            string pStError;
            Assert.Equal(0, objKNmMhopr.ProgramLogin(new object[] { "usuario", "clave" }, out pDataOUT, out pStError));
            return objKNmMhopr;
        }

        /// <summary>
        /// Makes the view lenta, which keeps the server busy for seconds, and gives pObj's calls half a
        /// second.
        /// </summary>
        private static void Lento(KNmMhopr pObj)
        {
            // The view counts three copies of a 500-row sequence, 500 × 500 × 500 = 125,000,000
            // combinations. IF NOT EXISTS lets two tests create it on the shared database. The
            // next line reads the private field com through reflection and sets its
            // OperationTimeout.
            Filas(pObj, "CREATE VIEW IF NOT EXISTS lenta AS WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 500) SELECT count(*) AS n FROM c a, c b, c d");
            ((IContextChannel)typeof(KNmMhopr).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pObj)).OperationTimeout = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Abort drops open sessions without closing them, so a client's earlier login is gone on
        /// the new host, but its tables remain.
        /// </summary>
        private static void ReiniciarServidor()
        {
            g_host.Abort();
            g_host = AbrirServidor();
        }

        private static object[] Filas(KNmMhopr pObj, params object[] pDataIN)
        {
            object pDataOUT;
            string pStError;
            Assert.Equal(0, pObj.EjecutarSQL(pDataIN, out pDataOUT, out pStError));
            return (object[])pDataOUT;
        }

        /// <summary>
        /// Packets are the stub's WriteXml output with schema, so ReadXml restores column names and
        /// types.
        /// </summary>
        private static DataTable Leer(object pPaquete)
        {
            DataTable tabla = new DataTable();
            tabla.ReadXml(new MemoryStream((byte[])pPaquete));
            return tabla;
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElErrorDelServidor()
        {
            KNmMhopr objKNmMhopr = Nuevo();
            object pDataOUT;
            string pStError;
            // A wrong password gets 1 and the stub's message and leaves the session without a
            // user; the same object then logs in successfully.
            Assert.Equal(1, objKNmMhopr.ProgramLogin(new object[] { "usuario", "mala" }, out pDataOUT, out pStError));
            Assert.Equal("Usuario o clave incorrectos", pStError);
            Assert.Equal(0, objKNmMhopr.ProgramLogin(new object[] { "usuario", "clave" }, out pDataOUT, out pStError));
            Assert.Equal(new object[] { "usuario" }, (object[])pDataOUT);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaActual()
        {
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresa_LaEmpresaVuelvePrimeroEnGeneric()
        {
            KNmMhopr objKNmMhopr = Conectar();
            objKNmMhopr.AsignaEmpresa(new object[] { "E01" });
            object pDataOUT;
            // The stub's Generic returns the input count, here 2, and puts the assigned company
            // ahead of the inputs.
            Assert.Equal(2, objKNmMhopr.Generic(new object[] { "a", 5 }, out pDataOUT));
            Assert.Equal(new object[] { "E01", "a", 5 }, (object[])pDataOUT);
        }

        [Fact]
        public void ActualizarSalidas_GuardaLaSalidaDelUsuario()
        {
            KNmMhopr objKNmMhopr = Conectar();
            objKNmMhopr.ActualizarSalidas("PRG77");
            // Only this test writes PRG77 into salidas, the table Abrir creates, so exactly one
            // row is expected.
            object[] vArrFilas = Filas(objKNmMhopr, "SELECT usuario FROM salidas WHERE programa = @p1", "PRG77");
            Assert.Equal(new object[] { "usuario" }, (object[])Assert.Single(vArrFilas));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
        {
            object pDataOUT;
            Conectar().BuscarPathProgramaArreglo(new object[] { "nomina", "personal" }, "-x", "A", "007", out pDataOUT);
            object[] vArrRutas = (object[])pDataOUT;
            Assert.Equal(2, vArrRutas.Length);
            // EndsWith skips the current-directory prefix that the stub puts before each program
            // name.
            Assert.EndsWith("nomina.exe -x A 007", (string)vArrRutas[0]);
            Assert.EndsWith("personal.exe -x A 007", (string)vArrRutas[1]);
        }

        [Fact]
        public void GenerarRMT_DevuelveElNumeroDeDatos()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_EjecutaConValoresODevuelveElError()
        {
            KNmMhopr objKNmMhopr = Conectar();
            Filas(objKNmMhopr, "CREATE TABLE sql1 (id INTEGER, nombre TEXT)");
            Filas(objKNmMhopr, "INSERT INTO sql1 VALUES (@p1, @p2)", 7, "siete");
            // SQLite gives INTEGER back as long, so 7 is compared as 7L.
            Assert.Equal(new object[] { 7L, "siete" }, (object[])Assert.Single(Filas(objKNmMhopr, "SELECT * FROM sql1")));
            object pDataOUT;
            string pStError;
            // The syntax error comes back as a return of 1 with the message, not as an exception.
            Assert.Equal(1, objKNmMhopr.EjecutarSQL(new object[] { "SELEC 1" }, out pDataOUT, out pStError));
            Assert.Contains("syntax error", pStError);

            // A timeout after the server ran the SQL does not run it again.
            Lento(objKNmMhopr);
            // The server keeps running the insert after the client gives up. lenta has one row, so
            // the insert adds one row, and 7 plus that row makes 2; a repeated insert would make
            // 3. The count runs through a fresh object and waits on the stub's lock on the
            // connection until the slow insert ends.
            Assert.Throws<COMException>(() => objKNmMhopr.EjecutarSQL(new object[] { "INSERT INTO sql1 SELECT n, 'lenta' FROM lenta" }, out pDataOUT, out pStError));
            Assert.Equal(new object[] { 2L }, (object[])Assert.Single(Filas(Conectar(), "SELECT count(*) FROM sql1")));
        }

        [Fact]
        public void LecturasDelProveedor()
        {
            KNmMhopr objKNmMhopr = Conectar();
            Filas(objKNmMhopr, "CREATE TABLE lectura (id INTEGER, nombre TEXT)");
            Filas(objKNmMhopr, "INSERT INTO lectura VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')");
            // Contains, because other tests add their own tables to the shared list.
            Assert.Contains("lectura", ((string)objKNmMhopr.AS_GetProviderNames()).Split(';'));
            object vOwner = null;
            Assert.Equal("id;nombre", objKNmMhopr.AS_GetParams("lectura", ref vOwner));

            int liRecsOut;
            object vParams = DBNull.Value;
            // The stub removes rows from index Count until Count rows remain: of 3 rows, index 2
            // ("tres") goes, and RecsOut is 2.
            DataTable tabla = Leer(objKNmMhopr.AS_GetRecords("lectura", 2, out liRecsOut, 0, null, ref vParams, ref vOwner));
            Assert.Equal(2, liRecsOut);
            Assert.Equal(2, tabla.Rows.Count);
            // Rows of a new table get rowids 1, 2, 3 in insertion order, so rowid 2 is "dos".
            Assert.Equal("dos", Leer(objKNmMhopr.AS_RowRequest("lectura", 2, 0, ref vOwner)).Rows[0]["nombre"]);
            Assert.Equal("a;b", objKNmMhopr.AS_DataRequest("lectura", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_GetRecords_UnPaqueteDeMasDe64KBVuelve()
        {
            KNmMhopr objKNmMhopr = Conectar();
            // 3000 rows make an XML packet with schema above 65,536 bytes, and a Count of -1 keeps
            // every row.
            Filas(objKNmMhopr, "CREATE TABLE grande AS WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 3000) SELECT x FROM c");
            int liRecsOut;
            object vParams = DBNull.Value;
            object vOwner = null;
            Assert.True(((byte[])objKNmMhopr.AS_GetRecords("grande", -1, out liRecsOut, 0, null, ref vParams, ref vOwner)).Length > 65536);
        }

        [Fact]
        public void EscriturasDelProveedor()
        {
            KNmMhopr objKNmMhopr = Conectar();
            Filas(objKNmMhopr, "CREATE TABLE escritura (id INTEGER, nombre TEXT)");
            DataTable delta = new DataTable("Datos");
            delta.Columns.Add("id", typeof(long));
            delta.Columns.Add("nombre", typeof(string));
            delta.Rows.Add(1L, "uno");
            delta.Rows.Add(2L, "dos");
            MemoryStream flujo = new MemoryStream();
            delta.WriteXml(flujo, XmlWriteMode.WriteSchema);
            int liErrores;
            object vOwner = null;
            // MaxErrors -1 sets no error limit. The stub returns null when every row went in, and
            // the test expects DBNull.Value from the client.
            Assert.Equal(DBNull.Value, objKNmMhopr.AS_ApplyUpdates("escritura", flujo.ToArray(), -1, out liErrores, ref vOwner));

            // A single value rather than an array; the stub wraps it as @p1, so only id 1 is
            // deleted.
            object vParams = 1L;
            objKNmMhopr.AS_Execute("escritura", "DELETE FROM escritura WHERE id = @p1", ref vParams, ref vOwner);
            int liRecsOut;
            vParams = DBNull.Value;
            // An empty CommandText makes the stub select the whole provider table.
            DataTable tabla = Leer(objKNmMhopr.AS_GetRecords("escritura", -1, out liRecsOut, 0, "", ref vParams, ref vOwner));
            Assert.Equal("dos", ((DataRow)Assert.Single(tabla.Rows))["nombre"]);

            // A timeout after the server applied the rows does not send them again.
            Lento(objKNmMhopr);
            // The trigger reads lenta once per inserted row, so applying both rows lasts far
            // beyond half a second. The table then holds "dos" plus the two rows, 3; sending them
            // again would make 5.
            Filas(objKNmMhopr, "CREATE TRIGGER lenta_despues AFTER INSERT ON escritura BEGIN SELECT n FROM lenta; END");
            Assert.Throws<COMException>(() => objKNmMhopr.AS_ApplyUpdates("escritura", flujo.ToArray(), -1, out liErrores, ref vOwner));
            Assert.Equal(new object[] { 3L }, (object[])Assert.Single(Filas(Conectar(), "SELECT count(*) FROM escritura")));
        }

        [Fact]
        public void ConexionCaida_AS_GetRecordsReintentaYGenericNo()
        {
            KNmMhopr objKNmMhopr = Conectar();
            ReiniciarServidor();
            int liRecsOut;
            object vParams = DBNull.Value;
            object vOwner = null;
            // The custom SQL replaces the provider table, so 1+1 comes back as 2L even though the
            // new host's session has no user yet.
            Assert.Equal(2L, Leer(objKNmMhopr.AS_GetRecords("salidas", -1, out liRecsOut, 0, "SELECT 1+1 AS n", ref vParams, ref vOwner)).Rows[0]["n"]);
            ReiniciarServidor();
            object pDataOUT;
            COMException expCom = Assert.Throws<COMException>(() => objKNmMhopr.Generic(new object[] { "a" }, out pDataOUT));
            // Generic is expected to fail after the second restart rather than be retried, and its
            // message must carry this text.
            Assert.Contains("El tiempo de inactividad ha sido superado", expCom.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmMhopr objKNmMhopr = Conectar();
            objKNmMhopr.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => objKNmMhopr.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuTexto()
        {
            KNmMhopr objKNmMhopr = Nuevo();
            // The stub fills in the operation name through CallerMemberName, and the test expects
            // the fault text verbatim as the COMException's message.
            Assert.Equal("Debe iniciar sesion antes de BuscarFechaServidor", Assert.Throws<COMException>(() => objKNmMhopr.BuscarFechaServidor()).Message);
            objKNmMhopr = Conectar();
            object vParams = null;
            object vOwner = null;
            // AS_Execute has no error output, so the syntax error surfaces as a COMException,
            // unlike EjecutarSQL, which returned 1.
            Assert.Contains("syntax error", Assert.Throws<COMException>(() => objKNmMhopr.AS_Execute("x", "DELET x", ref vParams, ref vOwner)).Message);
        }

        [Fact]
        public void ProgramLogin_SinServidorDevuelveCeroConElMensaje()
        {
            KNmMhopr objKNmMhopr = Conectar();
            g_host.Abort();
            object pDataOUT;
            string pStError;
            try
            {
                // With the host gone, login is still expected to return 0, with a non-empty
                // message explaining the failure.
                Assert.Equal(0, objKNmMhopr.ProgramLogin(new object[] { "usuario", "clave" }, out pDataOUT, out pStError));
                Assert.False(string.IsNullOrEmpty(pStError));
            }
            finally
            {
                // The host is reopened in finally so that later tests sharing g_host have a server
                // even if an assert here fails.
                g_host = AbrirServidor();
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_SinArregloDaCOMException()
        {
            object pDataOUT;
            // A plain string is passed where the other test passes an array, and a COMException is
            // expected.
            Assert.Throws<COMException>(() => Conectar().BuscarPathProgramaArreglo("nomina", "", "", "", out pDataOUT));
        }
    }
}
