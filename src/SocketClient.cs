/*
 * Opens TCP connections without blocking the caller and pumps their received packets on Unity's
 * main thread. Connect lazily creates one persistent hidden GameObject that carries a
 * SocketClient, whose Update drives every live SocketConntion. The same object also holds one
 * ConnectEvent component per pending address. ConnectEvent polls its asynchronous connect each
 * frame and, on success, failure or timeout, calls back into Connect's delegate. That delegate
 * wraps a connected socket in a SocketConntion, registers it, and reports it, or null, to the
 * caller.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using UnityEngine;

[SLua.CustomLuaClassAttribute]
public class SocketClient : MonoBehaviour
{
    static GameObject m_updateAgency = null;
    static List<SocketConntion> m_connections = new List<SocketConntion>();

    static public SocketConntion defaultConn
    {
        get;
        set;
    }

    static public void Connect(string addr, int timeOut, System.Action<SocketConntion> callback)
    {
        if (m_updateAgency == null)
        {
            m_updateAgency = new GameObject("SocketClient");
            m_updateAgency.AddComponent<SocketClient>();
            // Keeps the host object and its connections alive across scene loads; destroying it
            // closes every connection through OnDestroy.
            DontDestroyOnLoad(m_updateAgency);
        }
        ConnectEvent[] events = m_updateAgency.GetComponents<ConnectEvent>();
        for (int i = 0; i < events.Length; ++i)
        {
            // A connect to the same address is still pending, so this call returns without ever
            // invoking callback.
            if (events[i].addr == addr && events[i].enabled)
            {
                return;
            }
        }

        ConnectEvent e = m_updateAgency.AddComponent<ConnectEvent>();
        e.Connect(addr, timeOut, delegate (ConnectEvent conn)
        {
            SocketConntion obj = null;
            if (conn.socket != null && conn.socket.Connected)
            {
                obj = new SocketConntion();
                obj.Recv(conn.socket);
                m_connections.Add(obj);
            }
            // The ConnectEvent is removed in every outcome; callback receives null when the socket
            // did not connect or timed out.
            GameObject.Destroy(conn);
            if (callback != null)
            {
                callback(obj);
            }
        });
    }


    void Update()
    {
        for( int i = 0; i<m_connections.Count; ++i)
        {
            if (m_connections[i] != null)
            {
                // Read before Update so that a connection that has just closed still dispatches
                // its queued packets once before it is removed.
                bool closed = !m_connections[i].Connected;
                m_connections[i].Update();
                if (closed)
                {
                    // The i-- undoes the index shift caused by RemoveAt, so the next connection is
                    // not skipped.
                    m_connections.RemoveAt(i--);
                }
            }
        }
    }

    void OnDestroy()
    {
        for (int i = 0; i < m_connections.Count; ++i)
        {
            if (m_connections[i] != null)
            {
                m_connections[i].Close();
            }
        }
    }
}


public class ConnectEvent : MonoBehaviour
{    
    /// <summary>
    /// The address string given to Connect; SocketClient.Connect also compares it to reject a
    /// duplicate pending connect.
    /// </summary>
    public string addr {
        get;
        private set;
    }
    public Socket socket {
        get;
        private set;
    }

    private DateTime beginTime;
    private int timeOut;
    private Action<ConnectEvent> callback;
    /// <summary>
    /// Holds 0 while pending, 1 after a successful connect and -1 after a failure; it is set on the
    /// async callback thread and read in Update.
    /// </summary>
    private int result = 0;

    public void Connect(string addr, int timeOut, Action<ConnectEvent> callback)
    {
        this.addr = addr;
        beginTime = DateTime.Now;
        this.timeOut = timeOut;
        result = 0;
        this.callback = callback;

        // Expects a literal IPv4 address, a colon, then a port; IPAddress.Parse and int.Parse
        // throw on anything else.
        string[] arr = addr.Split(':');
        IPAddress ip = IPAddress.Parse(arr[0]);
        IPEndPoint info = new IPEndPoint(ip, int.Parse(arr[1]));
        socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        socket.BeginConnect(info, delegate (IAsyncResult ar)
        {
            if (socket != null && socket.Connected)
            {
                socket.EndConnect(ar);
                result = 1;
            }
            else
            {
                socket.Close();
                result = -1;
            }
        }, null);
    }

    void Update()
    {
        if (socket == null)
        {
            // Disabling matters because SocketClient.Connect treats only enabled instances as
            // pending.
            enabled = false;
            return;
        }
        if (result != 0)
        {
            enabled = false;
            if (callback != null)
            {
                callback(this);
            }
            return;
        }

        // timeOut is in milliseconds, measured from Connect; the socket is closed, so the callback
        // sees it as unconnected.
        if ((DateTime.Now - beginTime).TotalMilliseconds >= timeOut)
        {
            enabled = false;
            socket.Close();

            if (callback != null)
            {
                callback(this);
            }
        }
    }
}
