/*
 * Base class for information-panel view models, with a display time of 8000 ms that subclasses may
 * override.
 */
using GalaSoft.MvvmLight;

namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public abstract class InformationContentViewModelBase : ViewModelBase
    {
        public virtual int DISPLAY_TIME_MILLI_SEC { get; } = 8000;   // 8秒

        protected InformationContentViewModelBase( )
        {
        }
    }
}
