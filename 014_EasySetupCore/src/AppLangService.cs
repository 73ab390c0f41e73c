/*
 * Maps each AppLangID to four kinds of string through static lookup tables, and picks a starting
 * language for the app. GetDefaultID uses the language held by DefaultSettingService when it is
 * set. Otherwise it derives one from the environment's language and country codes, and falls back
 * to English_UnitedStates. The four lookup methods share one pattern: an ID missing from a table,
 * such as Undefined, which no table lists, yields that table's English_UnitedStates entry instead
 * of throwing. The tables are built by static initializers and are only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EasySetup.Core
{
    public class AppLangService
    {
        /// <summary>
        /// Resource identifiers returned by GetResourceID; GetDefaultID also searches these values
        /// in reverse. Only bare codes such as "de" or "ja" can equal a two-letter environment
        /// language code in that search. Languages whose value carries a region, or that share
        /// "en-US" as English_China and Arabic do, cannot be found that way and are picked by
        /// explicit branches in GetDefaultID.
        /// </summary>
        static Dictionary<AppLangID, string> langIDTable = new Dictionary<AppLangID, string>()
        {
            {AppLangID.English_UnitedStates, "en-US"},
            {AppLangID.English_UnitedKingdom, "en-GB"},
            {AppLangID.French_Canada, "fr-CA"},
            {AppLangID.French_French, "fr"},
            {AppLangID.Germany, "de"},
            {AppLangID.Italian, "it"},
            {AppLangID.Spanish, "es"},
            {AppLangID.Portuguese_Portuguese, "pt-PT"},
            {AppLangID.Dutch, "nl"},
            {AppLangID.Norwegian, "no"},
            {AppLangID.Swedish, "sv"},
            {AppLangID.Danish, "da"},
            {AppLangID.Russian, "ru"},
            {AppLangID.Czech, "cs"},
            {AppLangID.Hungarian, "hu"},
            {AppLangID.Polish, "pl"},
            {AppLangID.Finish, "fi"},
            {AppLangID.Bulgarian, "bg"},
            {AppLangID.Romanian, "ro"},
            {AppLangID.Slovak, "sk"},
            {AppLangID.Chinese_Traditional, "zh-TW"},
            {AppLangID.Chinese_Simplified, "zh"},
            {AppLangID.English_China, "en-US"},
            {AppLangID.Portuguese_Brazil, "pt-BR"},
            {AppLangID.Turkish, "tr"},
            {AppLangID.Thai, "th"},
            {AppLangID.Vietnam, "vi"},
            {AppLangID.Ukrainian, "uk"},
            {AppLangID.Indonesian, "id"},
            {AppLangID.Slovenian, "sl"},
            {AppLangID.Serbian, "sr-Latn-BA"},
            {AppLangID.Croatian, "hr"},
            {AppLangID.Korean, "ko"},
            {AppLangID.Arabic, "en-US"},
            {AppLangID.Japanese, "ja"},
        };

        /// <summary>
        /// Upper-case language-region strings returned by GetResourceIDForConsent. Unlike
        /// langIDTable, every entry names a region, so French_French gives "FR-FR" here but "fr"
        /// from GetResourceID. English_China and Arabic again share the English_UnitedStates value.
        /// </summary>
        static Dictionary<AppLangID, string> langIDForConsentTable = new Dictionary<AppLangID, string>()
        {
            {AppLangID.English_UnitedStates, "EN-US"},
            {AppLangID.English_UnitedKingdom, "EN-GB"},
            {AppLangID.French_Canada, "FR-CA"},
            {AppLangID.French_French, "FR-FR"},
            {AppLangID.Germany, "DE-DE"},
            {AppLangID.Italian, "IT-IT"},
            {AppLangID.Spanish, "ES-ES"},
            {AppLangID.Portuguese_Portuguese, "PT-PT"},
            {AppLangID.Dutch, "NL-NL"},
            {AppLangID.Norwegian, "NO-NO"},
            {AppLangID.Swedish, "SV-SE"},
            {AppLangID.Danish, "DA-DK"},
            {AppLangID.Russian, "RU-RU"},
            {AppLangID.Czech, "CS-CZ"},
            {AppLangID.Hungarian, "HU-HU"},
            {AppLangID.Polish, "PL-PL"},
            {AppLangID.Finish, "FI-FI"},
            {AppLangID.Bulgarian, "BG-BG"},
            {AppLangID.Romanian, "RO-RO"},
            {AppLangID.Slovak, "SK-SK"},
            {AppLangID.Chinese_Traditional, "ZH-TW"},
            {AppLangID.Chinese_Simplified, "ZH-CN"},
            {AppLangID.English_China, "EN-US"},
            {AppLangID.Portuguese_Brazil, "PT-BR"},
            {AppLangID.Turkish, "TR-TR"},
            {AppLangID.Thai, "TH-TH"},
            {AppLangID.Vietnam, "VI-VN"},
            {AppLangID.Ukrainian, "UK-UA"},
            {AppLangID.Indonesian, "ID-ID"},
            {AppLangID.Slovenian, "SL-SI"},
            {AppLangID.Serbian, "SR-BA"},
            {AppLangID.Croatian, "HR-HR"},
            {AppLangID.Korean, "KO-KR"},
            {AppLangID.Arabic, "EN-US"},
            {AppLangID.Japanese, "JA-JP"},
        };

        /// <summary>
        /// Hexadecimal text returned unparsed by GetLangIDEx; callers receive a string such as
        /// "0x0409" for English_UnitedStates, not a number.
        /// </summary>
        static Dictionary<AppLangID, string> appLangIDtoLangIDExTable = new Dictionary<AppLangID, string>()
        {
            {AppLangID.English_UnitedStates, "0x0409"},
            {AppLangID.English_UnitedKingdom, "0x0809"},
            {AppLangID.French_Canada, "0x0c0c"},
            {AppLangID.French_French, "0x040c"},
            {AppLangID.Germany, "0x0007"},
            {AppLangID.Italian, "0x0010"},
            {AppLangID.Spanish, "0x000a"},
            {AppLangID.Portuguese_Portuguese, "0x0816"},
            {AppLangID.Dutch, "0x0013"},
            {AppLangID.Norwegian, "0x0014"},
            {AppLangID.Swedish, "0x001d"},
            {AppLangID.Danish, "0x0006"},
            {AppLangID.Russian, "0x0019"},
            {AppLangID.Czech, "0x0005"},
            {AppLangID.Hungarian, "0x000e"},
            {AppLangID.Polish, "0x0015"},
            {AppLangID.Finish, "0x000b"},
            {AppLangID.Bulgarian, "0x0002"},
            {AppLangID.Romanian, "0x0018"},
            {AppLangID.Slovak, "0x001b"},
            {AppLangID.Chinese_Traditional, "0x0404"},
            {AppLangID.Chinese_Simplified, "0x0804"},
            {AppLangID.English_China, "0xfc09"},
            {AppLangID.Portuguese_Brazil, "0x0416"},
            {AppLangID.Turkish, "0x001f"},
            {AppLangID.Thai, "0x001e"}, 
            {AppLangID.Vietnam, "0x002a"},
            {AppLangID.Ukrainian, "0x0022"}, 
            {AppLangID.Indonesian, "0x0021"}, 
            {AppLangID.Slovenian, "0x0024"},
            {AppLangID.Serbian, "0x081a"},
            {AppLangID.Croatian, "0x041a"},
            {AppLangID.Korean, "0x0012"},
            {AppLangID.Arabic, "0x3801"},
            {AppLangID.Japanese, "0x0011"},
        };

        /// <summary>
        /// Suffix strings returned by GetFullPackageLangDatFileSuffixName. Unlike the other tables,
        /// English_China has its own six-letter entry here instead of sharing the
        /// English_UnitedStates value; every other entry has three letters.
        /// </summary>
        static Dictionary<AppLangID, string> appLangIDtoFullPackageLangDatFileSuffixNameTable = new Dictionary<AppLangID, string>()
        {
            {AppLangID.English_UnitedStates, "usa"},
            {AppLangID.English_UnitedKingdom, "eng"},
            {AppLangID.French_Canada, "frc"},
            {AppLangID.French_French, "fre"},
            {AppLangID.Germany, "ger"},
            {AppLangID.Italian, "ita"},
            {AppLangID.Spanish, "spa"},
            {AppLangID.Portuguese_Portuguese, "por"},
            {AppLangID.Dutch, "dut"},
            {AppLangID.Norwegian, "nor"},
            {AppLangID.Swedish, "swe"},
            {AppLangID.Danish, "dan"},
            {AppLangID.Russian, "rus"},
            {AppLangID.Czech, "cze"},
            {AppLangID.Hungarian, "hun"},
            {AppLangID.Polish, "pol"},
            {AppLangID.Finish, "fin"},
            {AppLangID.Bulgarian, "bul"},
            {AppLangID.Romanian, "rom"},
            {AppLangID.Slovak, "svk"},
            {AppLangID.Chinese_Traditional, "cht"},
            {AppLangID.Chinese_Simplified, "chn"},
            {AppLangID.English_China, "chneng"},
            {AppLangID.Portuguese_Brazil, "ptb"},
            {AppLangID.Turkish, "trk"},
            {AppLangID.Thai, "tha"},
            {AppLangID.Vietnam, "vit"},
            {AppLangID.Ukrainian, "ukr"},
            {AppLangID.Indonesian, "ind"},
            {AppLangID.Slovenian, "slv"},
            {AppLangID.Serbian, "srl"},
            {AppLangID.Croatian, "hrv"},
            {AppLangID.Korean, "kor"},
            {AppLangID.Arabic, "aru"},
            {AppLangID.Japanese, "jpn"},
        };

        /// <summary>
        /// Yields every AppLangID value except Undefined, in the order Enum.GetValues returns them,
        /// which is sorted by underlying value. ToList copies the values once, but the Where filter
        /// stays lazy and runs again on each enumeration. The list ignores the tables, so an enum
        /// value with no table entries would still be listed and its lookups would return the
        /// English_UnitedStates strings.
        /// </summary>
        public static IEnumerable<AppLangID> GetSupportedLangIDList()
        {
            return Enum.GetValues(typeof(AppLangID)).Cast<AppLangID>().ToList().Where(e => !e.Equals(AppLangID.Undefined));
        }

        /// <summary>
        /// The environment is consulted only when the stored setting is Undefined.
        /// </summary>
        public static AppLangID GetDefaultID()
        {
            if (!DefaultSettingService.Instance.AppLangID.Equals(AppLangID.Undefined))
            {
                return DefaultSettingService.Instance.AppLangID;
            }

            var envInfo = EnvironmentService.GetEnvironmentInfo();

            // LanguageCode must not be null, because instance Equals is called on it below.
            // CountryCode may be null: it is only passed to the static String.Equals, which then
            // returns false and selects each branch's fallback.
            string lang = envInfo.LanguageCode;
            string country = envInfo.CountryCode;

            // When language is "en" or "fr", country code is also used for selection.
            // When country code is not suitable, the prime resource is used.
            if (lang.Equals("en", StringComparison.OrdinalIgnoreCase))
            {
                // Example: language "en" with country "US" gives English_UnitedStates, and with
                // "HK" gives English_China. Any other country, such as "AU", and an empty or null
                // one too, gives English_UnitedKingdom.
                if (String.Equals(country, "US", StringComparison.OrdinalIgnoreCase))
                {
                    return AppLangID.English_UnitedStates;
                }
                else if (String.Equals(country, "HK", StringComparison.OrdinalIgnoreCase))
                {
                    return AppLangID.English_China;
                }
                else
                {
                    return AppLangID.English_UnitedKingdom;
                }
            }

            if (lang.Equals("fr", StringComparison.OrdinalIgnoreCase))
            {
                if (String.Equals(country, "CA", StringComparison.OrdinalIgnoreCase))
                {
                    return AppLangID.French_Canada;
                }
                else
                {
                    return AppLangID.French_French;
                }
            }

            // Portuguese and Chinese follow the same pattern. The values "pt-PT", "pt-BR" and
            // "zh-TW" never equal a bare language code, so the country decides. For "zh", only
            // "TW" selects Chinese_Traditional; any other country, "HK" included, gives
            // Chinese_Simplified.
            if (lang.Equals("pt", StringComparison.OrdinalIgnoreCase))
            {
                if (String.Equals(country, "BR", StringComparison.OrdinalIgnoreCase))
                {
                    return AppLangID.Portuguese_Brazil;
                }
                else
                {
                    return AppLangID.Portuguese_Portuguese;
                }
            }

            if (lang.Equals("zh", StringComparison.OrdinalIgnoreCase))
            {
                if (String.Equals(country, "TW", StringComparison.OrdinalIgnoreCase))
                {
                    return AppLangID.Chinese_Traditional;
                }
                else
                {
                    return AppLangID.Chinese_Simplified;
                }
            }

            // Serbian and Arabic need explicit checks because their table values, "sr-Latn-BA" and
            // "en-US", cannot match "sr" or "ar" in the reverse lookup below. The country code is
            // ignored for both.
            if (lang.Equals("sr", StringComparison.OrdinalIgnoreCase))
            {
                return AppLangID.Serbian;
            }

            if (lang.Equals("ar", StringComparison.OrdinalIgnoreCase))
            {
                return AppLangID.Arabic;
            }

            // Reverse lookup over langIDTable values, ignoring case: "de" gives Germany and "NL"
            // gives Dutch. When nothing matches, FirstOrDefault yields default(KeyValuePair),
            // whose Key is the enum's zero value, and the test below compares that key with
            // Undefined.
            var langIDEntry = langIDTable.FirstOrDefault(e => String.Equals(e.Value, lang, StringComparison.OrdinalIgnoreCase));
            if (!langIDEntry.Key.Equals(AppLangID.Undefined))
            {
                return langIDEntry.Key;
            }

            // Any language code with no branch above and no bare table entry, for example "xx",
            // ends here.
            return AppLangID.English_UnitedStates;
        }

        /// <summary>
        /// Example: Japanese gives "ja", while Undefined, which is not a key, gives the
        /// English_UnitedStates value "en-US". The three lookups below use the same
        /// ContainsKey-then-fallback pattern, each on its own table.
        /// </summary>
        public static string GetResourceID(AppLangID langID)
        {
            if (!langIDTable.ContainsKey(langID))
            {
                return langIDTable[AppLangID.English_UnitedStates];
            }

            return langIDTable[langID];
        }

        /// <summary>
        /// Undefined or any other unlisted ID returns "EN-US".
        /// </summary>
        public static string GetResourceIDForConsent(AppLangID langID)
        {
            if (!langIDForConsentTable.ContainsKey(langID))
            {
                return langIDForConsentTable[AppLangID.English_UnitedStates];
            }

            return langIDForConsentTable[langID];
        }

        /// <summary>
        /// An unlisted ID returns the English_UnitedStates string "0x0409".
        /// </summary>
        public static string GetLangIDEx(AppLangID langID)
        {
            if (!appLangIDtoLangIDExTable.ContainsKey(langID))
            {
                return appLangIDtoLangIDExTable[AppLangID.English_UnitedStates];
            }

            return appLangIDtoLangIDExTable[langID];
        }

        /// <summary>
        /// An unlisted ID returns "usa", the English_UnitedStates suffix.
        /// </summary>
        public static string GetFullPackageLangDatFileSuffixName(AppLangID langID)
        {
            if (!appLangIDtoFullPackageLangDatFileSuffixNameTable.ContainsKey(langID))
            {
                return appLangIDtoFullPackageLangDatFileSuffixNameTable[AppLangID.English_UnitedStates];
            }

            return appLangIDtoFullPackageLangDatFileSuffixNameTable[langID];
        }
    }
}
