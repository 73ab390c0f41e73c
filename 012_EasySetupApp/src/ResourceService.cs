using System.ComponentModel;
using System.Globalization;
using System.Threading;

namespace EasySetup.App
{
    /// <summary>
    /// Holds the UI language: ChangeCulture switches the resource culture and tells every
    /// listener, so captions bound to Resources follow a language switch at once.
    /// </summary>
    public class ResourceService : INotifyPropertyChanged
    {
        public static ResourceService Current { get; } = new ResourceService();

        private readonly Properties.Resources resources = new Properties.Resources();

        /// <summary>
        /// The strings, for XAML bindings ("Resources.KEY").
        /// </summary>
        public Properties.Resources Resources => resources;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="name">A culture name such as "en-US" (AppLangService.GetResourceID).</param>
        public void ChangeCulture(string name)
        {
            var culture = CultureInfo.GetCultureInfo(name);
            Properties.Resources.Culture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Resources)));
        }
    }
}
