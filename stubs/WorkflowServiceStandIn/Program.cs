// Stand-in for the Windows services at the other end of the named pipes USBControlServicePipe (USB-control
// service, category 0x80) and AppControlServicePipe (AppControl service, category 0x01). Built on AppControl's
// own AppControlNamedPipeServer with one ServicePlugin per pipe. RegisterDevice adds the request's ID,
// UnregisterDevice removes it (an unknown ID answers ERROR). The registrations are kept in a file, one
// "<pipe name><TAB><ID>" line each: the first argument, else registrations.txt in the current directory.
// Prints one line per command; runs until killed or until stdin closes.
// Usage: mono WorkflowServiceStandIn.exe [registrations-file]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using AppControl;
using AppControl.InterService;
using AppControl.InterService.Interface;
using AppControl.WinDesktop.Impl;
using WorkflowCommand.Common;

namespace WorkflowServiceStandIn
{
    class SilentLogger : AppControl.Interface.ILogger
    {
        public void OutputLog(string log, [CallerMemberName] string callerName = "") { }
    }

    /// <summary>Registers and unregisters the IDs sent on one pipe; always answers.</summary>
    class RegistrationPlugin<TInfo> : ServicePlugin where TInfo : class
    {
        static readonly object FileLock = new object();
        readonly string _pipeName;
        readonly string _file;
        readonly Func<TInfo, string> _id;

        public RegistrationPlugin(string pipeName, string file, Func<TInfo, string> id)
        {
            _pipeName = pipeName;
            _file = file;
            _id = id;
        }

        public override CommandResponse ProcessCommandResponse(CommandRequest request)
        {
            var kind = (Definition.CommandKind)request.CommandKind;
            string id = null;
            byte status;
            string error = null;
            try
            {
                id = _id(CommonCommand.DeserializeFromJson<TInfo>(CommonCommand.ConvertByteArrayToString(request.Content)));
                lock (FileLock)
                {
                    var lines = File.Exists(_file) ? File.ReadAllLines(_file).ToList() : new List<string>();
                    string line = _pipeName + "\t" + id;
                    if (kind == Definition.CommandKind.RegisterDevice)
                    {
                        if (!lines.Contains(line))
                            lines.Add(line);
                        status = CommonStatus.SUCCESS;
                    }
                    else if (kind == Definition.CommandKind.UnregisterDevice)
                    {
                        status = lines.Remove(line) ? CommonStatus.SUCCESS : CommonStatus.ERROR;
                        if (status != CommonStatus.SUCCESS)
                            error = "not registered: " + id;
                    }
                    else
                    {
                        status = CommonStatus.ERROR_SERVICE_NOT_FOUND;
                        error = "unknown command " + kind;
                    }
                    File.WriteAllLines(_file, lines);
                }
            }
            catch (Exception e)
            {
                status = CommonStatus.ERROR_INVALID_PROTOCOL;
                error = e.Message;
            }
            Console.WriteLine($"{_pipeName} {kind} {id} -> {(error == null ? "SUCCESS" : "ERROR " + error)}");
            return new CommandResponse
            {
                Category = request.Category,
                CommandKind = request.CommandKind,
                Status = status,
                Content = error == null ? new byte[0]
                    : CommonCommand.ConvertStringToByteArray(CommonCommand.SerializeToJson(new ErrorMessage { Message = error })),
            };
        }
    }

    class Program
    {
        static int Main(string[] args)
        {
            string file = Path.GetFullPath(args.Length > 0 ? args[0] : "registrations.txt");
            DIContainer.RegisterInstance<AppControl.Interface.ILogger>(new SilentLogger());
            DIContainer.Register<INamedPipeServerStreamFactory, NamedPipeServerFactoryOnWindows>();

            var usb = new AppControlNamedPipeServer(Definition.USBControlPipeName);
            usb.RegisterServicePlugin(Definition.USBControlServicePluginNumber,
                new RegistrationPlugin<USBConnectionInformation>(Definition.USBControlPipeName, file, i => i.ID));
            var network = new AppControlNamedPipeServer(Definition.AppControlPipeName);
            network.RegisterServicePlugin(Definition.DeviceServicePluginNumber,
                new RegistrationPlugin<NetworkConnectionInformation>(Definition.AppControlPipeName, file, i => i.ID));
            usb.StartServer();
            network.StartServer();
            Console.WriteLine($"serving {Definition.USBControlPipeName} and {Definition.AppControlPipeName}; registrations in {file}");

            while (Console.In.ReadLine() != null) { }
            return 0;
        }
    }
}
