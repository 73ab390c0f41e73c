/*
 * Concrete PhoenixCommands, one class per call to the device's API. Each constructor fixes the
 * HTTP method and the path, passes the approval token for the header, and sets Body only for the
 * POSTs. CreateApprovalTokenCommand is the only command sent without a token, because it is the
 * call that obtains one. Tokens and IDs placed in a path go through Uri.EscapeDataString, so a
 * value containing '/' or '?' stays a single path segment.
 */
using System;
using System.Net.Http;

namespace TorvoVia.ZALDENO.Phoenix
{
    /// <summary>POST phoenix/approval_tokens {"scope":…} → CreateApprovalTokenResult.</summary>
    public class CreateApprovalTokenCommand : PhoenixCommand
    {
        public CreateApprovalTokenCommand(string scope) : base(HttpMethod.Post, "phoenix/approval_tokens", null)
        {
            Body = "{\"scope\":\"" + scope + "\"}";
        }
    }

    /// <summary>GET phoenix/approval_tokens/{token} → ApprovalStatusResult.</summary>
    public class GetApprovalStatusCommand : PhoenixCommand
    {
        /// <summary>
        /// Uri.EscapeDataString throws ArgumentNullException on null, so approvalToken must not be
        /// null here or in DeleteApprovalTokenCommand. The job commands below guard their IDs with
        /// an empty string instead. The same token goes both into the path and into the header.
        /// </summary>
        public GetApprovalStatusCommand(string approvalToken)
            : base(HttpMethod.Get, "phoenix/approval_tokens/" + Uri.EscapeDataString(approvalToken), approvalToken)
        {
        }
    }

    /// <summary>DELETE phoenix/approval_tokens/{token}.</summary>
    public class DeleteApprovalTokenCommand : PhoenixCommand
    {
        public DeleteApprovalTokenCommand(string approvalToken)
            : base(HttpMethod.Delete, "phoenix/approval_tokens/" + Uri.EscapeDataString(approvalToken), approvalToken)
        {
        }
    }

    /// <summary>GET phoenix/online_functions → OnlineFunctionsStatusResult.</summary>
    public class GetOnlineFunctionsStatusJobCommand : PhoenixCommand
    {
        public GetOnlineFunctionsStatusJobCommand(string approvalToken) : base(HttpMethod.Get, "phoenix/online_functions", approvalToken)
        {
        }
    }

    /// <summary>POST phoenix/online_functions/enable_jobs → JobResult.</summary>
    public class EnableOnlineFunctionsAsyncJobCommand : PhoenixCommand
    {
        public EnableOnlineFunctionsAsyncJobCommand(string approvalToken) : base(HttpMethod.Post, "phoenix/online_functions/enable_jobs", approvalToken)
        {
            // An empty JSON object is sent rather than no body, so PhoenixClient attaches
            // application/json content to the POST. The new job's ID comes back in JobResult.
            Body = "{}";
        }
    }

    /// <summary>POST phoenix/device_token/jobs → JobResult.</summary>
    public class StartDeviceTokenJobCommand : PhoenixCommand
    {
        public StartDeviceTokenJobCommand(string approvalToken) : base(HttpMethod.Post, "phoenix/device_token/jobs", approvalToken)
        {
            Body = "{}";
        }
    }

    /// <summary>GET phoenix/jobs/{jobId} → GetJobStatusResult.</summary>
    public class GetJobStatusCommand : PhoenixCommand
    {
        /// <summary>
        /// A null jobId becomes an empty segment and gives the path phoenix/jobs/ instead of an
        /// exception.
        /// </summary>
        public GetJobStatusCommand(string approvalToken, string jobId)
            : base(HttpMethod.Get, "phoenix/jobs/" + Uri.EscapeDataString(jobId ?? string.Empty), approvalToken)
        {
        }
    }

    /// <summary>DELETE phoenix/jobs/{jobId}.</summary>
    public class DeleteJobCommand : PhoenixCommand
    {
        public DeleteJobCommand(string approvalToken, string jobId)
            : base(HttpMethod.Delete, "phoenix/jobs/" + Uri.EscapeDataString(jobId ?? string.Empty), approvalToken)
        {
        }
    }

    /// <summary>GET phoenix/jobs/{jobId}/resources/{resourceId} → DeviceTokenResult.</summary>
    public class GetJobResourceCommand : PhoenixCommand
    {
        /// <summary>
        /// For example, jobId "a b" and resourceId "r1" give phoenix/jobs/a%20b/resources/r1.
        /// </summary>
        public GetJobResourceCommand(string approvalToken, string jobId, string resourceId)
            : base(HttpMethod.Get, "phoenix/jobs/" + Uri.EscapeDataString(jobId ?? string.Empty) + "/resources/" + Uri.EscapeDataString(resourceId ?? string.Empty), approvalToken)
        {
        }
    }
}
