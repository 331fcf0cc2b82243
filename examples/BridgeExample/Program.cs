// Does what a Delphi Midas client does after CreateOleObject('KNmCrSevBD.KNmCrSev').
// Start: dotnet run --project examples/BridgeExample -- <host> <port> <user>
using System;
using AppServerBridge;

namespace BridgeExample
{
    static class Program
    {
        static void Main(string[] args)
        {
            var servidor = new AppServerClient();
            servidor.Set_Appserver(args[0], args[1]);

            // Login must come first: the server in stubs/AppServer refuses every other call on a
            // session until ProgramLogin has succeeded, and with an empty user name it returns 1
            // and an error text instead of 0.
            int login = servidor.ProgramLogin(new object[] { args[2] }, out object datos, out string error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);

            object parametros = DBNull.Value, owner = null;
            // That server answers AS_GetRecords with the provider name and the command text,
            // followed by the parameters, and sets the count out to the requested 10.
            var registros = (object[])servidor.AS_GetRecords("dspEmpleados", 10, out int recs, 0, "SELECT * FROM EMPLEADOS", ref parametros, ref owner);
            Console.WriteLine("AS_GetRecords: " + recs + " [" + string.Join(", ", registros) + "]");

            int sql = servidor.EjecutarSQL(new object[] { "UPDATE EMPLEADOS SET ACTIVO = 'S'" }, out object salida, out error);
            Console.WriteLine("EjecutarSQL: " + sql + " [" + string.Join(", ", (object[])salida) + "] " + error);

            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            servidor.Dispose();
        }
    }
}
