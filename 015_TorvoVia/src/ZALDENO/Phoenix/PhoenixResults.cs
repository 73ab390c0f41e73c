/*
 * Data contracts for the JSON bodies the device returns, read through PhoenixCommand.ParseResponse
 * with DataContractJsonSerializer. Each Name must equal the device's JSON key exactly. A key
 * missing from a body leaves its field at the default: 0 for the ints, null for the strings and
 * the list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TorvoVia.ZALDENO.Phoenix
{
    /// <summary>{"error_code":0,"approval_token":"…"}</summary>
    [DataContract]
    public class CreateApprovalTokenResult
    {
        [DataMember(Name = "error_code")]
        public int ErrorCode;

        [DataMember(Name = "approval_token")]
        public string ApprovalToken;
    }

    /// <summary>{"status":"1"}: "2" approved on the device, "3" denied, other values pending.</summary>
    [DataContract]
    public class ApprovalStatusResult
    {
        /// <summary>
        /// The device sends this status as a JSON string, so the field is a string. Declared as
        /// int, the read would throw, and ParseResponse would return null.
        /// </summary>
        [DataMember(Name = "status")]
        public string Status;
    }

    /// <summary>{"status":2}: a BocRegistrationStatus value.</summary>
    [DataContract]
    public class OnlineFunctionsStatusResult
    {
        [DataMember(Name = "status")]
        public int Status;
    }

    /// <summary>{"error_code":0,"job_id":"…"}</summary>
    [DataContract]
    public class JobResult
    {
        [DataMember(Name = "error_code")]
        public int ErrorCode;

        [DataMember(Name = "job_id")]
        public string JobId;
    }

    /// <summary>{"status":2,"error_code":0,"resources":[{"id":"…"}]}: status 2 is a finished job.</summary>
    [DataContract]
    public class GetJobStatusResult
    {
        [DataMember(Name = "status")]
        public int Status;

        [DataMember(Name = "error_code")]
        public int ErrorCode;

        /// <summary>
        /// Null when the body has no "resources" key, so check it before taking an element.
        /// </summary>
        [DataMember(Name = "resources")]
        public List<JobResource> Resources;

        /// <summary>
        /// The nested type needs its own DataContract so that "id" maps to Id.
        /// </summary>
        [DataContract]
        public class JobResource
        {
            [DataMember(Name = "id")]
            public string Id;
        }
    }

    /// <summary>{"token":"…"}: the device token the account link needs.</summary>
    [DataContract]
    public class DeviceTokenResult
    {
        [DataMember(Name = "token")]
        public string Token;
    }
}
