/*
 * Debug logging entry point whose WriteLine discards every message.
 */
namespace Norvirex.AppDevKit.Query2.ETC.Logger {
    public class QueryDebug {
        public static void WriteLine(string message) {
        }
    }
}
