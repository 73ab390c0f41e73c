/*
 * Data contract for a link status reply: a numeric result and a link_to string, which two helpers
 * map onto enums.
 */
using System;
using System.Runtime.Serialization;

namespace TorvoVia.ZALDENO.API
{
    [DataContract]
    public class DeviceLinkStatusResponse
    {
        public enum DeviceLinkStatus
        {
            NotLinked = 0,
            Linked = 1,
        }

        public enum LinkUser
        {
            Undefined = 0,
            me,
            another,
            none
        }

        [DataMember(Name = "result")]
        public int Result;

        [DataMember(Name = "link_to")]
        public string LinkTo;

        public DeviceLinkStatus GetStatus()
        {
            return (Result == (int) DeviceLinkStatus.Linked) ? DeviceLinkStatus.Linked : DeviceLinkStatus.NotLinked;
        }

        public LinkUser GetLinkUser()
        {
            LinkUser parsed;
            // Enum.TryParse is case-sensitive here, so "me" parses while "Me" or null give
            // Undefined. Numeric text also parses, so "2" gives another.
            return Enum.TryParse(LinkTo, out parsed) ? parsed : LinkUser.Undefined;
        }
    }
}
