/*
 * Exposes to COM callers a client that forwards each Midas-style AS_ data call and a set of
 * program-specific calls over a WCF channel to a remote session-based service. COM variants such
 * as DBNull and single values are turned into the object arrays the contract expects.
 * Set_Appserver has to run first to build the channel, and ProgramLogin records the login input
 * that InicializaServer replays whenever it rebuilds the channel after a connection loss or
 * timeout. Server faults, connection losses and timeouts all reach the caller as COMException,
 * except where a read call retries once on a rebuilt channel. Update and SQL calls rebuild the
 * channel but do not resend, and Dispose closes or aborts the current channel.
 */
using KactusDiscovery;
using System;
using System.Runtime.InteropServices;
using DataAccess.ServiceReference;
using System.ServiceModel;

namespace DataAccess
{
    /// <summary>
    /// Registered for COM with an AutoDual class interface, so late-bound callers can create it
    /// through the ProgId and early-bound callers can use the generated dual interface.
    /// </summary>
    [ComVisible(true), ClassInterfaceAttribute(ClassInterfaceType.AutoDual), ProgId("KNmRcpauBD.KNmRcpau")]
    [Guid("ACE6986B-046A-4A79-8820-0EAEA85CE23F")]
    public class AppServerClient : IAppServerClient, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy for the session-required contract; null until Set_Appserver runs. It is cast to
        /// IClientChannel whenever it is aborted or closed.
        /// </summary>
        private IAppServerService service = null;
        /// <summary>
        /// Inactivity text appended after the exception type name when a connection loss or timeout
        /// is reported to the COM caller.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last input given to ProgramLogin, replayed by InicializaServer on each rebuild;
        /// g_data_out and g_Txterror receive that replayed login's outputs.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer so a rebuilt
        /// channel points at the same server.
        /// </summary>
        string g_host;
        string g_port;

        public AppServerClient()
        {

        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port and logs in again with the stored
        /// input, since a new channel opens a new session on a session-required contract. A login
        /// result of 1 is raised as a COMException carrying the server's error text. A connection
        /// loss or timeout during this login makes ProgramLogin return 0, so it does not throw
        /// here.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores the address and swaps in a new channel but does not log in; session work is
        /// started by a later ProgramLogin call.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // The channel being replaced is aborted, as it is often faulted and Close would throw.
            if (service != null)
                ((IClientChannel)service).Abort();
            service = new ServiceWrapper<IAppServerService>(host, port).Channel;

        }


        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region "Implementa Interface IAppserver"

        /// <summary>
        /// Codigo que ejecuta la operacion ApplyUpdates del BDE.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            object valor;
            try
            {
                // Delta llega como Object de COM, se manda como Object[] obtenido de CDS
                valor = service.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop hands to the caller
                // as a null variant.
                if (valor == null)
                    return DBNull.Value;
                else
                    return valor;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this handler has to stay
                // above the communication handler or server faults would trigger a reconnect.
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // The server may have applied the delta before the failure, so it is not sent
                // again: the channel is rebuilt and the caller gets the inactivity message. If the
                // reconnect fails, that exception leaves the method unwrapped.
                InicializaServer();
                // The text is the full exception type name directly followed by the inactivity
                // message, with no separator between them.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException t)
            {
                InicializaServer();
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Any other failure, for example an invalid cast inside the proxy, is wrapped with
                // its type name and message so the caller always sees a COMException from inside
                // the try.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Codigo que ejecuta la operacion GetRecords del BDE.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
                            string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // Si el Params es un DBNull, enviamos vacio como objeto.
            if (Params is System.DBNull)
                Params = "";
            // En el caso que el Params no sea un arreglo de objetos, lo metemos como Object[]
            object[] p_Params;
            // Any value that is not an array is wrapped as a single element, for example 5 is sent
            // as {5}.
            if (Params is Object[])
                p_Params = (object[])Params;
            else
            {
                p_Params = new object[1];
                p_Params[0] = Params;
            }
            object valor;

            try
            {
                // After the call Params is set to an empty string, so whatever the server returns
                // in p_Params is not passed back to the caller.
                valor = service.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_Params, ref OwnerData);
                // Establecemos Params como vacio ya que segun documentacion Midas, Params es EN.
                Params = "";
                return valor;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // On a connection loss the channel is rebuilt and the same request is sent once
                // more with the same arguments. This second call sits outside the try, so a
                // failure in it reaches the caller as the raw WCF exception rather than a
                // COMException.
                InicializaServer();
                valor = service.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_Params, ref OwnerData);
                // Establecemos Params como vacio ya que segun documentacion Midas, Params es EN.
                Params = "";
                return valor;
            }
            catch (TimeoutException)
            {
                // Unlike the other read calls, GetRecords also retries once after a timeout
                // instead of reporting it.
                InicializaServer();
                valor = service.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_Params, ref OwnerData);
                // Establecemos Params como vacio ya que segun documentacion Midas, Params es EN.
                Params = "";
                return valor;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Codigo que ejecuta la operacion DataRequest del BDE.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Transformamos el Objeto Data en un Object[].
            object[] p_Data;
            // Si es DBNull asignamos un Object[] vacio.
            if (!(Data is System.DBNull))
                p_Data = (object[])Data;
            else
            {
                // DBNull becomes a one-element array holding an empty string, for example {""},
                // not a zero-length array.
                p_Data = new object[1];
                p_Data[0] = ""; 
            }

            try
            {
                // Data otherwise has to be an object array already, because the cast above runs
                // before this try block.
                return service.AS_DataRequest(ProviderName, p_Data);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // A connection loss gets one retry on a rebuilt channel, while a timeout is
                // reported without reconnecting.
                return service.AS_DataRequest(ProviderName, p_Data);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Codigo que ejecuta la operacion GetProviderNames del BDE.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return service.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Same single retry as the other read calls; the retried call's exceptions are not
                // wrapped.
                return service.AS_GetProviderNames();
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Codigo que ejecuta la operacion GetParams del BDE.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return service.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // OwnerData is passed by reference to the retry as well, so it carries whatever
                // the first attempt left in it.
                return service.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Codigo que ejecuta la operacion RowRequest del BDE.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return service.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Row is sent as received, with no DBNull or array conversion, on both the first
                // and the retried call.
                return service.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Codigo que ejecuta la operacion Execute del BDE.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Execute neither reconnects nor retries: every failure, connection loss included,
                // goes to the caller as a COMException.
                service.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Stores p_data_in before calling, so InicializaServer can replay it even if this call
        /// then fails. The input must be an object array or null for the cast to succeed.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;

                object[] data;
                int valorRetorno = service.ProgramLogin((object[])p_data_in, out data, out p_txtError);
                p_data_out = data;
                return valorRetorno;
            }
            catch(FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Connection loss and timeout do not throw: the method returns 0, puts the
                // exception text in p_txtError and the boxed integer 0 in p_data_out.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException t)
            {
                p_data_out = 0;
                p_txtError = t.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }


        /// <summary>
        /// Generic turns DBNull into {""} and otherwise expects an object array. It does not
        /// reconnect on any failure.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p_pDataIN;
            if (pDataIN is System.DBNull)
            {
                // Se transforma el valor DBNull en un arreglo de objetos con valor vacio....
                p_pDataIN = new object[1];
                p_pDataIN[0] = "";
            }
            else
                p_pDataIN = (object[])pDataIN;
            try
            {
                object[] data;
                // The server's output array is handed back boxed as an object, and the server's
                // integer result is returned unchanged.
                int valorRetorno = service.Generic(p_pDataIN, out data);
                pDataOUT = data;
                return valorRetorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Retorna la fecha del servidor.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // The server's clock is returned as received, with no conversion to local time.
                return service.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // These program-specific calls separate the type name from the message with two
                // spaces, and none of them rebuilds the channel.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Modifica las Salidas del programa.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The program code is forwarded unchanged; nothing is returned to the caller.
                service.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] data;
                // pArrPrograma must be an object array or null. The server's output array is
                // passed back as an object.
                service.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out data);
                pDataOUT = data;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The input is cast to an object array inside the try, so a wrong type reaches the
                // caller as a wrapped COMException.
                return service.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same cast rule as GenerarRMT; this call returns nothing.
                service.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// After a connection loss or timeout the channel is rebuilt, but the statement is not run
        /// again, as it may have reached the server before the failure: the caller gets the
        /// inactivity message.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] p_pDataOUT;
            int p_valorRetorno;
            try
            {
                // pDataOUT and pStError are set only when the call succeeds; every failure path
                // leaves the method by throwing.
                p_valorRetorno = service.EjecutarSQL((object[])pDataIN, out p_pDataOUT, out pStError);
                pDataOUT = p_pDataOUT;
                return p_valorRetorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                InicializaServer();
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// A faulted channel has to be aborted, because Close on a faulted WCF channel throws. Only
        /// the current channel is released here. Set_Appserver aborts each channel it replaces.
        /// </summary>
        public void Dispose()
        {
            // Does nothing if Set_Appserver was never called.
            if (service != null)
            {
                IClientChannel channel = (IClientChannel)service;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();  
                }
                else
                {  
                    channel.Close();  
                }
            }
        }
    }
}
