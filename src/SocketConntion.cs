/*
 * Wraps one connected TCP socket with an asynchronous receive loop and a queued send pipeline that
 * sends one package at a time. Recv must be called first: it binds the socket to both
 * SocketAsyncEventArgs and starts receiving. Incoming bytes are cut into SocketReader packets on
 * the receive completion thread and queued under a lock. Update, run from the main thread, drains
 * that queue into Messenger.Dispatch by protocol ID. Send, OnSendCompleted and Close are
 * synchronized on the instance, so the send queue, the send offset and the sending flag change
 * only under that lock.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using UnityEngine;


[SLua.CustomLuaClassAttribute]
public class SocketConntion
{
    private string m_addr = string.Empty;
    private Socket m_socket;
    /// <summary>
    /// One receive chunk; a single chunk may hold several packets or only part of one.
    /// </summary>
    private byte[] m_recvBuffer = new byte[4096];
    private Queue<SocketWriter> m_sendPackageQueue = new Queue<SocketWriter>();
    private Queue<SocketReader> m_recvPackageQueue = new Queue<SocketReader>();
    private SocketReader m_curRecvPackage = null;

    private SocketAsyncEventArgs m_recvEventArgs = new SocketAsyncEventArgs();
    private SocketAsyncEventArgs m_sendEventArgs = new SocketAsyncEventArgs();

    /// <summary>
    /// Bytes of the package at the head of the queue that have already been sent.
    /// </summary>
    private int m_sendBufferIndex = 0;
    /// <summary>
    /// True while a SendAsync chain is running; Send starts a new chain only when this is false.
    /// </summary>
    private bool m_sending = false;

    public SocketConntion()
    {
        m_recvEventArgs.Completed += OnRecvCompleted;
        m_sendEventArgs.Completed += OnSendCompleted;
    }

    public bool Connected
    {
        get
        {
            return m_socket != null && m_socket.Connected;
        }
    }

    public string Addr
    {
        get
        {
            return m_addr;
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public void Send(SocketWriter pkg)
    {
        // The package is dropped when Recv has not been called, the connection has been closed, or
        // the socket has disconnected.
        if (m_sendEventArgs == null || m_sendEventArgs.AcceptSocket == null || !m_sendEventArgs.AcceptSocket.Connected)
        {
            return;
        }

        if (pkg != null)
        {
            // Writes the body length into the head before queueing, so every field must already be
            // written when Send is called.
            pkg.BuildHead();
            m_sendPackageQueue.Enqueue(pkg);
            if (!m_sending)
            {
                SendFirstPackage();
            }
        }
    }

    public void Recv(Socket s)
    {
        m_socket = s;
        m_addr = s.RemoteEndPoint.ToString();
        m_recvEventArgs.AcceptSocket = m_socket;
        m_sendEventArgs.AcceptSocket = m_socket;

        RecvAsync();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public void Close()
    {
        if (m_socket != null)
        {
            if (m_socket.Connected)
            {
                m_socket.Disconnect(true);
            }
            m_socket.Close();
            m_socket = null;
        }        
        // Once disposed, the event args are null, which makes later Send calls return early.
        if (m_recvEventArgs != null)
        {
            m_recvEventArgs.Dispose();
            m_recvEventArgs = null;
        }
        if (m_sendEventArgs != null)
        {
            m_sendEventArgs.Dispose();
            m_sendEventArgs = null;
        }

    }

    public void Update()
    {
        // Runs on the main thread; each complete packet is dispatched under its protocol ID.
        while(m_recvPackageQueue.Count > 0)
        {
            SocketReader pkg;
            lock (m_recvPackageQueue)
            {
                pkg = m_recvPackageQueue.Dequeue();
            }
            if (pkg != null)
            {
                Messenger.Dispatch(pkg.ProtocolID(), pkg);
            }
        }
    }

    private void RecvAsync()
    {
        Array.Clear(m_recvBuffer, 0, m_recvBuffer.Length);
        try
        {
            m_recvEventArgs.SetBuffer(m_recvBuffer, 0, m_recvBuffer.Length);
        }
        catch(Exception e)
        {
            throw new Exception("socket set buffer error: ", e);
        }
        // ReceiveAsync returns false when it finishes synchronously, and in that case Completed is
        // not raised, so the handler is called directly.
        if (!m_socket.ReceiveAsync(m_recvEventArgs))
        {
            OnRecvCompleted(this, m_recvEventArgs);
        }
    }

    private void SendFirstPackage()
    {
        // The flag tracks whether a package is waiting; with an empty queue the chain stops and
        // the next Send restarts it.
        m_sending = m_sendPackageQueue.Count > 0;
        if (m_sendPackageQueue.Count == 0)
        {
            return;
        }

        SocketWriter pkg = m_sendPackageQueue.Peek();
        // Sends only the unsent tail of the head package; e.g. a 30-byte package with 20 bytes
        // already gone sends 10 bytes from offset 20.
        m_sendEventArgs.SetBuffer(pkg.Data(), m_sendBufferIndex, pkg.DataLength() - m_sendBufferIndex);

        if (!m_sendEventArgs.AcceptSocket.SendAsync(m_sendEventArgs))
        {
            OnSendCompleted(this, m_sendEventArgs);
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    private void OnSendCompleted(object sender, SocketAsyncEventArgs e)
    {
        if (e.SocketError != SocketError.Success)
        {
            Close();
            return;
        }
        if (e.BytesTransferred == 0)
        {
            Close();
            return;
        }

        if (m_sendPackageQueue.Count == 0)
        {
            return;
        }

        SocketWriter pkg = m_sendPackageQueue.Peek();
        // Each fully sent package is dequeued and its length subtracted from the offset; e.g.
        // offset 20 plus 10 bytes transferred on a 30-byte package reaches 30, so the package is
        // dequeued and the offset becomes 0.
        m_sendBufferIndex += e.BytesTransferred;
        while((pkg != null) && (m_sendBufferIndex >= pkg.DataLength()))
        {
            m_sendBufferIndex -= pkg.DataLength();
            m_sendPackageQueue.Dequeue();
            if(m_sendPackageQueue.Count > 0)
            {
                pkg = m_sendPackageQueue.Peek();
            }
            else
            {
                pkg = null;
                m_sendBufferIndex = 0;
            }
        }

        SendFirstPackage();
    }

    private void OnRecvCompleted(object sender, SocketAsyncEventArgs e)
    {
        if (m_socket == null || !m_socket.Connected || e.SocketError != SocketError.Success)
        {
            Close();
            return;
        }
        // Zero bytes on a successful receive means the peer closed the connection.
        if (e.BytesTransferred == 0)
        {
            Close();
            return;
        }

        WriteToPackage(m_recvBuffer, e.Offset, e.BytesTransferred);

        // Re-arms the receive only after the chunk has been parsed, because the same buffer is
        // reused for the next chunk.
        RecvAsync();
    }

    private void WriteToPackage(byte[] buffer, int offset, int length)
    {
        int curIndex = offset;
        int leftLength = length;
        int usedLength = 0;

        while(true)
        {
            if (m_curRecvPackage == null)
            {
                m_curRecvPackage = new SocketReader();
            }
            // Returns how many bytes this packet consumed; the loop feeds the rest of the chunk to
            // the next packet.
            usedLength = m_curRecvPackage.InputRawData(m_recvBuffer, curIndex, leftLength);
            curIndex += usedLength;
            leftLength -= usedLength;
            if (m_curRecvPackage.IsInputComplete())
            {
                // Locked because Update dequeues on the main thread while this runs on the receive
                // completion thread.
                lock (m_recvPackageQueue)
                {
                    m_recvPackageQueue.Enqueue(m_curRecvPackage);
                }
                m_curRecvPackage = null;
            }
            if(leftLength <= 0)
            {
                break;
            }
        }
    }

}
