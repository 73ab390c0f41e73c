/*
 * Takes a device through approval, registration and deletion of that approval. It exposes progress
 * as PhoenixState, along with a device token.
 */
using TorvoVia.ZALDENO.Setup;
using System.Threading.Tasks;

namespace TorvoVia.ZALDENO.Phoenix
{
 public interface IPhoenixController
 {
  PhoenixState State { get; }
  string DeviceToken { get; }
  Task<SetupResult<bool>> RequestApprove(bool withUserConfirmation = true);
  Task<SetupResult<bool>> RequestBocRegistration();
  Task DeleteApprove();
 }
 public enum PhoenixState
 {
  Ready,
  Approving,
  Approved,
  Registering,
  Cleaning
 }
}
