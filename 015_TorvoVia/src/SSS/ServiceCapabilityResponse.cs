using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TorvoVia.SSS
{
    /// <summary>
    /// SSS API getCap コール戻り値に対応クラス
    /// </summary>
    [DataContract]
    public class ServiceCapabilityResponse
    {
        /// <summary>
        /// 機器のモデル名
        /// </summary>
        [DataMember(Name = "model")]
        public string Model;
        /// <summary>
        /// 国（IP基準）
        /// </summary>
        [DataMember(Name = "country_spec")]
        public string CountrySpec;
        /// <summary>
        /// 取得対象販売拠点名
        /// </summary>
        [DataMember(Name = "sales_company")]
        public string SalesCompany;
        /// <summary>
        /// getCap INNER API のバージョン
        /// </summary>
        [DataMember(Name = "capabilities_version")]
        public string CapabilitiesVersion;
        /// <summary>
        /// 機能群定義
        /// </summary>
        [DataMember(Name = "capabilities")]
        public Capabilities Capabilities;
    }

    /// <summary>
    /// 機能群定義
    /// </summary>
    [DataContract]
    public class Capabilities
    {
        /// <summary>
        /// 法人管理サーバ機能群定義
        /// </summary>
        [DataMember(Name = "api_capabilities")]
        public List<Capability> ApiCapabilities;
        /// <summary>
        /// サービス機能群群定義
        /// </summary>
        [DataMember(Name = "service_capabilities")]
        public List<Capability> ServiceCapabilities;
    }

    /// <summary>
    /// 機能定義
    /// </summary>
    [DataContract]
    public class Capability
    {
        /// <summary>
        /// 機能ID
        /// </summary>
        [DataMember(Name = "id")]
        public string ID;
        /// <summary>
        /// パラメータ
        /// </summary>
        [DataMember(Name = "parameters")]
        public Parameters Parameters;
    }

    /// <summary>
    /// 機能実行パラメータ
    /// </summary>
    [DataContract]
    public class Parameters
    {
        /// <summary>
        /// バージョン情報
        /// </summary>
        [DataMember(Name = "version")]
        public string Version;
        /// <summary>
        /// BOLのベースURL
        /// </summary>
        [DataMember(Name = "base_url")]
        public string BaseUrl;
        /// <summary>
        /// BOLのログインAPIのアクセスURL
        /// </summary>
        [DataMember(Name = "login_url")]
        public string LoginUrl;
        /// <summary>
        /// SSSを経由して接続するBOL_APIログイン認証画面URL
        /// </summary>
        [DataMember(Name = "account_url")]
        public string AccountUrl;
        /// <summary>
        /// サービス利用可、不可判定項目
        /// </summary>
        [DataMember(Name = "service_available")]
        public string[] ServiceAvailable;
        /// <summary>
        /// デフォルト言語
        /// </summary>
        [DataMember(Name = "default_language")]
        public string DefaultLanguage;
        /// <summary>
        /// サービス画像URL（Windows / MacOS / Web / AndroidPad）
        /// </summary>
        [DataMember(Name = "icon")]
        public string Icon;
        /// <summary>
        /// サービス画像URL（各言語対応）
        /// </summary>
        [DataMember(Name = "icons")]
        public Dictionary<string, string> Icons;
        /// <summary>
        /// サービス画像URL（各言語対応）
        /// </summary>
        [DataMember(Name = "icons_enroll")]
        public Dictionary<string, string> Icons_Enroll;
        /// <summary>
        /// 機能表示見出し（Windows / MacOS / Web / AndroidPad）
        /// </summary>
        [DataMember(Name = "caption")]
        public string Caption;
        /// <summary>
        /// 機能表示見出し（各言語対応）
        /// </summary>
        [DataMember(Name = "captions")]
        public Dictionary<string, string> Captions;
        /// <summary>
        /// 機能表示見出し（アカウント連携成功画面）
        /// </summary>
        [DataMember(Name = "captions_enroll")]
        public Dictionary<string, string> CaptionsEnroll;
        /// <summary>
        /// 機能表示画像URL（Web /AndroidPad）
        /// </summary>
        [DataMember(Name = "images")]
        public Dictionary<string, string> Images;
        /// <summary>
        /// リダイレクトURL（非PC）
        /// </summary>
        [DataMember(Name = "redirect_page")]
        public string RedirectPage;
        /// <summary>
        /// 半年先無料案内Webページリンク（非PC）
        /// </summary>
        [DataMember(Name = "benefit_page")]
        public string BenefitPage;
        /// <summary>
        /// 半年 / 1年先無料案内Webページリンク（PC用）
        /// </summary>
        [DataMember(Name = "benefit_page_2")]
        public string SubscriptionBenefitPage;
        /// <summary>
        /// 1年間無料案内Webページリンク（PC用）
        /// </summary>
        [DataMember(Name = "one_benefit_page")]
        public string OneBenefitPage;
        /// <summary>
        /// ドキュメントへのアクセス（PC）
        /// </summary>
        [DataMember(Name = "enroll_page")]
        public string EnrollPage;
        /// <summary>
        /// ドキュメントへのリンクベースURL（PC）
        /// </summary>
        [DataMember(Name = "link_to")]
        public string LinkTo;
        /// <summary>
        /// 各言語毎の見出し（PC）
        /// </summary>
        [DataMember(Name = "titles")]
        public Dictionary<string, string> Titles;
        /// <summary>
        /// 各言語毎の本文（PC）
        /// </summary>
        [DataMember(Name = "descriptions")]
        public Dictionary<string, string> Descriptions;

        /// <summary>
        /// 正方形アイコン
        /// </summary>
        [DataMember(Name = "square_icon")]
        public string SquareIcon;
        /// <summary>
        /// 変形アイコン（≠NotUsed）
        /// </summary>
        [DataMember(Name = "rectangle_icon")]
        public string RectangleIcon;
        /// <summary>
        /// サービス概要用タイトル
        /// </summary>
        [DataMember(Name = "service_titles")]
        public Dictionary<string, string> ServiceTitles;
        /// <summary>
        /// サービス概要用本文
        /// </summary>
        [DataMember(Name = "service_descriptions")]
        public Dictionary<string, string> ServiceDescriptions;
        /// <summary>
        /// サービス概要用本文（アカウント連携成功画面）
        /// </summary>
        [DataMember(Name = "service_descriptions_enroll")]
        public Dictionary<string, string> ServiceDescriptionsEnroll;
        /// <summary>
        /// 機能紹介イラスト（Web、AndroidPad用）
        /// </summary>
        [DataMember(Name = "service_introduction_illustration")]
        public string ServiceIntroductionIllustration;
        /// <summary>
        /// 機能紹介イラスト（Windows、MacOS用）
        /// </summary>
        [DataMember(Name = "service_introduction_illustrations")]
        public Dictionary<string, string> ServiceIntroductionIllustrations;
        /// <summary>
        /// 機能紹介用タイトル
        /// </summary>
        [DataMember(Name = "service_introduction_titles")]
        public Dictionary<string, string> ServiceIntroductionTitles;
        /// <summary>
        /// 機能紹介用本文
        /// </summary>
        [DataMember(Name = "service_introduction_descriptions")]
        public Dictionary<string, string> ServiceIntroductionDescriptions;
        /// <summary>
        /// クロスセルバナー
        /// </summary>
        [DataMember(Name = "service_banner")]
        public Dictionary<string, string> ServiceBannerImage;
        /// <summary>
        /// 動作環境
        /// </summary>
        [DataMember(Name = "requirements")]
        public Dictionary<string, string> Requirements;
    }
}
