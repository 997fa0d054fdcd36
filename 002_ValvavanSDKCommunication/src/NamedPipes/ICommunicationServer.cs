using System;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.NamedPipes
{
    /// <summary>
    /// One pipe instance serving one client.
    /// </summary>
    public interface ICommunicationServer
    {
        string ServerId { get; }

        event EventHandler<ClientConnectedEventArgs> ClientConnectedEvent;
        event EventHandler<ClientDisconnectedEventArgs> ClientDisconnectedEvent;
        event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;

        void Run();
        void Stop();
        Task WriteAsync(byte[] buf);
        void Write(byte[] buf);
    }

    public class ClientConnectedEventArgs : EventArgs
    {
        public string ClientId { get; set; }
    }

    public class ClientDisconnectedEventArgs : EventArgs
    {
        public string ClientId { get; set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public byte[] Buffer { get; set; }
        public int ReadBytes { get; set; }
    }
}
