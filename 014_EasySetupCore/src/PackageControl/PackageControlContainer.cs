using System.Collections.Generic;
using System.Linq;

namespace EasySetup.Core.PackageControl
{
    /// <summary>
    /// Class to manage the packages to be installed and whether or not they are checked.
    /// </summary>
    /// <remarks>
    /// The list used to display SoftwareID-specific packages in the area to the right of the package selection in parent UI.
    /// <para>Also, used to store the controller to be used for execution control (download, install, etc.) of the software specified for SoftwareID.<see cref="PackageControlBaseService"/></para>
    /// </remarks>
    public class PackageControlContainer
    {
        /// <summary>
        /// Gets the controller to be used for execution control (download, install, etc.) and selection status of the software specified for SoftwareID.
        /// </summary>
        /// <value>
        /// <c>KeyValuePair.Key</c>: <see cref="PackageControlBaseService"/>, <c>KeyValuePair.Value</c>: Whether or not the instance of the <see cref="PackageControlBaseService"/> whose Key value is checked.
        /// </value>
        public Dictionary<PackageControlBaseService, bool> PackageControlTable { get; } = new Dictionary<PackageControlBaseService, bool>();

        /// <summary>
        /// Gets the maximum number of downloads according to the downloadable (<see cref="SetupPattern.DownloadOnly"/> or <see cref="SetupPattern.Installable"/>) software in the list that is checked.
        /// </summary>
        public int MaxDownloadNum => DownloadableSoftwareList.Count();
        /// <summary>
        /// Gets the number of installs according to downloadable (<see cref="SetupPattern.Installable"/>) software in the list that is checked.
        /// </summary>
        public int MaxInstallNum => selectedPackageControlList?.Where(e => e.SetupPattern == SetupPattern.Installable)?.Count() ?? 0;

        /// <summary>
        /// Gets the list of downloadable (<see cref="SetupPattern.Installable"/> or <see cref="SetupPattern.DownloadOnly"/>) software checked in the list.
        /// </summary>
        /// <value>
        /// The remaining downloadable packages.
        /// </value>
        public List<SoftwareID> DownloadableSoftwareList => selectedPackageControlList?.Where(e => e.SetupPattern == SetupPattern.Installable || e.SetupPattern == SetupPattern.DownloadOnly)?.Select(o => o.SoftwareID)?.ToList() ?? new List<SoftwareID>();

        /// <summary>
        /// Gets an enumeration of the checked items in the list.
        /// </summary>
        /// <value>
        /// Extract the Key value of the list where the Value value in the list is true.
        /// </value>
        private List<PackageControlBaseService> selectedPackageControlList => PackageControlTable.Where(e => e.Value)?.Select(o => o.Key)?.ToList() ?? new List<PackageControlBaseService>();

        /// <summary>
        /// Add package.
        /// </summary>
        /// <param name="service">The instance of the <see cref="PackageControlBaseService"/>.</param>
        /// <param name="isSelected">Is the package card in the Selection Area checked?</param>
        public void Add(PackageControlBaseService service, bool isSelected)
        {
            // Dictionary.Add throws ArgumentException when the same key is added twice. The base
            // class does not override Equals, so keys compare by reference unless a subclass
            // overrides it.
            PackageControlTable.Add(service, isSelected);
        }

        /// <summary>
        /// Obtain instance of the <see cref="PackageControlBaseService"/> having a specific SoftwareID.
        /// </summary>
        /// <param name="softwareID">The target SoftwareID.</param>
        /// <param name="packageControlService">Instance of the <see cref="PackageControlBaseService"/>.</param>
        /// <returns></returns>
        public bool TryGetValue(SoftwareID softwareID, out PackageControlBaseService packageControlService)
        {
            // When several services share a SoftwareID, the first one in dictionary enumeration
            // order is returned. No match yields the default pair with a null Key, so the method
            // returns false.
            var PackageControlPair = PackageControlTable.FirstOrDefault(e => e.Key.SoftwareID == softwareID);
            packageControlService = PackageControlPair.Key;
            return packageControlService != null;
        }
    }
}
