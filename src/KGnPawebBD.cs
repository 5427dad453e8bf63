using System;
using Midas;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KGnPawebBD.ServiceReference;
using System.ServiceModel;

namespace KGnPawebBD
{
    [ComVisible(true)]
    [Guid("169D3714-EEF7-4474-82BF-5E5464448406")]
    public interface IKGnPaweb
    {
        void Set_Appserver(string servidor, string servicio);

        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
  
        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8FE7B292-0A25-49CF-8B54-5ADF89B042F5")]
    [ProgId("KGnPawebBD.KGnPaweb")]
    public class KGnPaweb:IKGnPaweb, Midas.IAppServer, IDisposable
    {
       
        private IKGnPawebWCF com;

        private Object g_data_in;
        private Object g_data_out;
        private string g_Txterror;
        private string g_servidor;
        private string g_servicio;
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KGnPaweb()
        {
            
        }
        /// <summary>
        /// Reconnects to the last endpoint and logs in again with the last login payload, so a
        /// retried call runs in a newly authenticated session.
        /// </summary>
        private void InicializaServer()
        {
            // Reconnection replays the last endpoint values and the last login payload stored on
            // this instance. This only works after Set_Appserver and ProgramLogin have each been
            // called once. Before that, g_servidor, g_servicio and g_data_in are null, and those nulls
            // are what get sent.
            Set_Appserver(g_servidor, g_servicio);
            // ProgramLogin reports failure by returning 1, also when the login call itself hits a
            // CommunicationException or TimeoutException, and InicializaServer turns that into a
            // COMException carrying the error text, so the caller does not retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
       

        public void Set_Appserver(string servidor, string servicio)
        {
            g_servidor = servidor;
            g_servicio = servicio;
            // The old channel is aborted and a new one replaces it. The contract requires a
            // session, so each new channel starts a new server session, and the login has to be
            // repeated on it.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKGnPawebWCF>(servidor, servicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object objReturn;
            try
            {
                //se almacena resultado en regreso
                objReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                //conversion manual de objetos diferentes a DBNull
                if (objReturn == null)
                {
                    // A null result is returned to COM as DBNull.Value, never as null, on both the
                    // normal path and the retry path.
                    return DBNull.Value;
                }
                else
                {
                    //se devuelve cuando se llama normalmente al procedimiento
                    return objReturn;
                }
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException) 
            {
                // This recovery is used only for CommunicationException. There is a single retry
                // after logging in again, and any exception from that retry goes straight to the
                // COM caller without wrapping. FaultException is caught first because it derives
                // from CommunicationException; without that order, server faults would trigger a
                // reconnect instead of being reported.
                InicializaServer();
                objReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                //conversion manual de objetos diferentes a DBNull
                if (objReturn == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return objReturn;
                }
            }
            catch (TimeoutException e)
            {
                // A timeout is not retried: the server may already have applied the Delta.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            //Se realiza la validacion para la funcionalidad que no se pasan parametros en alguna consulta SQL
            if (CommandText == null)
            {
                // A null CommandText is sent as an empty string.
                CommandText = "";
            }
            //Se realiza la validacion para el caso en que se llama esta funcion cuando no se pasan parametros
            if (Params is DBNull)
            {
                // Params arriving as DBNull becomes "" here, so the next check wraps it as a
                // one-element array holding "". The contract needs object[] for Params.
                Params = "";
            }
            //Conversiones de tipos de datos entre lo que maneja Midas y Delphi para definir como va a estar estructurado la enviada al WCF server

            object[] arrParametros;
            // The DBNull test here is always true, because DBNull was already replaced above. Any
            // value that is not an array is wrapped as a single element.
            if ((Params is System.Object[]) && (!(Params is System.DBNull)))
            {
                arrParametros = (object[])Params;
            }
            else
            {
                arrParametros = new object[1];
                arrParametros[0] = Params;
            }
            object objReturn;
            try
            {
                objReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParametros, ref OwnerData);
                //Se reinicializa el valor por defecto del objeto parametros -> Se debe hacer para evitar errores dentro del componente cliente, tipo Protocol Violation timeout
                Params = "";
                return objReturn;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException) 
            {
                InicializaServer();
                objReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParametros, ref OwnerData);
                //Se reinicializa el valor por defecto del objeto parametros -> Se debe hacer para evitar errores dentro del componente cliente, tipo Protocol Violation timeout
                Params = "";
                return objReturn;
            }
            catch (TimeoutException) 
            { 
                InicializaServer();
                objReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParametros, ref OwnerData);
                //Se reinicializa el valor por defecto del objeto parametros -> Se debe hacer para evitar errores dentro del componente cliente, tipo Protocol Violation timeout
                Params = "";
                return objReturn;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            //Se realiza la conversion de los tipos de datos entre Midas y Dephi
            Object[] arrParamentros;
            if (!(Data is DBNull))
            {
                // Any Data that is neither DBNull nor object[] fails this cast before the try
                // block. The InvalidCastException therefore reaches COM unwrapped, not as a
                // COMException.
                arrParamentros = (object[])Data;
            }
            else
            {
                arrParamentros = new object[1];
                arrParamentros[0] = "";
            }
            try
            {
                //Se envian los parametros al servidor
                return com.AS_DataRequest(ProviderName, arrParamentros);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException) 
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrParamentros);
            }
            catch (TimeoutException e) 
            {
                // A timeout here is not retried. The caller gets the type name followed by the
                // inactivity message, with no separator between them.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            //Devuelve los nombres de todos los servidores que se encuentran disponibles
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException) { 
                InicializaServer();
                return com.AS_GetProviderNames(); 
            }
            catch (TimeoutException e) 
            { 
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message); 
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ///Metodo para extraer los parametros resultantes del SQL en el servidor
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException) 
            { 
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData); 
            }
            catch (TimeoutException e) 
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message); 
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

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
            catch (CommunicationException) 
            { 
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e) 
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message); 
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
      
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // AS_Execute never reconnects. Every connection failure is reported to the caller.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException c) { throw new System.Runtime.InteropServices.COMException(c.Message); }
            catch (TimeoutException e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message); }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // The payload is saved before the call so InicializaServer can replay the same
                // login after a dropped connection. Saving happens even when the login then fails.
                g_data_in = p_data_in;
                // A non-array p_data_in fails here. The generic handler reports it using only the
                // message, without the type name.
                Object[] arrParamentros = (object[])p_data_in;
                Object[] arrParamentrosOut;

                int i = com.ProgramLogin(arrParamentros, out arrParamentrosOut,out p_txtError);
                p_data_out = arrParamentrosOut;
                return i;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cex) 
            {
                // Connection and timeout failures during login are returned as the failure code 1
                // with the message, not thrown.
                p_data_out = 0;
                p_txtError = cex.Message; 
                return 1;
            }
            catch (TimeoutException te) { p_data_out = 0; p_txtError = te.Message; return 1; }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            //se realiza la conversion de los tipos de datos de Midas a Delphi
            Object[] arrParametros;
            if (pDataIN is System.DBNull)
            {
                arrParametros = new Object[1];
                arrParametros[0] = "";
            }
            else
            {
                // DBNull input becomes a one-element array holding "", the same convention as
                // AS_DataRequest. Any other non-array value fails the cast inside the try block
                // and is reported as a COMException.
                arrParametros = (object[])pDataIN;
            }
            try
            {
                //Se declara la variable interna de regreso del procedimiento -> correspondiente al conjunto de registros resultante del procedimiento
                Object[] arrSalida;                
                int intRetorno = com.Generic(arrParametros, out arrSalida);
                //se realiza la conversion de Midas a Delphi de los tipso de datos de la salida del procedimiento
                pDataOUT = arrSalida;
                return intRetorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex) 
            {
                // Generic does not retry. A dropped connection is reported as an inactivity
                // timeout, so the user has to start over.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); 
            }
            catch (TimeoutException ex) 
            { 
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); 
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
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
            catch (CommunicationException ex) 
            { 
                // The methods from here down separate the type name and the message with two
                // spaces. The AS_ methods above put no separator between them.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); 
             }
            catch (TimeoutException ex) 
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); 
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                //Se envian los parametros al servidor
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            //se realiza la conversion de los tipos de datos de Midas a Delphi
            try
            {
                //Se envian los parametros al servidor
                Object[] arrParametrosIN;
                // A non-array argument fails this cast inside the try block and reaches COM as a
                // COMException that includes the type name.
                arrParametrosIN = (object[])pArrPrograma;
                Object[] arrRetorno;
                com.BuscarPathProgramaArreglo(arrParametrosIN, pStParams, pStTipUsua, pStCodUsua,out arrRetorno);
                pDataOUT = arrRetorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {            
            //se realiza la conversion de los tipos de datos de Midas a Delphi
            try
            {
                //Se envian los parametros al servidor
                Object[] arrParametrosIN;
                arrParametrosIN = (object[])pDataIN;
                return com.GenerarRMT(arrParametrosIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            //Se realiza la conversion de los tipos de datos entre Midas y Dephi
            try
            {
                //Se envian los parametros al servidor
                Object[] arrDatos;

                arrDatos = (object[])pDataIN;

                com.AsignaEmpresa(arrDatos);
                return;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            //se realiza la conversion de los tipos de datos de Midas a Delphi
            //Conversion de tipos de datos entre lo que maneja Midas y Delphi
            try
            {
                //Se declara el array de entrada
                Object[] arrParamentros;
                //Se asigna el dataset de entrada 
                arrParamentros = (object[])pDataIN;
                //se declara la variable de regreso del retorno de la funcion/procedimiento
                Object[] arrRetorno;
                int intRetorno = com.EjecutarSQL(arrParamentros, out arrRetorno, out pStError);
                pDataOUT = arrRetorno;
                return intRetorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // EjecutarSQL is retried once after logging in again on a dropped connection. A
                // timeout is not retried, since the server may already have run the statement.
                InicializaServer();
                Object[] arrParamentros;
                // The input is cast again here because the variable from the try block is out of
                // scope in this catch. The cast cannot fail at this point, since the same cast
                // already succeeded before the call.
                arrParamentros = (object[])pDataIN;                
                Object[] arrRetorno;
                int intRetorno = com.EjecutarSQL(arrParamentros, out arrRetorno, out pStError);
                pDataOUT = arrRetorno;
                return intRetorno;
            }
            catch (TimeoutException e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message); }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Closing a faulted channel throws, so a faulted channel is aborted instead.
                // Channels replaced by Set_Appserver were already aborted there.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
