// Stand-in for the Kactus application server's service (IKNmCrSevWCF): one instance per connection,
// plain answers computed from what each call brings, nothing stored beyond the connection.
using System;
using System.Collections.Generic;
using System.Linq;
using AppServerBridge.ServiceReference;

namespace KactusAppServer
{
    class Servicio : IAppServerService
    {
        private bool conectado;
        private object empresa;
        private readonly List<string> proveedores = new List<string>();

        private void Verifica(string proveedor = null)
        {
            if (!conectado)
                throw new InvalidOperationException("Sesión no iniciada: ejecute ProgramLogin");
            if (proveedor != null && !proveedores.Contains(proveedor))
                proveedores.Add(proveedor);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "Usuario no válido";
                return 1;
            }
            conectado = true;
            pDataOUT = pDataIN;
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Verifica(ProviderName);
            ErrorCount = 0;
            return Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Verifica(ProviderName);
            RecsOut = Count;
            return new object[] { ProviderName, CommandText }.Concat(Params ?? []).ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Verifica(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Verifica();
            return string.Join(",", proveedores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Verifica(ProviderName);
            return new object[] { ProviderName };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Verifica(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Verifica(ProviderName);
            OwnerData = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Verifica();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Verifica();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Verifica();
            if (string.IsNullOrEmpty(pStCodProg))
                throw new ArgumentException("Código de programa vacío");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Verifica();
            pDataOUT = [.. pArrPrograma, pStParams, pStTipUsua, pStCodUsua];
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Verifica();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Verifica();
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Verifica();
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
