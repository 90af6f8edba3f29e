// Plays the desktop client: creates KNmMhopr and uses it through its interfaces, as a COM client would.
// Arguments: host:port, service name, user, password, SQL.
using System;
using KNmMhoprBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmMhopr objKNmMhopr = new KNmMhopr();
            IKNmMhopr objCliente = objKNmMhopr;
            Midas.IAppServer objAppServer = objKNmMhopr;
            // Set_Appserver gets host:port and the service name before ProgramLogin, in the same
            // order the tests use.
            objCliente.Set_Appserver(args[0], args[1]);
            object pDataOUT;
            string pStError;
            // User and password go as a two-element array, and 0 means the login was accepted.
            int liValor = objCliente.ProgramLogin(new object[] { args[2], args[3] }, out pDataOUT, out pStError);
            Console.WriteLine("ProgramLogin: " + liValor + " " + pStError);
            // The other calls need a logged-in session, and the stub server faults on them
            // otherwise.
            if (liValor == 0)
            {
                Console.WriteLine("Fecha del servidor: " + objCliente.BuscarFechaServidor());
                liValor = objCliente.EjecutarSQL(new object[] { args[4] }, out pDataOUT, out pStError);
                Console.WriteLine("EjecutarSQL: " + liValor + " " + pStError);
                // Each element of pDataOUT is cast to object[] and printed as one row of values.
                foreach (object[] vArrFila in (object[])pDataOUT)
                {
                    Console.WriteLine(string.Join(" | ", vArrFila));
                }
                Console.WriteLine("Proveedores: " + objAppServer.AS_GetProviderNames());
            }
            // After Dispose, calls on the object fail; the tests expect a COMException naming
            // ObjectDisposedException.
            objKNmMhopr.Dispose();
        }
    }
}
