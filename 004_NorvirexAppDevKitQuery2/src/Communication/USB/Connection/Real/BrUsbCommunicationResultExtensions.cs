/*
 * Maps wrapper result values onto BrCommunicationResult by their integer value. Receive results
 * are wrapped with the mapped code plus the received data and raw bytes.
 */
using Norvirex.AppDevKit.Query2.Communication.USB.Connection.IF;
using brml04Wrapper;
using System;
using static brml04Wrapper.UsbCommunication;

namespace Norvirex.AppDevKit.Query2.Communication.USB.Connection.Real
{
    static class BrUsbCommunicationResultExtensions
    {
        public static BrCommunicationResult ToBrUsbCommunicationResult(this UsbCommunicationResult self)
        {
            // Any integer with no matching BrCommunicationResult member becomes OtherError instead
            // of an undefined enum value.
            if (!Enum.IsDefined(typeof(BrCommunicationResult), (int)self))
                return BrCommunicationResult.OtherError;

            return (BrCommunicationResult)self;

        }

        public static BrCommunicationReceiveResult ToBrUsbCommunicationReceiveResult(this UsbCommunicationReceiveResult self)
        {
            return new BrCommunicationReceiveResult(self.Result.ToBrUsbCommunicationResult(), self.ReceivedData, self.ReceivedRawData);
        }
    }
}
