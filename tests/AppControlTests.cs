/*
 * Sends register and unregister requests to a test plugin over a named pipe, over a loopback TCP
 * connection and through a fake socket that delivers bytes in small pieces. Each test checks that
 * the plugin saw the request and that its status and error message came back to the caller. The
 * static constructor puts a silent logger and the pipe stream factories into DIContainer before
 * any test builds a server or client. The servers are stopped in finally blocks so a failed assert
 * doesn't leave them running.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using AppControl;
using AppControl.InterService;
using AppControl.InterService.Interface;
using AppControl.Service;
using AppControl.WinDesktop.Impl;
using WorkflowCommand.Common;
using Xunit;

namespace Tests
{
    /// <summary>Test plugin: registers IDs and answers an error for an unknown one; always answers.</summary>
    public class RegistryPlugin : ServicePlugin
    {
        /// <summary>
        /// The IDs registered so far; tests read it after a request to see that the plugin was
        /// reached.
        /// </summary>
        public readonly HashSet<string> Ids = new HashSet<string>();

        /// <summary>
        /// Decodes the request content as connection info. RegisterDevice adds the ID and any other
        /// kind removes it. A failed add (duplicate) or remove (unknown) gives ERROR with a JSON
        /// message "unknown &lt;ID&gt;". For example, unregistering "B" when only "A" is registered
        /// gives ERROR with "unknown B", and success gives empty content.
        /// </summary>
        public override CommandResponse ProcessCommandResponse(CommandRequest request)
        {
            var info = CommonCommand.DeserializeFromJson<USBConnectionInformation>(CommonCommand.ConvertByteArrayToString(request.Content));
            bool ok = request.CommandKind == (byte)Definition.CommandKind.RegisterDevice ? Ids.Add(info.ID) : Ids.Remove(info.ID);
            var content = ok ? new byte[0] : CommonCommand.ConvertStringToByteArray(CommonCommand.SerializeToJson(new ErrorMessage { Message = "unknown " + info.ID }));
            return new CommandResponse { Category = request.Category, CommandKind = request.CommandKind, Status = ok ? CommonStatus.SUCCESS : CommonStatus.ERROR, Content = content };
        }
    }

    /// <summary>
    /// Discards every log line so the transports can log without output.
    /// </summary>
    public class NullLogger : AppControl.Interface.ILogger
    {
        public void OutputLog(string log, string callerName = "") { }
    }

    public class AppControlTests
    {
        /// <summary>
        /// Runs once before the first test of the class uses the transports, which get their logger
        /// and pipe factories from DIContainer.
        /// </summary>
        static AppControlTests()
        {
            DIContainer.RegisterInstance<AppControl.Interface.ILogger>(new NullLogger());
            DIContainer.Register<INamedPipeServerStreamFactory, NamedPipeServerFactoryOnWindows>();
            DIContainer.Register<INamedPipeClientStreamFactory, NamedPipeClientFactoryOnWindows>();
        }

        /// <summary>
        /// Only the ID varies; the plugin keys on it alone.
        /// </summary>
        static USBConnectionInformation Info(string id) => new USBConnectionInformation { ID = id, VendorID = 1, ProductID = 2, SerialNumber = "S" };

        [Fact]
        public void NamedPipeRequestReachesPluginAndErrorCarriesMessage()
        {
            // A new pipe name per run keeps a leftover server from answering.
            var pipe = "AppControlTest" + Guid.NewGuid().ToString("N");
            var plugin = new RegistryPlugin();
            var server = new AppControlNamedPipeServer(pipe);
            // The client below names the same category 0x80, which routes its requests to this
            // plugin.
            server.RegisterServicePlugin(0x80, plugin);
            server.StartServer();
            try
            {
                var client = new AppControlNamedPipeClient(0x80, pipe, ".", 5000);
                var ok = client.ProcessCommandRequest((byte)Definition.CommandKind.RegisterDevice, Info("A"));
                Assert.Equal(CommandStatus.Success, ok.Status);
                Assert.Contains("A", plugin.Ids);
                System.Threading.Thread.Sleep(300); // the server opens its next pipe instance after a pause
                var err = client.ProcessCommandRequest((byte)Definition.CommandKind.UnregisterDevice, Info("B"));
                Assert.Equal(CommandStatus.Error, err.Status);
                Assert.Equal("unknown B", err.ErrorMessage);
            }
            finally { server.StopServer(); }
            // With no server on the pipe name, the client returns ErrorConnectionFailure rather
            // than throwing.
            var none = new AppControlNamedPipeClient(0x80, pipe + "x", ".", 500).ProcessCommandRequest((byte)1, Info("C"));
            Assert.Equal(CommandStatus.ErrorConnectionFailure, none.Status);
        }

        [Fact]
        public void NetworkRequestReachesPluginOnLoopback()
        {
            // The same free-port lookup as AccountTests.FreePort, done inline.
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            var plugin = new RegistryPlugin();
            var server = new NetworkCommandServiceServer(port);
            server.RegisterServicePlugin(0x01, plugin);
            server.StartServer();
            try
            {
                // A client that resets right after connecting leaves the server accepting.
                using (var reset = new TcpClient()) { reset.LingerState = new LingerOption(true, 0); reset.Connect(IPAddress.Loopback, port); }
                // Gives the server time to drop the reset connection and accept again before the
                // real client connects.
                System.Threading.Thread.Sleep(300);
                var client = new NetworkCommandServiceClient("127.0.0.1", port, 0x01, CodePage.UTF_8);
                // Run as a task so Wait(5000) can fail the test if the server never answers.
                var registered = System.Threading.Tasks.Task.Run(() => client.ProcessCommandRequest((byte)Definition.CommandKind.RegisterDevice, Info("N")));
                Assert.True(registered.Wait(5000));
                Assert.Equal(CommandStatus.Success, registered.Result.Status);
                Assert.Contains("N", plugin.Ids);
                var err = client.ProcessCommandRequest((byte)Definition.CommandKind.UnregisterDevice, Info("M"));
                Assert.Equal(CommandStatus.Error, err.Status);
                Assert.Equal("unknown M", err.ErrorMessage);
            }
            finally { server.StopServer(); }
        }

        /// <summary>Delivers a request three bytes at a time and records what is sent back.</summary>
        class PieceSocket : ICommandSocket
        {
            /// <summary>
            /// data is the request, pos is how much has been handed out, and Sent holds the bytes
            /// of the last Send.
            /// </summary>
            readonly byte[] data; int pos; public byte[] Sent;
            public PieceSocket(byte[] d) { data = d; }
            public bool Connected => true;
            public int Receive(byte[] buffer, int offset, int count)
            {
                // Hands out at most three bytes per call, and 0 once the data is used up.
                int n = Math.Min(3, data.Length - pos); Array.Copy(data, pos, buffer, offset, n); pos += n; return n;
            }
            /// <summary>
            /// Each Send replaces Sent, so only the last reply is kept.
            /// </summary>
            public int Send(byte[] buffer, int offset, int count) { Sent = new byte[count]; Array.Copy(buffer, offset, Sent, 0, count); return count; }
            public void SetTimeout(int milisec, ConnectionDirection connection) { }
            public void Shutdown(ConnectionDirection connection) { }
            public void Disconnect() { }
            public void Dispose() { }
        }

        [Fact]
        public void RequestArrivingInPiecesIsReassembled()
        {
            var plugin = new RegistryPlugin();
            // The ID's non-ASCII letter takes two bytes in UTF-8, so the three-byte reads can
            // split it; the assert on the ID checks it was put back together.
            var content = CommonCommand.ConvertStringToByteArray(CommonCommand.SerializeToJson(Info("Ü-piece")));
            // Length is the content's byte length, not its character count.
            var req = new CommandRequest { Category = 0x80, CommandKind = (byte)Definition.CommandKind.RegisterDevice, CharSet = (ushort)CodePage.UTF_8, Content = content, Length = (uint)content.Length };
            var sock = new PieceSocket(req.ToByteArray());
            using (var d = new CommandDispatcher(new Dictionary<byte, ServicePlugin> { { 0x80, plugin } }))
                Assert.True(d.ProcessCommandSocket(sock));
            Assert.Contains("Ü-piece", plugin.Ids);
            // The third byte of the reply frame is the status the plugin set.
            Assert.Equal(CommonStatus.SUCCESS, sock.Sent[2]);
        }
    }
}
