/*
 * Wraps a BridgeClient so that each call goes either to an injected IBridgeClientStub or to the
 * client, and turns exceptions into result codes instead of throwing them. GetDeviceUrl adds a
 * cache of successful URLs keyed by VID, PID and an identifier string. The cache is static and
 * therefore shared by all wrapper instances, and the stub path bypasses it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using static HttpToUsbBridgeClient.BridgeClient;

namespace HttpToUsbBridgeClient
{
    public interface IBridgeClientStub
    {
        void SetBridgeDirPath(string path);
        ResultCode CanConnectToBridgeStub();
        (ResultCode Code, string Url) GetDeviceUrlStub(string vid, string pid, string key);
    }

    public class BridgeClientWrapper
    {
        private IBridgeClientStub stub;
        private BridgeClient client;

        private void BridgeClientStubInjector(IBridgeClientStub clientStub)
        {
            stub = clientStub;
        }
        /// <summary>
        /// The client's injector is private, so it is reached by reflection with NonPublic instance
        /// binding; after this call the stub replaces the client's socket traffic.
        /// </summary>
        private void BridgeStubInjector(BridgeClient.IBridgeStub clientStub)
        {
            client.GetType().GetMethod("BridgeStubInjector", BindingFlags.Instance|BindingFlags.NonPublic).Invoke(client, new[]{ clientStub });
        }

        public BridgeClientWrapper(string vendorName)
        {
            client  = new BridgeClient(vendorName);
        }

        public void SetBridgeDirPath(string path)
        {
            // Errors from setting the path are swallowed, so callers get no signal that it failed.
            try
            {
                if(stub != null)
                {
                    stub.SetBridgeDirPath(path);
                }
                else
                {
                    client?.SetBridgeDirPath(path);
                }
            }
            catch {}
        }

        public ResultCode CanConnectToBridge()
        {
            try
            {
                // The stub wins when it is set; otherwise the client is used, with OtherFailure if
                // neither exists or any call throws.
                return stub?.CanConnectToBridgeStub() ?? client?.CanConnectToBridge() ?? ResultCode.OtherFailure;
            }
            catch
            {
                return ResultCode.OtherFailure;
            }
        }

        private static Dictionary<string, string> urlContainer = new Dictionary<string, string>();

        public (ResultCode Code, string Url) GetDeviceUrl(string vid, string pid, string identifierString = "")
        {
            // For example, vid "1234", pid "ABCD" and identifier "A" give the key "1234_ABCD_A".
            string key = vid + '_' + pid + '_' + identifierString;
            try
            {
                if (stub != null)
                {
                    // The stub receives the raw identifier string, not the composed key.
                    return stub.GetDeviceUrlStub(vid, pid, identifierString);
                }
                else
                {
                    (ResultCode Code, string Url) result;

                    // The cache is read only when an identifier is given; with an empty identifier
                    // the client is queried on every call.
                    if (urlContainer.ContainsKey(key) && !string.IsNullOrEmpty(identifierString))
                    {
                        string url = urlContainer[key];
                        result = (ResultCode.NoErrors, url);
                    }
                    else {
                        var code_url = client?.GetDeviceUrl(vid, pid);
                        result = (code_url.Item1, code_url.Item2);
                        // Only successful results are cached, and the first entry for a key is never
                        // replaced, so a later cache hit reports NoErrors with that stored URL.
                        if (result.Code == ResultCode.NoErrors && !urlContainer.ContainsKey(key))
                        {
                            urlContainer.Add(key, result.Url);
                        }
                    }

                    return result;
                }
            }
            catch (Exception e)
            {
                // On an exception the Url slot carries the exception text instead of a URL.
                return (ResultCode.OtherFailure, e.ToString());
            }
        }
    }
}
