using EasySetup.Core;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace EasySetup.App.Data
{
    /// <summary>
    /// Reads what the extracted full package says about a model from its "ModelInfo.xml" (at the
    /// package root or below it):
    /// &lt;Models&gt;&lt;Model Name="MFC-X" DeviceType="Inkjet_FB" DeviceClass="HT" SeriesID="S1"
    /// ButtonRegistration="true" MobileApp="true" Lot4="Lot4"/&gt;&lt;/Models&gt;.
    /// DeviceType and DeviceClass are the Core enum names; Lot4 is a folder of the package holding one
    /// document per language, named by the language's full-package suffix ("usa.pdf"), English (US)
    /// when the language has none. A model or file that is not there gives the defaults.
    /// </summary>
    public class FullPackageAnalyzeService
    {
        private const string ModelInfoFileName = "ModelInfo.xml";
        private readonly string extractedRootDirectoryPath;

        public FullPackageAnalyzeService(string extractedRootDirectoryPath)
        {
            this.extractedRootDirectoryPath = extractedRootDirectoryPath;
        }

        public FullPackageModelInfo GetFullPackageModelInfo(string modelName, AppLangID langID)
        {
            var info = new FullPackageModelInfo { Lot4FilePath = string.Empty };
            var file = Directory.Exists(extractedRootDirectoryPath)
                ? Directory.GetFiles(extractedRootDirectoryPath, ModelInfoFileName, SearchOption.AllDirectories).FirstOrDefault()
                : null;
            if (file == null)
            {
                return info;
            }
            var model = XDocument.Load(file).Root?.Elements("Model")
                .FirstOrDefault(e => string.Equals((string)e.Attribute("Name"), modelName, StringComparison.OrdinalIgnoreCase));
            if (model == null)
            {
                return info;
            }
            Enum.TryParse((string)model.Attribute("DeviceType"), out DeviceType deviceType);
            Enum.TryParse((string)model.Attribute("DeviceClass"), out DeviceClass deviceClass);
            info.DeviceType = deviceType;
            info.DeviceClass = deviceClass;
            info.SeriesID = (string)model.Attribute("SeriesID") ?? string.Empty;
            info.ButtonRegistrationAvailability = (bool?)model.Attribute("ButtonRegistration") ?? false;
            info.MobileAppAvailability = (bool?)model.Attribute("MobileApp") ?? false;
            var lot4 = (string)model.Attribute("Lot4");
            if (!string.IsNullOrEmpty(lot4))
            {
                var folder = Path.Combine(Path.GetDirectoryName(file), lot4);
                info.Lot4FilePath = new[] { langID, AppLangID.English_UnitedStates }
                    .Select(l => Path.Combine(folder, AppLangService.GetFullPackageLangDatFileSuffixName(l) + ".pdf"))
                    .FirstOrDefault(File.Exists) ?? string.Empty;
            }
            return info;
        }
    }
}
