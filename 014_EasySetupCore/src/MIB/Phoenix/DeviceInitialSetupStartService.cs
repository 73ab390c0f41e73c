/*
 * Picks the address a device answers on and runs Phoenix commands against it to set the admin
 * password and to start initial setup.
 */
using EasySetup.Core.DeviceSearching;
using System.Threading.Tasks;

namespace EasySetup.Core.MIB.Phoenix
{
    public class DeviceInitialSetupStartService
    {
        private string address;
        public DeviceInitialSetupStartService(FoundDeviceInfo info)
        {
            if (info.ConnectionType == ConnectionTypes.Network)
            {
                this.address = info.IpAddress;
                return;
            }
            if (info.ConnectionType == ConnectionTypes.USB)
            {
                this.address = info.BridgeInfo.URL.Replace("http://", "");
            }
        }

        /// <summary>
        /// Each call creates a new command object, which uses the fixed default credentials of the
        /// two-argument overload.
        /// </summary>
        public async Task<bool> SetAdminPassword(string password)
        {
            var task = new SetAdminPasswordCommand();
            return await task.SetAdminPasswordViaPhoenixAsync(this.address, password);
        }

        public async Task<bool> StartDeviceSetup()
        {
            var task = new StartDeviceSetupCommand();
            return await task.StartDeviceSetupViaPhoenixAsync(this.address);
        }
    }
}
