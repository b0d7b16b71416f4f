/*
 * Connects to host:port, logs in with the given user and password, prints the server's date, then
 * runs the SQL and prints each returned row with its values joined by " | ". A nonzero result from
 * login or from the statement prints the error text instead.
 */
using System;
using KNmRctrlBD;

namespace Client
{
    // Does what a COM client does: Client.exe host:port user password sql
    class Program
    {
        static void Main(string[] args)
        {
            using (var cliente = new KNmRctrl())
            {
                cliente.Set_Appserver(args[0], "KNmRctrlWCF");
                object datos;
                string error;
                if (cliente.ProgramLogin(new object[] { args[1], args[2] }, out datos, out error) != 0)
                {
                    Console.WriteLine(error);
                    return;
                }
                Console.WriteLine(cliente.BuscarFechaServidor());
                if (cliente.EjecutarSQL(new object[] { args[3] }, out datos, out error) != 0)
                    Console.WriteLine(error);
                else
                    foreach (object[] fila in (object[])datos)
                        Console.WriteLine(string.Join(" | ", fila));
            }
        }
    }
}
