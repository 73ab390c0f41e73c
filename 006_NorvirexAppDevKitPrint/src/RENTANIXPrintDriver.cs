using System.Printing;

namespace Norvirex.AppDevKit.Print
{
    class RENTANIXPrintDriver
    {
        PrintDriver _driver;
        /// <summary>
        /// Null converts to null rather than to a wrapper around nothing.
        /// </summary>
        public static implicit operator RENTANIXPrintDriver(PrintDriver driver)
        {
            if (driver != null) return new RENTANIXPrintDriver(driver);
            return null;
        }

        RENTANIXPrintDriver(PrintDriver driver)
        {
            _driver = driver;
        }

        /// <summary>
        /// The parameterless constructor leaves the wrapped object null, which makes members throw
        /// unless a subclass overrides them.
        /// </summary>
        protected RENTANIXPrintDriver()
        {
        }

        public virtual string Name
        {
            get
            {
                if (_driver == null)
                {
                    throw new System.InvalidOperationException(); // We can not protect by null check in the constructor, as the code has used the default constructors somewhere.
                }
                return _driver.Name;
            }
        }
    }
}
