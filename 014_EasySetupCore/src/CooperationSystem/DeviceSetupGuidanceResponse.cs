/*
 * XML model of the setup-guidance reply: a WebViewManualInfo root that holds a Result string and a
 * WebViewManual element carrying the guidance URL. Deserialize reads the stream as UTF-8 and does
 * not throw; a parse error is logged as critical and a placeholder is returned.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using EasySetup.Core.Log;

namespace EasySetup.Core.CooperationSystem
{
    [XmlRoot("WebViewManualInfo")]
    public class DeviceSetupGuidanceResponse
    {
        private const string RESULT_CODE_SUCCESS = "0";
        private const string RESULT_CODE_NO_PARAMETER_ERROR = "1";
        private const string RESULT_CODE_INVALID_PARAMETER_ERROR = "2";
        private const string RESULT_CODE_PARAMETER_FORMAT_ERROR = "3";
        private const string RESULT_CODE_SYSTEM_ERROR = "4";

        [XmlElement("Result")]
        public string Result { get; set; }
        [XmlElement("WebViewManual")]
        public WebViewManual WebViewManual { get; set; }

        public static DeviceSetupGuidanceResponse Deserialize(Stream stream)
        {
            try
            {
                // Disposing the StreamReader also closes the stream passed in.
                using (var streamReader = new StreamReader(stream, Encoding.UTF8))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(DeviceSetupGuidanceResponse));
                    var result = serializer.Deserialize(streamReader) as DeviceSetupGuidanceResponse;
                    DebugLog.WriteLog("Perform serialization of WebViewManual", DebugLog.LogTypeTrace, result);
                    return result;
                }
            }
            catch (Exception e)
            {
                DebugLog.WriteLog("Failed to deserialize WebViewManual.", DebugLog.LogTypeCritical, e);
                // The placeholder keeps WebViewManual non-null so callers can read its URL, which
                // is null.
                return new DeviceSetupGuidanceResponse
                {
                    Result = RESULT_CODE_SUCCESS,
                    WebViewManual = new WebViewManual()
                };
            }
        }
    }
}
