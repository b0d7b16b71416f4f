/*
 * Picks a free loopback port by binding a listener to port 0 and releasing it, then runs
 * AppServer.exe under mono on that port. Reiniciar kills the process and starts a new one on the
 * same port, so the client's address stays valid.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNmRctrlBD.Tests
{
    // Runs the stand-in application server (stubs/AppServer) as its own mono process on a free port.
    public class Servidor : IDisposable
    {
        public readonly int Puerto;
        Process proceso;

        public Servidor()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            Puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            Iniciar();
        }

        void Iniciar()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe");
            proceso = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Puerto)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until AppServer prints its listening line, which it writes only after
            // host.Open.
            proceso.StandardOutput.ReadLine();
        }

        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
