/*
 * Callbacks for the IP address dialog; completion runs asynchronously and receives the entered
 * address, while cancellation does not.
 */
using System.Net;
using System.Threading.Tasks;

namespace EasySetup.App.Presentation
{
    public interface IInputIPAddressDialogListener
    {
        System.Threading.Tasks.Task InputIPAddressCompleted(InputIPAddressDialogService dialogService, IPAddress ipAddr);

        void InputIPAddressCanceled(InputIPAddressDialogService dialogService);
    }
}
