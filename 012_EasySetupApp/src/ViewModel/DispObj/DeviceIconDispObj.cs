/*
 * Holds a bindable path to a device icon image and refreshes it asynchronously from the image URL
 * of the selected product. UpdateIcon records the new selection before awaiting the fetch. It
 * applies the result only if the current selection still has the URL that was fetched, so a slow
 * earlier request cannot overwrite the icon of a later one.
 */
using System;
using System.Threading.Tasks;
using EasySetup.Core.CooperationSystem;
using GalaSoft.MvvmLight;

namespace EasySetup.App.ViewModel.DispObj
{
    public class DeviceIconDispObj:ObservableObject
    {
        private string deviceIconImagePath;
        private ModelInfoDispObj selectedModelInfo;

        public string DeviceIconImagePath
        {
            get => this.deviceIconImagePath;
            set
            {
                if(this.deviceIconImagePath != value)
                {
                    this.deviceIconImagePath = value;
                    this.RaisePropertyChanged(() => this.DeviceIconImagePath);
                }
            }
        }

        public async Task UpdateIcon(ModelInfoDispObj modelInfoDispObj)
        {
            this.selectedModelInfo = modelInfoDispObj;
            var iconUrl = this.selectedModelInfo?.ProductExpand?.Product?.ImageURL;
            // A null chain or an empty URL leaves DeviceIconImagePath unchanged, so the previous
            // icon stays shown.
            if (!string.IsNullOrEmpty(iconUrl))
            {
                var result = await new DeviceIconRequestService().GetIconAsync(iconUrl);

                // The URL is re-read after the await because another call may have replaced
                // selectedModelInfo meanwhile. For example, if requests start for A and then B and
                // A finishes last, A's URL is compared with B's and A's result is dropped. The
                // comparison ignores case.
                iconUrl = this.selectedModelInfo?.ProductExpand?.Product?.ImageURL;
                if (string.Equals(result.RequestedURL, iconUrl, StringComparison.OrdinalIgnoreCase))
                {
                    this.DeviceIconImagePath = result.IconPath;
                }
            }
        }
    }
}
