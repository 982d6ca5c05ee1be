using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel to the application server at net.tcp://{host}:{port}/KNmRcpauWCF,
    /// where host is the server's host name or address and port its TCP port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/KNmRcpauWCF"));
            KnownTypesSerializerBehavior.Apply(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Mono leaves each operation's [ServiceKnownType] out of its serializers, so an object[] in an
    /// object-typed slot fails; this behavior hands them over. The server applies it to its endpoint too.
    /// </summary>
    public class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        private readonly IList<Type> operationKnownTypes;

        private KnownTypesSerializerBehavior(OperationDescription operation) : base(operation)
        {
            operationKnownTypes = operation.KnownTypes;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Union(operationKnownTypes).ToList());
        }

        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
            }
        }
    }
}
