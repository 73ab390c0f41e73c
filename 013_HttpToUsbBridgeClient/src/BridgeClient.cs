using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace HttpToUsbBridgeClient
{
    public class BridgeClient
    {
        /// <summary>
        /// Port shared by the probe and GetDeviceUrl; it moves in steps of 10 from 50000 to
        /// _portNumMax, which gives 100 candidate ports.
        /// </summary>
        private int _portNum;
        private const int _portNumMax = 50990;
        private const string _winBridgeName = "HttpToUsbBridge.exe";
        private string _bridgePath;

        public enum ResultCode
        {
            NoErrors,           // No errors
            OtherFailure,       // Other failure
            InvalidArgument,    // Invalid argument
            CannotConnect,      // Cannot connect for HttpToUsbBridge
            NotFoundDevice,     // Specified VID/PID device is not found
            CannotLaunchBridge, // Cannod launch HttpToUsbBridge
            BridgeIsNotExist,   // HttpToUsbBridge is not exist
            ApiPortNumOutOfRange, // Portnum is out of range
            ResetSession, //The uirsessionss and device were recreated
            DeviceBusy,
            DeviceError

        }
        public interface IBridgeStub
        {
            string SendAndReceive(string sendMessage, int portNum, string methodName);
        }

        /// <summary>
        /// Once a stub is set, all traffic goes to it, and the existence check and the launch step
        /// both skip their real work and report success.
        /// </summary>
        private void BridgeStubInjector(IBridgeStub bridgeStub)
        {
            stub = bridgeStub;
        }

        private IBridgeStub stub;

        private string _vendorName = "";
        public BridgeClient(string vendorName)
        {
            _portNum = 50000;
            _vendorName = vendorName;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                _bridgePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), _vendorName + "\\HttpToUsbBridge\\HttpToUsbBridge.exe");
            }
            else
            {
                _bridgePath = "/Library/Printers/" + _vendorName + "/Utilities/Server/HttpToUsbBridge.app/Contents/MacOS/HttpToUsbBridge";
            }
        }

        public void SetBridgeDirPath(string path)
        {
            // The executable name appended here is the Windows one on every platform, so the
            // result is always the given directory joined with HttpToUsbBridge.exe.
            _bridgePath = Path.Combine(path, _winBridgeName);
        }

        /// <summary>
        /// Confirm connection to HTTP to USB Bridge
        /// On Windows, this function launches HTTP to USB Bridge
        /// </summary>
        /// <returns>ResultCode</returns>

        public ResultCode CanConnectToBridge()
        {

            ResultCode result = ResultCode.OtherFailure;

            if (!CheckBridgeExistence())
            {
                return ResultCode.BridgeIsNotExist;
            }

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // On Windows the bridge is started on every call, before probing, and the process
                // is not waited for.
                var code = LaunchBridge();
                if(code != ResultCode.NoErrors)
                {
                    return code;
                }
            } 

            try
            {          
                do
                {
                    string sendMessage = "GET / ApiVersion/1.0 / CheckConnection\r\n\r\n";

                    string receivedMessage = SendAndReceive(sendMessage, _portNum);

                    if (receivedMessage.Contains("200"))
                    {
                        result = ResultCode.NoErrors;
                        break;
                    }
                    else if (_portNum == _portNumMax)
                    {
                        // For example, if ports 50000 through 50980 all fail, the loop reaches
                        // 50990; if that fails too, this code is returned and the next call starts
                        // again from 50000.
                        result =  ResultCode.ApiPortNumOutOfRange;
                        _portNum = 50000;
                        break;
                    }

                    // The port advances even on a failed call, and it is reset only after the last
                    // port fails, so a later call either reuses the answering port or probes all again.
                    _portNum += 10;

                } while (_portNum <= _portNumMax);
            }
            catch (System.Exception)
            {
                // SendAndReceiveProc already turns socket errors into an empty reply, so this
                // branch catches exceptions thrown by an injected stub.
                result = ResultCode.CannotConnect;
            }

            return result;
        }

        /// <summary>
        /// Get URL of the protocol conversion server connected to a device specified by VID and PID
        /// </summary>
        /// <returns>ResultCode, URL</returns>

        public Tuple<ResultCode, string> GetDeviceUrl(string vid, string pid)

        {
            Tuple<ResultCode, string> result = Tuple.Create(ResultCode.OtherFailure, "");

            // Each ID must be exactly four characters, such as "1234"; the characters themselves
            // are not checked.
            if (vid.Length != 4 || pid.Length != 4)
            {
                return Tuple.Create(ResultCode.InvalidArgument, "");
            }

            string sendMessage = "GET / ApiVersion/1.0 / GetDeviceUrl/VID_" + vid + "&PID_" + pid + "\r\n\r\n";

            try
            {
                string receiveMessage = SendAndReceive(sendMessage, _portNum);

                // The checks run in order, and each matches the digits anywhere in the reply, so a
                // reply containing both "200" and "404" counts as success.
                if (receiveMessage.Contains("200"))
                {
                    result = Tuple.Create(ResultCode.NoErrors, ParseUrl(receiveMessage));
                }
                else if (receiveMessage.Contains("404"))
                {
                    result = Tuple.Create(ResultCode.NotFoundDevice, "");
                }
                else if (receiveMessage.Contains("600"))
                {
                    result = Tuple.Create(ResultCode.ResetSession, "");
                }
                else
                {
                    result = Tuple.Create(ResultCode.OtherFailure, "");
                }
            }
            catch (System.Exception)
            {
                return Tuple.Create(ResultCode.CannotConnect, "");
            }

            return result;
        }

        private bool CheckBridgeExistence()

        {
            if(stub != null)
            {
                return true;
            }
            return File.Exists(GetBridgePath());
        }

        private string GetBridgePath()

        {
            return _bridgePath;
        }
        private ResultCode LaunchBridge()
        {
            if(stub != null)
            {
                //Do nothing
                return ResultCode.NoErrors;
            }
            try
            {
                var p = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = GetBridgePath(),
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                    }
                };

                p.Start();
            }
            catch (System.Exception)
            {
                return ResultCode.CannotLaunchBridge;
            }

            return ResultCode.NoErrors;
        }

        private string SendAndReceive(string sendMessage, int portNum, [CallerMemberName] string callerMethod = "")
        {
            // The caller's method name, such as "GetDeviceUrl", is passed to the stub; if no stub
            // is set, or the stub returns null, the real socket path is used.
            return stub?.SendAndReceive(sendMessage, portNum, callerMethod) ?? SendAndReceiveProc(sendMessage, portNum);
        }
        /// <summary>
        /// Makes one Receive into a 1024-byte buffer and decodes the whole buffer, so a shorter
        /// reply is followed by NUL characters. Any failure returns an empty string, which callers
        /// treat as a reply without a success code.
        /// </summary>
        private string SendAndReceiveProc(string sendMessage, int portNum)
        {
            // Receive buffer
            byte[] receiveBytes = new byte[1024];

            try
            {
                // Connect to HTTP to USB Bridge
                var ipAddress = IPAddress.Parse("127.0.0.1");
                IPEndPoint localEP = new IPEndPoint(ipAddress, portNum);
                using (Socket sender = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                {
                    sender.Connect(localEP);

                    // Send the message
                    byte[] sendBytes = Encoding.UTF8.GetBytes(sendMessage);
                    sender.Send(sendBytes);

                    // Receive the response
                    sender.Receive(receiveBytes);
                }
            }
            catch (System.Exception)
            {
                return string.Empty;
            }

            return Encoding.UTF8.GetString(receiveBytes);
        }
        // Parse URL from received message
        private string ParseUrl(string message)
        {
            string result = "";

            string startString = "http://localhost:";

            if (message.Contains(startString))
            {
                int start = message.IndexOf(startString);
                int end = start + startString.Length;
                while (end < message.Length && char.IsDigit(message[end]))
                {
                    end++;
                }
                result = message.Substring(start, end - start);
            }

            return result;
        }

    }
}
