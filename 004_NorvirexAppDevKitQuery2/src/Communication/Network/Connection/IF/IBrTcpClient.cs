/*
 * Sends raw bytes or a PJL string to an address, by default on port 9100, with isReadback
 * defaulting to true for raw sends.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF
{
    public interface IBrTcpClient
    {
        Task<byte[]> SendDataAsync(string adder, byte[] sendData, int portNumber = 9100, bool isReadback = true, CancellationToken? cancellationToken = null);
        Task<string> SendDataByPJLAsync(string adder, string sendPJL, string receiveID, int portNumber = 9100, CancellationToken? cancellationToken = null);
    }
}
