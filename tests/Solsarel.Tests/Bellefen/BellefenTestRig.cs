using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Bellefen.Core;
using Bellefen.ProtocolBuffers;
using Bellefen.Service;
using DynamicData;
using NetMQ;
using NetMQ.Sockets;
using Xunit;

namespace Solsarel.Tests.Bellefen
{
    /// <summary>
    /// The controller's end of the Bellefen channels for a test: sockets bound to random ports on
    /// 127.0.0.1, each listed as a service of one instance, a running poller and a tick stream
    /// that never ticks (so no channel times out unless a test says so).
    /// </summary>
    internal sealed class BellefenTestRig : IDisposable
    {
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        private readonly SourceCache<ServiceDescriptor, string> services_ =
            new SourceCache<ServiceDescriptor, string>(d => d.Name);
        private readonly List<object> owned_ = new List<object>();

        public BellefenTestRig()
        {
            Poller.RunAsync();
            Instance = new BellefenInstance("controller.local.", "127.0.0.1", "host-uuid", services_.AsObservableCache());
        }

        public NetMQPoller Poller { get; } = new NetMQPoller();
        public Subject<long> Ticks { get; } = new Subject<long>();
        public BellefenInstance Instance { get; }

        public RouterSocket Router(string serviceType) => Bind(new RouterSocket(), serviceType);

        public PublisherSocket Publisher(string serviceType) => Bind(new PublisherSocket(), serviceType);

        /// <summary>
        /// Disposed with the rig (through its public Dispose, which not every service declares
        /// through IDisposable).
        /// </summary>
        public T Own<T>(T disposable)
        {
            owned_.Add(disposable);
            return disposable;
        }

        private T Bind<T>(T socket, string serviceType) where T : NetMQSocket
        {
            Own(socket);
            int port = socket.BindRandomPort("tcp://127.0.0.1");
            services_.AddOrUpdate(new ServiceDescriptor
            {
                Hostname = "controller.local.", IPAddress = "127.0.0.1", HostUuid = "host-uuid",
                Type = serviceType, Name = serviceType, Uuid = serviceType,
                Uri = $"tcp://controller.local:{port}", ResolvedUri = $"tcp://127.0.0.1:{port}", Port = port,
            });
            return socket;
        }

        /// <summary>
        /// Next message a client sent to the router, with the client's identity.
        /// </summary>
        public static Container Receive(RouterSocket router, out byte[] identity)
        {
            var frames = new List<byte[]>();
            Assert.True(router.TryReceiveMultipartBytes(Wait, ref frames), "nothing arrived from the client");
            identity = frames[0];
            return ProtoSerializer.ProtoDeserialize<Container>(frames[frames.Count - 1]);
        }

        public static void Reply(RouterSocket router, byte[] identity, Container message)
        {
            router.SendMoreFrame(identity).SendFrame(message.ProtoSerialize());
        }

        /// <summary>
        /// Publishes the message on the topic again and again until the condition holds, since a
        /// subscriber only gets what is published after its subscription has reached the socket.
        /// </summary>
        public static void PublishUntil(PublisherSocket publisher, string topic, Container message, Func<bool> done)
        {
            var bytes = message.ProtoSerialize();
            var deadline = DateTime.UtcNow + Wait;
            while (!done())
            {
                Assert.True(DateTime.UtcNow < deadline, "the published message was not taken up");
                publisher.SendMoreFrame(topic).SendFrame(bytes);
                System.Threading.Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            for (int i = owned_.Count - 1; i >= 0; i--)
                owned_[i].GetType().GetMethod("Dispose", Type.EmptyTypes).Invoke(owned_[i], null);
            Poller.Stop();
            Poller.Dispose();
        }
    }
}
