// Example: does the older COM client's part against the application server.
// Usage: Client.exe host port user password
using System;
using System.Text;
using KPnPcidiBD;

namespace Client
{
    public class Program
    {
        /// <summary>
        /// Expects host, port, user and password as its four arguments.
        /// </summary>
        public static int Main(string[] args)
        {
            var k = new KPnPcidi();
            k.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // User and password go as one object array; rc 0 means success, and datos then holds
            // an object array with the user at index 0 and the session at index 1.
            int rc = k.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + rc);
            if (rc != 0)
            {
                Console.WriteLine("Error: " + error);
                return 1;
            }
            Console.WriteLine("Usuario: " + ((object[])datos)[0] + ", sesión: " + ((object[])datos)[1]);

            // Both are passed by ref, so the calls below may replace them.
            object propietario = null, parametros = DBNull.Value;
            int errores, registros;
            k.AS_ApplyUpdates("Clientes", Encoding.UTF8.GetBytes("[cliente 1]"), 0, out errores, ref propietario);
            k.AS_ApplyUpdates("Clientes", Encoding.UTF8.GetBytes("[cliente 2]"), 0, out errores, ref propietario);
            // Count -1 asks for every record; against AppServer.Servidor the text printed is the
            // two deltas above, joined in order.
            var leidos = (byte[])k.AS_GetRecords("Clientes", -1, out registros, 0, null, ref parametros, ref propietario);
            Console.WriteLine("AS_GetRecords: " + registros + " registros: " + Encoding.UTF8.GetString(leidos));

            // The first element is the SQL text and the rest bind in order to its ? marks, so
            // datos holds the upper-cased user and 42.
            rc = k.EjecutarSQL(new object[] { "SELECT upper(?), 6 * 7", args[2] }, out datos, out error);
            Console.WriteLine("EjecutarSQL: " + rc + " " + string.Join(", ", (object[])datos) + error);

            Console.WriteLine("BuscarFechaServidor: " + k.BuscarFechaServidor());
            k.Dispose();
            return 0;
        }
    }
}
