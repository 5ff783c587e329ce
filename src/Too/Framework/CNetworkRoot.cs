using System.Net;
using System.Net.Sockets;

// The host's side of the framework's network: listens on a TCP port and takes the peer that comes (one at a time;
// another one is turned away while a peer is there). m_NbPeer counts the peers linked, on the host and the client.
internal static class CNetworkRoot
{
    internal static int m_NbPeer;
    private static TcpListener m_pListener;

    // ---------------------------------------------------------------------------------------------
    // Starts listening on Port (0: any free port); the port listened on, or 0 when it can't
    internal static int Listen(int Port)
    {
        Close();
        try
        {
            m_pListener = new TcpListener(IPAddress.Any, Port);
            m_pListener.Start();
        }
        catch (SocketException e)
        {
            UnityEngine.Debug.LogWarningFormat("Network: can't listen on port {0} ({1})", Port, e.Message);
            m_pListener = null;
            return 0;
        }
        return ((IPEndPoint)m_pListener.LocalEndpoint).Port;
    }

    internal static bool IsListening()
    {
        return m_pListener != null;
    }

    // Takes a peer waiting to connect, when there is none yet
    internal static void AcceptPeers()
    {
        if (m_pListener == null)
            return;
        while (m_pListener.Pending())
        {
            Socket Peer = m_pListener.AcceptSocket();
            if (m_NbPeer == 0)
                CNetworkBase.Attach(Peer);
            else
                Peer.Close();
        }
    }

    internal static void Close()
    {
        if (m_pListener == null)
            return;
        m_pListener.Stop();
        m_pListener = null;
    }
}
