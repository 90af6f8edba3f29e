// Stand-in for the application server, which can't be had here: serves the contract IAppServerWcf
// over net.tcp for one user and password, on one SQLite database in memory.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using KNmMhoprBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// Mono's WCF sends a FaultException's own text only with IncludeExceptionDetailInFaults.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorApp : IAppServerWcf
    {
        private static SqliteConnection g_conexion;
        private static string g_usuario;
        private static string g_clave;

        /// <summary>
        /// The session's logged-in user (null until ProgramLogin succeeds) and company.
        /// </summary>
        private string g_usuarioSesion;
        private object g_empresa;

        /// <summary>
        /// Serves the contract at net.tcp://localhost:pPuerto/AppServer for pUsuario and pClave. The
        /// database is made once for the whole process.
        /// </summary>
        public static ServiceHost Abrir(int pPuerto, string pUsuario, string pClave)
        {
            g_usuario = pUsuario;
            g_clave = pClave;
            if (g_conexion == null)
            {
                g_conexion = new SqliteConnection("Data Source=:memory:");
                g_conexion.Open();
                Consultar("CREATE TABLE salidas (programa TEXT, usuario TEXT, fecha DATETIME)");
            }
            NetTcpBinding enlace = new NetTcpBinding(SecurityMode.None);
            enlace.MaxReceivedMessageSize = int.MaxValue;
            enlace.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            ServiceHost host = new ServiceHost(typeof(ServidorApp));
            host.AddServiceEndpoint(typeof(IAppServerWcf), enlace, "net.tcp://localhost:" + pPuerto + "/AppServer");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("Sirviendo en net.tcp://localhost:" + args[0] + "/AppServer");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Runs pStSQL with pValores bound as @p1, @p2...; a database error becomes a fault with its
        /// message.
        /// </summary>
        private static DataTable Consultar(string pStSQL, params object[] pValores)
        {
            lock (g_conexion)
            {
                using (SqliteCommand comando = new SqliteCommand(pStSQL, g_conexion))
                {
                    for (int i = 0; i < pValores.Length; i++)
                    {
                        comando.Parameters.AddWithValue("@p" + (i + 1), pValores[i]);
                    }
                    DataTable tabla = new DataTable("Datos");
                    try
                    {
                        new SqliteDataAdapter(comando).Fill(tabla);
                    }
                    catch (SqliteException exp)
                    {
                        throw new FaultException(exp.Message);
                    }
                    return tabla;
                }
            }
        }

        /// <summary>
        /// A record packet: the UTF-8 bytes of the table's WriteXml with its schema.
        /// </summary>
        private static byte[] Paquete(DataTable pTabla)
        {
            MemoryStream flujo = new MemoryStream();
            pTabla.WriteXml(flujo, XmlWriteMode.WriteSchema);
            return flujo.ToArray();
        }

        private static string Identificador(string pStNombre)
        {
            return "\"" + pStNombre.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Prints the call, and faults while the session has no user.
        /// </summary>
        private void Sesion([CallerMemberName] string pStOperacion = null)
        {
            Console.WriteLine(DateTime.Now + " " + pStOperacion + " " + g_usuarioSesion);
            if (g_usuarioSesion == null)
            {
                throw new FaultException("Debe iniciar sesion antes de " + pStOperacion);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine(DateTime.Now + " ProgramLogin " + pDataIN[0]);
            if (pDataIN.Length == 2 && Equals(pDataIN[0], g_usuario) && Equals(pDataIN[1], g_clave))
            {
                g_usuarioSesion = g_usuario;
                pDataOUT = new object[] { g_usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave incorrectos";
            return 1;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            g_empresa = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[pDataIN.Length + 1];
            pDataOUT[0] = g_empresa;
            pDataIN.CopyTo(pDataOUT, 1);
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Consultar("INSERT INTO salidas (programa, usuario, fecha) VALUES (@p1, @p2, @p3)", pStCodProg, g_usuarioSesion, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                pDataOUT[i] = Path.Combine(Environment.CurrentDirectory, pArrPrograma[i] + ".exe") + " " + pStParams + " " + pStTipUsua + " " + pStCodUsua;
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            object[] vArrValores = new object[pDataIN.Length - 1];
            Array.Copy(pDataIN, 1, vArrValores, 0, vArrValores.Length);
            try
            {
                DataTable tabla = Consultar((string)pDataIN[0], vArrValores);
                pDataOUT = new object[tabla.Rows.Count];
                for (int i = 0; i < pDataOUT.Length; i++)
                {
                    pDataOUT[i] = Array.ConvertAll(tabla.Rows[i].ItemArray, valor => valor is DBNull ? null : valor);
                }
                pStError = "";
                return 0;
            }
            catch (FaultException exp)
            {
                pDataOUT = new object[0];
                pStError = exp.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            List<string> listNombres = new List<string>();
            foreach (DataRow fila in Consultar("SELECT name FROM sqlite_master WHERE type = 'table'").Rows)
            {
                listNombres.Add((string)fila[0]);
            }
            return string.Join(";", listNombres);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            List<string> listColumnas = new List<string>();
            foreach (DataColumn columna in Consultar("SELECT * FROM " + Identificador(ProviderName) + " LIMIT 0").Columns)
            {
                listColumnas.Add(columna.ColumnName);
            }
            return string.Join(";", listColumnas);
        }

        /// <summary>
        /// Params holding only "" (KNmMhopr's stand-in for none) binds nothing. A Count below 0
        /// returns every row.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            string stSQL = CommandText == "" ? "SELECT * FROM " + Identificador(ProviderName) : CommandText;
            object[] vArrValores = Params.Length == 1 && "".Equals(Params[0]) ? new object[0] : Params;
            DataTable tabla = Consultar(stSQL, vArrValores);
            while (Count >= 0 && tabla.Rows.Count > Count)
            {
                tabla.Rows.RemoveAt(Count);
            }
            RecsOut = tabla.Rows.Count;
            return Paquete(tabla);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Paquete(Consultar("SELECT * FROM " + Identificador(ProviderName) + " WHERE rowid = @p1", Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return string.Join(";", Data);
        }

        /// <summary>
        /// Inserts each row of the Delta packet into the provider's table. Returns null when every
        /// row went in, else the errors' messages.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            DataTable delta = new DataTable();
            delta.ReadXml(new MemoryStream((byte[])Delta));
            List<string> listColumnas = new List<string>();
            List<string> listParametros = new List<string>();
            foreach (DataColumn columna in delta.Columns)
            {
                listColumnas.Add(Identificador(columna.ColumnName));
                listParametros.Add("@p" + (listParametros.Count + 1));
            }
            string stSQL = "INSERT INTO " + Identificador(ProviderName) + " (" + string.Join(", ", listColumnas) + ") VALUES (" + string.Join(", ", listParametros) + ")";
            List<string> listErrores = new List<string>();
            foreach (DataRow fila in delta.Rows)
            {
                try
                {
                    Consultar(stSQL, fila.ItemArray);
                }
                catch (FaultException exp)
                {
                    listErrores.Add(exp.Message);
                    if (MaxErrors >= 0 && listErrores.Count >= MaxErrors)
                    {
                        break;
                    }
                }
            }
            ErrorCount = listErrores.Count;
            return listErrores.Count == 0 ? null : string.Join(";", listErrores);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Consultar(CommandText, Params == null ? new object[0] : Params as object[] ?? new object[] { Params });
        }
    }
}
