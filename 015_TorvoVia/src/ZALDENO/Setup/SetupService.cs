using System;
using System.Threading.Tasks;
using TorvoVia.ZALDENO.API;
using TorvoVia.ZALDENO.Phoenix;

namespace TorvoVia.ZALDENO.Setup
{
    /// <summary>
    /// Registers the device at ipAddress with the cloud and links it to the signed-in account:
    /// approval on the device (by the admin password, or by the user on the device's panel), the
    /// device's registration and token, the link through the account API, then clean-up of the
    /// approval. Each step is reported to the callback; a failing step reports its Failed state
    /// with the exception and ends the run, but for a refused password, after which the user is
    /// asked to approve on the device's panel.
    /// </summary>
    public class SetupService : ISetupService
    {
        private const string AdminUser = "admin";

        private readonly string _ipAddress;
        private readonly IZaldenoApiService _zaldenoApiService;
        private PhoenixClient _phoenixClient;
        private PhoenixController _phoenixController;
        private volatile bool _aborted;

        public SetupService(string ipAddress, IZaldenoApiService zaldenoApiService)
        {
            _ipAddress = ipAddress;
            _zaldenoApiService = zaldenoApiService;
        }

        /// <summary>
        /// With a password the device approves the request itself once the password is accepted;
        /// without one, or after a refused password, the user confirms it on the device.
        /// </summary>
        public async Task RegisterService(Action<RegisterServiceState, Exception> callback, string password = null)
        {
            _aborted = false;
            var approved = default(SetupResult<bool>);
            if (password != null)
            {
                callback(RegisterServiceState.PasswordConfirming, null);
                approved = await Connect(AdminUser, password).RequestApprove(false).ConfigureAwait(false);
                if (_aborted) return;
                if (!approved.Value)
                {
                    // A refused password: the user is asked to approve on the device's panel instead.
                    callback(RegisterServiceState.FailedPasswordConfirming, approved.Exception);
                }
            }

            if (!approved.Value)
            {
                callback(RegisterServiceState.UserConfirming, null);
                approved = await Connect(null, null).RequestApprove(true).ConfigureAwait(false);
                if (_aborted) return;
                if (!approved.Value)
                {
                    callback(RegisterServiceState.FailedUserConfirming, approved.Exception);
                    return;
                }
            }

            var controller = _phoenixController;

            callback(RegisterServiceState.RegisteringBoc, null);
            var registered = await controller.RequestBocRegistration().ConfigureAwait(false);
            if (_aborted) return;
            if (!registered.Value)
            {
                callback(RegisterServiceState.FailedRegisteringBoc, registered.Exception);
                return;
            }

            callback(RegisterServiceState.LinkingAccount, null);
            var linked = await _zaldenoApiService.LinkToService(controller.DeviceToken).ConfigureAwait(false);
            if (_aborted) return;
            if (!linked.Value)
            {
                callback(RegisterServiceState.FailedLinkingAccount, linked.Exception);
                return;
            }

            callback(RegisterServiceState.Finishing, null);
            await controller.DeleteApprove().ConfigureAwait(false);
        }

        private PhoenixController Connect(string user, string password)
        {
            _phoenixClient = new PhoenixClient(user, password);
            return _phoenixController = new PhoenixController(_ipAddress, _phoenixClient);
        }

        public Task RegisterWithPasswordService(Action<RegisterServiceState, Exception> callback, string password)
        {
            if (password == null) throw new ArgumentNullException(nameof(password));
            return RegisterService(callback, password);
        }

        /// <summary>
        /// Stops the current run without further reports: an approval the device granted is
        /// released; a step still talking to the device is cut off.
        /// </summary>
        public async Task AbortRegisterService()
        {
            _aborted = true;
            var controller = _phoenixController;
            if (controller == null) return;
            if (controller.State == PhoenixState.Approved)
            {
                await controller.DeleteApprove().ConfigureAwait(false);
            }
            else
            {
                _phoenixClient.Abort();
            }
        }
    }
}
