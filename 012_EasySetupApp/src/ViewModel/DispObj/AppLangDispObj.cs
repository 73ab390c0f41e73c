using EasySetup.Core;

namespace EasySetup.App.ViewModel.DispObj
{
    /// <summary>
    /// Pairs an application language ID with its localized caption, for the language picker.
    /// </summary>
    public class AppLangDispObj
    {
        /// <summary>
        /// The ID is fixed at construction; only DisplayName changes with the current resource
        /// culture.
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
            // The caption is looked up on every read, so it follows the resource culture active at
            // that moment.
            get
            {
                // Each ID maps to its own resource entry. A new AppLangID value that gets no case
                // here falls to the default branch.
                switch (this.LangID)
                {
                    case AppLangID.USA:
                        return Properties.Resources.LANG_DISP_NAME_USA;
                    case AppLangID.ENG:
                        return Properties.Resources.LANG_DISP_NAME_ENG;
                    case AppLangID.FRC:
                        return Properties.Resources.LANG_DISP_NAME_FRC;
                    case AppLangID.FRE:
                        return Properties.Resources.LANG_DISP_NAME_FRE;
                    case AppLangID.GER:
                        return Properties.Resources.LANG_DISP_NAME_GER;
                    case AppLangID.ITA:
                        return Properties.Resources.LANG_DISP_NAME_ITA;
                    case AppLangID.SPA:
                        return Properties.Resources.LANG_DISP_NAME_SPA;
                    case AppLangID.POR:
                        return Properties.Resources.LANG_DISP_NAME_POR;
                    case AppLangID.DUT:
                        return Properties.Resources.LANG_DISP_NAME_DUT;
                    case AppLangID.NOR:
                        return Properties.Resources.LANG_DISP_NAME_NOR;
                    case AppLangID.SWE:
                        return Properties.Resources.LANG_DISP_NAME_SWE;
                    case AppLangID.DAN:
                        return Properties.Resources.LANG_DISP_NAME_DAN;
                    case AppLangID.RUS:
                        return Properties.Resources.LANG_DISP_NAME_RUS;
                    case AppLangID.CZE:
                        return Properties.Resources.LANG_DISP_NAME_CZE;
                    case AppLangID.HUN:
                        return Properties.Resources.LANG_DISP_NAME_HUN;
                    case AppLangID.POL:
                        return Properties.Resources.LANG_DISP_NAME_POL;
                    case AppLangID.FIN:
                        return Properties.Resources.LANG_DISP_NAME_FIN;
                    case AppLangID.BUL:
                        return Properties.Resources.LANG_DISP_NAME_BUL;
                    case AppLangID.ROM:
                        return Properties.Resources.LANG_DISP_NAME_ROM;
                    case AppLangID.SVK:
                        return Properties.Resources.LANG_DISP_NAME_SVK;
                    case AppLangID.CHT:
                        return Properties.Resources.LANG_DISP_NAME_CHT;
                    case AppLangID.CHN:
                        return Properties.Resources.LANG_DISP_NAME_CHN;
                    case AppLangID.CHNENG:
                        return Properties.Resources.LANG_DISP_NAME_CHNENG;
                    case AppLangID.PTB:
                        return Properties.Resources.LANG_DISP_NAME_PTB;
                    case AppLangID.TRK:
                        return Properties.Resources.LANG_DISP_NAME_TRK;
                    case AppLangID.THA:
                        return Properties.Resources.LANG_DISP_NAME_THA;
                    case AppLangID.VIT:
                        return Properties.Resources.LANG_DISP_NAME_VIT;
                    case AppLangID.UKR:
                        return Properties.Resources.LANG_DISP_NAME_UKR;
                    case AppLangID.IND:
                        return Properties.Resources.LANG_DISP_NAME_IND;
                    case AppLangID.SLV:
                        return Properties.Resources.LANG_DISP_NAME_SLV;
                    case AppLangID.SRL:
                        return Properties.Resources.LANG_DISP_NAME_SRL;
                    case AppLangID.HRV:
                        return Properties.Resources.LANG_DISP_NAME_HRV;
                    case AppLangID.KOR:
                        return Properties.Resources.LANG_DISP_NAME_KOR;
                    case AppLangID.ARU:
                        return Properties.Resources.LANG_DISP_NAME_ARU;
                    case AppLangID.JPN:
                        return Properties.Resources.LANG_DISP_NAME_JPN;
                    // Unknown or unmapped IDs show the ENG caption instead of an empty string or
                    // null, so the list never has a blank row.
                    default:
                        return Properties.Resources.LANG_DISP_NAME_ENG;
                }
            }
        }
    }
}
