/*
 * Decides which authorization pattern applies to a discovered device by looking its model name up
 * in five fixed model sets. GetZaldenoAuthPanelType first gives the name the expected prefix, then
 * checks the ELL_ELLe_1Line_Model set, which overrides any pattern already stored on the device.
 * Next it returns a pattern the FoundDeviceInfo already carries. Only then does it try the touch
 * panel, cursor LCD, one-line and LED sets in that order, returning the first hit. A null model
 * name, or a name in no set with no stored pattern, gives Undefined.
 */
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.MIB;
using System;
using System.Collections.Generic;

namespace EasySetup.Core
{
    /// <summary>
    /// Classifies models by control panel type, to choose the authorization pattern. Names are
    /// compared case-insensitively, in the full "Rendatix ..." form.
    /// </summary>
    public class BocZaldenoLinkDeviceTableData
    {
        /// <summary>
        /// Models that get ELL_ELLe_OneLine. This set is checked before the device's own
        /// AuthorizationPattern, so membership here wins even when the device reports a different
        /// pattern. Lookup is a whole-string match, so an entry ending in " series" matches only a
        /// name that also ends that way; the bare model name without that word misses it.
        /// </summary>
        private static readonly HashSet<String> ELL_ELLe_1Line_Model = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Rendatix HL-B2100D",
            "Rendatix HL-B2180DW",
            "Rendatix HL-L2400DW",
            "Rendatix HL-L2445DW",
            "Rendatix HL-L2460DN",
            "Rendatix HL-L2460DWXL",
            "Rendatix HL-L2460DW",
            "Rendatix HL-B2150W",
            "Rendatix HL-B2158W",
            "Rendatix HL-B2181DW",
            "Rendatix HL-B2188DW",
            "Rendatix HL-L2405W",
            "Rendatix HL-L2420DW",
            "Rendatix HL-L2442DW",
            "Rendatix HL-L2440DW",
            "Rendatix HL-L2461DW",
            "Rendatix HL-L2461DN",
            "Rendatix HL-L2865DW",
            "Rendatix HL-L2425DW",
            "Rendatix HL-L2447DW",
            "Rendatix HL-L2400DWE",
            "Rendatix HL-L2350DW series",
            "Rendatix HL-L2375DW series",
            "Rendatix HL-L2370DW series",
            "Rendatix HL-L2385DW series",
            "Rendatix HL-L2325DW",
            "Rendatix HL-L2370DN series",
            "Rendatix HL-B2050DN series",
            "Rendatix HL-B2080DW series",
            "Rendatix HL-2595DW",
            "Rendatix HL-2590DN",
            "Rendatix HL-L2357DW",
            "Rendatix HL-L2379DW",
        };

        /// <summary>
        /// Added to bare model names so they match the set entries. For example, "HL-L2400DW"
        /// becomes "Rendatix HL-L2400DW".
        /// </summary>
        private static readonly String Prefix = "Rendatix ";

        /// <summary>
        /// Models classed as TP. Of the four sets tried after the device's own pattern, this one
        /// comes first, so a name listed both here and in a later set resolves to TP. It is
        /// consulted only for devices whose AuthorizationPattern is Undefined.
        /// </summary>
        private static readonly HashSet<String> TouchPanel_Model = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
        "Rendatix MFC-J2340DW",
        "Rendatix MFC-J2740DW",
        "Rendatix MFC-J5340DW",
        "Rendatix MFC-J5345DW",
        "Rendatix MFC-J5740DW",
        "Rendatix MFC-J5800CDW",
        "Rendatix MFC-J5855DW",
        "Rendatix MFC-J5955DW",
        "Rendatix MFC-J3540DW",
        "Rendatix MFC-J3940DW",
        "Rendatix MFC-J6540DW",
        "Rendatix MFC-J6740DW",
        "Rendatix MFC-J6940DW",
        "Rendatix MFC-J7100CDW",
        "Rendatix MFC-J7300CDW",
        "Rendatix MFC-J6555DW",
        "Rendatix MFC-J6955DW",
        "Rendatix MFC-J6957DW",
        "Rendatix MFC-J7500CDW",
        "Rendatix MFC-J7600CDW",
        "Rendatix HL-J6010DW",
        "Rendatix HL-J7010CDW",
        "Rendatix MFC-J6959DW",
        "Rendatix MFC-J7700CDW",
        "Rendatix DCP-J4140N",
        "Rendatix MFC-J4440DW",
        "Rendatix MFC-J4440N",
        "Rendatix MFC-J4535DW",
        "Rendatix MFC-J4540DW",
        "Rendatix MFC-J4540N",
        "Rendatix MFC-J4940DN",
        "Rendatix DCP-J4143N",
        "Rendatix MFC-J4443N",
        "Rendatix MFC-J4543N",
        "Rendatix DCP-J526N",
        "Rendatix MFC-J739DN",
        "Rendatix DCP-J528N",
        "Rendatix DCP-J1140DW",
        "Rendatix DCP-J914N",
        "Rendatix DCP-J926N",
        "Rendatix MFC-J1170DW",
        "Rendatix MFC-J904N",
        "Rendatix MFC-J939DN",
        "Rendatix DCP-J915N",
        "Rendatix DCP-J928N",
        "Rendatix MFC-J905N",
        "Rendatix DCP-J1700DW",
        "Rendatix DCP-J1800DW",
        "Rendatix DCP-J1800N",
        "Rendatix MFC-J1800DW",
        "Rendatix DCP-J1270N",
        "Rendatix DCP-J1460DW",
        "Rendatix DCP-J529N",
        "Rendatix DCP-J916N",
        "Rendatix DCP-J929N",
        "Rendatix MFC-J1410DW",
        "Rendatix MFC-J742DN",
        "Rendatix MFC-J742DWN",
        "Rendatix MFC-J908N",
        "Rendatix MFC-J943DN",
        "Rendatix MFC-J943DWN",
        "Rendatix DCP-J4250N",
        "Rendatix MFC-J4450N",
        "Rendatix MFC-J4550DW",
        "Rendatix MFC-J4555DW",
        "Rendatix MFC-J4557DW",
        "Rendatix MFC-J4950DN",
        "Rendatix DCP-J7205CDW",
        "Rendatix MFC-J3660DW",
        "Rendatix MFC-J3960DW",
        "Rendatix MFC-J6560DW",
        "Rendatix MFC-J6760DW",
        "Rendatix MFC-J6960DW",
        "Rendatix MFC-J6975DW",
        "Rendatix MFC-J6977DW",
        "Rendatix MFC-J7110CDW",
        "Rendatix MFC-J7210CDW",
        "Rendatix MFC-J7310CDW",
        "Rendatix MFC-J7510CDW",
        "Rendatix MFC-J7610CDW",
        "Rendatix DCP-L5510DW series",
        "Rendatix DCP-L5512DW",
        "Rendatix MFC-EX910 series",
        "Rendatix MFC-EX915DW series",
        "Rendatix MFC-L5710DW series",
        "Rendatix MFC-L5715DW",
        "Rendatix MFC-L5717DW",
        "Rendatix MFC-L5728DW",
        "Rendatix MFC-L5912DW",
        "Rendatix MFC-L5915DW series",
        "Rendatix MFC-L6710DW series",
        "Rendatix MFC-L6720DW series",
        "Rendatix MFC-L6810DW series",
        "Rendatix MFC-L6820DW series",
        "Rendatix MFC-L6910DN series",
        "Rendatix MFC-L6912DW",
        "Rendatix MFC-L6915DW series",
        "Rendatix DCP-L5510DN series",
        "Rendatix DCP-L5512DN",
        "Rendatix DCP-L5518DN",
        "Rendatix DCP-L5610DN series",
        "Rendatix DCP-L5660DN series",
        "Rendatix DCP-L5662DN",
        "Rendatix MFC-L5710DN series",
        "Rendatix MFC-L5718DN",
        "Rendatix MFC-L6915DN",
        "Rendatix HL-EX415DW series",
        "Rendatix HL-L6310DW series",
        "Rendatix HL-L6410DN series",
        "Rendatix HL-L6412DW",
        "Rendatix HL-L6415DW series",
        "Rendatix HL-L6418DW",
        "Rendatix DCP-B7650DW",
        "Rendatix DCP-B7658DW",
        "Rendatix DCP-L2660DW",
        "Rendatix DCP-L2665DW",
        "Rendatix DCP-L2680DW",
        "Rendatix HL-L2480DW",
        "Rendatix MFC-L2807DW",
        "Rendatix MFC-L2817DW",
        "Rendatix MFC-L2820DW",
        "Rendatix MFC-L2820DWXL",
        "Rendatix MFC-L2860DW",
        "Rendatix MFC-L2860DWE",
        "Rendatix MFC-L2861DW",
        "Rendatix MFC-L2862DW",
        "Rendatix MFC-L2880DW",
        "Rendatix MFC-L2880DWXL",
        "Rendatix MFC-L2885DW",
        "Rendatix MFC-L2886DW",
        "Rendatix MFC-L2900DW",
        "Rendatix MFC-L2900DWXL",
        "Rendatix MFC-L2920DW",
        "Rendatix MFC-L2922DW",
        "Rendatix MFC-L2960DW",
        "Rendatix MFC-L2980DW",
        "Rendatix DCP-L8630CDW",
        "Rendatix MFC-EX570",
        "Rendatix MFC-L8730CDW",
        "Rendatix MFC-L8930CDW",
        "Rendatix MFC-L8970CDW",
        "Rendatix HL-L8430CDW",
        "Rendatix HL-L8570CDW",
        "Rendatix DCP-L3555CDW series",
        "Rendatix DCP-L3560CDW series",
        "Rendatix DCP-L3568CDW",
        "Rendatix MFC-L3720CDW series",
        "Rendatix MFC-L3740CDW series",
        "Rendatix MFC-L3755CDW series",
        "Rendatix MFC-L3760CDW series",
        "Rendatix MFC-L3768CDW",
        "Rendatix MFC-L3780CDW series",
        "Rendatix MFC-L8340CDW series",
        "Rendatix MFC-L8390CDW series",
        "Rendatix HL-L3280CDW series",
        "Rendatix HL-L3288CDW",
        "Rendatix HL-L3295CDW series",
        "Rendatix HL-L8230CDW series",
        "Rendatix HL-L8240CDW series",
        "Rendatix MFC-L9610CDN series",
        "Rendatix MFC-L9630CDN series",
        "Rendatix MFC-L9670CDN series",
        "Rendatix MFC-EX670 series",
        "Rendatix HL-L9410CDN series",
        "Rendatix HL-L9430CDN series",
        "Rendatix HL-L9470CDN series",
        "Rendatix HL-L2395DW series",
        "Rendatix DCP-7195DW",
        "Rendatix MFC-L2730DW series",
        "Rendatix MFC-L2730DN",
        "Rendatix MFC-L2750DW series",
        "Rendatix MFC-L2770DW series",
        "Rendatix MFC-7895DW",
        "Rendatix MFC-L2759DW"
            };

        /// <summary>
        /// Models classed as Cursol_1_8. This is the second set tried after the device's own
        /// pattern, reached only when the name is not in the touch panel set.
        /// </summary>
        private static readonly HashSet<String> Cursor_LCD_Model = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
        "Rendatix MFC-J4335DW",
        "Rendatix MFC-J4340DW",
        "Rendatix DCP-J1050DW",
        "Rendatix MFC-J1010DW",
        "Rendatix MFC-J1012DW",
        "Rendatix MFC-T920DW",
        "Rendatix MFC-T925DW",
        "Rendatix DCP-T780DW",
        "Rendatix MFC-T780DW",
        "Rendatix MFC-T930DW",
        "Rendatix MFC-T935DW",
        "Rendatix MFC-T980DW",
        "Rendatix DCP-J1310DW",
        "Rendatix DCP-J1313DW",
        "Rendatix DCP-J1360DW",
        "Rendatix MFC-J1355DW",
        "Rendatix MFC-J1360DW",
        "Rendatix MFC-J1365DW",
        "Rendatix MFC-J1367DW",
        "Rendatix MFC-J4350DW",
        "Rendatix MFC-J4355DW"
            };

        /// <summary>
        /// Models classed as Line_1, tried third. A name here is returned as Line_1 only if the
        /// device carries no stored pattern and the name is absent from the touch panel and cursor
        /// LCD sets. As in the other sets, " series" entries need that exact ending in the reported
        /// name.
        /// </summary>
        private static readonly HashSet<String> Common_Line_Model = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
        "Rendatix DCP-T520W",
        "Rendatix DCP-T525W",
        "Rendatix DCP-T720DW",
        "Rendatix DCP-T725DW",
        "Rendatix DCP-T820DW",
        "Rendatix DCP-T825DW",
        "Rendatix DCP-T530DW",
        "Rendatix DCP-T535DW",
        "Rendatix DCP-T536DW",
        "Rendatix DCP-T580DW",
        "Rendatix DCP-T583DW",
        "Rendatix DCP-T730DW",
        "Rendatix DCP-T735DW",
        "Rendatix MFC-T580DW",
        "Rendatix DCP-T830DW",
        "Rendatix DCP-T835DW",
        "Rendatix DCP-B7548W",
        "Rendatix DCP-B7558W",
        "Rendatix DCP-B7578DW",
        "Rendatix DCP-B7608W",
        "Rendatix DCP-B7620DW",
        "Rendatix DCP-B7628DW",
        "Rendatix DCP-B7640DW",
        "Rendatix DCP-B7648DW",
        "Rendatix DCP-L2508DW",
        "Rendatix DCP-L2518DW",
        "Rendatix DCP-L2548DW",
        "Rendatix DCP-L2600DW",
        "Rendatix DCP-L2605DW",
        "Rendatix DCP-L2620DW",
        "Rendatix DCP-L2622DW",
        "Rendatix DCP-L2625DW",
        "Rendatix DCP-L2627DW",
        "Rendatix DCP-L2627DWE",
        "Rendatix DCP-L2627DWXL",
        "Rendatix DCP-L2628DW",
        "Rendatix DCP-L2640DW",
        "Rendatix DCP-L2647DW",
        "Rendatix DCP-L2648DW",
        "Rendatix FAX-L2800DW",
        "Rendatix HL-L2464DW",
        "Rendatix HL-L2465DW",
        "Rendatix MFC-B7810DW",
        "Rendatix MFC-B7811DW",
        "Rendatix MFC-L2760DW",
        "Rendatix MFC-L2800DW",
        "Rendatix MFC-L2802DW",
        "Rendatix MFC-L2805DW",
        "Rendatix MFC-L2806DW",
        "Rendatix MFC-L2827DW",
        "Rendatix MFC-L2827DWXL",
        "Rendatix MFC-L2835DW",
        "Rendatix DCP-B7638DN",
        "Rendatix DCP-L2640DN",
        "Rendatix MFC-B7800DN",
        "Rendatix MFC-L2802DN",
        "Rendatix HL-L5210DW series",
        "Rendatix HL-L5212DW",
        "Rendatix HL-L5215DW",
        "Rendatix HL-L5228DW",
        "Rendatix HL-L6210DW series",
        "Rendatix HL-L6217DW",
        "Rendatix DCP-11W",
        "Rendatix DCP-L1630W",
        "Rendatix DCP-L1632W",
        "Rendatix DCP-L1638W",
        "Rendatix DCP-L1640W",
        "Rendatix DCP-L1642W",
        "Rendatix DCP-L1642WXL",
        "Rendatix DCP-L1660W",
        "Rendatix DCP-L1848W",
        "Rendatix DCP-L3515CDW series",
        "Rendatix DCP-L3520CDW series",
        "Rendatix DCP-L3528CDW",
        "Rendatix HL-L3300CDW series",
        "Rendatix HL-L3215CW series",
        "Rendatix HL-L3220CDW series",
        "Rendatix HL-L3220CW series",
        "Rendatix HL-L3228CDW",
        "Rendatix HL-L3240CDW series",
        "Rendatix HL-L2390DW",
        "Rendatix DCP-L2530DW series",
        "Rendatix DCP-L2537DW",
        "Rendatix DCP-L2535DW series",
        "Rendatix DCP-B7520DW series",
        "Rendatix DCP-L2550DN series",
        "Rendatix DCP-L2551DN series",
        "Rendatix DCP-7190DN",
        "Rendatix DCP-B7530DN series",
        "Rendatix DCP-L2550DW series",
        "Rendatix DCP-B7535DW series",
        "Rendatix MFC-7890DN",
        "Rendatix MFC-B7720DN",
        "Rendatix MFC-L2690DW",
        "Rendatix MFC-L2710DN series",
        "Rendatix MFC-B7710DN",
        "Rendatix MFC-L2710DW series",
        "Rendatix MFC-L2717DW",
        "Rendatix MFC-B7715DW series",
        "Rendatix MFC-L2713DW",
        "Rendatix MFC-L2715DW series",
        "Rendatix FAX-L2710DN",
        "Rendatix DCP-7090DW",
        "Rendatix DCP-7190DW"
            };

        /// <summary>
        /// Models classed as Led_color_mono, the last set tried. A name missing from this set and
        /// from every earlier one yields Undefined.
        /// </summary>
        private static readonly HashSet<String> LED_Model = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
        "Rendatix DCP-J1200N",
        "Rendatix DCP-J1200W",
        "Rendatix MFC-J1205W",
        "Rendatix MFC-J1215W",
        "Rendatix DCP-C1210N",
        "Rendatix DCP-J1203N",
        "Rendatix DCP-C421W",
        "Rendatix DCP-T420W",
        "Rendatix DCP-T425W",
        "Rendatix DCP-T426W",
        "Rendatix DCP-T428W",
        "Rendatix DCP-C431W",
        "Rendatix DCP-T430W",
        "Rendatix DCP-T435W",
        "Rendatix DCP-T436W",
        "Rendatix DCP-T439W",
        "Rendatix DCP-J1260W",
        "Rendatix MFC-J1260W",
        "Rendatix HL-10W",
        "Rendatix HL-L1230W",
        "Rendatix HL-L1232W",
        "Rendatix HL-L1238W",
        "Rendatix HL-L1240W",
        "Rendatix HL-L1242W",
        "Rendatix HL-L1242WXL",
        "Rendatix HL-L1808W"
            };

        /// <summary>
        /// deviceInfo must not be null, since ModelName is read from it directly. The result
        /// depends on the order of the tests: prefixing, the ELL set, the device's stored pattern,
        /// then the four remaining sets. Example: a bare name listed in the ELL set returns
        /// ELL_ELLe_OneLine even if deviceInfo.AuthorizationPattern is TP. A bare name listed only
        /// in the LED set returns TP when the device already reports TP, and Led_color_mono when it
        /// reports Undefined.
        /// </summary>
        public static AuthorizationPatternType GetZaldenoAuthPanelType(FoundDeviceInfo deviceInfo)
        {
            String ModelName = deviceInfo.ModelName;
            // A null name cannot be looked up, so the result is Undefined even when the device
            // carries a stored pattern.
            if (ModelName == null)
            {
                return AuthorizationPatternType.Undefined;
            }
            // String.StartsWith(string) is case-sensitive and culture-aware, while the set lookups
            // ignore case. A name that already starts with the exact prefix is used unchanged; any
            // other name, an empty one included, gets the prefix added before the lookups.
            if (!ModelName.StartsWith(Prefix)) ModelName = Prefix + ModelName;

            // Membership here overrides deviceInfo.AuthorizationPattern, because this test runs
            // before the stored-pattern check below.
            if (ELL_ELLe_1Line_Model.Contains(ModelName))
            {
                return AuthorizationPatternType.ELL_ELLe_OneLine;
            }

            // A pattern already set on the device takes precedence over the four sets below, so
            // they only classify devices that arrive with Undefined.
            if (deviceInfo.AuthorizationPattern != AuthorizationPatternType.Undefined) return deviceInfo.AuthorizationPattern;

            // The first match wins, with the sets tested in the order touch panel, cursor LCD, one
            // line, LED.
            if (TouchPanel_Model.Contains(ModelName))
            {
                return AuthorizationPatternType.TP;
            }
            else if (Cursor_LCD_Model.Contains(ModelName))
            {
                return AuthorizationPatternType.Cursol_1_8;
            }
            else if (Common_Line_Model.Contains(ModelName))
            {
                return AuthorizationPatternType.Line_1;
            }
            else if (LED_Model.Contains(ModelName))
            {
                return AuthorizationPatternType.Led_color_mono;
            }
            // Reached when the name is in none of the five sets and the device has no stored
            // pattern.
            return AuthorizationPatternType.Undefined;
        }
    }
}
