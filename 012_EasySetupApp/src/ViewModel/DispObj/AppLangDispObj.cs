/*
 * Wraps an application language ID for display and maps each listed ID to its localized language
 * name from the resource strings.
 */
using EasySetup.Core;

namespace EasySetup.App.ViewModel.DispObj
{
    public class AppLangDispObj
    {
        /// <summary>
        /// The ID is fixed at construction and read-only. To show another language, create a new
        /// instance rather than changing this one.
        /// </summary>
        public AppLangDispObj(AppLangID langID)
        {
            this.LangID = langID;
        }

        /// <summary>
        /// アプリケーション言語IDを取得する
        /// </summary>
        public AppLangID LangID { get; }

        /// <summary>
        /// 表示文字列を取得する
        /// </summary>
        public string DisplayName
        {
            get
            {
                // The switch runs on every read and nothing is cached. Each generated resource
                // property looks its string up again, so the text follows the resource culture in
                // effect at the moment DisplayName is read.
                switch (this.LangID)
                {
                    // There are 35 explicit cases, each mapping one enum value to its own resource
                    // key, and no two cases share a key. A new enum member must get a case here or
                    // it falls into the default branch.
                    case AppLangID.English_UnitedStates:
                        return Properties.Resources.LANG_DISP_NAME_USA;
                    // English_UnitedKingdom uses the same resource as the default branch, so an
                    // unlisted value is indistinguishable on screen from this language.
                    case AppLangID.English_UnitedKingdom:
                        return Properties.Resources.LANG_DISP_NAME_ENG;
                    case AppLangID.French_Canada:
                        return Properties.Resources.LANG_DISP_NAME_FRC;
                    case AppLangID.French_French:
                        return Properties.Resources.LANG_DISP_NAME_FRE;
                    case AppLangID.Germany:
                        return Properties.Resources.LANG_DISP_NAME_GER;
                    case AppLangID.Italian:
                        return Properties.Resources.LANG_DISP_NAME_ITA;
                    case AppLangID.Spanish:
                        return Properties.Resources.LANG_DISP_NAME_SPA;
                    case AppLangID.Portuguese_Portuguese:
                        return Properties.Resources.LANG_DISP_NAME_POR;
                    case AppLangID.Dutch:
                        return Properties.Resources.LANG_DISP_NAME_DUT;
                    case AppLangID.Norwegian:
                        return Properties.Resources.LANG_DISP_NAME_NOR;
                    case AppLangID.Swedish:
                        return Properties.Resources.LANG_DISP_NAME_SWE;
                    case AppLangID.Danish:
                        return Properties.Resources.LANG_DISP_NAME_DAN;
                    case AppLangID.Russian:
                        return Properties.Resources.LANG_DISP_NAME_RUS;
                    case AppLangID.Czech:
                        return Properties.Resources.LANG_DISP_NAME_CZE;
                    case AppLangID.Hungarian:
                        return Properties.Resources.LANG_DISP_NAME_HUN;
                    case AppLangID.Polish:
                        return Properties.Resources.LANG_DISP_NAME_POL;
                    case AppLangID.Finish:
                        return Properties.Resources.LANG_DISP_NAME_FIN;
                    case AppLangID.Bulgarian:
                        return Properties.Resources.LANG_DISP_NAME_BUL;
                    case AppLangID.Romanian:
                        return Properties.Resources.LANG_DISP_NAME_ROM;
                    case AppLangID.Slovak:
                        return Properties.Resources.LANG_DISP_NAME_SVK;
                    // The traditional and simplified Chinese entries and English_China each have
                    // their own key, so the three show separate names.
                    case AppLangID.Chinese_Traditional:
                        return Properties.Resources.LANG_DISP_NAME_CHT;
                    case AppLangID.Chinese_Simplified:
                        return Properties.Resources.LANG_DISP_NAME_CHN;
                    case AppLangID.English_China:
                        return Properties.Resources.LANG_DISP_NAME_CHNENG;
                    case AppLangID.Portuguese_Brazil:
                        return Properties.Resources.LANG_DISP_NAME_PTB;
                    case AppLangID.Turkish:
                        return Properties.Resources.LANG_DISP_NAME_TRK;
                    case AppLangID.Thai:
                        return Properties.Resources.LANG_DISP_NAME_THA;
                    case AppLangID.Vietnam:
                        return Properties.Resources.LANG_DISP_NAME_VIT;
                    case AppLangID.Ukrainian:
                        return Properties.Resources.LANG_DISP_NAME_UKR;
                    case AppLangID.Indonesian:
                        return Properties.Resources.LANG_DISP_NAME_IND;
                    case AppLangID.Slovenian:
                        return Properties.Resources.LANG_DISP_NAME_SLV;
                    case AppLangID.Serbian:
                        return Properties.Resources.LANG_DISP_NAME_SRL;
                    case AppLangID.Croatian:
                        return Properties.Resources.LANG_DISP_NAME_HRV;
                    case AppLangID.Korean:
                        return Properties.Resources.LANG_DISP_NAME_KOR;
                    case AppLangID.Arabic:
                        return Properties.Resources.LANG_DISP_NAME_ARU;
                    case AppLangID.Japanese:
                        return Properties.Resources.LANG_DISP_NAME_JPN;
                    // Every value not listed above, including Undefined-style or newly added
                    // members, displays the same name as English_UnitedKingdom instead of raising
                    // an error.
                    default:
                        return Properties.Resources.LANG_DISP_NAME_ENG;
                }
            }
        }
    }
}
