using System;
using System.Collections.Generic;
using System.Net.Sockets;

// The framework's link to the other peer: one TCP socket (no delay), the messages waiting to go out, and the bytes
// come in, cut into CPacket. A closed or broken socket marks the link lost (m_Lost).
internal static class CNetworkBase
{
    internal const int es_ConnectTimeOutMs = 5000;

    private static Socket m_pSocket;
    private static readonly List<byte> m_pOut = new List<byte>();
    private static byte[] m_pIn = new byte[4096];
    private static int m_InSize;
    internal static bool m_Lost;

    // ---------------------------------------------------------------------------------------------
    internal static bool IsRunning()
    {
        return m_pSocket != null || CNetworkRoot.IsListening();
    }

    internal static bool IsConnected()
    {
        return m_pSocket != null && !m_Lost;
    }

    // ---------------------------------------------------------------------------------------------
    // Takes the socket of a peer (accepted by the host, or connected to by the client)
    internal static void Attach(Socket Peer)
    {
        Close();
        Peer.NoDelay = true;
        Peer.Blocking = false;
        m_pSocket = Peer;
        m_Lost = false;
        CNetworkRoot.m_NbPeer = 1;
    }

    internal static bool Connect(string Host, int Port)
    {
        var Peer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        try
        {
            IAsyncResult Result = Peer.BeginConnect(Host, Port, null, null);
            if (!Result.AsyncWaitHandle.WaitOne(es_ConnectTimeOutMs))
                throw new SocketException((int)SocketError.TimedOut);
            Peer.EndConnect(Result);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarningFormat("Network: can't connect to {0}:{1} ({2})", Host, Port, e.Message);
            Peer.Close();
            return false;
        }
        Attach(Peer);
        return true;
    }

    internal static void Close()
    {
        if (m_pSocket != null)
        {
            SendMessages();
            try { m_pSocket.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
            m_pSocket.Close();
            m_pSocket = null;
            CNetworkRoot.m_NbPeer = 0;
        }
        m_pOut.Clear();
        m_InSize = 0;
        m_Lost = false;
    }

    // ---------------------------------------------------------------------------------------------
    internal static void Send(CSendingPacket Packet)
    {
        if (IsConnected())
            m_pOut.AddRange(Packet.GetBytes());
    }

    // Writes the waiting messages to the socket, as much as it takes now
    internal static void SendMessages()
    {
        if (!IsConnected() || m_pOut.Count == 0)
            return;
        try
        {
            int Sent = m_pSocket.Send(m_pOut.ToArray());
            m_pOut.RemoveRange(0, Sent);
        }
        catch (SocketException e)
        {
            if (e.SocketErrorCode != SocketError.WouldBlock)
                SetLost(e.Message);
        }
    }

    // The next whole message come from the peer, or null. Messages that came before the link was lost are still given.
    internal static CPacket Receive()
    {
        if (m_pSocket == null)
            return null;
        try
        {
            if (!m_Lost && m_pSocket.Poll(0, SelectMode.SelectRead))
            {
                int Available = m_pSocket.Available;
                if (Available == 0)
                    SetLost("closed by the peer");
                else
                {
                    if (m_InSize + Available > m_pIn.Length)
                        Array.Resize(ref m_pIn, m_InSize + Available);
                    m_InSize += m_pSocket.Receive(m_pIn, m_InSize, m_pIn.Length - m_InSize, SocketFlags.None);
                }
            }
        }
        catch (SocketException e)
        {
            if (e.SocketErrorCode != SocketError.WouldBlock)
                SetLost(e.Message);
        }
        return GetPacket();
    }

    private static CPacket GetPacket()
    {
        if (m_InSize < 2)
            return null;
        int Size = m_pIn[0] | (m_pIn[1] << 8);
        if (m_InSize < Size + 2)
            return null;
        byte[] Data = new byte[Size];
        Array.Copy(m_pIn, 2, Data, 0, Size);
        m_InSize -= Size + 2;
        Array.Copy(m_pIn, Size + 2, m_pIn, 0, m_InSize);
        return new CPacket(Data);
    }

    internal static void SetLost(string Reason)
    {
        if (m_Lost)
            return;
        UnityEngine.Debug.LogWarningFormat("Network: connection lost ({0})", Reason);
        m_Lost = true;
        CNetworkRoot.m_NbPeer = 0;
    }
}
