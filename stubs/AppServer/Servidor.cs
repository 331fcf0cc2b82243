// Stand-in for the Kactus application server: listens on 127.0.0.1 and speaks WCF net.tcp
// (.NET Message Framing, binary session encoding, SecurityMode.None) for the IKNmCrSevWCF contract.
// Start: dotnet run --project stubs/AppServer -- <port> [idleSeconds]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using AppServerBridge.ServiceReference;

namespace KactusAppServer
{
    static class Servidor
    {
        const string Ns = "http://kactus";

        static readonly Dictionary<string, MethodInfo> Operaciones = typeof(IAppServerService).GetMethods().ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);

        static void Main(string[] args)
        {
            int inactividad = args.Length > 1 ? int.Parse(args[1]) : 0;
            var escucha = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            escucha.Start();
            Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)escucha.LocalEndpoint).Port);
            while (true)
            {
                var cliente = escucha.AcceptTcpClient();
                Task.Run(() => Atiende(cliente, inactividad));
            }
        }

        static void Atiende(TcpClient cliente, int inactividad)
        {
            var flujo = cliente.GetStream();
            flujo.ReadTimeout = inactividad > 0 ? inactividad * 1000 : System.Threading.Timeout.Infinite;
            var codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            var buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            var servicio = new Servicio();
            string fin = "connection closed";
            try
            {
                int registro;
                // Unlike a WCF net.tcp listener, which checks the preamble and answers a bad or
                // unsupported record with a framing fault record, this loop skips the version,
                // mode, via and encoding values without checking them, and on any other record
                // throws and closes the socket with no reply.
                while ((registro = Lee(flujo)) != 0x0C)
                {
                    // version 0x00, mode 0x01, via 0x02, known encoding 0x03
                    if (registro == 0x00) flujo.ReadExactly(new byte[2]);
                    else if (registro == 0x01 || registro == 0x03) Lee(flujo);
                    else if (registro == 0x02) flujo.ReadExactly(new byte[LeeTamano(flujo)]);
                    else throw new InvalidDataException("registro " + registro);
                }
                flujo.WriteByte(0x0B);
                while ((registro = Lee(flujo)) == 0x06)
                {
                    var datos = new byte[LeeTamano(flujo)];
                    flujo.ReadExactly(datos);
                    var respuesta = Despacha(servicio, codificador.ReadMessage(new ArraySegment<byte>(datos), buffers));
                    var salida = codificador.WriteMessage(respuesta, int.MaxValue, buffers);
                    flujo.WriteByte(0x06);
                    EscribeTamano(flujo, salida.Count);
                    flujo.Write(salida.Array, salida.Offset, salida.Count);
                }
                if (registro == 0x07)
                    flujo.WriteByte(0x07);
            }
            catch (IOException ex) when (ex.InnerException is SocketException s && s.SocketErrorCode == SocketError.TimedOut)
            {
                cliente.Client.LingerState = new LingerOption(true, 0);
                fin = "connection aborted (idle)";
            }
            catch (Exception ex)
            {
                fin = "connection closed: " + ex.Message;
            }
            cliente.Close();
            Console.WriteLine(fin);
        }

        static Message Despacha(Servicio servicio, Message peticion)
        {
            var version = peticion.Version;
            var metodo = Operaciones[peticion.Headers.Action];
            var conocidos = metodo.GetCustomAttributes<ServiceKnownTypeAttribute>().Select(k => k.Type).ToArray();
            var parametros = metodo.GetParameters();
            var valores = new object[parametros.Length];
            var lector = peticion.GetReaderAtBodyContents();
            bool vacio = lector.IsEmptyElement;
            lector.ReadStartElement();
            while (!vacio && lector.IsStartElement())
            {
                var p = parametros.First(x => x.Name == lector.LocalName);
                valores[p.Position] = new DataContractSerializer(Tipo(p), p.Name, Ns, conocidos).ReadObject(lector);
            }
            Console.WriteLine(metodo.Name + "(" + string.Join(", ", parametros.Where(p => !p.IsOut).Select(p => p.Name + "=" + Muestra(valores[p.Position]))) + ")");
            Message respuesta;
            try
            {
                object resultado = metodo.Invoke(servicio, BindingFlags.DoNotWrapExceptions, null, valores, null);
                var cuerpo = new XElement(XName.Get(metodo.Name + "Response", Ns));
                using (var escritor = cuerpo.CreateWriter())
                {
                    if (metodo.ReturnType != typeof(void))
                        new DataContractSerializer(metodo.ReturnType, metodo.Name + "Result", Ns, conocidos).WriteObject(escritor, resultado);
                    foreach (var p in parametros.Where(x => x.ParameterType.IsByRef))
                        new DataContractSerializer(Tipo(p), p.Name, Ns, conocidos).WriteObject(escritor, valores[p.Position]);
                }
                respuesta = Message.CreateMessage(version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction, cuerpo.CreateReader());
            }
            catch (Exception ex)
            {
                Console.WriteLine(metodo.Name + " fault: " + ex.Message);
                // The fault reason is the exception's own message, whereas a WCF service with
                // default settings (IncludeExceptionDetailInFaults off) sends a generic reason and
                // hides it.
                respuesta = Message.CreateMessage(version, new FaultCode("Receiver"), ex.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }

        static Type Tipo(ParameterInfo p) => p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;

        static string Muestra(object valor) => valor is object[] arreglo ? "[" + string.Join(", ", arreglo.Select(Muestra)) + "]" : valor?.ToString() ?? "null";

        static int Lee(Stream flujo)
        {
            int b = flujo.ReadByte();
            if (b < 0)
                throw new EndOfStreamException("fin del flujo");
            return b;
        }

        // tamaño: entero de 7 bits por byte, grupo bajo primero, bit alto en todos menos el último
        static int LeeTamano(Stream flujo)
        {
            int valor = 0, corrimiento = 0, b;
            do
            {
                b = Lee(flujo);
                valor |= (b & 0x7F) << corrimiento;
                corrimiento += 7;
            }
            while ((b & 0x80) != 0);
            return valor;
        }

        static void EscribeTamano(Stream flujo, int valor)
        {
            for (; valor >= 0x80; valor >>= 7)
                flujo.WriteByte((byte)(valor | 0x80));
            flujo.WriteByte((byte)valor);
        }
    }
}
