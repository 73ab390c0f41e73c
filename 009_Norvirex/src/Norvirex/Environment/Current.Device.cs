using Norvirex.Common.Device;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Norvirex.Environment
{
    public static partial class Current
    {
        public static BrMemoryChecker CreateMemoryChecker() => new BrMemoryChecker();

        public static BrRegionInfo CreateRegionInfo() => new BrRegionInfo(RegionInfo.CurrentRegion);
    }

    /// <summary>Whether a page image fits in the memory the machine has free.</summary>
    public class BrMemoryChecker
    {
        /// <summary>
        /// True when a page of this size at dpi with the given channels, plus reserveMB, fits in
        /// the free physical memory (the kernel's MemAvailable; where that cannot be read, the
        /// process's own address space limit decides).
        /// </summary>
        public bool MayProcessImage(BrMediaSize size, int dpi, int channels, long reserveMB)
        {
            if (!BrDeviceMasterData.BrPaper.PaperSizes.TryGetValue(size, out var paper))
                return false;
            long need = (long)(paper.Width / 25.4 * dpi) * (long)(paper.Height / 25.4 * dpi) * channels + reserveMB * 1024 * 1024;
            return need <= AvailableBytes();
        }

        private static long AvailableBytes()
        {
            const string meminfo = "/proc/meminfo";
            var line = File.Exists(meminfo) ? File.ReadLines(meminfo).FirstOrDefault(l => l.StartsWith("MemAvailable:")) : null;
            if (line != null && long.TryParse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1], out long kb))
                return kb * 1024;
            return System.Environment.Is64BitProcess ? long.MaxValue : int.MaxValue;
        }
    }

    /// <summary>The user's region.</summary>
    public class BrRegionInfo
    {
        private static readonly string[] EastAsia = { "JP", "CN", "TW", "HK", "MO", "KR", "KP", "MN" };
        private readonly RegionInfo _region;

        public BrRegionInfo(RegionInfo region) { _region = region; }

        public bool InJapan() => _region.TwoLetterISORegionName == "JP";

        /// <summary>True in an East Asian region; Japan counts only when includeJapan.</summary>
        public bool InEastAsia(bool includeJapan) => EastAsia.Contains(_region.TwoLetterISORegionName) && (includeJapan || !InJapan());
    }
}
