/*
 * Reports one print call's outcome. A new result means success, with empty Detail and no
 * ErrorLocation until a caller sets them.
 */
using System.Diagnostics;

namespace Norvirex.AppDevKit.Print
{
    public class PrintServiceResult
    {
        public PrintState State { get; set; }
        public string Detail { get; set; }
        public StackTrace ErrorLocation { get; set; }

        public PrintServiceResult()
        {
            State = PrintState.Success;
            Detail = "";
            ErrorLocation = null;
        }
    }
}
