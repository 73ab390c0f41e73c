/*
 * Translates between the device tray enums (BrPaperEjectionTray, BrPaperFeedingTray) and the print
 * enums (PrintOutputBin, PrintInputTray) through two lookup tables and a pair of generic Convert
 * overloads, one for each direction.
 */
using Norvirex.Common.Device;
using System.Collections.Generic;

namespace Norvirex.AppDevKit.Print
{
    /// <summary>
    /// Converter class
    /// </summary>
    internal class ParamConverter
    {
        /// <summary>
        /// Mailbox6 maps to Sorter, not to a sixth mailbox value, so a reverse lookup of Sorter
        /// returns Mailbox6.
        /// </summary>
        public static Dictionary<BrPaperEjectionTray, PrintOutputBin> OutputBinDict = new Dictionary<BrPaperEjectionTray, PrintOutputBin>()
        {
            { BrPaperEjectionTray.Auto, PrintOutputBin.AutoSelect },
            { BrPaperEjectionTray.Internal, PrintOutputBin.BuiltinBin },
            { BrPaperEjectionTray.Mailbox1, PrintOutputBin.MailBox1 },
            { BrPaperEjectionTray.Mailbox2, PrintOutputBin.MailBox2 },
            { BrPaperEjectionTray.Mailbox3, PrintOutputBin.MailBox3 },
            { BrPaperEjectionTray.Mailbox4, PrintOutputBin.MailBox4 },
            { BrPaperEjectionTray.Mailbox5, PrintOutputBin.MailBox5 },
            { BrPaperEjectionTray.Mailbox6, PrintOutputBin.Sorter },
            { BrPaperEjectionTray.Stacker, PrintOutputBin.Stacker }
        };

        public static Dictionary<BrPaperFeedingTray, PrintInputTray> InputBinDict = new Dictionary<BrPaperFeedingTray, PrintInputTray>()
        {
            { BrPaperFeedingTray.Auto, PrintInputTray.AutoTray },
            { BrPaperFeedingTray.MP, PrintInputTray.MPTray },
            { BrPaperFeedingTray.Tray1, PrintInputTray.Tray1 },
            { BrPaperFeedingTray.Tray2, PrintInputTray.Tray2 },
            { BrPaperFeedingTray.Tray3, PrintInputTray.Tray3 },
            { BrPaperFeedingTray.Tray4, PrintInputTray.Tray4 },
            { BrPaperFeedingTray.Tray5, PrintInputTray.Tray5 }
        };

        /// <summary>
        /// Forward lookup; a key absent from the table yields default(T), which for an enum is its
        /// zero value, not an error.
        /// </summary>
        public static T Convert<S, T>(Dictionary<S, T> dict, S s)
        {
            if (dict.ContainsKey(s) == true) { return dict[s]; }
            return default(T);
        }

        /// <summary>
        /// Reverse lookup by linear scan; if several keys share a value, the first one in
        /// enumeration order wins, and no match yields default(S).
        /// </summary>
        public static S Convert<S, T>(Dictionary<S, T> dict, T t)
        {
            foreach (var elem in dict)
            {
                if (elem.Value.Equals(t) == true) { return elem.Key; }
            }
            return default(S);
        }
    }
}
