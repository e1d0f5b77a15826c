using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace KBpAcumuBD.Tests
{
    /// <summary>
    /// Runs the stand-in server built by the solution under Mono, on a free port of localhost and
    /// a temporary database, and keeps what it prints.
    /// </summary>
    public class Servidor : IDisposable
    {
        public string Puerto { get; }
        readonly string baseDatos = Path.GetTempFileName();
        readonly StringBuilder salida = new StringBuilder();
        Process proceso;

        public Servidor()
        {
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Inicia();
        }

        void Inicia()
        {
            string configuracion = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs", "AccumulationServer", "bin", configuracion, "net48", "AccumulationServer.exe"));
            proceso = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Puerto + " \"" + baseDatos + "\"") { RedirectStandardOutput = true });
            proceso.OutputDataReceived += (s, e) => { lock (salida) { salida.AppendLine(e.Data); } };
            proceso.BeginOutputReadLine();
            if (!Espera("Escuchando"))
            {
                throw new Exception("The stand-in server did not start: " + salida);
            }
        }

        /// <summary>
        /// Waits up to 30 seconds for texto in what the server printed.
        /// </summary>
        public bool Espera(string texto)
        {
            for (int i = 0; i < 300; i++)
            {
                lock (salida)
                {
                    if (salida.ToString().Contains(texto))
                    {
                        return true;
                    }
                }
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// Ends the server and starts it again on the same port and database, which ends every
        /// client session.
        /// </summary>
        public void Reinicia()
        {
            Termina();
            lock (salida)
            {
                salida.Clear();
            }
            Inicia();
        }

        void Termina()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        public void Dispose()
        {
            Termina();
            File.Delete(baseDatos);
        }
    }
}
