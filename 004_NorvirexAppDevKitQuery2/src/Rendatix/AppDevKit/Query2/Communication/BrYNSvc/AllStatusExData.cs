/*
 * Turns one key/value status response, read through the KeyValues base, into a StatusInformation.
 * The response supplies a status code, messages, an array of per-color supply entries, an array of
 * paper tray entries and a numeric status type. Each color entry is wrapped in SubColorInfoData,
 * which reads all its fields in its constructor and builds an ink/toner supply status plus, for
 * the four known colors, a genuine-cartridge status. Each tray entry is wrapped in
 * PaperRemainingAmount in the same way. The caller's DeviceBasicInfo decides the cartridge method
 * and the life-page visibility, and supplies the solution status flag passed into the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Norvirex.AppDevKit.Query2.BRDevKitQueryCommonDataLib.CommonData;
using Norvirex.AppDevKit.Query2.Communication.BrYNSvc;
using Norvirex.AppDevKit.Query2.Device;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;
using Norvirex.AppDevKit.Query2.Device.StatusInfo;


namespace Rendatix.AppDevKit.Query2.Communication.BrYNSvc
{
    /// <summary>
    /// HTTPの RENTANIXQuery.SyncStatusEx に関する定義
    /// </summary>
    internal class AllStatusExData : KeyValues
    {
        //=========================
        //
        //  コンストラクタ
        //
        //=========================
        //set all status ex data from HttpResponse.
        internal AllStatusExData(object obj) : base(obj)
        {

        }

        //=========================
        //
        //  メソッド
        //
        //=========================

        /// <summary>
        /// StatusInformationを作成する
        /// </summary>
        /// <param name="deviceBasicInfo"></param>
        /// <returns></returns>
        internal StatusInformation CreateStatusInformation(DeviceBasicInfo deviceBasicInfo)
        {
            //Status Code
            int iStatusCode = (Int32)GetValue("StatusCode");

            //Status Messase
            String strStatusMessage = GetString("StatusMessage");

            //AdditionalMessage
            String strAdditionalMessage = GetString("AdditionalMessage");

            //Basic status
            StatusType ePrintMode = StatusType.Unknown;

            //Supply
            var colors = GetDynamic("ColorInfoArray");
            // The overall method type stays Unknown until an entry reports a known one. The first
            // entry whose method is not Unknown fixes it. For example, if entry 0 gives Unknown
            // and entry 1 gives SimpleCartridge, the result is SimpleCartridge.
            SuppliesMethodType eSuppliesMethod = SuppliesMethodType.Unknown;
            List<ISupplyStatus> lsSupply = new List<ISupplyStatus>();

            // Each color entry adds one supply status. For Black, Cyan, Magenta and Yellow it also
            // adds a genuine status, so a four-color response yields eight list items before any
            // paper trays.
            for (int i = 0; i < colors.Length; ++i)
            {
                SubColorInfoData inkInfo = new SubColorInfoData(colors[i]);
                // This first result is read only for its MethodType. The instance added to the
                // list comes from the separate CreateSupplyStatus call below.
                InkTonnerSupplyStatus InkTonnerStatus = inkInfo.CreateSupplyStatus(deviceBasicInfo);
                if (eSuppliesMethod == SuppliesMethodType.Unknown)
                {
                    eSuppliesMethod = InkTonnerStatus.MethodType;
                }
                lsSupply.Add(inkInfo.CreateSupplyStatus(deviceBasicInfo));
                // This is null for color codes outside the four mapped colors, so those entries
                // contribute only their supply status.
                SupplyGenuineStatus InkTonnerGenuineStatus = inkInfo.CreateSupplyGenuineStatus();
                if (InkTonnerGenuineStatus != null)
                {
                    lsSupply.Add(InkTonnerGenuineStatus);
                }
            }

            //PaperRemainigAmount
            var papers = GetDynamic("PaperReminingAmountArray");
            // Paper entries are appended after all color entries, which keeps color supplies first
            // in the list.
            for (int i = 0; i < papers.Length; ++i)
            {
                PaperRemainingAmount paperInfo = new PaperRemainingAmount(papers[i]);
                // Trays whose ID maps to PaperTrayType.Unknown, including unrecognised IDs, are
                // left out of the list entirely.
                if (paperInfo.CreateSupplyStatus().PaperTray != PaperTrayType.Unknown)
                {
                    lsSupply.Add(paperInfo.CreateSupplyStatus());
                }
            }

            // Only these four raw status values are translated, with Processing becoming Printing
            // and ENERGYSAVING becoming Sleep. Any other value leaves ePrintMode at Unknown.
            switch (GetValue("StatusType"))
            {
                case (uint)StatusInfo.Query2StatusType.Processing:
                    {
                        ePrintMode = StatusType.Printing;
                    }
                    break;
                case (uint)StatusInfo.Query2StatusType.Ready:
                    {
                        ePrintMode = StatusType.Ready;
                    }
                    break;
                case (uint)StatusInfo.Query2StatusType.Offline:
                    {
                        ePrintMode = StatusType.Offline;
                    }
                    break;
                case (uint)StatusInfo.Query2StatusType.ENERGYSAVING:
                    {
                        ePrintMode = StatusType.Sleep;
                    }
                    break;
                default:
                    {
                    }
                    break;
            }

            //create standerd status
            return new StatusInformation(iStatusCode, strStatusMessage, ePrintMode, eSuppliesMethod, lsSupply, strAdditionalMessage, deviceBasicInfo.SolutionStatusFlag);
        }

        /// <summary>
        /// Supplyの各情報を含んだ情報
        /// </summary>
        internal class SubColorInfoData : KeyValues
        {
            /// <summary>
            /// All numeric fields hold the raw values as read in the constructor and are not
            /// changed afterwards. The create methods and ToString derive everything from them.
            /// </summary>
            private ColorCodeEnum ColorCode;
            private ulong Value;
            private ulong CartridgeValue;
            private ulong SubtankValue;
            private ulong LifePageCountValueIso;
            private ulong LifePageCountMaxIso;
            private ulong LifePageCountDisplayStateIso;
            private ulong LifePageCountValueCoverage;
            private ulong LifePageCountMaxCoverage;
            private ulong LifePageCountDisplayStateCoverage;
            private ulong GenuineCartridgeType;
            private ulong StatusType;
            private string SuppliesModelNumber;

            //
            //  コンストラクタ
            //
            internal SubColorInfoData(object obj) : base(obj)
            {
                // Enum.ToObject accepts any numeric code, even one not declared in ColorCodeEnum.
                // Such a value simply falls to the default branch of each color switch.
                ColorCode = (ColorCodeEnum)System.Enum.ToObject(typeof(ColorCodeEnum), GetValue("ColorCode"));
                Value = GetValue("Value");
                CartridgeValue = GetValue("CartridgeValue");
                SubtankValue = GetValue("SubtankValue");
                LifePageCountValueIso = GetValue("LifePageCountValueIso");
                LifePageCountMaxIso = GetValue("LifePageCountMaxIso");
                LifePageCountDisplayStateIso = GetValue("LifePageCountDisplayStateIso");
                LifePageCountValueCoverage = GetValue("LifePageCountValueCoverage");
                LifePageCountMaxCoverage = GetValue("LifePageCountMaxCoverage");
                LifePageCountDisplayStateCoverage = GetValue("LifePageCountDisplayStateCoverage");
                GenuineCartridgeType = GetValue("GenuineCartridgeType");
                StatusType = GetValue("StatusType");
                SuppliesModelNumber = GetString("SuppliesModelNumber");
            }

            //
            //  メソッド
            //

            internal InkTonnerSupplyStatus CreateSupplyStatus(DeviceBasicInfo deviceBasicInfo)
            {
                // An unmapped color still produces a supply status, just with
                // SuppliesDetailedType.Unknown.
                SuppliesDetailedType eType = SuppliesDetailedType.Unknown;
                switch (ColorCode)
                {
                    case ColorCodeEnum.Black:
                        eType = SuppliesDetailedType.BlackInkToner;
                        break;
                    case ColorCodeEnum.Cyan:
                        eType = SuppliesDetailedType.CyanInkToner;
                        break;
                    case ColorCodeEnum.Magenta:
                        eType = SuppliesDetailedType.MagentaInkToner;
                        break;
                    case ColorCodeEnum.Yellow:
                        eType = SuppliesDetailedType.YellowInkToner;
                        break;
                    default:
                        {
                        }
                        break;
                }
                SuppliesMethodType eMethod = SuppliesMethodType.Unknown;
                // The method is Unknown unless the device enables simple cartridges. When it does,
                // a SubtankValue of 0xFFFFFFFF downgrades the method to Cartridge. That case
                // returns the plain InkTonnerSupplyStatus below instead of a
                // SimpleCartridgeStatus.
                if (deviceBasicInfo.SimpleCartridgeEnable)
                {
                    eMethod = SuppliesMethodType.SimpleCartridge;
                    if (SubtankValue == 0xFFFFFFFF)
                    {
                        eMethod = SuppliesMethodType.Cartridge;
                    }
                }
                var SupplyInfo = new SuppliesBaseInformation(SuppliesType.Ink_Toner, eType, eMethod, SuppliesModelNumber);

                // The raw supply state maps one-to-one onto the public type, with OK becoming
                // Ready. Unmatched values stay Unknown.
                SuppliesStatusType eStatus = SuppliesStatusType.Unknown;
                switch (StatusType)
                {
                    case (ulong)SuppliesStatusInternalType.Offline:
                        eStatus = SuppliesStatusType.Offline;
                        break;

                    case (ulong)SuppliesStatusInternalType.OK:
                        eStatus = SuppliesStatusType.Ready;
                        break;

                    case (ulong)SuppliesStatusInternalType.NearEmpty:
                        eStatus = SuppliesStatusType.NearEmpty;
                        break;

                    case (ulong)SuppliesStatusInternalType.NoCartridge:
                        eStatus = SuppliesStatusType.NoCartridge;
                        break;

                    case (ulong)SuppliesStatusInternalType.CartridgeError:
                        eStatus = SuppliesStatusType.CartridgeError;
                        break;
                    default:
                        {
                        }
                        break;
                }

                //ISO,カバレッジ計算中
                var iso = new LifePageStatus(deviceBasicInfo.LifePageCountVisible, (int)LifePageCountMaxIso, (int)LifePageCountValueIso, IsLowLifePage(LifePageCountValueIso, LifePageCountMaxIso, LifePageCountDisplayStateIso));
                // ISO and coverage life-page counts are built the same way. Their max and value
                // are truncated to int, visibility comes from the device, and the low flag comes
                // from IsLowLifePage.
                var coverage = new LifePageStatus(deviceBasicInfo.LifePageCountVisible, (int)LifePageCountMaxCoverage, (int)LifePageCountValueCoverage, IsLowLifePage(LifePageCountValueCoverage, LifePageCountMaxCoverage, LifePageCountDisplayStateCoverage));
                // Only simple cartridges carry separate cartridge and subtank remaining amounts,
                // each expressed out of 100. The overall Value is also reported against a maximum
                // of 100 in both return paths.
                if (eMethod == SuppliesMethodType.SimpleCartridge)
                {
                    var Cartridge = new InkTonnerRemainInformation((int)CartridgeValue, 100);
                    var Subtank = new InkTonnerRemainInformation((int)SubtankValue, 100);

                    return new SimpleCartridgeStatus(SupplyInfo, eStatus, 100, (int)Value, Cartridge, Subtank, iso, coverage);
                }
                return new InkTonnerSupplyStatus(SupplyInfo, eStatus, 100, (int)Value, iso, coverage);
            }
            /// <summary>
            /// A count is treated as low when the display state is DISP_NEARLY, or when the value
            /// or max turns negative after the unchecked cast to Int32.
            /// </summary>
            private bool IsLowLifePage(ulong ulValue, ulong ulMax, ulong state)
            {
                // The cast keeps the low 32 bits. For example, 0xFFFFFFFF becomes -1 and makes the
                // result true even when the state is not DISP_NEARLY.
                int ivalue = (Int32)ulValue;
                int imax = (Int32)ulMax;
                if (ivalue < 0 || imax < 0)
                {
                    return true;
                }
                if (state == (ulong)LifePageCountDisplayStateType.DISP_NEARLY)
                {
                    return true;
                }
                return false;
            }
            internal SupplyGenuineStatus CreateSupplyGenuineStatus()
            {
                // Genuine status exists only for the four mapped colors. Any other code returns
                // null, which the caller checks before adding.
                SupplyGenuineColorType eType;
                switch (ColorCode)
                {
                    case ColorCodeEnum.Black:
                        eType = SupplyGenuineColorType.Black;
                        break;
                    case ColorCodeEnum.Cyan:
                        eType = SupplyGenuineColorType.Cyan;
                        break;
                    case ColorCodeEnum.Magenta:
                        eType = SupplyGenuineColorType.Magenta;
                        break;
                    case ColorCodeEnum.Yellow:
                        eType = SupplyGenuineColorType.Yellow;
                        break;
                    default:
                        {
                            return null;
                        }
                }
                // The raw genuine-cartridge code is cast through int straight into
                // SupplyGenuineType with no range check.
                var eGenuNineType = (SupplyGenuineType)(int)GenuineCartridgeType;

                // When the cartridge is offline, missing or in error, the reported genuine type is
                // overridden with NonSpecified. In the other states the raw value is kept.
                if ((StatusType == (ulong)SuppliesStatusInternalType.Offline) ||
                    (StatusType == (ulong)SuppliesStatusInternalType.NoCartridge) ||
                    (StatusType == (ulong)SuppliesStatusInternalType.CartridgeError))
                {
                    eGenuNineType = SupplyGenuineType.NonSpecified;
                }

                return new SupplyGenuineStatus(eType, eGenuNineType);
            }

            /// <summary>
            /// The output contains one indented line per numeric field after a ColorInfo header.
            /// SuppliesModelNumber is not included.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();

                sb.AppendLine("    ColorInfo");
                sb.AppendLine(string.Format("      {0} : {1}", "ColorCode", ColorCode));
                sb.AppendLine(string.Format("      {0} : {1}", "Value", Value));
                sb.AppendLine(string.Format("      {0} : {1}", "CartridgeValue", CartridgeValue));
                sb.AppendLine(string.Format("      {0} : {1}", "SubtankValue", SubtankValue));
                sb.AppendLine(string.Format("      {0} : {1}", "LifePageCountValueIso", LifePageCountValueIso));
                sb.AppendLine(string.Format("      {0} : {1}", "LifePageCountMaxIso", LifePageCountMaxIso));
                sb.AppendLine(string.Format("      {0} : {1}", "LifePageCountDisplayStateIso", LifePageCountDisplayStateIso));
                sb.AppendLine(string.Format("      {0} : {1}", "LifePageCountValueCoverage", LifePageCountValueCoverage));
                sb.AppendLine(string.Format("      {0} : {1}", "LifePageCountMaxCoverage", LifePageCountMaxCoverage));
                sb.AppendLine(string.Format("      {0} : {1}", "LifePageCountDisplayStateCoverage", LifePageCountDisplayStateCoverage));
                sb.AppendLine(string.Format("      {0} : {1}", "GenuineCartridgeType", GenuineCartridgeType));
                sb.AppendLine(string.Format("      {0} : {1}", "StatusType", StatusType));
                return sb.ToString();
            }

            //  列挙型
            private enum ColorCodeEnum
            {
                /// <summary>
                /// These are the raw ColorCode numbers expected in each color entry. None, or any
                /// unlisted code, takes the default branches: the supply type is Unknown and no
                /// genuine status is created.
                /// </summary>
                None = 0,
                Black = 161,
                Cyan = 162,
                Magenta = 163,
                Yellow = 164,
            }
        }
        /// <summary>
        /// Wraps one element of the paper remaining-amount array, reading its three values once in
        /// the constructor.
        /// </summary>
        internal class PaperRemainingAmount : KeyValues
        {
            //Paper Remaining Amount
            private readonly ulong PaperRemainingAmountID;
            /// <summary>
            /// The stored value is later truncated to int and reported against a maximum of 100.
            /// </summary>
            private readonly ulong PaperRemainingAmountValue;
            private readonly ulong PaperRemainingAmountEnable;


            /// <summary>
            /// デバッグ用
            /// </summary>
            /// <returns></returns>
            public override String ToString()
            {
                // Produces an indented, line-per-field dump that matches the layout of
                // SubColorInfoData.ToString.
                var sb = new StringBuilder();

                sb.AppendLine("    PaperRemainingAmount");
                sb.AppendLine(String.Format("      {0} : {1}", "PaperRemainingAmountID", PaperRemainingAmountID));
                sb.AppendLine(String.Format("      {0} : {1}", "PaperRemainingAmountValue", PaperRemainingAmountValue));
                sb.AppendLine(String.Format("      {0} : {1}", "PaperRemainingAmountEnable", PaperRemainingAmountEnable));
                return sb.ToString();
            }

            //set all paper status from HttpResponse.
            internal PaperRemainingAmount(object obj) : base(obj)
            {
                // The lookup keys are spelled "PaperReminingAmount…", matching the response keys.
                // They must stay exactly as written for the values to be found.
                PaperRemainingAmountID = GetValue("PaperReminingAmountID");
                PaperRemainingAmountValue = GetValue("PaperReminingAmountValue");
                PaperRemainingAmountEnable = GetValue("PaperReminingAmountEnable");
            }

            internal PaperSupplyStatus CreateSupplyStatus()
            {
                PaperTrayType TrayType = PaperTrayType.Unknown;
                // Tray1 to Tray6 map to PaperTray1 to PaperTray6. The Unknown ID and any other
                // value give PaperTrayType.Unknown, which CreateStatusInformation uses to drop the
                // entry.
                switch (PaperRemainingAmountID)
                {
                    case (ulong)PaperTrayInternalType.Unknown:
                        TrayType = PaperTrayType.Unknown;
                        break;
                    case (ulong)PaperTrayInternalType.Tray1:
                        TrayType = PaperTrayType.PaperTray1;
                        break;
                    case (ulong)PaperTrayInternalType.Tray2:
                        TrayType = PaperTrayType.PaperTray2;
                        break;
                    case (ulong)PaperTrayInternalType.Tray3:
                        TrayType = PaperTrayType.PaperTray3;
                        break;
                    case (ulong)PaperTrayInternalType.Tray4:
                        TrayType = PaperTrayType.PaperTray4;
                        break;
                    case (ulong)PaperTrayInternalType.Tray5:
                        TrayType = PaperTrayType.PaperTray5;
                        break;
                    case (ulong)PaperTrayInternalType.Tray6:
                        TrayType = PaperTrayType.PaperTray6;
                        break;
                    default:
                        {
                        }
                        break;
                }

                // A new PaperSupplyStatus is built on every call, so each call returns a separate
                // instance.
                var info = new PaperSupplyStatus(TrayType, 100, (int)PaperRemainingAmountValue);
                return info;

            }
        }
    }
}
