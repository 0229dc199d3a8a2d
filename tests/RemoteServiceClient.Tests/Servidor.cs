/*
 * Each test class that takes Servidor as its fixture gets one server process, started in the
 * constructor and killed on Dispose. Output lines arrive on another thread and go into a locked
 * list, which Linea polls. Iniciar clears that list, so lines printed by a killed process are
 * never matched after a restart. Reiniciar kills the process and starts it again on the same port,
 * with an optional delay per call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RemoteServiceClient.Tests
{
    // Starts the stand-in application server under mono on a free loopback port and keeps what it prints.
    public class Servidor : IDisposable
    {
        private readonly List<String> lineas = new List<String>();
        private Process proceso;
        public String Puerto { get; private set; }

        public Servidor()
        {
            // Port 0 makes the OS choose a free loopback port; the listener is closed at once so
            // the server process can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        public void Iniciar(String demora = "0")
        {
            lineas.Clear();
            String raiz = AppContext.BaseDirectory;
            // Climbs from the test binaries' folder to the first ancestor that holds a stubs
            // folder, which is where the server's build output lies.
            while (!Directory.Exists(Path.Combine(raiz, "stubs")))
            {
                raiz = Path.GetDirectoryName(raiz.TrimEnd('/'));
            }
            ProcessStartInfo inicio = new ProcessStartInfo("mono", Path.Combine(raiz, "stubs/KactusServer/bin/Debug/net48/KactusServer.exe") + " " + Puerto + " " + demora);
            inicio.RedirectStandardOutput = true;
            proceso = Process.Start(inicio);
            // A null Data marks the end of the output and is skipped.
            proceso.OutputDataReceived += (s, e) => { lock (lineas) { if (e.Data != null) lineas.Add(e.Data); } };
            proceso.BeginOutputReadLine();
            // Blocks until the server prints its listening line, so no test connects before the
            // host is open; it throws TimeoutException otherwise.
            Linea("listening");
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        public void Reiniciar(String demora = "0")
        {
            Detener();
            Iniciar(demora);
        }

        // The last line printed by the stand-in that contains the text, waiting up to 20 seconds for it.
        public String Linea(String texto)
        {
            // 200 tries with 100 ms sleeps between them give the 20-second limit.
            for (Int32 i = 0; i < 200; i++)
            {
                lock (lineas)
                {
                    String linea = lineas.LastOrDefault(l => l.Contains(texto));
                    if (linea != null)
                    {
                        return linea;
                    }
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("The stand-in printed no line with: " + texto);
        }

        public RemoteServiceProxy Conectar(String usuario)
        {
            RemoteServiceProxy proxy = new RemoteServiceProxy();
            proxy.Set_Appserver("localhost", Puerto);
            Object dataOut;
            String txtError;
            // The login result is ignored, so a refused user name still yields a proxy;
            // RefusedSavedLoginReachesTheCaller depends on this with an empty name.
            proxy.ProgramLogin(new Object[] { usuario }, out dataOut, out txtError);
            return proxy;
        }

        public void Dispose()
        {
            Detener();
        }
    }
}
