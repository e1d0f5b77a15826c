/*
 * Exposes a remote accumulation service to COM clients by forwarding each call to a WCF channel
 * held in the com field. Set_Appserver must run first to build the channel and remember the server
 * and port, and ProgramLogin records its input so the session can be replayed later. Every
 * forwarding method turns WCF faults, timeouts and other errors into COMException. Seven methods
 * (the AS_ calls other than AS_Execute, plus EjecutarSQL) also catch a lost connection once, call
 * InicializaServer to rebuild the channel and log in again, then repeat the call. Dispose closes
 * or aborts the current channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KBpAcumuBD
{
    /// <summary>
    /// Registers the class for COM under a fixed GUID and ProgId, with AutoDual generating a dual
    /// class interface so both late-bound and early-bound clients can reach the public methods.
    /// </summary>
    [Guid("AE1CFCBE-AA87-4FCE-A57F-03BCE7E1BA86"), ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KBpAcumuBD.KBpAcumu")]
    public class KBpAcumu : IKBpAcumu, Midas.IAppServer, System.IDisposable
    {
        /// <summary>
        /// Text appended to the exception type name when a call times out or, in the methods that
        /// do not retry, loses its connection; it tells the user the inactivity time was exceeded
        /// and to sign in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// WCF channel that every call goes through; it stays null until Set_Appserver runs, so any
        /// call made before that throws a NullReferenceException inside the try, which the general
        /// catch turns into a COMException.
        /// </summary>
        KBpAcumuBD.ServiceReference.IAccumulationWcfService com;

        /// <summary>
        /// Leaves the channel unset; the COM client has to call Set_Appserver and then ProgramLogin
        /// before anything else.
        /// </summary>
        public KBpAcumu()
            : base()
        {
        }
        /// <summary>
        /// Rebuilds the session after a lost connection: it reopens the channel with the stored
        /// server and port, then replays the last ProgramLogin input. Only a login result of 1
        /// throws, using the error text the service returned.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        /// <summary>
        /// Last input given to ProgramLogin, kept so InicializaServer can replay the login; it is
        /// null until ProgramLogin is first called.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receive the output and error text of a replayed login; g_Txterror becomes the
        /// COMException message when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused by InicializaServer to open a
        /// fresh channel.
        /// </summary>
        string g_servidor;
        string g_puerto;

           

            /// <summary>
            /// The values are stored before the channel is built, so InicializaServer can later
            /// rebuild the channel from the same server and port.
            /// </summary>
            public void Set_Appserver(string valueA, string valueB)
            {
                g_servidor = valueA;
                g_puerto = valueB;

                // Aborts the old channel and replaces it. Every wrapper method then uses the new
                // channel, and Dispose acts only on the latest one.
                if (com != null)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                com = new KactusDiscovery.ServiceWrapper<ServiceReference.IAccumulationWcfService>(valueA, valueB).Channel;
              
            }
           

            private void OnChannelFaulted(object sender, EventArgs e)
            {
              
            }
            /// <summary>
            /// Aborts a faulted channel instead of closing it, because calling Close on a faulted
            /// WCF channel throws CommunicationObjectFaultedException.
            /// </summary>
            public  void Dispose()
            {
                if (com != null)
                {
                    var channel = (System.ServiceModel.IClientChannel)com;
                    if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                    {
                        channel.Abort();
                    }
                    else
                    {
                        channel.Close();
                    }
                }

            }

            /// <summary>
            /// Forwards a delta for the server to apply. After a CommunicationException it
            /// reconnects and resends once; any exception from that resend or from InicializaServer
            /// leaves the method without being wrapped in COMException.
            /// </summary>
            public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
            {
                try
                {
                    object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                    if (obj == null)
                    {
                        // A null result is returned as DBNull so the COM caller receives a null
                        // variant rather than an empty one.
                        return System.DBNull.Value;
                    }
                    else
                    {
                        return obj;
                    }
                }
                catch (System.ServiceModel.FaultException ex)
                {
                    // FaultException derives from CommunicationException, so this catch has to
                    // stay above the reconnect catch; otherwise a fault reported by the service
                    // would trigger a reconnect and resend.
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                catch (System.ServiceModel.CommunicationException)
                {
                    // Reconnects and logs in again, then resends the same provider name, delta,
                    // error limit and OwnerData.
                    InicializaServer();
                    object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                    if (obj == null)
                    {
                        return System.DBNull.Value;
                    }
                    else
                    {
                        return obj;
                    }

                }
                catch (System.TimeoutException e)
                {
                    // The server may still apply the delta, so it is not sent again.
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
                }
                catch (Exception e)
                {
                    // Any other exception, such as an InvalidCastException or
                    // NullReferenceException, becomes a COMException whose text is the full type
                    // name followed directly by the message, with no separator.
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }

            /// <summary>
            /// Normalizes the arguments before the call: a null CommandText becomes an empty string
            /// and a DBNull Params is eventually sent as a one-element array. Unlike the update
            /// paths, both a lost connection and a timeout lead to one reconnect and retry.
            /// </summary>
            public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
            {
                if (CommandText == null)
                {
                    CommandText = "";
                }
                // Params is rewritten in place, so a DBNull input then takes the else branch below
                // as the string "" and is sent as { "" }.
                if (Params is System.DBNull)
                {
                    Params = "";
                }
                object[] parametros;
                //Se hace esto por si viene un objeto[] se envie el objeto[] por no falle el envío
                if (Params is Object[] && !(Params is System.DBNull))
                {
                    parametros = (object[])Params;
                }
                else
                {
                    // Any value that is not an object[] is wrapped in a one-element array; for
                    // example an int 5 is sent as { 5 }, while an object[] { 1, 2 } goes through
                    // unchanged.
                    parametros = new object[1];
                    parametros[0] = Params;
                }
                try
                {
                    object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);

                    // The caller's Params is set to an empty string after every successful call,
                    // so whatever the service returns in parametros never reaches the COM caller.
                    Params = "";
                    return obj;
                }
                catch (FaultException ex)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                catch (System.ServiceModel.CommunicationException)
                {
                    InicializaServer();
                    object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                    Params = "";
                    return obj;
                }
                catch (System.TimeoutException)
                {
                    // Retries after a timeout as well; an exception from this second call or from
                    // InicializaServer propagates without being wrapped.
                    InicializaServer();
                    object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                    Params = "";
                    return obj;
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }

            /// <summary>
            /// Data must be DBNull, null or an object[]: any other value fails the cast before the
            /// try block, so that InvalidCastException reaches the caller as it is rather than as a
            /// COMException. DBNull is sent as { "" }.
            /// </summary>
            public object AS_DataRequest(string ProviderName, object Data)
            {

                object[] parametros;
                if (!(Data is System.DBNull))
                {
                    parametros = (object[])Data;
                }
                else
                {
                    parametros = new object[1];
                    parametros[0] = "";
                }
                try
                {
                    return com.AS_DataRequest(ProviderName, parametros);
                }
                catch (FaultException ex)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                catch (System.ServiceModel.CommunicationException)
                {
                    InicializaServer();
                    return com.AS_DataRequest(ProviderName, parametros);
                }
                catch (System.TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }

            /// <summary>
            /// Same error pattern as AS_DataRequest with no argument handling: one reconnect and
            /// retry after a lost connection, and no retry after a timeout.
            /// </summary>
            public object AS_GetProviderNames()
            {
                try
                {
                    return com.AS_GetProviderNames();
                }
                catch (FaultException ex)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                catch (System.ServiceModel.CommunicationException)
                {
                    InicializaServer();
                    return com.AS_GetProviderNames();
                }
                catch (System.TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }

            /// <summary>
            /// Retries once after a lost connection, like the other provider calls; a timeout is
            /// reported with the inactivity text and is not retried.
            /// </summary>
            public object AS_GetParams(string ProviderName, ref object OwnerData)
            {

                try
                {
                    return com.AS_GetParams(ProviderName, ref OwnerData);
                }
                catch (FaultException ex)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                catch (System.ServiceModel.CommunicationException)
                {
                    InicializaServer();
                    return com.AS_GetParams(ProviderName, ref OwnerData);
                }
                catch (System.TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }

            /// <summary>
            /// Row and RequestType go to the service untouched; unlike AS_GetRecords and
            /// AS_DataRequest, no argument is normalized here.
            /// </summary>
            public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
            {
                try
                {
                    return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                }
                catch (FaultException ex)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                catch (System.ServiceModel.CommunicationException)
                {
                    InicializaServer();
                    return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                }
                catch (System.TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }

            /// <summary>
            /// Unlike the other AS_ methods, a lost connection is not retried here; it becomes a
            /// COMException carrying only the WCF message, without the type name.
            /// </summary>
            public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
            {

                try
                {
                    com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
                }
                catch (FaultException ex)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (System.TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }

            /// <summary>
            /// Stores the input before calling the service, so InicializaServer replays this data
            /// even when this login fails. p_data_in must be an object[]; a failing cast happens
            /// inside the try, and the general catch reports only its message, without the type
            /// name.
            /// </summary>
            public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
            {
                try
                {
                    g_data_in = p_data_in;
                    object[] datosSalida;
                    int resultado = com.ProgramLogin((object[])p_data_in, out datosSalida, out p_txtError);
                    p_data_out = datosSalida;
                    return resultado;
                }
                catch (FaultException ex)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    // A communication failure or timeout is returned as 0, with the WCF message in
                    // p_txtError and a boxed 0 in p_data_out, instead of being thrown;
                    // InicializaServer treats only 1 as a failed login.
                    p_data_out = 0;
                    p_txtError = e.Message;
                    return 0;
                }
                catch (System.TimeoutException e)
                {
                    p_data_out = 0;
                    p_txtError = e.Message;
                    return 0;
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
            }

            /// <summary>
            /// A DBNull input is sent as { "" }; anything else must be an object[], and that cast
            /// runs before the try, so a wrong type is not converted to COMException. A lost
            /// connection and a timeout are not retried; both report the type name followed by the
            /// inactivity text.
            /// </summary>
            public int Generic(object pDataIN, out object pDataOUT)
            {
                object[] parametros;
                if (pDataIN is System.DBNull)
                {
                    parametros = new object[1];
                    parametros[0] = "";
                }
                else
                {
                    parametros = (object[])pDataIN;
                }
                try
                {
                    object[] datosSalida;
                    int resultado = com.Generic(parametros, out datosSalida);
                    pDataOUT = datosSalida;
                    return resultado;
                }
                catch (FaultException ex)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
                }
                catch (System.TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }

            /// <summary>
            /// Returns the server's date and time. From here down, messages put two spaces between
            /// the type name and the text, and EjecutarSQL is the only method that reconnects after
            /// a lost connection.
            /// </summary>
            public DateTime BuscarFechaServidor()
            {
                try
                {
                    return com.BuscarFechaServidor();
                }
                catch (FaultException ex)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (System.TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }

            /// <summary>
            /// Sends the program code to the service; nothing comes back, so the caller sees a
            /// failure only as a COMException.
            /// </summary>
            public void ActualizarSalidas(string pStCodProg)
            {
                try
                {
                    com.ActualizarSalidas(pStCodProg);
                }
                catch (FaultException ex)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (System.TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }

            /// <summary>
            /// pArrPrograma is cast to object[] inside the try, so a wrong type surfaces as a
            /// COMException; the three strings pass through unchanged and the service's array is
            /// returned in pDataOUT.
            /// </summary>
            public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
            {
                try
                {
                    object[] datosSalida;
                    com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out datosSalida);
                    pDataOUT = datosSalida;
                }
                catch (FaultException ex)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (System.TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }

            /// <summary>
            /// Returns the service's integer result directly; pDataIN must be an object[] or null
            /// for the cast to succeed.
            /// </summary>
            public int GenerarRMT(object pDataIN)
            {
                try
                {
                    return com.GenerarRMT((object[])pDataIN);
                }
                catch (FaultException ex)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (System.TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }

            /// <summary>
            /// Forwards pDataIN as an object[] and returns nothing; the same cast and error rules
            /// as GenerarRMT apply.
            /// </summary>
            public void AsignaEmpresa(object pDataIN)
            {
                try
                {
                    com.AsignaEmpresa((object[])pDataIN);
                }
                catch (FaultException ex)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (System.TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }

            /// <summary>
            /// After a lost connection it calls InicializaServer once and runs the statement again
            /// with the same input; an error from that repeat propagates without being wrapped in
            /// COMException.
            /// </summary>
            public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
            {
                try
                {
                    object[] parametros = (object[])pDataIN;
                    object[] datosSalida;
                    int resultado = com.EjecutarSQL(parametros, out datosSalida, out pStError);
                    pDataOUT = datosSalida;
                    return resultado;
                }
                catch (FaultException ex)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                catch (System.ServiceModel.CommunicationException)
                {
                    InicializaServer();
                    // The cast is repeated because the parametros declared in the try block is out
                    // of scope in this catch.
                    object[] parametros = (object[])pDataIN;
                    object[] datosSalida;
                    int resultado = com.EjecutarSQL(parametros, out datosSalida, out pStError);
                    pDataOUT = datosSalida;
                    return resultado;
                }
                catch (System.TimeoutException e)
                {
                    // The server may still run the statement, so it is not run again.
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }
    }
}
