// Stand-in for the Kactus application server, a host program that these machines lack: a plain WCF
// service of the IRemoteServiceWcf contract over net.tcp, built for net48 and run under Mono, that answers
// from each call's input and its session's state. Start: mono KactusServer.exe PORT [MILLISECONDS each call takes]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using RemoteServiceClient.ServiceReference;

namespace KactusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KactusService : IRemoteServiceWcf
    {
        public static Int32 Demora;
        private static readonly Dictionary<String, List<Object>> Filas = new Dictionary<String, List<Object>>();
        private readonly Dictionary<String, Object[]> Parametros = new Dictionary<String, Object[]>();
        private String usuario;
        private String empresa;

        private void Servir(String operacion, params Object[] datos)
        {
            Console.WriteLine(operacion + " usuario=" + usuario + " " + Texto(datos));
            Thread.Sleep(Demora);
            if (usuario == null && operacion != "ProgramLogin")
            {
                throw new FaultException("La sesion no ha ingresado: llame primero a ProgramLogin");
            }
        }

        private static String Texto(Object valor)
        {
            Object[] arreglo = valor as Object[];
            if (arreglo != null)
            {
                return "[" + String.Join(", ", arreglo.Select(Texto)) + "]";
            }
            return valor == null ? "null" : valor.ToString();
        }

        private static List<Object> FilasDe(String ProviderName)
        {
            List<Object> filas;
            if (!Filas.TryGetValue(ProviderName, out filas))
            {
                filas = new List<Object>();
                Filas[ProviderName] = filas;
            }
            return filas;
        }

        private Object[] ConSesion(Object[] pDataIN)
        {
            return new Object[] { usuario, empresa }.Concat(pDataIN).ToArray();
        }

        public Object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref Object OwnerData)
        {
            Servir("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            lock (Filas)
            {
                FilasDe(ProviderName).AddRange((Object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, String CommandText, ref Object[] Params, ref Object OwnerData)
        {
            Servir("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            Parametros[ProviderName] = Params;
            Object[] filas;
            lock (Filas)
            {
                List<Object> todas = FilasDe(ProviderName);
                filas = todas.Take(Count == -1 ? todas.Count : Count).ToArray();
            }
            RecsOut = filas.Length;
            return filas;
        }

        public Object AS_DataRequest(String ProviderName, Object[] Data)
        {
            Servir("AS_DataRequest", ProviderName, Data);
            return new Object[] { ProviderName, Data };
        }

        public Object AS_GetProviderNames()
        {
            Servir("AS_GetProviderNames");
            lock (Filas)
            {
                return String.Join(",", Filas.Where(f => f.Value.Count > 0).Select(f => f.Key));
            }
        }

        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            Servir("AS_GetParams", ProviderName);
            Object[] parametros;
            Parametros.TryGetValue(ProviderName, out parametros);
            return parametros;
        }

        public Object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType, ref Object OwnerData)
        {
            Servir("AS_RowRequest", ProviderName, Row, RequestType);
            lock (Filas)
            {
                return FilasDe(ProviderName)[Convert.ToInt32(Row)];
            }
        }

        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            Servir("AS_Execute", ProviderName, CommandText, Params);
            Params = new Object[] { ProviderName, CommandText, Params };
        }

        public Int32 ProgramLogin(Object[] pDataIN, out Object[] pDataOUT, out String pStError)
        {
            Servir("ProgramLogin", pDataIN);
            String lUsuario = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as String : null;
            if (String.IsNullOrEmpty(lUsuario))
            {
                pDataOUT = null;
                pStError = "Usuario no valido";
                return 1;
            }
            usuario = lUsuario;
            pDataOUT = new Object[] { usuario };
            pStError = "";
            return 0;
        }

        public Int32 Generic(Object[] pDataIN, out Object[] pDataOUT)
        {
            Servir("Generic", pDataIN);
            pDataOUT = ConSesion(pDataIN);
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Servir("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(String pStCodProg)
        {
            Servir("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(Object[] pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object[] pDataOUT)
        {
            Servir("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (Object)new Object[] { p, pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public Int32 GenerarRMT(Object[] pDataIN)
        {
            Servir("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(Object[] pDataIN)
        {
            Servir("AsignaEmpresa", pDataIN);
            empresa = pDataIN[0] as String;
        }

        public Int32 EjecutarSQL(Object[] pDataIN, out Object[] pDataOUT, out String pStError)
        {
            Servir("EjecutarSQL", pDataIN);
            if (String.IsNullOrEmpty(pDataIN[0] as String))
            {
                pDataOUT = null;
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = ConSesion(pDataIN);
            pStError = "";
            return 0;
        }
    }

    // Mono ignores [ServiceKnownType] on synchronous operations: Object[] is added here.
    public class ConArreglos : DataContractSerializerOperationBehavior
    {
        public ConArreglos(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, String name, String ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(Object[]) }));
        }
    }

    // Mono's own fault reply has no RelatesTo header, and the .NET client would drop the session.
    public class Fallas : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            FaultException falla = error as FaultException ?? new FaultException(error.Message);
            fault = Message.CreateMessage(version, MessageFault.CreateFault(FaultCode.CreateSenderFaultCode("Error", ""), falla.Reason), falla.Action);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }
    }

    public static class Program
    {
        public static void Main(String[] args)
        {
            String address = "net.tcp://127.0.0.1:" + args[0] + "/KNmCTPInWCF";
            KactusService.Demora = args.Length > 1 ? Int32.Parse(args[1]) : 0;
            ServiceHost host = new ServiceHost(typeof(KactusService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IRemoteServiceWcf), new NetTcpBinding(SecurityMode.None), address);
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ConArreglos(operation));
            }
            host.Description.Behaviors.Add(new Fallas());
            host.Open();
            Console.WriteLine("KactusServer listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
