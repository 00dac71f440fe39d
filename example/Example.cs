/*
 * Connects to the application server named on the command line and signs in. It then prints the
 * server's date and runs one SQL statement, printing either the error or each row with its columns
 * joined by " | ".
 */
using System;
using System.Linq;
using KNmMfpreBD;

namespace KNmMfpreBD.Example
{
    /// <summary>
    /// Does what a COM caller does: Example.exe server service user password sql [values...]
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            KNmMfpre bridge = new KNmMfpre();
            bridge.Set_Appserver(args[0], args[1]);
            object login;
            string error;
            if (bridge.ProgramLogin(new object[] { args[2], args[3] }, out login, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("Ingreso: " + ((object[])login)[0]);
            Console.WriteLine("Fecha del servidor: " + bridge.BuscarFechaServidor());
            object rows;
            // args[4] is the SQL text and any later arguments are its ? values in order, all
            // passed as one array with the SQL first.
            if (bridge.EjecutarSQL(args.Skip(4).ToArray<object>(), out rows, out error) == 1)
                Console.WriteLine(error);
            else
                foreach (object row in (object[])rows)
                    Console.WriteLine(row is object[] ? string.Join(" | ", (object[])row) : row);
            bridge.Dispose();
            return 0;
        }
    }
}
