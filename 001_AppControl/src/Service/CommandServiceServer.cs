/*
 * Forms the base for servers that keep a table of ServicePlugin objects keyed by a byte, the same
 * shape CommandDispatcher takes and looks up by a request's Category. Derived classes supply
 * StartServer and StopServer, while adding and removing plugins is shared here. The finalizer
 * calls StopServer when the object is garbage-collected.
 */
using System.Collections.Generic;
using Interface = AppControl.Interface;

namespace AppControl.Service
{
    public abstract class CommandServiceServer
    {
        #region set of variables
        protected readonly Interface.ILogger logger;

        protected Dictionary<byte, ServicePlugin> _dictServices = new Dictionary<byte, ServicePlugin>();
        #endregion

        #region Constructure
        public CommandServiceServer()
        {
            logger = DIContainer.GetInstance<Interface.ILogger>();
        }
        #endregion

        #region Commomn methods

        public abstract void StartServer();
        public abstract void StopServer();

        /// <summary>
        /// Register plugin for respective commands
        /// </summary>
        /// <param name="magicNumber"></param>
        /// <param name="plugin"></param>
        public void RegisterServicePlugin(byte magicNumber, ServicePlugin plugin)
        {
            // An existing key gets its plugin replaced instead of throwing, as Add would.
            if (_dictServices.ContainsKey(magicNumber))
            {
                _dictServices[magicNumber] = plugin;
                return;
            }
            _dictServices.Add(magicNumber, plugin);
        }

        public void UnregisterServicePlugin(byte magicNumber)
        {
            // Removing a key that is not present does nothing.
            if (_dictServices.ContainsKey(magicNumber))
            {
                _dictServices.Remove(magicNumber);
            }
        }

        ~CommandServiceServer()
        {
            StopServer();
        }
        #endregion Common methods
    }
}
