namespace InteractiveGameClientWPF.Feature
{
    using HelperIO;
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// old socket manager from Dead Cells.
    /// </summary>
    public class SocketManager
    {
        readonly IPAddress address;
        readonly int port;

        Socket socket;

        int unexpectedErrorReconnectLimit = 2;
        int gameClosedErrorReconnectLimit = 11;

        /// <summary>
        /// An address that cannot be parsed leaves address null, so every connect fails inside the
        /// try and returns null.
        /// </summary>
        public SocketManager(string ip, int port)
        {
            IPAddress.TryParse(ip, out address);
            this.port = port;
        }

        /// <summary>
        /// Reuses one socket. A socket that is not connected is disposed and null is returned, so
        /// the next call connects again.
        /// </summary>
        protected Socket GetSocketConnection()
        {
            try
            {
                var ep = new IPEndPoint(address, port);
                if (socket == null)
                {
                    socket = new Socket(ep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    socket.Connect(ep);
                }

                if (socket.Connected)
                {
                    return socket;
                }
                else
                {
                    HelperLog.LogWithConsole("SocketManager can't connect to game");
                    socket.Dispose();
                    socket = null;
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"SocketManager {e}");
            }
            return null;
        }

        /// <summary>
        /// Returns true when the first attempt or a retry succeeds. Retries run recursively and
        /// their result is returned. The retry limits count
        /// down for the whole life of the object and are never reset.
        /// </summary>
        public bool SocketSend(byte[] data)
        {
            try
            {
                var sock = GetSocketConnection();
                if (sock != null)
                {
                    sock.Send(data, data.Length, SocketFlags.None);
                    return true;
                }
            }
            catch (SocketException e)
            { // event sending process after game closed
                HelperLog.LogWithConsole($"SocketManager send error (probably the game was closed): {e}");
                // The socket is dropped so that the retry opens a new connection.
                try { socket.Disconnect(false); } catch { } //close and del socket
                socket = null;

                if (gameClosedErrorReconnectLimit > 0)
                {
                    gameClosedErrorReconnectLimit--;
                    return SocketSend(data);
                }
            }
            catch (Exception e)
            {
                HelperLog.LogWithConsole($"SocketManager send error {e}");
                if (unexpectedErrorReconnectLimit > 0)
                {
                    unexpectedErrorReconnectLimit--;
                    return SocketSend(data);
                }
            }
            return false;
        }
    }
}
