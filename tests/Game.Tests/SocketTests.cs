/*
 * Tests SocketClient and SocketConntion against a local GameServer that sends back each packet it
 * receives. It checks connect callbacks, the SocketWriter to SocketReader round trip through
 * Messenger listeners, and framing when several answers share one write. It also checks how
 * connections end and that one stalled connection does not hold up another. Connect and Until wait
 * across frames for each callback.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Servers;
using UnityEngine;
using Xunit;

public class SocketTests : WorldTest
{
    /// <summary>
    /// Waits on the callback, so a failed connect, which passes null, leaves Until still waiting.
    /// </summary>
    static SocketConntion Connect(GameServer server)
    {
        SocketConntion conn = null;
        SocketClient.Connect("127.0.0.1:" + server.port, 2000, c => conn = c);
        Until(() => conn != null);
        return conn;
    }

    [Fact]
    public void ConnectCallsBackOnceWithTheConnectionOrNull()
    {
        using (var server = new GameServer())
        {
            server.Start();
            string addr = "127.0.0.1:" + server.port;
            var got = new List<SocketConntion>();
            // Two requests for one address made before either completes give a single callback;
            // the three extra frames leave room for a second one to show.
            SocketClient.Connect(addr, 2000, got.Add);
            SocketClient.Connect(addr, 2000, got.Add);
            Until(() => got.Count > 0);
            Frames(3);
            Assert.Single(got);
            Assert.True(got[0].Connected);
            Assert.Equal(addr, got[0].Addr);

            server.Stop();
            got.Clear();
            // With the server stopped, the connect fails and the callback gets null.
            SocketClient.Connect(addr, 2000, got.Add);
            Until(() => got.Count > 0);
            Assert.Null(got[0]);

            // A retry from the failure callback is made and calls back in its turn.
            SocketClient.Connect(addr, 2000, c => SocketClient.Connect(addr, 2000, got.Add));
            // The outer callback adds nothing itself, so got[1] comes from the retry.
            Until(() => got.Count == 2);
            Assert.Null(got[1]);
        }
    }

    [Fact]
    public void AnswersReachListenersWholeAndInOrder()
    {
        using (var server = new GameServer())
        {
            server.Start();
            SocketConntion conn = Connect(server);
            SocketReader r = null;
            Messenger.AddListener(801, p => r = p);
            // 801 is the protocol id and 3 the error code; both come back on the reader along with
            // the body.
            SocketWriter w = SocketWriter.New(801, 3);
            w.WriteByte(200);
            w.WriteBool(true);
            w.WriteUInt16(65000);
            w.WriteUInt32(4000000000);
            w.WriteUInt64(18000000000000000000);
            w.WriteInt16(-30000);
            w.WriteInt32(-2000000000);
            w.WriteInt64(-9000000000000000000);
            w.WriteFloat(1.5f);
            w.WriteDouble(-2.25);
            w.WriteString("héllo");
            w.WriteBytes(new byte[0]);
            w.WriteBytes(new byte[] { 1, 2, 3 });
            conn.Send(w);
            Until(() => r != null);
            Assert.Equal(801, r.ProtocolID());
            Assert.Equal(3, r.Error());
            // Seek(0) moves to the first body value, and bool true reads back as the single byte
            // 1.
            Assert.Equal(200, r.Seek(0).ReadByte());
            Assert.Equal(1, r.ReadByte());
            Assert.Equal(65000, r.ReadUInt16());
            Assert.Equal(4000000000u, r.ReadUInt32());
            Assert.Equal(18000000000000000000ul, r.ReadUInt64());
            Assert.Equal(-30000, r.ReadInt16());
            Assert.Equal(-2000000000, r.ReadInt32());
            Assert.Equal(-9000000000000000000, r.ReadInt64());
            Assert.Equal(1.5f, r.ReadFloat());
            Assert.Equal(-2.25, r.ReadDouble());
            Assert.Equal("héllo", r.ReadString());
            Assert.Empty(r.ReadBytes());
            Assert.Equal(new byte[] { 1, 2, 3 }, r.ReadBytes());
            // Seek counts values, not bytes. The double is value 9 counting from zero, though its
            // byte offset would be 1+1+2+4+8+2+4+8+4 = 34. The uint16 is both value 2 and byte 2.
            Assert.Equal(-2.25, r.Seek(9).ReadDouble());
            Assert.Equal(65000, r.Seek(2).ReadUInt16());

            // One write of four answers: an empty one first, the long one straddles the client's
            // 4096-byte reads, the short one after it shares a read with its end.
            server.batch = 4;
            var order = new List<string>();
            Messenger.AddListener(804, p => order.Add("empty"));
            conn.Send(SocketWriter.New(804, 0));
            Messenger.AddListener(802, p => order.Add(p.Seek(0).ReadString()));
            // Reading index 4999 after the string proves the 5000-byte body arrived whole across
            // several reads.
            Messenger.AddListener(803, p => order.Add(p.Seek(0).ReadString() + p.ReadBytes()[4999]));
            var big = new byte[5000];
            big[4999] = 7;
            foreach (string s in new[] { "a", "b", "c" })
            {
                // "b" goes out as 803 with the long body, while "a" and "c" go as 802.
                w = SocketWriter.New(s == "b" ? (ushort)803 : (ushort)802, 0);
                w.WriteString(s);
                if (s == "b")
                    w.WriteBytes(big);
                conn.Send(w);
            }
            Until(() => order.Count == 4);
            Assert.Equal(new[] { "empty", "a", "b7", "c" }, order);
        }
    }

    [Fact]
    public void CloseAndDestroyingTheClientEndConnections()
    {
        using (var server = new GameServer())
        {
            server.Start();
            SocketConntion first = Connect(server);
            SocketConntion second = Connect(server);
            // Closing shows at the server as one ended connection, and sending on the closed
            // connection must return without throwing.
            first.Close();
            Until(() => server.ended == 1);
            Assert.False(first.Connected);
            first.Send(SocketWriter.New(1, 0));

            // Destroying the SocketClient object ends the connections it still holds, here second.
            UnityEngine.Object.Destroy(GameObject.Find("SocketClient"));
            Until(() => server.ended == 2);
            Assert.False(second.Connected);

            SocketConntion third = Connect(server);
            server.Stop();
            Until(() => !third.Connected);
            third.Send(SocketWriter.New(1, 0));
        }
    }

    [Fact]
    public void EachConnectionSendsItsOwnPacketsOneSendAtATime()
    {
        // Port 0 lets the system choose a free port; this listener never answers, so no 805 comes
        // back.
        var slow = new TcpListener(IPAddress.Loopback, 0);
        slow.Start();
        using (var server = new GameServer())
        {
            server.Start();
            SocketConntion conn = null;
            SocketClient.Connect(slow.LocalEndpoint.ToString(), 2000, c => conn = c);
            Until(() => conn != null);
            SocketConntion other = Connect(server);
            using (TcpClient peer = slow.AcceptTcpClient())
            {
                // The peer reads nothing yet: the socket's buffers fill and a send stays in flight.
                var w = SocketWriter.New(805, 0);
                w.WriteBytes(new byte[60000]);
                // 400 packets of about 60000 bytes, roughly 24 MB, far exceed what the socket
                // buffers hold while the peer does not read.
                for (int i = 0; i < 400; i++)
                    conn.Send(w);
                var got = new List<ushort>();
                Messenger.AddListener(805, p => got.Add(805));
                Messenger.AddListener(806, p => got.Add(806));
                other.Send(SocketWriter.New(806, 0));
                Until(() => got.Count > 0);
                // other's answer arrives while conn's sends are stuck, so one connection's blocked
                // sends do not hold back another's.
                Assert.Equal(new ushort[] { 806 }, got);

                peer.ReceiveTimeout = 10000;
                // Reading exactly 400 packets' worth shows every queued send went out whole once
                // the peer reads, and the timeout caps the wait at ten seconds.
                peer.GetStream().ReadExactly(new byte[400 * w.DataLength()]);
            }
        }
        slow.Stop();
    }
}
