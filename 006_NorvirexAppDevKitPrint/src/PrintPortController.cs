/*
 * Opens a raw byte channel to a printer over TCP port 9100 or USB and exposes it through ReadData
 * and WriteData. Connect validates the device and wraps the socket in one of two IBrConnection
 * adapters with a shared contract: a positive count of bytes moved, 0 when nothing moved before
 * the timeout, and an exception otherwise. The CancellationToken is checked before each step, and
 * a callback registered on connect shuts both directions down on cancellation. Dispose closes the
 * connection, and ReadData and WriteData turn every failure into -1.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Common;
using Norvirex.Common.DeviceControl;
using Norvirex.Connection;
using Norvirex.Connection.Network;
using Norvirex.Platform.Win32;

namespace Norvirex.AppDevKit.Print
{
    internal class PrintPortController : IDisposable
    {
        //--------------------------------------------------------
        // Class Definition
        //--------------------------------------------------------
        public class BrUsbConnection : IBrConnection
        {
            /// <summary>
            /// Polling step in milliseconds; the USB adapter emulates its timeouts by retrying in
            /// steps of this length.
            /// </summary>
            private static readonly int BASE_IO_WAITTIME = 10;

            private BrUsbPrintSocket _socket;
            /// <summary>
            /// Set by Shutdown; once set, the matching Read or Write throws SocketException without
            /// touching the socket.
            /// </summary>
            private bool _readShutdown = false;
            private bool _writeShutdown = false;
            /// <summary>
            /// Defaults of 100 ms, replaced in Connect by the controller's ReadTimeout and
            /// WriteTimeout.
            /// </summary>
            private int _readTimeout = 100;
            private int _writeTimeout = 100;

            public BrUsbConnection(BrUsbPrintSocket sock)
            {
                if (sock == null)
                {
                    throw new ArgumentNullException();
                }

                _socket = sock;
            }

            public void Close()
            {
                _socket.Close();
            }

            public void SetTimeout(int milisec, BrConnectionDirection connection)
            {
                switch (connection)
                {
                    case BrConnectionDirection.Both:
                        _readTimeout = milisec;
                        _writeTimeout = milisec;
                        break;
                    case BrConnectionDirection.Read:
                        _readTimeout = milisec;
                        break;
                    case BrConnectionDirection.Write:
                        _writeTimeout = milisec;
                        break;
                }
            }

            /// <summary>
            /// Only records the flags; the USB socket itself stays open until Close.
            /// </summary>
            public void Shutdown(BrConnectionDirection connection)
            {
                switch (connection)
                {
                    case BrConnectionDirection.Both:
                        _readShutdown = true;
                        _writeShutdown = true;
                        break;
                    case BrConnectionDirection.Read:
                        _readShutdown = true;
                        break;
                    case BrConnectionDirection.Write:
                        _writeShutdown = true;
                        break;
                }
            }

            /// <summary>
            /// Data from the first read is passed straight through. A zero result starts polling:
            /// with a 100 ms timeout, retry is 100 / 10 = 10, so up to ten more reads run 10 ms
            /// apart, and 0 is returned if none yields data. A negative result, or a zero result
            /// with a timeout of 10 ms or less, throws SocketException.
            /// </summary>
            public int Read(byte[] buffer, int offset, int length)
            {
                if (_readShutdown)
                {
                    throw new SocketException();
                }

                int count = _socket.Read(buffer, offset, length);
                if (count > 0)
                {
                    return count;
                }
                else if (count == 0)
                {
                    if (_readTimeout > BASE_IO_WAITTIME)
                    {
                        // Integer division, so a 25 ms timeout gives 2 retries and the wait is
                        // rounded down to a multiple of 10 ms.
                        var retry = _readTimeout / BASE_IO_WAITTIME;
                        while (retry > 0)
                        {
                            Task.Delay(BASE_IO_WAITTIME).Wait();
                            count = _socket.Read(buffer, offset, length);
                            if (count > 0)
                            {
                                return count;
                            }
                            else if (count < 0)
                            {
                                throw new SocketException();
                            }
                            retry--;
                        }
                        return 0;
                    }
                }

                throw new SocketException();
            }

            /// <summary>
            /// Uses the same polling scheme and results as Read, driven by _writeTimeout.
            /// </summary>
            public int Write(byte[] buffer, int offset, int length)
            {
                if (_writeShutdown)
                {
                    throw new SocketException();
                }

                int count = _socket.Write(buffer, offset, length);
                if (count > 0)
                {
                    return count;
                }
                else if (count == 0)
                {
                    if (_writeTimeout > BASE_IO_WAITTIME)
                    {
                        var retry = _writeTimeout / BASE_IO_WAITTIME;
                        while (retry > 0)
                        {
                            Task.Delay(BASE_IO_WAITTIME).Wait();
                            count = _socket.Write(buffer, offset, length);
                            if (count > 0)
                            {
                                return count;
                            }
                            else if (count < 0)
                            {
                                throw new SocketException();
                            }
                            retry--;
                        }
                        return 0;
                    }
                }

                throw new SocketException();
            }
        }

        /// <summary>
        /// Wraps a connected TCP socket. Timeouts are native socket options, and a timeout is
        /// reported as 0 to match the USB adapter.
        /// </summary>
        private class BrNetworkConnection : IBrConnection
        {
            private Socket _socket;
            private ManualResetEvent _readEvent = new ManualResetEvent(false);

            public BrNetworkConnection(Socket sock)
            {
                if (sock == null)
                {
                    throw new ArgumentNullException();
                }

                _socket = sock;
            }

            public void Close()
            {
                _socket.Close();
            }

            /// <summary>
            /// Sets the socket's receive and/or send timeout in milliseconds; a Receive or Send
            /// that exceeds it raises SocketException with TimedOut, which Read and Write turn into
            /// 0.
            /// </summary>
            public void SetTimeout(int milisec, BrConnectionDirection connection)
            {
                switch (connection)
                {
                    case BrConnectionDirection.Both:
                        _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, milisec);
                        _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, milisec);
                        break;
                    case BrConnectionDirection.Read:
                        _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, milisec);
                        break;
                    case BrConnectionDirection.Write:
                        _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, milisec);
                        break;
                }
            }

            /// <summary>
            /// Unlike the USB adapter, this shuts the socket itself down in the chosen direction.
            /// </summary>
            public void Shutdown(BrConnectionDirection connection)
            {
                switch (connection)
                {
                    case BrConnectionDirection.Both:
                        _socket.Shutdown(SocketShutdown.Both);
                        break;
                    case BrConnectionDirection.Read:
                        _socket.Shutdown(SocketShutdown.Receive);
                        break;
                    case BrConnectionDirection.Write:
                        _socket.Shutdown(SocketShutdown.Send);
                        break;
                }
            }

            /// <summary>
            /// Returns the byte count from Receive, or 0 if the receive timeout elapsed; every
            /// other socket error is rethrown.
            /// </summary>
            public int Read(byte[] buffer, int offset, int length)
            {
                try
                {
                    return _socket.Receive(buffer, offset, length, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    if (e.SocketErrorCode == SocketError.TimedOut)
                    {
                        return 0;
                    }

                    throw e;
                }
            }

            public int Write(byte[] buffer, int offset, int length)
            {
                try
                {
                    return _socket.Send(buffer, offset, length, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    if (e.SocketErrorCode == SocketError.TimedOut)
                    {
                        return 0;
                    }

                    throw e;
                }
            }
        }

        //--------------------------------------------------------
        // Private Variables
        //--------------------------------------------------------
        private CancellationToken _cancelToken;
        /// <summary>
        /// Null until Connect succeeds, so earlier ReadData or WriteData calls fail with -1 when
        /// the null access is caught. Dispose sets it back to null, which also makes a later
        /// cancellation callback do nothing.
        /// </summary>
        private IBrConnection _connection = null;
        private bool mDisposed = false;

        //--------------------------------------------------------
        // Instance Variables
        //--------------------------------------------------------
        public int ReadTimeout { get; set; } = 100;
        /// <summary>
        /// ReadTimeout and WriteTimeout are copied into the connection only inside Connect, so
        /// changing them afterwards does not affect an open connection.
        /// </summary>
        public int WriteTimeout { get; set; } = 100;

        //--------------------------------------------------------
        // Instance Methods
        //--------------------------------------------------------
        public PrintPortController(CancellationToken token)
        {
            _cancelToken = token;
        }

        /// <summary>
        /// Returns true only when a connection object was created. Null input, failed validation,
        /// cancellation, an unconnected socket and an unsupported interface all end as false,
        /// because every exception is caught here.
        /// </summary>
        public bool Connect(DeviceInfo device)
        {
            try
            {
                if (device == null || device.ConnectionInfo == null)
                {
                    throw new ArgumentNullException();
                }

                if (device.ConnectionInfo.Interface == ConnectionType.IPv4Network)
                {
                    string available_ip;
                    // Validation also supplies the address the node currently answers on, and the
                    // socket connects to that address rather than the stored IPAddress.
                    if (BrNetworkDeviceEnumerator.ValidateDeviceConnection(device.ConnectionInfo.IPAddress,
                        device.ConnectionInfo.NodeName, out available_ip))
                    {
                        var sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                        // Connect asynchronously with timeout retry.
                        var async = sock.BeginConnect(available_ip, 9100, null, null);
                        // Allows up to 60 waits of one second each, about a minute in all, with a
                        // cancellation check before each wait.
                        var retry = 60;
                        while (retry > 0)
                        {
                            _cancelToken.ThrowIfCancellationRequested();

                            if (async.AsyncWaitHandle.WaitOne(1000, true))
                            {
                                break;
                            }

                            retry--;
                        }

                        // Checked after the loop because running out of retries leaves it without
                        // a result; the thrown exception is caught below and becomes false.
                        if (!sock.Connected)
                        {
                            sock.Close();
                            throw new Exception();
                        }

                        _connection = new BrNetworkConnection(sock);
                        _connection.SetTimeout(ReadTimeout, BrConnectionDirection.Read);
                        _connection.SetTimeout(WriteTimeout, BrConnectionDirection.Write);

                        // On cancellation both directions are shut down so transfers stop; the
                        // null check covers a connection already removed by Dispose.
                        _cancelToken.Register(() =>
                        {
                            if (_connection != null)
                            {
                                _connection.Shutdown(BrConnectionDirection.Both);
                            }
                        });

                        return true;
                    }
                }
                else if (device.ConnectionInfo.Interface == ConnectionType.USB)
                {
                    var sock = new BrUsbPrintSocket();
                    _cancelToken.ThrowIfCancellationRequested();

                    if (sock.Connect(device.ConnectionInfo.VendorID, device.ConnectionInfo.ProductID, device.SerialNumber))
                    {
                        _connection = new BrUsbConnection(sock);
                        _connection.SetTimeout(ReadTimeout, BrConnectionDirection.Read);
                        _connection.SetTimeout(WriteTimeout, BrConnectionDirection.Write);

                        _cancelToken.Register(() =>
                        {
                            if (_connection != null)
                            {
                                _connection.Shutdown(BrConnectionDirection.Both);
                            }
                        });

                        return true;
                    }

                    // After a failed USB connect the socket is closed and the method falls through
                    // to false.
                    sock.Close();
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Returns the adapter's count, where 0 means the write timed out with nothing sent.
        /// Cancellation, no connection and any other exception give -1.
        /// </summary>
        public int WriteData(byte[] data, int offset, int length)
        {
            try
            {
                _cancelToken.ThrowIfCancellationRequested();
                return _connection.Write(data, offset, length);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Follows the same contract as WriteData for reads: byte count, 0 on timeout, -1 on any
        /// failure.
        /// </summary>
        public int ReadData(byte[] data, int offset, int length)
        {
            try
            {
                _cancelToken.ThrowIfCancellationRequested();
                return _connection.Read(data, offset, length);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeat calls do nothing because of mDisposed. The connection is closed only on the
        /// Dispose path; the finalizer path just sets the flag, since other managed objects may
        /// already have been finalized.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (!this.mDisposed)
            {
                if (isDisposing)
                {
                    // Dispose managed object.
                    if (_connection != null)
                    {
                        _connection.Close();
                        _connection = null;
                    }
                }
                this.mDisposed = true;
            }
        }

        ~PrintPortController()
        {
            Dispose(false);
        }
    }
}
