// Stand-in for UNet's transport between processes (a player's client and a dedicated server): loopback TCP. A server
// that listens (NetworkServer.Listen, not with dontListen) accepts connections on its port of 127.0.0.1; a client
// whose server is not in this process connects there. Each message goes over the socket as its bytes behind a 4-byte
// length; reader threads put what arrives in an inbox that the transport pump empties on the main thread, once a frame,
// in arrival order. A closed socket is a Disconnect on both ends; a refused connection is a Timeout.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    internal sealed class NetSocket
    {
        static readonly ConcurrentQueue<Action> s_Inbox = new ConcurrentQueue<Action>();
        static TcpListener s_Listener;
        static int s_ListenerPort = -1;

        readonly TcpClient m_Tcp;
        readonly NetworkStream m_Stream;
        NetworkConnection m_Connection;

        NetSocket(TcpClient tcp)
        {
            m_Tcp = tcp;
            m_Tcp.NoDelay = true;
            m_Stream = tcp.GetStream();
        }

        // Actions that the socket threads left for the main thread.
        internal static bool TryTake(out Action action) => s_Inbox.TryDequeue(out action);

        // ---- server side ----
        internal static void Listen(int port)
        {
            if (s_Listener != null && s_ListenerPort == port) return;
            StopListening();
            RpcMethods.Patch();
            var listener = new TcpListener(IPAddress.Loopback, port);
            try { listener.Start(); }
            catch (SocketException e) { Debug.LogError("Server could not listen on port " + port + ": " + e.Message); return; }
            s_Listener = listener;
            s_ListenerPort = port;
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient tcp;
                    try { tcp = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    var socket = new NetSocket(tcp);
                    s_Inbox.Enqueue(() => NetworkServer.AcceptRemote(socket, port));
                }
            }) { IsBackground = true, Name = "UNet listener " + port }.Start();
        }

        internal static void StopListening()
        {
            s_Listener?.Stop();
            s_Listener = null;
            s_ListenerPort = -1;
        }

        // ---- client side ----
        internal static void Connect(NetworkConnection conn, string host, int port)
        {
            RpcMethods.Patch();
            new Thread(() =>
            {
                var tcp = new TcpClient();
                try { tcp.Connect(host, port); }
                catch (Exception)
                {
                    tcp.Dispose();
                    s_Inbox.Enqueue(() => { conn.lastError = NetworkError.Timeout; conn.m_Client.OnDisconnected(conn); });
                    return;
                }
                var socket = new NetSocket(tcp);
                s_Inbox.Enqueue(() =>
                {
                    if (conn.m_Client.connection != conn) { socket.Close(); return; }
                    socket.Attach(conn);
                    conn.m_Connected = true;
                    conn.m_Client.OnConnected(conn);
                });
            }) { IsBackground = true, Name = "UNet connect " + host + ":" + port }.Start();
        }

        // ---- both ends ----
        // The connection this socket carries; from now on what arrives is handed to it.
        internal void Attach(NetworkConnection conn)
        {
            m_Connection = conn;
            conn.m_Socket = this;
            new Thread(ReadLoop) { IsBackground = true, Name = "UNet reader" }.Start();
        }

        void ReadLoop()
        {
            var header = new byte[4];
            try
            {
                while (true)
                {
                    ReadFully(header);
                    var data = new byte[BitConverter.ToInt32(header, 0)];
                    ReadFully(data);
                    s_Inbox.Enqueue(() => NetTransport.Receive(m_Connection, data));
                }
            }
            catch (Exception) { }
            s_Inbox.Enqueue(() => m_Connection.Closed());
        }

        void ReadFully(byte[] buffer)
        {
            for (int read = 0; read < buffer.Length;)
            {
                int n = m_Stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0) throw new EndOfStreamException();
                read += n;
            }
        }

        internal void Send(byte[] data)
        {
            var frame = new byte[data.Length + 4];
            BitConverter.GetBytes(data.Length).CopyTo(frame, 0);
            data.CopyTo(frame, 4);
            try { lock (m_Stream) m_Stream.Write(frame, 0, frame.Length); }
            catch (Exception) { } // the reader sees the socket closed
        }

        internal void Close() => m_Tcp.Close();

        internal static void Reset()
        {
            StopListening();
            while (s_Inbox.TryDequeue(out _)) { }
        }
    }
}
