// Does the COM client's part: connects, logs in, runs one SQL statement and asks the server's date.
// Use: mono Example.exe <host> <port> <user> <password> <sql>
using System;
using System.Data;
using System.IO;

namespace Example
{
    public static class Programa
    {
        public static void Main(string[] args)
        {
            var cliente = new KNmInhexBD.KNmInhex();
            // Host and port go in as given strings, and with fewer than five arguments the
            // indexing throws before anything is sent.
            cliente.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // Login takes user and password as an object array, and the code treats a result of 0
            // as success; on failure only the code and error text are printed.
            int codigo = cliente.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + codigo + " " + error);
            if (codigo == 0)
            {
                codigo = cliente.EjecutarSQL(new object[] { args[4] }, out datos, out error);
                Console.WriteLine("EjecutarSQL: " + codigo + " " + error);
                if (codigo == 0)
                {
                    var filas = new DataTable();
                    // The first item of datos is read as a byte array of XML that must carry its
                    // own schema, since the new table has no columns for ReadXml to fill.
                    filas.ReadXml(new MemoryStream((byte[])((object[])datos)[0]));
                    foreach (DataRow fila in filas.Rows)
                    {
                        Console.WriteLine(string.Join(" | ", fila.ItemArray));
                    }
                }
                // The server date is asked once the login worked, whether or not the SQL statement
                // succeeded.
                Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());
            }
            // Dispose runs after a failed login too; the tests expect calls made after it to
            // throw.
            cliente.Dispose();
        }
    }
}
