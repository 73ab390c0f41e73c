/*
 * Takes a device through approval and registration using the client's HTTP commands and records
 * the progress in State. RequestApprove creates an approval token and polls until the user
 * approves. RequestBocRegistration then enables the online function if the device needs it and
 * gets a device token through asynchronous jobs on the device. DeleteApprove releases the approval
 * token. Each public method checks State first and rejects a call made in the wrong state. The
 * approval token and current job ID live in fields and are shared by the helpers across calls.
 */
using TorvoVia.Data;
using TorvoVia.ZALDENO.Exceptions;
using TorvoVia.ZALDENO.Setup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace TorvoVia.ZALDENO.Phoenix
{
    public class PhoenixController : IPhoenixController
    {
        private readonly string _ipAddress;
        private readonly IPhoenixClient _phoenixClient;

        /// <summary>
        /// Moves Ready → Approving → Approved, Approved → Registering → Approved and Approved →
        /// Cleaning → Ready. A failure in RequestApprove or RequestBocRegistration puts it back to
        /// the state that call started from.
        /// </summary>
        public PhoenixState State { get; private set; }
        public string DeviceToken { get; private set; }

        /// <summary>
        /// Set by GetApproval and used by every later command; only DeleteApproval clears it.
        /// </summary>
        private string _approvalToken;
        /// <summary>
        /// Holds the ID of the running job between starting it and deleting it.
        /// </summary>
        private string _jobId;


        public PhoenixController(string ipAddress, IPhoenixClient phoenixClient)
        {
            _ipAddress = ipAddress;
            _phoenixClient = phoenixClient;
        }

        public async Task<SetupResult<bool>> RequestApprove(bool withUserConfirmation = true)
        {
            if (State != PhoenixState.Ready)
            {
                // A call in any other state fails without changing State.
                return new SetupResult<bool>(false, new InvalidOperationException());
            }

            State = PhoenixState.Approving;

            try
            {
                await GetApproval(withUserConfirmation).ConfigureAwait(false);

                State = PhoenixState.Approved;

                return new SetupResult<bool>(true, null);
            }
            catch (OnlineConfigApprovalException e)
            {
                // Only a denial causes the approval token to be deleted. Errors from that delete
                // are swallowed, so the denial is what gets reported.
                if (e.Result == OnlineConfigApprovalException.ApprovalResult.Denied)
                {
                    State = PhoenixState.Cleaning;

                    try
                    {
                        await DeleteApproval().ConfigureAwait(false);
                    }
                    catch
                    {
                    }
                }

                State = PhoenixState.Ready;

                return new SetupResult<bool>(false, e);
            }
            catch (Exception e)
            {
                // Communication errors and any other errors also return State to Ready.
                State = PhoenixState.Ready;

                return new SetupResult<bool>(false, e);
            }
        }

        private async Task GetApproval(bool shouldWait)
        {
            var approvalToken = await CreateApprovalToken().ConfigureAwait(false);

            _approvalToken = approvalToken;

            // With confirmation, polling runs until the user approves or denies; without it,
            // CheckApproved gives up after a few polls.
            if (shouldWait)
            {
                await WaitForApprove(_approvalToken).ConfigureAwait(false);
            }
            else
            {
                await CheckApproved(_approvalToken).ConfigureAwait(false);
            }

        }

        private async Task<string> CreateApprovalToken()
        {
            var command = new CreateApprovalTokenCommand("online_functions");

            var result = await _phoenixClient.Execute(_ipAddress, command);

            if (result.StatusCode != HttpStatusCode.OK)
            {
                // Each helper passes its own number, 1 to 7, together with its name.
                throw OnlineConfigCommunicationException.CreateCommunicationException(result.StatusCode, 1, "CreateApprovalToken");
            }

            var parsedResult = PhoenixCommand.ParseResponse<CreateApprovalTokenResult>(result);

            if (parsedResult.ErrorCode != 0)
            {
                // Looks for the ApprovalResult whose ToCode equals the device error code and
                // throws the first match.
                foreach (OnlineConfigApprovalException.ApprovalResult approvalResult in Enum.GetValues(typeof(OnlineConfigApprovalException.ApprovalResult)))
                {
                    if (approvalResult.ToCode() == parsedResult.ErrorCode)
                    {
                        throw new OnlineConfigApprovalException(approvalResult);
                    }
                }

                // An error code that matches nothing is added to 0x10010000; for example, error 5
                // becomes 0x10010005.
                throw new OnlineConfigUnknownException(0x10010000 + parsedResult.ErrorCode, "createApprovalToken");
            }

            return parsedResult.ApprovalToken;
        }

        private async Task WaitForApprove(string approvalToken)
        {
            // There is no limit here: it polls once a second until UserApproved returns true or
            // throws, for example on a denial.
            while ((await UserApproved(approvalToken).ConfigureAwait(false)) == false)
            {
                await Task.Delay(1000).ConfigureAwait(false);
            }
        }

        private async Task CheckApproved(string approvalToken)
        {
            // The status is checked at most three times. After the third false result and its
            // one-second delay, maxTry reaches 0 and Timeout is thrown.
            var maxTry = 3;

            while ((await UserApproved(approvalToken).ConfigureAwait(false)) == false)
            {
                await Task.Delay(1000).ConfigureAwait(false);

                maxTry--;

                if (maxTry <= 0)
                {
                    throw new OnlineConfigApprovalException(OnlineConfigApprovalException.ApprovalResult.Timeout);
                }
            }
        }

        private async Task<bool> UserApproved(string approvalToken)
        {
            var command = new GetApprovalStatusCommand(approvalToken);

            var result = await _phoenixClient.Execute(_ipAddress, command).ConfigureAwait(false);

            if (result.StatusCode != HttpStatusCode.OK)
            {
                throw OnlineConfigCommunicationException.CreateCommunicationException(result.StatusCode, 2, "UserApproved");
            }

            var parsedResult = PhoenixCommand.ParseResponse<ApprovalStatusResult>(result);
            
            // Status "3" is a denial and throws, "2" means approved, and any other value keeps the
            // caller polling.
            if (parsedResult.Status == "3")
            {
                throw new OnlineConfigApprovalException(OnlineConfigApprovalException.ApprovalResult.Denied);
            }

            return (parsedResult.Status == "2");
        }

        public async Task<SetupResult<bool>> RequestBocRegistration()
        {
            if (State != PhoenixState.Approved)
            {
                return new SetupResult<bool>(false, new InvalidOperationException());
            }

            State = PhoenixState.Registering;

            try
            {
                await RegisterBoc().ConfigureAwait(false);

                await GetToken().ConfigureAwait(false);

                // Success and failure both leave State at Approved, so registration can be tried
                // again without a new approval.
                State = PhoenixState.Approved;

                return new SetupResult<bool>(true, null);
            }
            catch (Exception e)
            {
                State = PhoenixState.Approved;

                return new SetupResult<bool>(false, e);
            }
        }

        private async Task RegisterBoc()
        {
            // Enabling is skipped when the device already reports one of the statuses listed in
            // OnlineFunctionEnabled; the device token is fetched in either case.
            var isAlreadyRegistered = await OnlineFunctionEnabled(_approvalToken).ConfigureAwait(false);

            if (isAlreadyRegistered == false)
            {
                var jobId = await EnableOnlineFunction(_approvalToken).ConfigureAwait(false);

                _jobId = jobId;

                var result = await WaitForJob(_approvalToken, _jobId).ConfigureAwait(false);

                // The job is deleted before its result is checked, so a failed job is removed too.
                // WaitForJob may already have deleted it if ErrorCode was negative.
                await DeleteJob(_approvalToken, _jobId).ConfigureAwait(false);

                _jobId = null;

                if (result.ErrorCode != 0)
                {
                    OnlineConfigJobResultException.JobResult jobResult = OnlineConfigJobResultException.JobResult.Internal;

                    // An error code that matches nothing falls back to Internal, and because the
                    // loop does not stop early, a later match replaces an earlier one.
                    foreach (OnlineConfigJobResultException.JobResult item in Enum.GetValues(typeof(OnlineConfigJobResultException.JobResult)))
                    {
                        if (item.ToCode() == result.ErrorCode)
                        {
                            jobResult = item;
                        }
                    }

                    throw new OnlineConfigRegisterBocException(jobResult);
                }
            }
        }

        private async Task<bool> OnlineFunctionEnabled(string approvalToken)
        {
            var command = new GetOnlineFunctionsStatusJobCommand(approvalToken);

            var result = await _phoenixClient.Execute(_ipAddress, command).ConfigureAwait(false);

            if (result.StatusCode != HttpStatusCode.OK)
            {
                throw OnlineConfigCommunicationException.CreateCommunicationException(result.StatusCode, 3, "OnlineFunctionEnabled");
            }

            var parsedResult = PhoenixCommand.ParseResponse<OnlineFunctionsStatusResult>(result);

            // The numeric status is read as a BocRegistrationStatus. Registered and the listed _B
            // statuses count as already enabled.
            var status = (MIB.BocRegistrationStatus)parsedResult.Status;

            var enabledStatus = new List<MIB.BocRegistrationStatus>()
            {
                MIB.BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_REGISTERED,
                MIB.BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_CONNECTIONERROR_B,
                MIB.BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_INTERNALERROR_B,
                MIB.BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_DNSERROR_B,
                MIB.BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_DISABLE_B,
            };

            return enabledStatus.Contains(status);
        }

        private async Task<string> EnableOnlineFunction(string approvalToken)
        {
            var command = new EnableOnlineFunctionsAsyncJobCommand(approvalToken);

            var result = await _phoenixClient.Execute(_ipAddress, command).ConfigureAwait(false);

            if (result.StatusCode != HttpStatusCode.OK)
            {
                throw OnlineConfigCommunicationException.CreateCommunicationException(result.StatusCode, 4, "EnableOnlineFunction");
            }

            var parsedResult = PhoenixCommand.ParseResponse<JobResult>(result);

            if (parsedResult.ErrorCode != 0)
            {
                OnlineConfigStartJobException.StartJobResult startJobResult = OnlineConfigStartJobException.StartJobResult.Internal;

                foreach (OnlineConfigStartJobException.StartJobResult item in Enum.GetValues(typeof(OnlineConfigStartJobException.StartJobResult)))
                {
                    if (item.ToCode() == parsedResult.ErrorCode)
                    {
                        startJobResult = item;
                    }
                }

                throw new OnlineConfigStartRegisterBocException(startJobResult);
            }

            return parsedResult.JobId;
        }

        private async Task<GetJobStatusResult> WaitForJob(string approvalToken, string jobId)
        {
            while (true)
            {
                var result = await GetJobStatus(approvalToken, jobId).ConfigureAwait(false);

                // Status 2 ends the wait. Any other status is polled again one second later, with
                // no time limit.
                if (result.Status == 2)
                {
                    // A negative error code deletes the job here, and the callers may delete it
                    // again afterwards.
                    if (result.ErrorCode < 0)
                    {
                        await DeleteJob(approvalToken, jobId).ConfigureAwait(false);
                    }

                    return result;
                }

                await Task.Delay(1000).ConfigureAwait(false);
            }
        }

        private async Task<GetJobStatusResult> GetJobStatus(string approvalToken, string jobId)
        {
            var command = new GetJobStatusCommand(approvalToken, jobId);

            var result = await _phoenixClient.Execute(_ipAddress, command).ConfigureAwait(false);

            if (result.StatusCode != HttpStatusCode.OK)
            {
                throw OnlineConfigCommunicationException.CreateCommunicationException(result.StatusCode, 5, "GetJobStatus");
            }

            var parsedResult = PhoenixCommand.ParseResponse<GetJobStatusResult>(result);

            return parsedResult;
        }

        private async Task DeleteJob(string approvalToken, string jobId)
        {
            var command = new DeleteJobCommand(approvalToken, jobId);

            var result = await _phoenixClient.Execute(_ipAddress, command).ConfigureAwait(false);

            // The HTTP status is read but not checked, so a non-OK reply to the delete does not
            // throw.
            var status = result.StatusCode;
        }


        private async Task GetToken()
        {
            var jobId = await StartCreateDeviceToken(_approvalToken).ConfigureAwait(false);

            _jobId = jobId;

            var result = await WaitForJob(_approvalToken, _jobId).ConfigureAwait(false);

            var token = result;

            // On a job error the job is deleted and the error code is mapped as in RegisterBoc,
            // falling back to Internal.
            if (token.ErrorCode != 0)
            {
                await DeleteJob(_approvalToken, _jobId).ConfigureAwait(false);

                OnlineConfigJobResultException.JobResult jobResult = OnlineConfigJobResultException.JobResult.Internal;

                foreach (OnlineConfigJobResultException.JobResult item in Enum.GetValues(typeof(OnlineConfigJobResultException.JobResult)))
                {
                    if (item.ToCode() == token.ErrorCode)
                    {
                        jobResult = item;
                    }
                }

                throw new OnlineConfigGetBocTokenException(jobResult);
            }

            // A finished job that has no resource is also deleted and reported with the fixed code
            // 0x10020000.
            if (token.Resources == null || token.Resources.Count == 0)
            {
                await DeleteJob(_approvalToken, _jobId).ConfigureAwait(false);

                throw new OnlineConfigUnknownException(0x10020000, "GetToken no resource");
            }

            // Only the first resource is fetched, and its body is parsed as the device token.
            var resource = await GetJobResource(_approvalToken, _jobId, token.Resources.First().Id).ConfigureAwait(false);

            var parsedResult = PhoenixCommand.ParseResponse<DeviceTokenResult>(resource);

            // The job is deleted only after its resource has been read.
            await DeleteJob(_approvalToken, _jobId).ConfigureAwait(false);

            _jobId = null;

            DeviceToken = parsedResult.Token;
        }

        private async Task<string> StartCreateDeviceToken(string approvalToken)
        {
            var command = new StartDeviceTokenJobCommand(approvalToken);

            var result = await _phoenixClient.Execute(_ipAddress, command).ConfigureAwait(false);

            if (result.StatusCode != HttpStatusCode.OK)
            {
                throw OnlineConfigCommunicationException.CreateCommunicationException(result.StatusCode, 7, "CreateDeviceToken");
            }

            var parsedResult = PhoenixCommand.ParseResponse<JobResult>(result);

            if (parsedResult.ErrorCode != 0)
            {
                // A failed start also deletes the job, using the job ID taken from the reply.
                await DeleteJob(approvalToken, parsedResult.JobId).ConfigureAwait(false);

                OnlineConfigStartJobException.StartJobResult startJobResult = OnlineConfigStartJobException.StartJobResult.Internal;

                foreach (OnlineConfigStartJobException.StartJobResult item in Enum.GetValues(typeof(OnlineConfigStartJobException.StartJobResult)))
                {
                    if (item.ToCode() == parsedResult.ErrorCode)
                    {
                        startJobResult = item;
                    }
                }

                throw new OnlineConfigStartGetBocTokenException(startJobResult);
            }
            return parsedResult.JobId;
        }

        private async Task<HttpResult<string>> GetJobResource(string approvalToken, string jobId, string resourceId)
        {
            var command = new GetJobResourceCommand(approvalToken, jobId, resourceId);

            var result = await _phoenixClient.Execute(_ipAddress, command).ConfigureAwait(false);

            if (result.StatusCode != HttpStatusCode.OK)
            {
                throw OnlineConfigCommunicationException.CreateCommunicationException(result.StatusCode, 6, "GetJobResource");
            }
            return result;
        }

        public async Task DeleteApprove()
        {
            // Does nothing unless State is Approved, so a call made during Registering is ignored.
            if (State != PhoenixState.Approved)
            {
                return;
            }

            State = PhoenixState.Cleaning;

            try
            {
                await DeleteApproval().ConfigureAwait(false);

                State = PhoenixState.Ready;
            }
            catch
            {
                // A failed delete still returns State to Ready; _approvalToken stays set if the
                // command threw before it was cleared.
                State = PhoenixState.Ready;
            }
        }

        private async Task DeleteApproval()
        {
            if (_approvalToken != null)
            {
                var command = new DeleteApprovalTokenCommand(_approvalToken);

                var result = await _phoenixClient.Execute(_ipAddress, command).ConfigureAwait(false);

                // The token is cleared whatever status code the reply has.
                _approvalToken = null;
            }
        }
    }
}
