/*
 * Exposes a WCF application server to COM clients through one COM-creatable class. Each call goes
 * over one session channel that ServiceWrapper builds from a host and port, and COM variants are
 * turned into object[] arrays on the way. Set_Appserver has to run first, because every method
 * uses that channel. ProgramLogin then logs in, and the input of an accepted login is kept so that
 * InicializaServer can rebuild the channel and log in again after a communication failure. Server
 * faults reach the COM caller as COMException with the server's message, while transport failures
 * and timeouts arrive as COMException with the exception type and the fixed text in Message.
 * Dispose closes or aborts the channel.
 */
using KactusDiscovery;
using KNmPmplaBD.ServiceReference;
using Midas;
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KNmPmplaBD
{
    /// <summary>
    /// COM-visible contract under a fixed GUID. Its parameters are typed object so COM callers can
    /// pass variants, and the class casts most of them to object[] before calling the server
    /// contract, which declares object[] for these parameters.
    /// </summary>
    [Guid("21D154DD-E17B-4799-9AE9-9B61E6E55F8F")]
    [ComVisible(true)]
    public interface IKNmPmpla
    {
        /// <summary>
        /// Must be called before any other member, because every other member dereferences the
        /// channel it creates. Until it runs the channel is null, and a call fails with a
        /// NullReferenceException that the catch-all blocks turn into a COMException.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// p_data_in must hold an object[], since it is cast to one before it is sent. A login the
        /// server rejects and a transport failure both come back as 1 rather than as an exception.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// ProgId and the fixed GUID let COM clients create the class by name, and AutoDual also
    /// exposes its public members, including the AS_ methods that IKNmPmpla does not declare,
    /// through a generated class interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("8B922380-E8BB-42B2-BA90-2AE88E78E3A0")]    
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmPmplaBD.KNmPmpla")]

    public class KNmPmpla : IKNmPmpla, IAppServer, IDisposable
    {
        /// <summary>
        /// Every call goes through this one channel. Set_Appserver aborts the previous one when it
        /// replaces it, and Dispose closes the current one.
        /// </summary>
        private IAppServerContract com = null; //'To keep one instance alive during a session

        /// <summary>
        /// Put after the exception's full type name in COMException messages when a transport
        /// failure or timeout is reported. AS_ methods and Generic append it directly with no
        /// space, while the other members insert two spaces.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Input of the most recent login the server accepted, which InicializaServer sends again
        /// when it rebuilds the session.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives only the output of a replayed login in InicializaServer, and nothing reads it
        /// afterwards.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from a replayed login, which becomes the COMException message when that
        /// replay returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint saved by Set_Appserver so that InicializaServer can connect to the same server
        /// again.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Leaves the channel null, so the object is only usable after Set_Appserver.
        /// </summary>
        public KNmPmpla()
        {

        }

        //'Sintaxis        : InicializaServer
        //'Parametros      : NINGUNO
        //'Descripcion     : Vuelve a conectar con el servidor y repite el inicio de sesión
        //'                  con los últimos datos aceptados
        private void InicializaServer()
        {
            // Before Set_Appserver has run and a login has been accepted, g_host, g_port and
            // g_data_in are null. A reconnect at that point builds a channel from nulls and logs
            // in with null data.
            Set_Appserver(g_host, g_port);
            // ProgramLogin returns 1 both for a login the server rejects and for one that hits a
            // CommunicationException or TimeoutException, so either stops the retry here.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror); 
        }

        //'Sintaxis        : Set_Appserver
        //'Descripcion     : programa que permite conectar con el appserver.
        public void Set_Appserver(string host, string port)
        {
            // Saved before the new channel is built, so a later reconnect reuses this endpoint.
            g_host = host;
            g_port = port;
            // Abort drops the previous session at once and, unlike Close, does not throw when that
            // channel has already faulted.
            if (com != null)
                ((IClientChannel) com).Abort();
            //' Crea una instancia de la clase ServiceWrapper ubicada en KactusDiscovery.dll
            com = new ServiceWrapper<IAppServerContract>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }


        /// <summary>
        /// The methods that return data retry once after a reconnect, except that this method and
        /// EjecutarSQL send again only when the channel had already faulted, so nothing reached the
        /// server; after any other failure they reconnect and report it. Login, server date, the
        /// program-path lookup, company assignment and AS_Execute do not retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // Delta goes to the server unchanged, and ErrorCount and OwnerData come back from
            // whichever call succeeds, the first one or the retry.
            object obj;
            try
            {
                obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value, which COM interop passes as a null
                // variant instead of an empty one.
                if (obj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so it must be caught first.
                // Otherwise a server-side fault would trigger a reconnect and resend instead of
                // reaching the caller with the server's message.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                 // Reconnects and logs in again with the last accepted login data. The server may
                 // already have applied the delta, so it is sent again only when the old channel
                 // had faulted before this call. If that retry fails, its exception escapes this
                 // catch unwrapped, so COM sees the raw .NET exception, not a COMException.
                 InicializaServer();
                 if (!(ex is CommunicationObjectFaultedException))
                     throw new COMException(ex.GetType().FullName + Message);
                 // Runs on the new channel and overwrites ErrorCount and OwnerData with that
                 // call's results.
                 obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                 if (obj == null)
                 {
                     return DBNull.Value;
                 }
                 else
                 {
                     return obj;
                 }
            }
            catch (TimeoutException ex)
            {
                // Rebuilds the session so the caller's next call uses a fresh channel, then
                // reports the timeout without sending the delta again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Also catches the NullReferenceException raised when Set_Appserver has not run
                // yet.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Params is normalized into an object[] before sending. DBNull becomes {""}, an object[]
        /// passes through as is, and any other value, null included, becomes a one-element array.
        /// For example, Params = 5 is sent as {5}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            object[] Para;
            if(CommandText == null)
            {
                // A null CommandText is sent as an empty string.
                CommandText = "";
            }
            if(Params is DBNull)
            {
                Params = "";
            }
            if(Params is object[])
            {
                Para = (object[]) Params;
            }
            else
            {
                Para = new object[1];
                Para[0] = Params;
            }
            
            object obj;
            try
            {
                obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Para, ref OwnerData);
                // The array the server hands back through Para is not copied back into Params, so
                // the caller always ends up with "" in Params after a successful call.
                Params = "";
                return obj;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                 InicializaServer();
                 // Resends after reconnecting whether or not the old channel had faulted. Any
                 // exception from this retry leaves the catch unwrapped.
                 obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Para, ref OwnerData);
                 Params = "";
                 return obj;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                 // AS_GetRecords is the only member here that also resends after a timeout.
                 obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Para, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Para;

            // The cast runs outside the try, so a non-array Data reaches the caller as a raw
            // InvalidCastException instead of a COMException. Only DBNull is replaced, with {""}.
            if(!(Data is DBNull))
            {
                Para = (object[]) Data;
            }
            else
            {
                Para = new object[1];
                Para[0] = "";
            }
            try
            {
                return  com.AS_DataRequest(ProviderName, Para);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                 // Resends after reconnecting whatever kind of communication failure occurred.
                 InicializaServer();
                 return  com.AS_DataRequest(ProviderName, Para);
            }
            catch (TimeoutException ex)
            {
                // A timeout does not reconnect here, so the next call still uses the same channel.
                throw new COMException( ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // Takes no arguments and sends the call again once after a communication failure.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                 InicializaServer();
                 return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException( ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference both on the first call and on the retry, so the
                // caller sees whatever the last successful call returned.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                 InicializaServer();
                 return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException( ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is forwarded without conversion, unlike Data in AS_DataRequest.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                 InicializaServer();
                 return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException( ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Params and OwnerData are passed straight through by reference, without the
                // DBNull handling done in AS_GetRecords.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The channel is not rebuilt, so a faulted channel stays faulted. The next call to
                // one of the reconnecting members then hits CommunicationObjectFaultedException
                // and reconnects. Only the bare exception text is reported here.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException( ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
                    try
                    {
                            object[] dataout;
                            int respuesta;
                            // The cast runs inside the try, so a non-array p_data_in is caught by
                            // the final block and surfaces as a COMException.
                            respuesta = com.ProgramLogin((object[])p_data_in, out dataout, out p_txtError);
                            // Only an accepted login replaces the data InicializaServer replays on a
                            // later reconnect.
                            if (respuesta == 0)
                                g_data_in = p_data_in;

                            // On both paths an out value is set before returning. A failed
                            // transport leaves the number 0 in p_data_out instead of an array.
                            p_data_out = dataout;
                            return respuesta;//'0 /CORRECTO
                                             //'1 /INCORRECTO
                    }
                    catch (System.ServiceModel.FaultException ex)
                    {
                        // When InicializaServer replays a login, this COMException escapes from it
                        // and from the catch block of the member that was reconnecting.
                        throw new COMException(ex.Message);
                    }
                    catch (System.ServiceModel.CommunicationException ex)
                    {
                        // A communication failure or timeout is reported as a failed login, result
                        // 1, with the exception text in p_txtError.
                        p_data_out = 0;
                        p_txtError = ex.Message;
                        return 1;
                    }
                    catch (TimeoutException ex)
                    {
                        p_data_out = 0;
                        p_txtError = ex.Message;
                        return 1;
                    }
                    catch (Exception ex)
                    {
                        throw new COMException(ex.Message);
                    }
        }

        /// <summary>
        /// Sends its input once, without reconnecting, and returns the server's status code.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
       {
            object[] dataIN;
            if (pDataIN is DBNull)
            {
                // A DBNull input is sent as {""}, the same substitution that AS_DataRequest makes.
                dataIN = new object[1];
                dataIN[0] = "";
            }
            else
            {
                // Any input other than DBNull is cast outside the try, so a non-array value throws
                // InvalidCastException directly.
                dataIN = (object[])pDataIN;
            }
            try
            {
                 object[] dataout;
                 int respuesta;
                 respuesta = com.Generic(dataIN, out dataout);

                 pDataOUT = dataout;
                 return respuesta;//'0 /CORRECTO
                 //'1 /INCORRECTO
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Generic does not rebuild the session after a transport failure, so the caller
                // has to call Set_Appserver and ProgramLogin again.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Returns the server's clock value without retrying, and every failure becomes a
        /// COMException.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
                    try
                    {
                            return com.BuscarFechaServidor();
                    }
                    catch (System.ServiceModel.FaultException ex)
                    {
                        throw new COMException(ex.Message);
                    }
                    catch (System.ServiceModel.CommunicationException ex)
                    {
                        throw new COMException(ex.GetType().FullName + "  " + Message);
                    }
                    catch (TimeoutException ex)
                    {
                        throw new COMException(ex.GetType().FullName + "  " + Message);
                    }
                    catch (Exception ex)
                    {
                        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
                    }
        }

        /// <summary>
        /// Forwards the code to the server once. A transport failure leaves the channel as it is.
        /// </summary>
        public void ActualizarSalidas(String pStCodProg)
        {
                    try
                    {
                            com.ActualizarSalidas(pStCodProg);

                    }
                    catch (System.ServiceModel.FaultException ex)
                    {
                        throw new COMException(ex.Message);
                    }
                    catch (System.ServiceModel.CommunicationException ex)
                    {
                        throw new COMException(ex.GetType().FullName + "  " + Message);
                    }
                    catch (TimeoutException ex)
                    {
                        throw new COMException(ex.GetType().FullName + "  " + Message);
                    }
                    catch (Exception ex)
                    {
                        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
                    }
        }

        /// <summary>
        /// The cast of pArrPrograma runs inside the try, so a non-array argument is caught by the
        /// final block and reported as a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
                    try
                    {
                            object[] dataout;
                            com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataout);

                            pDataOUT = dataout;

                    }
                    catch (System.ServiceModel.FaultException ex)
                    {
                        throw new COMException(ex.Message);
                    }
                    catch (System.ServiceModel.CommunicationException ex)
                    {
                        throw new COMException(ex.GetType().FullName + "  " + Message);
                    }
                    catch (TimeoutException ex)
                    {
                        throw new COMException(ex.GetType().FullName + "  " + Message);
                    }
                    catch (Exception ex)
                    {
                        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
                    }
        }

        /// <summary>
        /// Returns the server's status code directly and does not reconnect on any failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
                    try
                    {
                            return com.GenerarRMT((object[])pDataIN);//'0 /CORRECTO
                                             //'1 /INCORRECTO

                    }
                    catch (System.ServiceModel.FaultException ex)
                    {
                        throw new COMException(ex.Message);
                    }
                    catch (System.ServiceModel.CommunicationException ex)
                    {
                        throw new COMException(ex.GetType().FullName + "  " + Message);
                    }
                    catch (TimeoutException ex)
                    {
                        throw new COMException(ex.GetType().FullName + "  " + Message);
                    }
                    catch (Exception ex)
                    {
                        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
                    }
        }

        /// <summary>
        /// Sends the array once, with no result and no reconnect.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's status and error text. The statement is sent again only under the
        /// condition the existing comment in the CommunicationException handler describes.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] dataout;
            int respuesta;

            try
            {
                // pStError is assigned only when a call returns normally, and every other path
                // ends in an exception.
                respuesta = com.EjecutarSQL((object[])pDataIN, out dataout, out pStError);

                pDataOUT = dataout;
                return respuesta;//'0 /CORRECTO
                //'1 /INCORRECTO

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The server may already have run the statement, so after reconnecting it is sent
                // again only when the old channel had faulted before this call.
                InicializaServer();
                if (!(ex is CommunicationObjectFaultedException))
                    throw new COMException(ex.GetType().FullName + "  " + Message);
                // The input is cast again for the retry, and any exception from it leaves the
                // catch unwrapped.
                respuesta = com.EjecutarSQL((object[])pDataIN, out dataout, out pStError);

                pDataOUT = dataout;
                return respuesta;
            }
            catch (TimeoutException ex)
            {
                // Reconnects so that later calls work, but does not resend the statement after a
                // timeout.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose client object of WCF (important)
        /// </summary>
        public void Dispose()
        {
            // Does not reset the channel to null, so any call made after Dispose still goes
            // through the closed or aborted channel.
            if(com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted instead, and
                // a healthy one is closed so its session ends in an orderly way.
                if(((IClientChannel) com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel) com).Abort();
                }
                else
                {
                    ((IClientChannel) com).Close();
                }
            }
        }
        #endregion
    }
}
