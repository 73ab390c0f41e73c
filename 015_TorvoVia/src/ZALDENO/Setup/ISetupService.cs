/*
 * Runs service registration asynchronously and reports each step through a callback that receives
 * a RegisterServiceState and an exception.
 */
using System;
using System.Threading.Tasks;

namespace TorvoVia.ZALDENO.Setup
{
 public interface ISetupService
 {
  Task RegisterService(Action<RegisterServiceState, Exception> callback, string password = null);
  Task RegisterWithPasswordService(Action<RegisterServiceState, Exception> callback, string password);
  Task AbortRegisterService();
 }

 public enum RegisterServiceState
 {
  PasswordConfirming,
  UserConfirming,
  RegisteringBoc,
  LinkingAccount,

  Finishing,

  /// <summary>
  /// PasswordConfirming, UserConfirming, RegisteringBoc and LinkingAccount each have a matching
  /// Failed state, while Finishing has none.
  /// </summary>
  FailedPasswordConfirming,
  FailedUserConfirming,
  FailedRegisteringBoc,
  FailedLinkingAccount
 }
}
