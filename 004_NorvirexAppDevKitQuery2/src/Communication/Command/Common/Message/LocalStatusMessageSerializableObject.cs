using System.Runtime.Serialization;
using Norvirex.AppDevKit.Common;
using Norvirex.AppDevKit.Query2.BRDevKitQueryCommonDataLib.CommonData;

namespace Norvirex.AppDevKit.Query2.Communication.Command.Common.Message
{
    /// <summary>
    /// LocalStatusMessageを保存するためのオブジェクト
    /// </summary>
    [DataContract]
    public class LocalStatusMessageSerializableObject : SerializableObject
    {
        /// <summary>
        /// 作成したLocalStatusMessageのクラス名
        /// </summary>
        [DataMember]
        public string ClassName { get; set; }

        /// <summary>
        /// 符号本文の暗号が使用されるデバイスのタイプ
        /// </summary>
        [DataMember]
        public DeviceType DeviceType { get; set; }

        /// <summary>
        /// LocalStatusMessageで使用されたCultureInfo
        /// </summary>
        [DataMember]
        public System.Globalization.CultureInfo CultureInfo { get; set; }
    }
}
