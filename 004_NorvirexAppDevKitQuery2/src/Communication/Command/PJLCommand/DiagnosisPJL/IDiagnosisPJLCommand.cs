/*
 * Declares a PJL query that reads diagnosis data from a device over a given connection, with
 * optional cancellation.
 */
using Norvirex.AppDevKit.Query2.LibraryInterface.ETC.Diagnosis;
using Norvirex.AppDevKit.Query2.Communication.USB.Connection.IF;
using System.Threading.Tasks;
using System.Threading;

namespace Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.DiagnosisPJL
{
    public interface IDiagnosisPJLCommand
    {
        Task<DiagnosisData> QueryAsync(ICommunicationByPJL communication, CancellationToken? token = null);
    }
}
