/*
 * Creates Windows named-pipe server streams with 4096-byte inbound and outbound buffers and wraps
 * them in NamedPipeServerStreamAdaptor. The secured factory attaches an access list that gives the
 * local Users group read/write and the current process account full control, logging and
 * rethrowing any failure while building the pipe. The plain factory leaves the pipe with default
 * security. Callers then await WaitForConnection on the returned adaptor before reading or
 * writing.
 */
using System;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading.Tasks;
using AppControl.InterService.Interface;

namespace AppControl.WinDesktop.Impl
{
    public class NamedPipeServerFactoryWithSecurityOnWindows : INamedPipeServerStreamFactory
    {
        private readonly AppControl.Interface.ILogger _logger;

        public NamedPipeServerFactoryWithSecurityOnWindows() 
        {
            // A failed logger lookup is swallowed so the factory still works; every later log call
            // is null-conditional for that reason.
            try
            {
                _logger = DIContainer.GetInstance<AppControl.Interface.ILogger>();
            }
            catch 
            {
                _logger = null;
            }
        }
        public INamedPipeServerStreamAdaptor CreateServer(string pipeName, PipeDirection direction, int maxNumber, PipeTransmissionMode mode, PipeOptions option)
        {
            try
            {
                PipeSecurity pipeSecurity = new PipeSecurity();
                // Any member of the local Users group may read and write the pipe, so processes
                // running without elevation can connect.
                pipeSecurity.AddAccessRule(new PipeAccessRule((IdentityReference)new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                PipeAccessRights.ReadWrite,
                System.Security.AccessControl.AccessControlType.Allow));
                // The current account's name must be translated to a security identifier, which is
                // the case the IdentityNotMappedException handler below reports.
                pipeSecurity.AddAccessRule(new PipeAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().Name,
                PipeAccessRights.FullControl,
                System.Security.AccessControl.AccessControlType.Allow));

                return new NamedPipeServerStreamAdaptor(new NamedPipeServerStream(
                    pipeName,
                    direction,
                    maxNumber,
                    mode,
                    option,
                    BUFFER_SIZE,
                    BUFFER_SIZE,
                    pipeSecurity));
            }
            catch(IdentityNotMappedException ex)
            {
                // Logs the exception and each identity that could not be mapped, then rethrows
                // with the original stack trace.
                _logger?.OutputLog("Exception : " + ex.ToString(), nameof(CreateServer));
                _logger?.OutputLog("  UnmappedIdentities : " + ex?.UnmappedIdentities?.ToString(), nameof(CreateServer));
                foreach (var item in ex?.UnmappedIdentities)
                {
                    _logger?.OutputLog("    UnmappedIdentity : " + item.Value, nameof(CreateServer));
                }
                throw;
            }
            catch (Exception ex)
            {
                // Any other construction error is logged and rethrown unchanged, so callers still
                // see the original exception.
                _logger?.OutputLog(" Exception in CreateServer() in NamedPipeServerFactoryWithSecurityOnWindows " + ex.ToString(), nameof(CreateServer));
                throw;
            }
        }
        /// <summary>
        /// Used as both the inbound and the outbound buffer size.
        /// </summary>
        private static readonly int BUFFER_SIZE = 4096;
    }

    public class NamedPipeServerFactoryOnWindows : INamedPipeServerStreamFactory
    {
        private static readonly int BUFFER_SIZE = 4096;
        public INamedPipeServerStreamAdaptor CreateServer(string pipeName, PipeDirection direction, int maxNumber, PipeTransmissionMode mode, PipeOptions option)
        {
            // Same buffers as the secured variant but no PipeSecurity, so the pipe gets the system
            // default access list.
            return new NamedPipeServerStreamAdaptor(new NamedPipeServerStream(pipeName,
                direction,
                maxNumber,
                mode,
                option,
                BUFFER_SIZE,
                BUFFER_SIZE));
        }
    }

    public class NamedPipeServerStreamAdaptor : PipeStreamAdaptor<NamedPipeServerStream>, INamedPipeServerStreamAdaptor
    {
        public NamedPipeServerStreamAdaptor(NamedPipeServerStream namedPipeServerStream) : base(namedPipeServerStream)
        {

        }

        public async System.Threading.Tasks.Task WaitForConnection(System.Threading.CancellationToken cancellationToken)
        {
            // Completes once a client connects; cancelling the token ends the wait with
            // OperationCanceledException, and ConfigureAwait(false) avoids resuming on the
            // caller's synchronization context.
            await pipeStream.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
