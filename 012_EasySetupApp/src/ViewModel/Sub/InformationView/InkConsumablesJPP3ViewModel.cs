/*
 * Third JP ink page, exposing IsSelectedJapaneseLang so the view can vary with the setup language;
 * the flag is set once at construction.
 */
using EasySetup.Core;
using GalaSoft.MvvmLight;

namespace EasySetup.App.ViewModel.Sub.InformationView
{
    public class InkConsumablesJPP3ViewModel : InformationContentViewModelBase
    {
        private bool isSelectedJapaneseLang;
        public bool IsSelectedJapaneseLang
        {
            get { return isSelectedJapaneseLang; }
            set
            {
                if(isSelectedJapaneseLang != value)
                {
                    isSelectedJapaneseLang = value;
                    RaisePropertyChanged(() => IsSelectedJapaneseLang);
                }
            }
        }

        public InkConsumablesJPP3ViewModel(AppLangID langID = AppLangID.Undefined)
        {
            // The Undefined default gives false, as does any language other than Japanese.
            IsSelectedJapaneseLang = langID == AppLangID.Japanese;
        }
    }
}
