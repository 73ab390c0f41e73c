// Stand-in for BfLogger (outside code, not served by any registry): the members that EasySetup.Core's
// UserLog calls, a small type registry (BDI), the platform library's interface and its server addresses.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace BfLogger
{
    public static class BfConstParam
    {
        public const string BFIRST_SERVER_BASE_URL_FOR_DEVELOPMENT = "https://dev-bfirst.vendor.example/api/";
        public const string BFIRST_SERVER_BASE_URL_FOR_RELEASE = "https://bfirst.vendor.example/api/";
    }

    public interface IBfPlatformLib
    {
        void Initialize(string guid, int rotateLines, int remainHours, string appId, string appVer, string logVer, string serverBaseUrl, string logDir);

        void SetProxy(IWebProxy proxy);

        void SetPermission(bool isPermitted);

        Task WriteLog(Dictionary<string, string> log);

        Task ForceUpload();
    }

    /// <summary>Maps an interface to the type registered for it; Resolve gives one shared instance per interface.</summary>
    public static class BDI
    {
        private static readonly Dictionary<Type, Type> types = new Dictionary<Type, Type>();
        private static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void RegisterType<TInterface, TImplementation>() where TImplementation : TInterface, new()
        {
            lock (types)
            {
                if (!types.TryGetValue(typeof(TInterface), out var registered) || registered != typeof(TImplementation))
                {
                    types[typeof(TInterface)] = typeof(TImplementation);
                    instances.Remove(typeof(TInterface));
                }
            }
        }

        /// <summary>Gives null when nothing is registered for T.</summary>
        public static T Resolve<T>() where T : class
        {
            lock (types)
            {
                if (!instances.TryGetValue(typeof(T), out var instance) && types.TryGetValue(typeof(T), out var type))
                {
                    instance = Activator.CreateInstance(type);
                    instances[typeof(T)] = instance;
                }
                return (T)instance;
            }
        }
    }
}
