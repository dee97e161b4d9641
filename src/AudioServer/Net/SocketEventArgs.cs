/*
 * Carries an accepted socket to Connect handlers. The constructor rejects null, so Socket is never
 * null.
 */
using System;
using System.Net.Sockets;

namespace Com.VelneLia.AudioServer.Net
{
    internal sealed class SocketEventArgs : EventArgs
    {
        public SocketEventArgs(Socket socket)
        {
            if (null == socket)
            {
                throw new ArgumentNullException("socket");
            }

            Socket = socket;
        }

        public Socket Socket { get; private set; }
    }
}
