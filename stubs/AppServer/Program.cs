// Stand-in for the remote application service, not that service: a WCF ServiceHost on net.tcp
// (localhost only) over an in-memory SQLite database, for running and testing the gateway here.
// Mono's operation formatter ignores [ServiceKnownType], so the endpoint takes raw messages and
// reads and writes each body part itself with a DataContractSerializer that knows object[].
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using ClientGateway.ServiceReference;

namespace AppServer
{
    [ServiceContract(Namespace = Dispatcher.Ns, SessionMode = SessionMode.Required)]
    public interface IMessageService
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Process(Message request);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class Dispatcher : IMessageService
    {
        public const string Ns = "http://kactus";
        private readonly RemoteAppService service;

        public Dispatcher(RemoteAppService service)
        {
            this.service = service;
        }

        public Message Process(Message request)
        {
            string action = request.Headers.Action;
            string name = action.Substring(action.LastIndexOf('/') + 1);
            try
            {
                MethodInfo method = typeof(IRemoteAppService).GetMethod(name);
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];
                XmlDictionaryReader reader = request.GetReaderAtBodyContents();
                reader.ReadStartElement(name, Ns);
                while (reader.IsStartElement())
                {
                    ParameterInfo p = parameters.First(x => x.Name == reader.LocalName);
                    args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(reader, false);
                }
                service.CheckSession(name);
                object result = method.Invoke(service, args);
                return Message.CreateMessage(request.Version, action + "Response", new Body(writer =>
                {
                    writer.WriteStartElement(name + "Response", Ns);
                    if (method.ReturnType != typeof(void))
                        Serializer(method.ReturnType, name + "Result").WriteObject(writer, result);
                    foreach (ParameterInfo p in parameters.Where(x => x.ParameterType.IsByRef))
                        Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                    writer.WriteEndElement();
                }));
            }
            catch (Exception ex)
            {
                string text = (ex is TargetInvocationException ? ex.InnerException : ex).Message;
                MessageFault fault = MessageFault.CreateFault(new FaultCode("Sender"), new FaultReason(text));
                return Message.CreateMessage(request.Version, fault, action + "Response");
            }
        }

        private static DataContractSerializer Serializer(Type type, string name)
        {
            if (type.IsByRef)
                type = type.GetElementType();
            return new DataContractSerializer(type, name, Ns, new[] { typeof(object[]) });
        }

        private class Body : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }

    public static class Program
    {
        // AppServer.exe PORT USER PASSWORD
        public static void Main(string[] args)
        {
            var host = new ServiceHost(new Dispatcher(new RemoteAppService(args[1], args[2])));
            string address = "net.tcp://127.0.0.1:" + args[0] + "/";
            host.AddServiceEndpoint(typeof(IMessageService), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            // Messages sent through a relay on another port are answered too.
            foreach (System.ServiceModel.Dispatcher.ChannelDispatcher channelDispatcher in host.ChannelDispatchers)
                channelDispatcher.Endpoints[0].AddressFilter = new System.ServiceModel.Dispatcher.MatchAllMessageFilter();
            Console.WriteLine("AppServer listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
