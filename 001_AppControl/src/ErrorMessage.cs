/*
 * Carries an error text that DataContractJsonSerializer writes as a JSON object with a message
 * field.
 */
using System.Runtime.Serialization;

namespace AppControl
{
    [DataContract()]
    public class ErrorMessage
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }

        public ErrorMessage()
        {

        }
    }
}
