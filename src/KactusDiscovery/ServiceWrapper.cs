using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the WCF client channel of contract T for the service named servicio at the host and
    /// port servidor, over net.tcp, which gives the session that the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string servidor, string servicio)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            Channel = (T)new DroppedConnection(factory.CreateChannel()).GetTransparentProxy();
        }

        public T Channel { get; private set; }

        /// <summary>
        /// Passes each call to the channel. WCF on .NET Framework reports a connection that the
        /// server has dropped as a CommunicationException, which the library reconnects on; Mono's
        /// net.tcp client reports it as a TimeoutException that comes at once, then as an
        /// IOException, and those are turned into that CommunicationException here.
        /// </summary>
        private class DroppedConnection : RealProxy, IRemotingTypeInfo
        {
            private readonly T channel;

            public DroppedConnection(T channel) : base(typeof(T))
            {
                this.channel = channel;
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInstanceOfType(channel);
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object[] args = call.Args;
                DateTime start = DateTime.UtcNow;
                try
                {
                    object result = call.MethodBase.Invoke(channel, args);
                    return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e)
                {
                    Exception error = e.InnerException;
                    if (error is IOException || (error is TimeoutException && DateTime.UtcNow - start < ((IContextChannel)channel).OperationTimeout))
                        error = new CommunicationException(error.Message, error);
                    return new ReturnMessage(error, call);
                }
            }
        }
    }
}
