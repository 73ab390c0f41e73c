using EasySetup.App.ViewModel.Sub;
using System.Collections.Generic;

namespace EasySetup.App
{
    /// <summary>
    /// The pages MainViewModel registered, by ID; pages read each other's next and back IDs here.
    /// </summary>
    public class SubViewModelContainer
    {
        public static SubViewModelContainer Instance { get; } = new SubViewModelContainer();

        public Dictionary<SubViewID, SubViewModelBase> Container { get; } = new Dictionary<SubViewID, SubViewModelBase>();
    }
}
