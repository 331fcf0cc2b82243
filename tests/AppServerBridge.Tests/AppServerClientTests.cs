/*
 * Exercises AppServerClient end to end against the stub server that ServidorKactus starts,
 * checking returned values, the server's log lines and the COMExceptions raised.
 * AppServerClientTests share one fixture server without an idle limit, while the lost-session
 * tests start servers that drop a session after one silent second. Since the stub mostly echoes
 * its arguments, many expected values also pin down how the client converts null and DBNull.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace AppServerBridge.Tests
{
    public class AppServerClientTests : IClassFixture<ServidorKactus>
    {
        private readonly ServidorKactus servidor;

        public AppServerClientTests(ServidorKactus servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void ProgramLogin_DevuelveLaRespuestaDelServidor()
        {
            // A bare client is used because Conecta discards ProgramLogin's result and outputs;
            // the stub echoes the input as the data out.
            using var cliente = new AppServerClient();
            cliente.Set_Appserver("127.0.0.1", servidor.Puerto);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ADMIN", "clave" }, out object datos, out _));
            Assert.Equal(new object[] { "ADMIN", "clave" }, datos);

            using var rechazado = new AppServerClient();
            rechazado.Set_Appserver("127.0.0.1", servidor.Puerto);
            Assert.Equal(1, rechazado.ProgramLogin(new object[] { "" }, out _, out string error));
            Assert.Equal("Usuario no válido", error);
        }

        [Fact]
        public void LlamadasMidas_LleganAlProveedor()
        {
            using var cliente = servidor.Conecta();
            object parametros = DBNull.Value, owner = null;
            var registros = cliente.AS_GetRecords("dspEmpleados", 5, out int recs, 0, null, ref parametros, ref owner);
            Assert.Equal(5, recs);
            // A null CommandText and DBNull.Value Params are expected to reach the stub as an
            // empty string and a one-item array holding an empty string, which gives this echo of
            // provider, command and parameters, and Params comes back as an empty string.
            Assert.Equal(new object[] { "dspEmpleados", "", "" }, registros);
            Assert.Equal("", parametros);

            Assert.Equal("delta", cliente.AS_ApplyUpdates("dspNomina", "delta", 0, out int errores, ref owner));
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("dspNomina", null, 0, out errores, ref owner));
            Assert.Equal(new object[] { "" }, cliente.AS_DataRequest("dspEmpleados", DBNull.Value));
            Assert.Equal(new object[] { "dspParams" }, cliente.AS_GetParams("dspParams", ref owner));
            Assert.Equal("fila", cliente.AS_RowRequest("dspFila", "fila", 1, ref owner));
            object parametrosSql = "P1";
            cliente.AS_Execute("dspProc", "EXEC PROC", ref parametrosSql, ref owner);
            Assert.Equal("EXEC PROC", owner);
            // The stub adds each provider on its first use in the session, so dspEmpleados, used
            // twice, appears once and the order is first use.
            Assert.Equal("dspEmpleados,dspNomina,dspParams,dspFila,dspProc", cliente.AS_GetProviderNames());
        }

        [Fact]
        public void ProcedimientosDelServidor_DevuelvenSuRespuesta()
        {
            using var cliente = servidor.Conecta();
            Assert.Equal(2, cliente.Generic(new object[] { 7, "a" }, out object salida));
            Assert.Equal(new object[] { 7, "a" }, salida);
            // DBNull.Value is expected to arrive as a one-item array holding an empty string,
            // hence length 1.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out string error));
            Assert.Equal(new object[] { "SELECT 1" }, salida);
            Assert.Equal("", error);
            cliente.BuscarPathProgramaArreglo(new object[] { "NM001" }, "p", "A", "ADMIN", out salida);
            Assert.Equal(new object[] { "NM001", "p", "A", "ADMIN" }, salida);
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EstadoDelServidor_LleganLosValores()
        {
            using var cliente = servidor.Conecta();
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            cliente.AsignaEmpresa(new object[] { "EMP07" });
            cliente.ActualizarSalidas("NM007");
            // The server prints each call as name(arguments), with arrays in brackets and out
            // parameters left out.
            Assert.True(servidor.Escribio("AsignaEmpresa(pDataIN=[EMP07])"));
            Assert.True(servidor.Escribio("ActualizarSalidas(pStCodProg=NM007)"));
        }

        [Fact]
        public void ErrorDelServidor_EsCOMExceptionConSuMensaje()
        {
            using var cliente = servidor.Conecta();
            // The stub checks the code only after the login check, and its exception message
            // becomes the fault reason that the client raises.
            var ex = Assert.Throws<COMException>(() => cliente.ActualizarSalidas(""));
            Assert.Equal("Código de programa vacío", ex.Message);
        }

        [Fact]
        public void Dispose_CierraLaSesion()
        {
            // This server aborts a session after one second without traffic and prints connection
            // aborted (idle).
            using var inactivo = new ServidorKactus(1);
            inactivo.Conecta().Dispose();
            Assert.True(inactivo.Escribio("connection closed"));

            var perdido = inactivo.Conecta();
            Assert.True(inactivo.Escribio("connection aborted"));
            object parametros = null, owner = null;
            Assert.Throws<COMException>(() => perdido.AS_Execute("dspProc", "EXEC PROC", ref parametros, ref owner));
            perdido.Dispose();
        }
    }

    public class SesionPerdidaTests
    {
        [Fact]
        public void SesionPerdida_IngresaDeNuevoOInformaElError()
        {
            using var servidor = new ServidorKactus(1);
            using var registros = servidor.Conecta();
            using var sql = servidor.Conecta();
            using var generico = servidor.Conecta();
            using var rechazado = servidor.Conecta("");
            // 1.5 seconds passes the one-second idle limit, so the server has dropped all four
            // sessions.
            Thread.Sleep(1500);

            object parametros = new object[] { "P1" }, owner = null;
            // After the drop, AS_GetRecords and EjecutarSQL are expected to succeed, Generic to
            // report the idle timeout, and the rejected client to report its login error.
            Assert.Equal(new object[] { "dspEmpleados", "SELECT", "P1" }, registros.AS_GetRecords("dspEmpleados", 4, out int recs, 0, "SELECT", ref parametros, ref owner));
            Assert.Equal(4, recs);
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "UPDATE" }, out object salida, out _));
            Assert.Equal(new object[] { "UPDATE" }, salida);
            var inactividad = Assert.Throws<COMException>(() => generico.Generic(new object[] { 1 }, out _));
            Assert.Contains("El tiempo de inactividad ha sido superado", inactividad.Message);
            var error = Assert.Throws<COMException>(() => rechazado.AS_GetRecords("dspEmpleados", 1, out _, 0, "", ref parametros, ref owner));
            Assert.Equal("Usuario no válido", error.Message);

            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            string libre = ((IPEndPoint)escucha.LocalEndpoint).Port.ToString();
            escucha.Stop();
            using var sinServidor = new AppServerClient();
            sinServidor.Set_Appserver("127.0.0.1", libre);
            // The port was free when probed, so no server answers; ProgramLogin is still expected
            // to return 0, with 0 as data and a non-empty error text.
            Assert.Equal(0, sinServidor.ProgramLogin(new object[] { "ADMIN" }, out object datos, out string texto));
            Assert.Equal(0, datos);
            Assert.NotEmpty(texto);
        }
    }
}
