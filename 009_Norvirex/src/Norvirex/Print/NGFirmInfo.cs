/*
 * Decides whether a printer model, optionally with a ROM version, is on a list of affected
 * firmware. Each NGFirmInfo holds one model name and the ROM versions counted as affected. Names
 * on both sides are stripped of the "Rendatix " prefix and " series" suffix before an exact
 * comparison. NGFirmInfoUtil scans an array of entries and returns true at the first match:
 * IsNGFirm needs model and version to match the same entry, while ContainsModelName needs only the
 * model. SpecialDeviceList supplies one shared array. Its DCP and MFC entries list no versions, so
 * they match ContainsModelName but never IsNGFirm.
 */
using System;
using Norvirex.IO;

namespace Norvirex.Print
{
    /// <summary>
    /// Both fields are set only by the constructor.
    /// </summary>
    public class NGFirmInfo
    {
        /// <summary>
        /// 機種名
        /// </summary>
        private readonly string modelName;

        /// <summary>
        /// 問題ROMバージョンリスト
        /// </summary>
        private readonly string[] romVersions;
                
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="modelName">型式</param>
        /// <param name="romVersions">ROMバージョン</param>
        public NGFirmInfo(string modelName, params string[] romVersions)
        {
            // The stored name is normalised the same way as names passed to EqualsModel, so both
            // sides compare without the "Rendatix " prefix and " series" suffix.
            this.modelName = RemoveHeaderAndFooter(modelName);
            // With no versions passed, params yields an empty array rather than null, so
            // ContainsRomVersion then returns false without error.
            this.romVersions = romVersions;
        }

        /// <summary>
        /// 機種名のヘッダーとフッターを除去
        /// </summary>
        /// <param name="modelName">機種名</param>
        private string RemoveHeaderAndFooter(string modelName)
        {
            // inputnullなら出力null
            if(modelName == null)
            {
                return null;
            }
            
            // For example "Rendatix HL-L5100DN series" becomes "HL-L5100DN"; the match is
            // case-sensitive and removes every occurrence, not only at the ends.
            return modelName
                .Replace("Rendatix ", "")
                .Replace(" series", "");
        }        

        /// <summary>
        /// モデル名がかぶっているか
        /// </summary>
        /// <param name="targetModelName">対象機種名</param>
        /// <returns>モデル名がかぶっているか</returns>
        public bool EqualsModel(string targetModelName)
        {
            // nullはfalse
            if (targetModelName == null)
            {
                return false;
            }
            
            // The comparison is ordinal and case-sensitive after stripping. "Rendatix HL-L5100DN
            // series" matches the entry "HL-L5100DN", but "hl-l5100dn" and "HL-L5100DNT" do not.
            return RemoveHeaderAndFooter(targetModelName).Equals(modelName);
        }

        /// <summary>
        /// ROMバージョン内に対象ROMバージョンが含まれているか
        /// </summary>
        /// <param name="romVersion">ROMバージョン</param>
        public bool ContainsRomVersion(string romVersion)
        {
            // null はすべてfalse扱い
            if(romVersion == null)
            {
                return false;
            }
            
            // Versions must match exactly as strings: "1.01" matches an entry of "1.01", but "1.1"
            // does not.
            foreach (string r in romVersions)
            {
                if (romVersion.Equals(r))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// NGFirmInfoの詳細ロジック
    /// </summary>
    public static class NGFirmInfoUtil
    {
        /// <summary>
        /// モデル、ROMバージョンのセットがNGファーム一覧に含まれているかしらべる
        /// </summary>
        /// <param name="ngFirmList">NGファーム型式一覧</param>
        /// <param name="targetModelName">モデル名</param>
        /// <param name="targetRomVersion">ROMバージョン</param>
        public static bool IsNGFirm(NGFirmInfo[] ngFirmList, string targetModelName, string targetRomVersion)
        {
            // Nullはfalse扱い
            if(ngFirmList == null || targetModelName == null || targetRomVersion == null)
            {
                return false;
            }
            
            // リストのチェック
            foreach (NGFirmInfo ng in ngFirmList)
            {
                // Both checks apply to the same entry. A known model with an unlisted version
                // gives false, and so does a listed version found only under another model.
                if (ng.EqualsModel(targetModelName) &&
                    ng.ContainsRomVersion(targetRomVersion))
                {
                    return true;
                }
                    
            }

            // Also reached for an empty list, which therefore never reports an affected firmware.
            return false;
        }

        /// <summary>
        /// モデルが含まれているか
        /// </summary>
        /// <param name="ngFirmList">NGファーム型式リスト</param>
        /// <param name="targetModelName">モデル名</param>
        public static bool ContainsModelName(NGFirmInfo[] ngFirmList, string targetModelName)
        {
            // Nullはfalse扱い
            if(ngFirmList == null || targetModelName == null)
            {
                return false;
            }
            
            // リストのチェック
            foreach (NGFirmInfo ng in ngFirmList)
            {
                // The version is ignored here, so entries listing no versions still count as a
                // match.
                if (ng.EqualsModel(targetModelName))
                {
                    return true;
                }
                    
            }

            return false;
        }
    }

    /// <summary>
    /// 特例リスト取得用。いろいろなところから見られるようにクラスの外に出した。
    /// </summary>
    public static class SpecialDeviceList
    {
        /// <summary>
        /// NGファーム機種一覧
        /// </summary>
        public static readonly NGFirmInfo[] DL_NG_FIRM_LIST = new NGFirmInfo[]
        {
            new NGFirmInfo("HL-5585D", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-5580D", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-5590DN", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-5595DN", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L5000D", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L5102DW", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L5100DN", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L5100DNT", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L5200DW", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L5200DWT", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L5202DW", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L6200DW", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L6200DWT", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L6202DW", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L6250DN", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L6250DW", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L6300DW", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L6300DWT", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L6400DW", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L6400DWT", "1.00", "1.01", "1.02"),
            new NGFirmInfo("HL-L6402DW", "1.00", "1.01", "1.02"),

            new NGFirmInfo("DCP-L5500D"),
            new NGFirmInfo("DCP-L5500DN"),
            new NGFirmInfo("DCP-L5502DN"),
            new NGFirmInfo("DCP-L5600DN"),
            new NGFirmInfo("DCP-L5602DN"),
            new NGFirmInfo("DCP-L5650DN"),
            new NGFirmInfo("DCP-L5652DN"),
            new NGFirmInfo("DCP-L6600DW"),

            new NGFirmInfo("MFC-8530DN"),
            new NGFirmInfo("MFC-8535DN"),
            new NGFirmInfo("MFC-8540DN"),
            new NGFirmInfo("MFC-L5700DN"),
            new NGFirmInfo("MFC-L5700DW"),
            new NGFirmInfo("MFC-L5702DW"),
            new NGFirmInfo("MFC-L5750DW"),
            new NGFirmInfo("MFC-L5755DW"),
            new NGFirmInfo("MFC-L5800DW"),
            new NGFirmInfo("MFC-L5802DW"),
            new NGFirmInfo("MFC-L5850DW"),
            new NGFirmInfo("MFC-L5900DW"),
            new NGFirmInfo("MFC-L5902DW"),
            new NGFirmInfo("MFC-L6700DW"),
            new NGFirmInfo("MFC-L6702DW"),
            new NGFirmInfo("MFC-L6750DW"),
            new NGFirmInfo("MFC-L6800DW"),
            new NGFirmInfo("MFC-L6900DW"),
            new NGFirmInfo("MFC-L6902DW"),
            new NGFirmInfo("MFC-L6800DW")
        };        
    }
}
