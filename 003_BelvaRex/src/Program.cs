/*
 * Checks seven command-line arguments, then registers or unregisters a workflow service through
 * WorkflowServiceRegistManager and returns that call's result as the exit code. Any argument error
 * returns 4 before the manager is called.
 */
using System;

namespace BelvaRex {
  /// <summary>
  /// Program
  /// </summary>
  internal class Program {
    /// <summary>
    /// These are indexes into args, and ArgMax is the exact argument count required.
    /// </summary>
    private const int ArgModelName = 0;
    private const int SerialNumber = 1;
    private const int VenderId = 2;
    private const int ProductId = 3;
    private const int IpAddress = 4;
    private const int ViaNetwork = 5;
    private const int Command = 6;
    private const int ArgMax = 7;

    private const string Register = @"REGISTER";
    private const string UnRegister = @"UNREGISTER";
    private const string True = @"TRUE";
    private const string False = "FALSE";

    static int Main(string[] args) {
      int venderId = 0;
      int productId = 0;
      if (args.Length != ArgMax) {
        // 引数の数が不正です
        return 4;
      }
      // Upper-casing first makes the command and network flag case-insensitive, so "register" or
      // "True" pass.
      string command = args[Command].ToUpper();
      string viaNetwork = args[ViaNetwork].ToUpper();
      if (command != Register && command != UnRegister) {
        // 第7引数が不正です
        return 4;
      }

      if (viaNetwork != True && viaNetwork != False) {
        // 第6引数が不正です
        return 4;
      }

      // Vendor and product ids are parsed only when not going over the network; otherwise both
      // stay 0. For example, "-1" parses but fails the range check.
      if (viaNetwork == False) {
        if (!int.TryParse(args[VenderId], out venderId) || !int.TryParse(args[ProductId], out productId)) {
          // VenderIdもしくはProductIdの数値変換に失敗しました
          return 4;
        }

        if (venderId < 0 || productId < 0) {
          // VenderIdもしくはProductIdの値が不正です
          return 4;
        }
      }

      // The earlier check means any command other than REGISTER here is UNREGISTER.
      if (command != Register) {
        return (int)WorkflowServiceRegistManager.WorkflowServiceRegistManager.UnRegistWorkflowService(args[ArgModelName], args[SerialNumber], venderId, productId, args[IpAddress], viaNetwork == True);
      }
      return (int)WorkflowServiceRegistManager.WorkflowServiceRegistManager.RegistWorkflowService(args[ArgModelName], args[SerialNumber], venderId, productId, args[IpAddress], viaNetwork == True);

    }
  }
}
