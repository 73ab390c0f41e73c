/*
 * Loads the library's Resources.resx strings through one ResourceManager, created lazily from this
 * assembly.
 */
using System.Resources;

namespace Norvirex.AppDevKit.Query2.StatusMessageResourceLib.Properties
{
    /// <summary>The status messages and status types of Resources.resx.</summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        /// <summary>
        /// Created on first use and then cached in the field for later lookups.
        /// </summary>
        internal static ResourceManager ResourceManager =>
            resourceManager ?? (resourceManager = new ResourceManager(
                "Norvirex.AppDevKit.Query2.StatusMessageResourceLib.Properties.Resources", typeof(Resources).Assembly));
    }
}
