// Does the Delphi client's part: creates the application server, logs in, and makes a few calls.
// Arguments: server (host:port), service name, user, password.
using System;
using System.Text;
using KGnPawebBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new KGnPaweb();
            // Set_Appserver takes args[0] as host:port and args[1] as the service name, before any
            // login.
            server.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            // ProgramLogin returns 1 when the login is refused, with the reason in error; on
            // success, the first element of dataOut is printed as the user name.
            int login = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            if (login == 1)
            {
                Console.WriteLine("Login refused: " + error);
                server.Dispose();
                return;
            }
            Console.WriteLine("Logged in as " + ((object[])dataOut)[0]);

            Console.WriteLine("Server date: " + server.BuscarFechaServidor());

            object ownerData = null;
            int errorCount;
            byte[] delta = Encoding.UTF8.GetBytes("CODIGO=01;NOMBRE=Empresa de ejemplo");
            object applied = server.AS_ApplyUpdates("dspEmpresas", delta, 0, out errorCount, ref ownerData);
            // DBNull prints as an empty string, so it is shown by name.
            Console.WriteLine("AS_ApplyUpdates: " + (applied is DBNull ? "DBNull" : applied) + ", errors " + errorCount);

            int recsOut;
            object parameters = DBNull.Value;
            // Count -1 and Params given as DBNull are passed as they are; the answer is cast to
            // byte[] to be read as UTF-8 text.
            object records = server.AS_GetRecords("dspEmpresas", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString((byte[])records));

            object genericOut;
            int generic = server.Generic(new object[] { "SALUDO", args[2] }, out genericOut);
            Console.WriteLine("Generic: " + generic + " -> " + string.Join(", ", (object[])genericOut));

            // The channel is closed on the refused-login path above as well.
            server.Dispose();
        }
    }
}
