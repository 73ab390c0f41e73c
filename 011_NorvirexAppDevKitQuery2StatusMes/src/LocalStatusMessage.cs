/*
 * Looks up a localized message and a status category for a numeric status code, reading resource
 * entries named by a device-specific prefix plus the code. The constructor fixes the device type
 * and narrows the culture once. GetMessage reads the text in that stored culture, while
 * GetStatusType reads its entry without passing the stored culture.
 */
using System;
using System.Collections.Generic;
using Norvirex.AppDevKit.Query2.BRDevKitQueryCommonDataLib.CommonData;
using System.Globalization;
using System.Linq;

namespace Norvirex.AppDevKit.Query2.StatusMessageResourceLib.StatusMessage
{
    public class LocalStatusMessage : ILocalStatusMessage
    {
        public LocalStatusMessage(DeviceType deviceType, CultureInfo cultureInfo = null)
        {
            this.DeviceType = deviceType;
            // A null culture falls back to the thread's CurrentCulture before it is narrowed.
            this.Culture = this.ConvertCulture(cultureInfo ?? CultureInfo.CurrentCulture);
        }

        public DeviceType DeviceType { get; }
        public CultureInfo Culture { get; }

        public string GetMessage(int statusCode)
        {
            return Properties.Resources.ResourceManager.GetString(this.StatusMessageIdPrefix + statusCode, this.Culture);
        }

        public StatusType GetStatusType(int statusCode)
        {
            try
            {
                // A missing entry gives null and a non-numeric one fails to parse; both exceptions
                // are swallowed and yield Unknown.
                var result = int.Parse(Properties.Resources.ResourceManager.GetString(this.StatusTypePrefix + statusCode));
                switch (result)
                {
                    case 0: return StatusType.Ready;
                    case 1: return StatusType.Warning;
                    case 2: return StatusType.Error;
                    case 3: return StatusType.Suspend;
                    // Any stored value outside 0 to 3 maps to Unknown.
                    default: return StatusType.Unknown;
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return StatusType.Unknown;
        }

        private CultureInfo ConvertCulture(CultureInfo culture)
        {
            if (culture.IsNeutralCulture)
            {
                return culture;
            }

            var exceptionalCultures = new List<string>
            {
                "en-GB",
                "fr-CA",
                "pt-BR",
                "zh-Hant",
                "ja-JP"
            };

            // Names are compared after lowercasing, so "fr-FR" becomes its parent "fr" while
            // "fr-CA" is kept.
            return exceptionalCultures.Select(c => c.ToLower()).Contains(culture.Name.ToLower()) 
                ? culture 
                : culture.Parent;
        }

        private string StatusMessageIdPrefix
        {
            get
            {
                switch (this.DeviceType)
                {
                    case DeviceType.Laser:
                        return "LASER_";
                    case DeviceType.DailySheet:
                        return "DS_";
                }
                // Every device type other than Laser and DailySheet shares the "INK_" entries; for
                // example, Laser with code 5 reads "LASER_5" and "LASER_StatusType_5".
                return "INK_";
            }
        }

        private string StatusTypePrefix => this.StatusMessageIdPrefix + "StatusType_";
    }
}
