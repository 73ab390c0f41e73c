using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using EasySetup.Core.Log;

namespace EasySetup.Core.SupportWebSite
{
    /// <summary>
    /// Root of the download list of one product: one Type1Info per software package.
    /// </summary>
    [XmlRoot("DownloadInfo")]
    public class DownloadInfo
    {
        [XmlArray("Type1List")]
        [XmlArrayItem("Type1Info")]
        public List<Type1Info> Type1List { get; set; }

        /// <summary>
        /// On a parse failure this logs and returns an empty list, as ProductInfo does.
        /// </summary>
        public static DownloadInfo Deserialize(Stream stream)
        {
            try
            {
                using (var streamReader = new StreamReader(stream, Encoding.UTF8))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(DownloadInfo));
                    var result = serializer.Deserialize(streamReader) as DownloadInfo;
                    DebugLog.WriteLog("Perform serialization of DownloadInfo", DebugLog.LogTypeTrace, result);
                    return result;
                }
            }
            catch (Exception e)
            {
                DebugLog.WriteLog("Failed to deserialize DownloadInfo.", DebugLog.LogTypeCritical, e);
                return new DownloadInfo { Type1List = new List<Type1Info>() };
            }
        }

        public static DownloadInfo Deserialize(string filePath)
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return Deserialize(fs);
            }
        }
    }

    /// <summary>
    /// One package of the download list: its software ID and its files per language.
    /// </summary>
    public class Type1Info
    {
        [XmlElement("SoftwareID")]
        public string SoftwareIDValue { get; set; }

        /// <summary>
        /// Null or unrecognised text gives Undefined.
        /// </summary>
        [XmlIgnore]
        public SoftwareID SoftwareID => Enum.TryParse(SoftwareIDValue, out SoftwareID id) ? id : SoftwareID.Undefined;

        [XmlArray("FileLanguageList")]
        [XmlArrayItem("FileLanguageInfo")]
        public List<FileLanguageInfo> FileLanguageList { get; set; }

        /// <summary>
        /// The first file marked Default, or null when none is.
        /// </summary>
        public FileLanguageInfo GetDefaultFileLanguageInfo()
        {
            return FileLanguageList?.FirstOrDefault(e => e.IsDefault);
        }
    }

    public class FileLanguageInfo
    {
        [XmlAttribute("Default")]
        public bool IsDefault { get; set; }

        [XmlElement("Language")]
        public string Language { get; set; }

        [XmlElement("URL")]
        public string URL { get; set; }
    }
}
