/*
 * Exposes the WCF IAppServerWcf service to COM clients as both IKNmMhopr and Midas.IAppServer,
 * forwarding every call over the single channel held in com. Set_Appserver must run first to build
 * that channel, and ProgramLogin records the login input that InicializaServer replays when it
 * rebuilds the channel. Each method turns COM variants such as DBNull, single values and untyped
 * arrays into the typed arrays the contract expects. Failures inside each call become a
 * COMException whose text depends on the exception kind. A few methods recover from a
 * communication error by reconnecting, logging in again and repeating the call once; the rest
 * report it with the inactivity Message.
 */
using System;
using System.ServiceModel;
using System.Data.Common;
using System.Data.Sql;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmMhoprBD
{
    [ComVisible(true)]
    [Guid("5AB924B4-3262-4AEF-A83A-77FAB5174752")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmMhoprBD.KNmMhopr")]
    public class KNmMhopr : IKNmMhopr, Midas.IAppServer, IDisposable
    {
        
        /// <summary>
        /// Channel to the service, replaced on each Set_Appserver call. Until that first runs it is
        /// null, and each forwarding call fails with a NullReferenceException that its catch-all
        /// clause wraps as a COMException.
        /// </summary>
        private ServiceReference.IAppServerWcf com;
        /// <summary>
        /// Last input given to ProgramLogin, kept so InicializaServer can log in again on a rebuilt
        /// channel with the same data.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two receive the output and error text of that repeated login. Only g_Txterror is
        /// read, as the COMException text when the login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// pStServidor and pStServicio are kept so InicializaServer can rebuild the channel with the
        /// same arguments.
        /// </summary>
        private string g_stServidor;
        private string g_stServicio;

        /// <summary>
        /// Text appended after the exception type name when a call times out, and in most
        /// non-retrying methods also when a communication error occurs.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmMhopr()
        {

        }


        /// <summary>
        /// Rebuilds the channel from the stored server and service, then logs in again with
        /// g_data_in; a return of 1 becomes a COMException carrying the server's error text.
        /// ProgramLogin returns 0 on a communication or timeout error, so such a failure here does
        /// not throw, and the caller's retry still goes ahead on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_stServidor, g_stServicio);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }

        }

        #region IAppserver Members

        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            g_stServidor = pStServidor;
            g_stServicio = pStServicio;
            // The old channel is aborted rather than closed, so replacing a channel that is
            // already faulted does not throw.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<ServiceReference.IAppServerWcf>(pStServidor, pStServicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// FaultException derives from CommunicationException, so its catch must stay first; moving
        /// it later would make server faults trigger a reconnect. TimeoutException is not a
        /// CommunicationException, so it needs its own clause. A timeout is reported with Message and
        /// not retried, since the server may already have applied the Delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object vResultado;

            try
            {
                vResultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a null
                // variant rather than an empty one.
                if (vResultado == null)
                {
                    return DBNull.Value;
                }
                return vResultado;
            }
            catch (FaultException expFault)
            {
                throw new COMException(expFault.Message);
            }
            catch (CommunicationException)
            {
                
                // Reconnects, logs in again and repeats the call once. If the repeat fails, its
                // exception leaves unwrapped, because exceptions thrown inside a catch block are
                // not handled by its sibling clauses.
                InicializaServer();
                vResultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (vResultado == null)
                {
                    return DBNull.Value;
                }
                return vResultado;
            }
            catch (TimeoutException expTime)
            {
                // The type name and Message are joined with no separator.
                throw new COMException(expTime.GetType().FullName + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }

        /// <summary>
        /// Unlike AS_ApplyUpdates, this method also handles a timeout by reconnecting and repeating
        /// the call once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull becomes an empty string, which the next step wraps, so the server receives {
            // "" } rather than a DBNull element.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] vArrParams;
            // An array from COM is passed as it is. Any other single value, including null, is
            // wrapped as a one-element array; for example, Params = 5 is sent as { 5 }.
            if (Params is object[])
            {
                vArrParams = (object[])Params;
            }
            else
            {
                vArrParams = new object[1] { Params };
            }
            object vResultado;

            try
            {
                
                vResultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vArrParams, ref OwnerData);
                // Params is reset to an empty string after each successful call, so the values the
                // server writes back into vArrParams are not handed to the COM caller.
                Params = "";
                return vResultado;
            }
            catch (FaultException expFault)
            {
                throw new COMException(expFault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The same CommandText and vArrParams are sent again on the new channel after the
                // repeated login.
                vResultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vArrParams, ref OwnerData);
                Params = "";
                return vResultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                vResultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vArrParams, ref OwnerData);
                Params = "";
                return vResultado;
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] vArrParams;
            // Any non-DBNull Data must already be an object array. The cast sits before the try,
            // so an InvalidCastException reaches the caller without COMException wrapping, and
            // DBNull is sent as { "" }.
            if (!(Data is DBNull))
            {
                vArrParams = (object[])Data;
            }
            else
            {
                vArrParams = new object[1] { "" };
            }
            try
            {
                return com.AS_DataRequest(ProviderName, vArrParams);
            }
            catch (FaultException expFault)
            {
                throw new COMException(expFault.Message);
            }
            catch (CommunicationException)
            {
                // One reconnect, repeated login and retry, as in AS_ApplyUpdates.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vArrParams);
            }
            catch (TimeoutException expTime)
            {
                throw new COMException(expTime.GetType().FullName + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // The provider list is returned as the service sends it, without the
                // null-to-DBNull mapping that AS_ApplyUpdates applies.
                return com.AS_GetProviderNames();
            }
            catch (FaultException expFault)
            {
                throw new COMException(expFault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException expTime)
            {
                throw new COMException(expTime.GetType().FullName + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData goes by ref, so whatever the service sets is passed back to the COM
                // caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException expFault)
            {
                throw new COMException(expFault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException expTime)
            {
                throw new COMException(expTime.GetType().FullName + Message);
            }
            catch (Exception exp)
            {

                throw new COMException(exp.GetType().FullName + exp.Message);
            }
            
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is forwarded untouched, with no DBNull or array conversion.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException expFault)
            {
                throw new COMException(expFault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException expTime)
            {
                throw new COMException(expTime.GetType().FullName + Message);
            }
            catch (Exception exp)
            {

                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }

        /// <summary>
        /// Unlike the other IAppServer members, a communication error here is not retried and is
        /// reported with its own message instead of Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
             
            }
            catch (FaultException expFault)
            {
                throw new COMException(expFault.Message);
            }
            catch (CommunicationException expCom)
            {
                throw new COMException(expCom.Message);
            }
            catch (TimeoutException expTime)
            {
                throw new COMException(expTime.GetType().FullName + Message);
            }
            catch (Exception exp)
            {

                throw new COMException(exp.GetType().FullName + exp.Message);
            }
            
        }
        #endregion
        #region IDisposable Members
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel can only be aborted, since Close on it throws; any other state
                // gets a graceful Close. com is not cleared here.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #endregion

        #region IKNmMhopr Members

        /// <summary>
        /// The login result comes from the server, and InicializaServer treats a return of 1 as
        /// failure. A communication error or timeout does not throw: the method returns 0, sets
        /// p_data_out to 0 and puts the exception text in p_txtError, so a return of 0 alone does
        /// not show that the server was reached.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast, so even input that fails the cast becomes
                // the data InicializaServer later replays.
                g_data_in = p_data_in;
                object[] vArrDataIN = (object[])p_data_in;
                object[] vArrDataOUT;
                int valor = com.ProgramLogin(vArrDataIN, out vArrDataOUT, out  p_txtError);
                p_data_out = vArrDataOUT;
                return valor;
            }
            catch (FaultException expFault)
            {
                throw new COMException(expFault.Message);
            }
            catch (CommunicationException expCom)
            {
                p_data_out = 0;
                p_txtError = expCom.Message;
                return 0 ;
            }
            catch (TimeoutException expTime)
            {
                p_data_out = 0;
                p_txtError = expTime.Message;
                return 0;
            }
            catch (Exception exp)
            {

                throw new COMException(exp.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] vArrDataIN;
            // DBNull is sent as { "" }. Any other input must be an object array, and because this
            // cast is outside the try, an InvalidCastException passes through unwrapped.
            if (pDataIN is DBNull)
            {
                vArrDataIN = new object[1] { "" };
            }
            else
            {
                vArrDataIN = (object[])pDataIN;
            }

            try
            {
                object[] vArrDataOUT;
                int valor = com.Generic(vArrDataIN, out vArrDataOUT);  
                pDataOUT = vArrDataOUT;
                return valor;
                
            }
            catch (FaultException expFault)
            {
                throw new COMException(expFault.Message);
            }
            catch (CommunicationException expCom)
            {
                // Generic does not reconnect. A dropped channel is reported as the exception type
                // name followed directly by Message, for example
                // System.ServiceModel.CommunicationObjectFaultedException and then the inactivity
                // text.
                throw new COMException(expCom.GetType().FullName + Message);

            }
            catch (TimeoutException expTime)
            {
                throw new COMException(expTime.GetType().FullName + Message);

            }
            catch (Exception exp)
            {

                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException expFault)
            {
                throw new COMException(expFault.Message);
                 
            }
            catch (CommunicationException expCom)
            {
                // Two spaces separate the type name from the text, giving for example
                // System.TimeoutException, two spaces, then Message; Generic and the IAppServer
                // members use no separator.
                throw new COMException(expCom.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException expTime)
            {
                throw new COMException(expTime.GetType().FullName + "  " + Message);

            }
            catch (Exception exp)
            {

                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The program code is forwarded with no retry, so after a dropped channel the COM
                // caller must call Set_Appserver and ProgramLogin again.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException expFault)
            {
                throw new COMException(expFault.Message);

            }
            catch (CommunicationException expCom)
            {
                throw new COMException(expCom.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException expTime)
            {
                throw new COMException(expTime.GetType().FullName + "  " + Message);

            }
            catch (Exception exp)
            {

                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so input that is not an object array becomes a
                // COMException prefixed with System.InvalidCastException, unlike in Generic.
                object[] vArrPrograma = (object[])pArrPrograma;
                object[] vArrDatOUT;
                com.BuscarPathProgramaArreglo(vArrPrograma, pStParams, pStTipUsua, pStCodUsua, out vArrDatOUT);
                pDataOUT = vArrDatOUT;
            }
            catch (FaultException expFault)
            {
                throw new COMException(expFault.Message);

            }
            catch (CommunicationException expCom)
            {
                throw new COMException(expCom.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException expTime)
            {
                throw new COMException(expTime.GetType().FullName + "  " + Message);

            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast is inside the try here too, so a bad input is wrapped the same way as
                // in BuscarPathProgramaArreglo.
                object[] vArrdatIN = (object[]) pDataIN;
                return com.GenerarRMT(vArrdatIN);
            }
            catch (FaultException expFault)
            {
                throw new COMException(expFault.Message);

            }
            catch (CommunicationException expCom)
            {
                throw new COMException(expCom.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException expTime)
            {
                throw new COMException(expTime.GetType().FullName + "  " + Message);

            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same in-try cast, so an InvalidCastException also comes back as a COMException.
                object[] vArrDataIn = (object[])pDataIN;
                com.AsignaEmpresa(vArrDataIn);
            }
            catch (FaultException expFault)
            {
                throw new COMException(expFault.Message);

            }
            catch (CommunicationException expCom)
            {
                throw new COMException(expCom.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException expTime)
            {
                throw new COMException(expTime.GetType().FullName + "  " + Message);

            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        /// <summary>
        /// Same retry pattern as AS_ApplyUpdates: one reconnect, log in again and retry after a
        /// communication error; a timeout is reported with Message, since the server may already
        /// have run the SQL. An error from the retry propagates without COMException wrapping.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {

            object[] vArrDataIN;
            object[] vArrDataOUT;
            int retorno;

            try
            {
                vArrDataIN = (object[])pDataIN;
                retorno = com.EjecutarSQL(vArrDataIN, out vArrDataOUT, out pStError);
                pDataOUT = vArrDataOUT;
                return retorno;

            }
            catch (FaultException expFault)
            {
                throw new COMException(expFault.Message);

            }
            catch (CommunicationException)
            {
                InicializaServer();
                // C# treats vArrDataIN as unassigned inside the catch, so it is cast again before
                // the retry.
                vArrDataIN = (object[])pDataIN;
                retorno = com.EjecutarSQL(vArrDataIN, out vArrDataOUT, out pStError);
                pDataOUT = vArrDataOUT;
                return retorno;

            }
            catch (TimeoutException expTime)
            {
                throw new COMException(expTime.GetType().FullName + "  " + Message);

            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }

        }

        #endregion
    }
}
