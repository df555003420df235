// Stand-in for the game's TCP server, on 127.0.0.1: it answers each packet with the same protocol id,
// error and field values, in the packet format that the client's SocketReader parses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Servers
{
    public sealed class GameServer : IDisposable
    {
        readonly List<TcpClient> m_clients = new List<TcpClient>();
        TcpListener m_listener;
        int m_ended;

        public int port { get; private set; }

        /// <summary>Answers are held until this many are ready, then written together in one write
        /// (several answers in one read; past the client's 4096-byte buffer one is split across reads).</summary>
        public int batch = 1;

        /// <summary>Connections that have ended (closed by the client, or by Stop).</summary>
        public int ended { get { return Volatile.Read(ref m_ended); } }

        /// <summary>Listens on a free port.</summary>
        public void Start()
        {
            m_listener = new TcpListener(IPAddress.Loopback, 0);
            m_listener.Start();
            port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            TcpListener listener = m_listener;
            Task.Run(() => Accept(listener));
        }

        /// <summary>Stops listening and ends every connection.</summary>
        public void Stop()
        {
            if (m_listener != null)
                m_listener.Stop();
            m_listener = null;
            lock (m_clients)
            {
                foreach (TcpClient c in m_clients)
                    c.Close();
                m_clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        async Task Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                lock (m_clients)
                    m_clients.Add(client);
                _ = Serve(client);
            }
        }

        async Task Serve(TcpClient client)
        {
            var answers = new MemoryStream();
            int held = 0;
            try
            {
                NetworkStream stream = client.GetStream();
                var head = new byte[8];
                while (true)
                {
                    if (await stream.ReadAtLeastAsync(head, 8, false) < 8)
                        break;
                    if (head[0] != 197 || head[2] != 166)
                        throw new InvalidDataException("not a packet head");
                    var body = new byte[head[3] << 8 | head[4]];
                    await stream.ReadExactlyAsync(body);
                    Answer(head, body, answers);
                    if (++held >= batch)
                    {
                        await stream.WriteAsync(answers.GetBuffer(), 0, (int)answers.Length);
                        answers.SetLength(0);
                        held = 0;
                    }
                }
            }
            catch (Exception)
            {
            }
            Interlocked.Increment(ref m_ended);
            client.Close();
        }

        void Answer(byte[] head, byte[] body, MemoryStream answers)
        {
            ushort id = (ushort)(head[5] << 8 | head[6]);
            var outBody = new MemoryStream();
            for (int at = 0; at < body.Length;)
            {
                int size = body[at] << 8 | body[at + 1];
                byte[] value = new byte[size];
                Buffer.BlockCopy(body, at + 2, value, 0, size);
                at += 2 + size;
                outBody.Write(BitConverter.GetBytes((ushort)size));
                outBody.Write(value);
            }
            // The length's four bytes go round the 166 marker, whose place k is taken from the request.
            int k = 2 + head[1] % 5;
            byte[] length = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)outBody.Length));
            var outHead = new byte[10];
            outHead[0] = 197;
            outHead[1] = (byte)(128 + 10 * k);
            for (int i = 2, j = 0; i <= 6; i++)
                outHead[i] = i == k ? (byte)166 : length[j++];
            BitConverter.GetBytes(id).CopyTo(outHead, 7);
            outHead[9] = head[7];
            answers.Write(outHead);
            answers.Write(outBody.GetBuffer(), 0, (int)outBody.Length);
        }
    }
}
