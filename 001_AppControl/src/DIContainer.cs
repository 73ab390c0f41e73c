/*
 * Acts as a small static service locator keyed by each service type's full name. Register records
 * an implementation type, and RegisterInstance records a single object. GetInstance returns the
 * registered object first; otherwise it creates a new implementation through Activator on every
 * call, and it throws InvalidOperationException when neither is registered. Registering the same
 * service again replaces the earlier entry in that dictionary.
 */
using System;
using System.Collections.Generic;

namespace AppControl
{
    public static class DIContainer
    {
        private static readonly Dictionary<string, Type> typeDict = new Dictionary<string, Type>();
        private static readonly Dictionary<string, object> objDict = new Dictionary<string, object>();

        public static void Register<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService
        {
            typeDict[GetFullName<TService>()] = typeof(TImplementation);
        }
        public static void RegisterInstance<TService>(TService instance)
            where TService : class
        {
            objDict[GetFullName<TService>()] = instance;
        }

        public static TService GetInstance<TService>() where TService : class
        {
            object instance;
            if (objDict.TryGetValue(GetFullName<TService>(), out instance))
            {
                return (TService)instance;
            }
            else if (typeDict.TryGetValue(GetFullName<TService>(), out var t))
            {
                // The implementation type needs a public parameterless constructor.
                return Activator.CreateInstance(t) as TService;
            }
            else
            {
                throw new InvalidOperationException(
                    string.Format("Specified type is not registered: {0}", typeof(TService)));
            }
        }

        private static string GetFullName<TService>()
        {
            return typeof(TService).FullName;
        }
    }
}
