using System.Printing;

namespace Norvirex.AppDevKit.Print
{
    class RENTANIXPrintPort
    {
        PrintPort _port;
        /// <summary>
        /// Null converts to null instead of to an empty wrapper.
        /// </summary>
        public static implicit operator RENTANIXPrintPort(PrintPort port)
        {
            if (port != null) return new RENTANIXPrintPort(port);
            return null;
        }

        RENTANIXPrintPort(PrintPort port)
        {
            _port = port;
        }

        /// <summary>
        /// With no port, Name throws unless a subclass overrides it.
        /// </summary>
        protected RENTANIXPrintPort()
        {
        }

        public virtual string Name
        {
            get
            {
                if (_port == null)
                {
                    throw new System.InvalidOperationException(); // We can not protect by null check in the constructor, as the code has used the default constructors somewhere.
                }
                return _port.Name;
            }
        }
    }
}
