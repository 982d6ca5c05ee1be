// Does what a COM caller does: creates AppServerClient, holds it through its COM interfaces,
// logs in, sends two rows to a provider, reads them back, asks the date and runs one statement.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using DataAccess;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Formats nested arrays recursively; for example, the delta below prints as {{1, Ana}, {2,
        /// Luis}}. Any non-array value goes through Convert.ToString, which turns null into "".
        /// </summary>
        static string Show(object value)
        {
            var array = value as object[];
            return array == null ? Convert.ToString(value) : "{" + string.Join(", ", array.Select(Show)) + "}";
        }

        public static void Main(string[] args)
        {
            // Host, port and user are taken from the command-line arguments in that order, and any
            // that are missing fall back to these defaults.
            string host = args.Length > 0 ? args[0] : "localhost";
            string port = args.Length > 1 ? args[1] : "8523";
            string user = args.Length > 2 ? args[2] : "ADMIN";
            var client = new AppServerClient();
            // One object is held through two COM interfaces. The Midas ones carry the provider
            // calls, and IAppServerClient carries the rest.
            IAppServerClient server = client;
            Midas.IAppServer midas = client;
            try
            {
                // Calls made on a client before Set_Appserver fail with a COMException naming
                // NullReferenceException, as the tests show.
                server.Set_Appserver(host, port);
                object loginOut;
                string error;
                // Code 0 means the login was accepted and loginOut holds the result. Any other
                // code comes with the server's text in error.
                int code = server.ProgramLogin(new object[] { user }, out loginOut, out error);
                Console.WriteLine("ProgramLogin: " + code + " " + (code == 0 ? Show(loginOut) : error));
                if (code != 0)
                    return;

                int errorCount, recsOut;
                object ownerData = null;
                // The delta is an array of rows, and each row is itself an object array.
                object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
                midas.AS_ApplyUpdates("Clientes", delta, -1, out errorCount, ref ownerData);
                // DBNull params and the null command text are sent in the shapes the client gives
                // them; the tests check those shapes.
                object parameters = DBNull.Value;
                object records = midas.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Show(records) + ", RecsOut " + recsOut);

                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());

                object sqlOut;
                code = server.EjecutarSQL(new object[] { "SELECT * FROM CLIENTES" }, out sqlOut, out error);
                Console.WriteLine("EjecutarSQL: " + code + " " + (code == 0 ? Show(sqlOut) : error));
            }
            catch (COMException e)
            {
                // Server faults and connection failures both reach a COM caller as COMException.
                Console.WriteLine("COMException: " + e.Message);
            }
            finally
            {
                // After Dispose, any further call on client fails with a COMException naming
                // ObjectDisposedException.
                client.Dispose();
            }
        }
    }
}
