// Stand-in for the accumulation application server: hosts AccumulationService over net.tcp with
// Mono's own WCF, and works around two faults of Mono's WCF seen with a .NET client.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

namespace AccumulationServer
{
    class Program
    {
        /// <summary>
        /// AccumulationServer.exe PORT DBFILE: listens at net.tcp://localhost:PORT/ until the
        /// process is ended.
        /// </summary>
        static void Main(string[] args)
        {
            AccumulationService.BaseDatos = args[1];
            var host = new ServiceHost(typeof(AccumulationService), new Uri("net.tcp://localhost:" + args[0] + "/"));
            var endpoint = host.AddServiceEndpoint(typeof(KBpAcumuBD.ServiceReference.IAccumulationWcfService), new NetTcpBinding(SecurityMode.None), "");
            foreach (var operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConArreglos(operacion));
            }
            host.Description.Behaviors.Add(new ManejadorFallas());
            host.Open();
            Console.WriteLine("Escuchando en net.tcp://localhost:" + args[0] + "/");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }

    /// <summary>
    /// Mono ignores [ServiceKnownType] on synchronous operations, so every serializer is built
    /// with object[] among its known types.
    /// </summary>
    class SerializadorConArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorConArreglos(OperationDescription operacion)
            : base(operacion)
        {
        }

        static List<Type> Conocidos(IList<Type> knownTypes)
        {
            var tipos = new List<Type>(knownTypes ?? new Type[0]);
            tipos.Add(typeof(object[]));
            return tipos;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, Conocidos(knownTypes));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, Conocidos(knownTypes));
        }
    }

    /// <summary>
    /// Builds each fault itself, with the thrown FaultException's message and RelatesTo set, since
    /// a fault from Mono's net.tcp server without RelatesTo never reaches a .NET client.
    /// </summary>
    class ManejadorFallas : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // Mono wraps the FaultException thrown by the operation in a TargetInvocationException.
            Exception causa = error.InnerException as FaultException ?? error;
            fault = Message.CreateMessage(version, MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), causa.Message), "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
