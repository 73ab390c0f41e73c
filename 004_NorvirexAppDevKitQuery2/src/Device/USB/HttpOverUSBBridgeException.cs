/*
 * Exception type that adds only a message-taking constructor.
 */
using System;

namespace Norvirex.AppDevKit.Query2.Device.USB
{
    public class HttpOverUSBBridgeException : Exception
    {
        public HttpOverUSBBridgeException(string message) : base(message)
        {
        }
    }
}
