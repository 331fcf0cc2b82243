/*
 * Starts the stub server as a child dotnet process for the tests: the port comes from its first
 * output line, a background task keeps later lines for Escribio to poll, and Dispose kills the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AppServerBridge.Tests
{
    /// <summary>
    /// Arranca el servidor de aplicaciones de stubs/AppServer (puerto libre) y guarda lo que escribe
    /// </summary>
    public class ServidorKactus : IDisposable
    {
        private readonly Process proceso;
        private readonly List<string> lineas = new List<string>();

        public string Puerto { get; }

        public ServidorKactus() : this(0)
        {
        }

        internal ServidorKactus(int inactividad)
        {
            // The stub's build folder is this output directory with the test project's path
            // segment swapped for stubs/AppServer, so both must build into parallel layouts.
            string carpeta = AppContext.BaseDirectory.Replace(Path.Combine("tests", "AppServerBridge.Tests"), Path.Combine("stubs", "AppServer"));
            var inicio = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            foreach (var argumento in new[] { Path.Combine(carpeta, "AppServer.dll"), "0", inactividad.ToString() })
                inicio.ArgumentList.Add(argumento);
            proceso = Process.Start(inicio);
            Puerto = proceso.StandardOutput.ReadLine().Split(':')[1];
            Task.Run(() =>
            {
                string linea;
                while ((linea = proceso.StandardOutput.ReadLine()) != null)
                    lock (lineas)
                        lineas.Add(linea);
            });
        }

        public AppServerClient Conecta(string usuario = "ADMIN")
        {
            var cliente = new AppServerClient();
            cliente.Set_Appserver("127.0.0.1", Puerto);
            // The login result is ignored, so a rejected user still yields a client.
            cliente.ProgramLogin(new object[] { usuario }, out _, out _);
            return cliente;
        }

        public bool Escribio(string texto)
        {
            for (int intento = 0; intento < 50; intento++, Thread.Sleep(100))
                lock (lineas)
                    if (lineas.Any(l => l.Contains(texto)))
                        return true;
            return false;
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.Dispose();
        }
    }
}
