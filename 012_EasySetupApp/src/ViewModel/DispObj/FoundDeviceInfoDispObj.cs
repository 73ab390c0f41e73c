/*
 * Adapts a found device record for a device list. It exposes the model name, serial number, a
 * connection-port label and a connected flag. The constructor and later Update calls share one
 * path that recomputes every field from the given record. The port label depends on the connection
 * type and on whether the device came from a unicast search.
 */
using EasySetup.Core.DeviceSearching;
using GalaSoft.MvvmLight;

namespace EasySetup.App.ViewModel.DispObj
{
    public class FoundDeviceInfoDispObj : ObservableObject
    {
        #region Private Property

        private string modelName;
        private string serialNumber;
        private bool connected;

        #endregion

        #region Public Property

        /// <summary>
        /// These three properties have plain setters and raise no PropertyChanged, unlike
        /// ModelName, SerialNumber and Connected.
        /// </summary>
        public FoundDeviceInfo FoundDeviceInfo { get; private set; }
        public bool FoundFromUnicastSearch { get; private set; }
        public string ConnectionPort { get; private set; }

        public string ModelName
        {
            get => this.modelName;
            private set
            {
                if (this.modelName != value)
                {
                    this.modelName = value;
                    this.RaisePropertyChanged(() => this.ModelName);
                }
            }
        }

        public string SerialNumber
        {
            get => this.serialNumber;
            set
            {
                if (this.serialNumber != value)
                {
                    this.serialNumber = value;
                    this.RaisePropertyChanged(() => this.SerialNumber);
                }
            }
        }

        public bool Connected
        {
            get => this.connected;
            set
            {
                if (this.connected != value)
                {
                    this.connected = value;
                    this.RaisePropertyChanged(() => this.Connected);
                }
            }
        }

        #endregion

        #region Constructor

        public FoundDeviceInfoDispObj(FoundDeviceInfo foundDeviceInfo, bool foundFromUnicastSearch = false)
        {
            this.FoundFromUnicastSearch = foundFromUnicastSearch;
            // A device from a unicast search starts as not connected, and any other starts as
            // connected. For example, foundFromUnicastSearch true gives Connected false.
            var isConnected = !this.FoundFromUnicastSearch;
            this.Update(foundDeviceInfo, isConnected);
        }

        /// <summary>
        /// connected defaults to true, so calling Update without that argument marks even a
        /// unicast-found device as connected.
        /// </summary>
        public void Update(FoundDeviceInfo foundDeviceInfo, bool connected = true)
        {
            this.FoundDeviceInfo = foundDeviceInfo;

            string connectionString = string.Empty;
            // USB gives the fixed label "USB". Any type other than USB or Network leaves the label
            // as an empty string.
            switch (foundDeviceInfo.ConnectionType)
            {
                case ConnectionTypes.USB:
                    connectionString = "USB";
                    break;

                case ConnectionTypes.Network:
                    // Unicast results always show the IP address. Other network results prefer the
                    // node name and fall back to the IP address when the node name is null or
                    // empty.
                    if (this.FoundFromUnicastSearch)
                    {
                        connectionString = this.FoundDeviceInfo.IpAddress;
                    }
                    else
                    {
                        connectionString =
                            string.IsNullOrEmpty(this.FoundDeviceInfo.NodeName) ? 
                            this.FoundDeviceInfo.IpAddress : 
                            this.FoundDeviceInfo.NodeName;
                    }
                    break;

                default:
                    break;
            }

            // These go through the setters, so only values that actually differ raise change
            // notifications.
            this.ModelName = foundDeviceInfo.ModelNameWithoutVendorName;
            this.ConnectionPort = connectionString;
            this.SerialNumber = foundDeviceInfo.SerialNumber;
            this.Connected = connected;
        }

        #endregion
    }
}
