/*
 * Looks up USB printers, scanners and a bridge interface in the Windows device tree. It uses
 * SetupAPI and configuration-manager calls, or UsbDeviceTree when UsesBusStandIn is set.
 * GetMatchedDeviceInstanceList returns root device nodes whose instance ID contains the given
 * vendor and product text. The other public methods take such a root and walk its direct children
 * (first child, then siblings) to find a usbprint child, a usbscan or MI_01 child, or a child
 * whose interface GUID marks the bridge. ReenumerationBridgeDevice removes matching bridge nodes,
 * re-enumerates their parents and polls until the bridge reappears. Native answers travel in
 * CMResult as a CR code plus a boxed value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Win32;
using Norvirex.Platform.Win32;

namespace EasySetup.Core.DeviceSearching
{
    /// <summary>
    /// SetupDiによるデバイス情報取得サービス
    /// </summary>
    public class SetupDiService
    {
        /// <summary>
        /// SetupAPI, the device registry and System.Printing are Windows only; elsewhere the USB bus's
        /// stand-in (Norvirex.Platform.Win32.UsbDeviceTree) answers for them.
        /// </summary>
        internal static readonly bool UsesBusStandIn = Environment.OSVersion.Platform != PlatformID.Win32NT;

        #region Native method
        /// <summary>
        /// SetupDi native method
        /// </summary>
        private static class NativeMethods
        {
            #region Windows function
            /// <summary>
            /// デバイス情報の一覧を返す
            /// </summary>
            /// <param name="ClassGuid">センしたいデバイスクラスのGuid（NULLで全クラス）</param>
            /// <param name="Enumerator">センしたいデバイスのインスタンスID（例：USBのみ検出する場合はUSB）</param>
            /// <param name="hwndParent">親ウィンドウのハンドル</param>
            /// <param name="Flags">フラグの組み合わせ</param>
            /// <returns>最終的に不要になったデバイス情報セットのハンドル</returns>
            [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, [MarshalAs(UnmanagedType.LPTStr)] string Enumerator, IntPtr hwndParent, UInt32 Flags);

            /// <summary>
            /// デバイスループ処理での情報取得
            /// </summary>
            /// <param name="deviceInfoSet">最終的に不要になったデバイス情報セットのハンドル</param>
            /// <param name="MemberIndex">取得したいデバイス情報のインデックス（0で一番最初のデバイス情報）</param>
            /// <param name="deviceInfoData">デバイス情報</param>
            /// <returns>成功/失敗</returns>
            [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint MemberIndex, ref SP_DEVINFO_DATA deviceInfoData);

            /// <summary>
            /// デバイスレジストリの情報取得
            /// </summary>
            /// <param name="deviceInfoSet">不要になったデバイス情報セットのハンドル</param>
            /// <param name="deviceInfoData">デバイス情報</param>
            /// <param name="property">プロパティ</param>
            /// <param name="propertyRegDataType">プロパティをマークしたタイプ</param>
            /// <param name="propertyBuffer">プロパティを受け取る変数へのポインタ</param>
            /// <param name="propertyBufferSize">プロパティ受け取る変数のサイズ</param>
            /// <param name="requiredSize">プロパティ受け取る変数に必要なサイズ</param>
            /// <returns>成功/失敗</returns>
            [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern bool SetupDiGetDeviceRegistryProperty(
                IntPtr deviceInfoSet,
                ref SP_DEVINFO_DATA deviceInfoData,
                uint property,
                out uint propertyRegDataType,
                IntPtr propertyBuffer,
                uint propertyBufferSize,
                out uint requiredSize);

            /// <summary>
            /// デバイスノードの子デバイスノード取得
            /// </summary>
            /// <param name="pdnDevInst">子デバイスノード</param>
            /// <param name="dnDevInst">親デバイスノード（GetDeviceInstanceIDの返却値）</param>
            /// <param name="ulFlags">未使用（0を固定で渡す）</param>
            /// <returns>結果（CRエラーコードを含む）</returns>
            [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int CM_Get_Child(out uint pdnDevInst, uint dnDevInst, int ulFlags);

            /// <summary>
            /// デバイスノードの親デバイスノード取得
            /// </summary>
            /// <param name="pdnDevInst">親デバイスノード</param>
            /// <param name="dnDevInst">子デバイスノード</param>
            /// <param name="ulFlags">未使用（0を固定で渡す）</param>
            /// <returns>結果（CRエラーコードを含む）</returns>
            [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int CM_Get_Parent(out uint pdnDevInst, uint dnDevInst, int ulFlags);

            /// <summary>
            /// デバイスノードの兄弟デバイスノード
            /// </summary>
            /// <param name="pdnDevInst">兄弟デバイスノード</param>
            /// <param name="dnDevInst">デバイスノード</param>
            /// <param name="ulFlags">未使用（0を固定で渡す）</param>
            /// <returns>結果（CRエラーコードを含む）</returns>
            [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int CM_Get_Sibling(out uint pdnDevInst, uint dnDevInst, int ulFlags);

            /// <summary>
            /// デバイスノードのデバイスインスタンスID取得
            /// </summary>
            /// <param name="dnDevInst">デバイスノード</param>
            /// <param name="Buffer">デバイスインスタンスIDを受けるバッファ</param>
            /// <param name="BufferLen">第２引数のバッファのサイズ</param>
            /// <param name="ulFlags">未使用（0を固定で渡す）</param>
            /// <returns>結果（CRエラーコードを含む）</returns>
            [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int CM_Get_Device_ID(uint dnDevInst, IntPtr Buffer, int BufferLen, int ulFlags);

            /// <summary>
            /// レジストリのプロパティ取得
            /// </summary>
            /// <param name="dnDevInst">デバイスノード</param>
            /// <param name="property">プロパティ</param>
            /// <param name="pulRegDataType">プロパティのタイプ</param>
            /// <param name="buffer">プロパティ</param>
            /// <param name="length">プロパティのサイズ／または必要なサイズ</param>
            /// <param name="flags">フラグ</param>
            /// <returns>結果（CRエラーコードを含む）</returns>
            [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int CM_Get_DevNode_Registry_Property(uint dnDevInst, uint property, out RegistryValueKind pulRegDataType, IntPtr buffer, ref uint length, uint flags);

            /// <summary>
            /// デバイスを再列挙する
            /// </summary>
            /// <param name="dnDevInst">デバイスノード</param>
            /// <param name="ulFlags">再列挙フラグ</param>
            /// <param name="hMachine">マシンハンドル</param>
            /// <returns>結果（CRエラーコードを含む）</returns>
            [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int CM_Reenumerate_DevNode_Ex(uint dnDevInst, uint ulFlags, IntPtr hMachine);

            /// <summary>
            /// Device node を削除する
            /// </summary>
            /// <param name="deviceInfoSet">DeviceInfoセットハンドル</param>
            /// <param name="deviceInfoData">DeviceInfo情報</param>
            /// <returns>結果</returns>
            [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern bool SetupDiRemoveDevice(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData);

            /// <summary>
            /// デバイス情報セットを破棄する
            /// </summary>
            /// <param name="deviceInfoSet">DeviceInfoセットハンドル</param>
            /// <returns>結果</returns>
            [DllImport("setupapi.dll", SetLastError = true)]
            public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);
            #endregion

            #region Windows structure
            /// <summary>
            /// デバイス情報
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            public struct SP_DEVINFO_DATA
            {
                /// <summary>
                /// cbSize must hold Marshal.SizeOf of this struct before the first
                /// SetupDiEnumDeviceInfo call, or the call fails. That is why callers set it right
                /// after creating the struct.
                /// </summary>
                public uint cbSize;
                public Guid ClassGuid;
                /// <summary>
                /// DevInst is the device node value that every CM_* wrapper in this class takes as
                /// its uint argument, and the value the listing returns.
                /// </summary>
                public uint DevInst;
                public IntPtr Reserved;
            }
            #endregion

            #region Wrapped result with native result
            /// <summary>
            /// Native の結果情報
            /// </summary>
            public class CMResult
            {
                /// <summary>
                /// エラーコード
                /// </summary>
                public CrPrefixedErrorCode ErrorCode { get; }

                /// <summary>
                /// 返却値
                /// </summary>
                public object Value { get; }

                /// <summary>
                /// Native結果情報を生成
                /// </summary>
                /// <param name="errorCode">エラーコード</param>
                /// <param name="value">返却値</param>
                public CMResult(CrPrefixedErrorCode errorCode, object value)
                {
                    ErrorCode = errorCode;
                    Value = value;
                }
            }
            #endregion

            #region SetupDi constant that related to USB

            /// <summary>
            /// 列挙するのデバイス情報種別
            /// </summary>
            public static class SetupDiEnumrator
            {
                /// <summary>
                /// Enumerator strings for SetupDiGetClassDevs. USB limits the set to devices under
                /// the USB enumerator, which is what the re-enumeration scan asks for.
                /// </summary>
                public const string USB = "USB";
                public const string LPTENUM = "LPTENUM";
            }

            /// <summary>
            /// The flags combine. The listing passes PRESENT with DEVICEINTERFACE, so its GUID is
            /// read as a device interface class. Re-enumeration passes PRESENT with ALLCLASSES, so
            /// its empty GUID is ignored.
            /// </summary>
            [Flags]
            public enum DiGetClassFlags : uint
            {
                DIGCF_DEFAULT = 0x00000001,
                DIGCF_PRESENT = 0x00000002,
                DIGCF_ALLCLASSES = 0x00000004,
                DIGCF_PROFILE = 0x00000008,
                DIGCF_DEVICEINTERFACE = 0x00000010,
            }

            /// <summary>
            /// デバイスドライバの各プロパティのマクロ定義
            /// </summary>
            public enum CMDeviceRegistryPropertyEnum : uint
            {
                /// <summary>
                /// These are passed as the property argument of CM_Get_DevNode_Registry_Property;
                /// this class reads SERVICE and DEVICEDESC.
                /// </summary>
                CM_DRP_DEVICEDESC = 0x00000001,
                CM_DRP_HARDWAREID = 0x00000002,
                CM_DRP_SERVICE = 0x00000005,
                CM_DRP_CLASS = 0x00000008,
                CM_DRP_CLASSGUID = 0x00000009,
                CM_DRP_DRIVER = 0x0000000A,
            }

            /// <summary>
            /// エラーコード
            /// </summary>
            public enum CrPrefixedErrorCode
            {
                /// <summary>
                /// Native int results are cast straight into this enum, so the numbering must match
                /// the CR codes. After an alias, numbering resumes from the alias's value. Example:
                /// CR_INVALID_DEVNODE and CR_INVALID_DEVINST are both 5, CR_INVALID_RES_DES is 6,
                /// and the count reaches CR_BUFFER_SMALL at 26. Inserting or removing a member
                /// would shift every later code.
                /// </summary>
                CR_SUCCESS = 0,
                CR_DEFAULT,
                CR_OUT_OF_MEMORY,
                CR_INVALID_POINTER,
                CR_INVALID_FLAG,
                CR_INVALID_DEVNODE,
                CR_INVALID_DEVINST = CR_INVALID_DEVNODE,
                CR_INVALID_RES_DES,
                CR_INVALID_LOG_CONF,
                CR_INVALID_ARBITRATOR,
                CR_INVALID_NODELIST,
                CR_DEVNODE_HAS_REQS,
                CR_DEVINST_HAS_REQS = CR_DEVNODE_HAS_REQS,
                CR_INVALID_RESOURCEID,
                CR_DLVXD_NOT_FOUND,
                /// <summary>
                /// CR_NO_SUCH_DEVNODE (13) is also what StandInResult reports for a node
                /// UsbDeviceTree does not find.
                /// </summary>
                CR_NO_SUCH_DEVNODE,
                CR_NO_SUCH_DEVINST = CR_NO_SUCH_DEVNODE,
                CR_NO_MORE_LOG_CONF,
                CR_NO_MORE_RES_DES,
                CR_ALREADY_SUCH_DEVNODE,
                CR_ALREADY_SUCH_DEVINST = CR_ALREADY_SUCH_DEVNODE,
                CR_INVALID_RANGE_LIST,
                CR_INVALID_RANGE,
                CR_FAILURE,
                CR_NO_SUCH_LOGICAL_DEV,
                CR_CREATE_BLOCKED,
                CR_NOT_SYSTEM_VM,
                CR_REMOVE_VETOED,
                CR_APM_VETOED,
                CR_INVALID_LOAD_TYPE,
                CR_BUFFER_SMALL,
                CR_NO_ARBITRATOR,
                CR_NO_REGISTRY_HANDLE,
                CR_REGISTRY_ERROR,
                CR_INVALID_DEVICE_ID,
                CR_INVALID_DATA,
                CR_INVALID_API,
                CR_DEVLOADER_NOT_READY,
                CR_NEED_RESTART,
                CR_NO_MORE_HW_PROFILES,
                CR_DEVICE_NOT_THERE,
                CR_NO_SUCH_VALUE,
                CR_WRONG_TYPE,
                CR_INVALID_PRIORITY,
                CR_NOT_DISABLEABLE,
                CR_FREE_RESOURCES,
                CR_QUERY_VETOED,
                CR_CANT_SHARE_IRQ,
                CR_NO_DEPENDENT,
                CR_SAME_RESOURCES,
                CR_NO_SUCH_REGISTRY_KEY,
                CR_INVALID_MACHINENAME,
                CR_REMOTE_COMM_FAILURE,
                CR_MACHINE_UNAVAILABLE,
                CR_NO_CM_SERVICES,
                CR_ACCESS_DENIED,
                CR_CALL_NOT_IMPLEMENTED,
                CR_INVALID_PROPERTY,
                CR_DEVICE_INTERFACE_ACTIVE,
                CR_NO_SUCH_DEVICE_INTERFACE,
                CR_INVALID_REFERENCE_STRING,
                CR_INVALID_CONFLICT_LIST,
                CR_INVALID_INDEX,
                CR_INVALID_STRUCTURE_SIZE,
            }

            /// <summary>
            /// 再列挙フラグ(CM_Reenumerate_DevNode_Ex.ulFlags)
            /// </summary>
            public enum ReenumrateFlags : uint
            {
                /// <summary>
                /// そのデバイスノードだけを再列挙
                /// </summary>
                CM_REENUMERATE_NORMAL = 0x00000000,
                /// <summary>
                /// デバイスを再列挙し、システムに新しいドライバをロードするすべての呼び出しが完了するまで返さない
                /// </summary>
                CM_REENUMERATE_SYNCHRONOUS = 0x00000001,
                /// <summary>
                /// 直前に呼ばれたデバイス削除で削除処理が指示されているドライバが対象
                /// </summary>
                CM_REENUMERATE_RETRY_INSTALLATION = 0x00000002,
                /// <summary>
                /// デバイスを再列挙し、新しくロードされたドライバが完了するまで返さない
                /// </summary>
                CM_REENUMERATE_ASYNCHRONOUS = 0x00000004,
            }


            /// <summary>
            /// 定数
            /// </summary>
            public static readonly int INVALID_HANDLE_VALUE = -1;
            /// <summary>
            /// The same number serves as the AllocHGlobal byte count and as the buffer length
            /// passed to CM_Get_Device_ID.
            /// </summary>
            public static readonly int MAX_SIZE = 1024;
            /// <summary>
            /// Parsed into a Guid for the listing's SetupDiGetClassDevs call, where
            /// DIGCF_DEVICEINTERFACE makes it an interface class.
            /// </summary>
            public static readonly string GUID_USB_DEVICE_INTERFACE_CLASS = "{A5DCBF10-6530-11D2-901F-00C04FB951ED}"; // USB Device Inteface GUID
            #endregion
        }

        #endregion

        #region Constant
        /// <summary>
        /// USBプリンタドライバのサービス名
        /// </summary>
        private const string REG_VALUE_USBPRINT_SERVICE = "usbprint";
        /// <summary>
        /// USBスキャンドライバのサービス名
        /// </summary>
        private const string REG_VALUE_USBSCAN_SERVICE = "usbscan";
        /// <summary>
        /// デバイスのデバイスインターフェースグループのGUIDキー
        /// </summary>
        private const string REG_KEY_DEVICEIF_GUID = "DeviceInterfaceGUID";
        /// <summary>
        /// デバイスのデバイスインターフェースグループのGUIDキー（マルチ値）
        /// </summary>
        private const string REG_KEY_DEVICEIF_GUIDS = "DeviceInterfaceGUIDs";
        /// <summary>
        /// Httpto USBドライバの記述
        /// </summary>
        private const string REG_VALUE_HTTP_USB_BRIDGE_DEVICEDESC = "Contoso HttpToUsbBridge Port";
        /// <summary>
        /// Httpto USBドライバのサービス名
        /// </summary>
        private const string REG_VALUE_HTTP_USB_BRIDGE_SERVICE = "WinUSB";
        /// <summary>
        /// Httpto USBドライバのデバイスインターフェイスGUID
        /// </summary>
        private const string REG_VALUE_HTTP_USB_BRIDGE_DEVICEIF_GUID = @"{1f3c350a-9158-4e2b-942a-34476689d778}";


        /// <summary>
        /// In a composite USB device's instance ID, MI_ marks an interface child. MI_01 selects
        /// interface 01 as the scanner fallback.
        /// </summary>
        private const string DEV_ID_MI_01 = "MI_01";
        private const string DEV_ID_MI = "MI_";
        #endregion

        #region デバイスリスト取得
        /// <summary>
        /// ベンダIDプロダクトIDに該当するデバイス情報リストを取得
        /// </summary>
        /// <param name="vendorID">ベンダID</param>
        /// <param name="productID">プロダクトID</param>
        /// <returns>ベンダIDとプロダクトIDに該当するデバイス情報リスト</returns>
        /// <remarks>
        /// vendorIDがNULLの場合は全件、productIDがNULLの場合はvendorIDで指定したベンダの全件を返却
        /// </remarks>
        public static List<UInt32> GetMatchedDeviceInstanceList(string vendorID = null, string productID = null)
        {
            // When UsesBusStandIn is set, the same case-insensitive substring filter runs over
            // UsbDeviceTree's present devices, and the instance ID is fetched separately for each
            // of the two tests.
            if (UsesBusStandIn)
            {
                return UsbDeviceTree.PresentDevices().Where(devInst =>
                    (string.IsNullOrEmpty(vendorID) || GetDeviceInstanceIDString(devInst).IndexOf(vendorID, StringComparison.OrdinalIgnoreCase) >= 0)
                    && (string.IsNullOrEmpty(productID) || GetDeviceInstanceIDString(devInst).IndexOf(productID, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            }
            // With no enumerator string, the set covers present devices on any bus that expose
            // this interface class.
            var usbClassGuid = new Guid(NativeMethods.GUID_USB_DEVICE_INTERFACE_CLASS);
            var flags =
                NativeMethods.DiGetClassFlags.DIGCF_PRESENT | NativeMethods.DiGetClassFlags.DIGCF_DEVICEINTERFACE;

            var deviceInfoSet = NativeMethods.SetupDiGetClassDevs(ref usbClassGuid, null, IntPtr.Zero, (uint)flags);
            if (!deviceInfoSet.Equals(NativeMethods.INVALID_HANDLE_VALUE))
            {
                var deviceInfoData = new NativeMethods.SP_DEVINFO_DATA();
                // One struct is overwritten at every index, so DevInst must be copied out, as Add
                // does, before the next call.
                deviceInfoData.cbSize = (UInt32)Marshal.SizeOf(deviceInfoData);

                List<UInt32> devInstList = new List<UInt32>();

                // Enumeration ends at the first index SetupDiEnumDeviceInfo rejects, one past the
                // last device in the set.
                for (uint memberIndex = 0; NativeMethods.SetupDiEnumDeviceInfo(deviceInfoSet, memberIndex, ref deviceInfoData); memberIndex++)
                {
                    // A device whose ID cannot be read, or whose ID is empty, is skipped and the
                    // scan goes on.
                    var res = GetDeviceInstanceID(deviceInfoData.DevInst);
                    if (res.ErrorCode != NativeMethods.CrPrefixedErrorCode.CR_SUCCESS)
                        continue;
                    var devInstIDStr = res.Value as string;
                    if (string.IsNullOrEmpty(devInstIDStr))
                        continue;

                    // ベンダID
                    if (!string.IsNullOrEmpty(vendorID)
                        && devInstIDStr.IndexOf(vendorID, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        // The filter is a case-insensitive substring test on the whole ID.
                        // Example: vendorID "VID_1234" matches "USB\VID_1234&PID_0001\SN1", and a
                        // bare "1234" would also match that text inside the PID or serial.
                        continue;
                    }
                    // プロダクトID
                    if (!string.IsNullOrEmpty(productID)
                        && devInstIDStr.IndexOf(productID, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }

                    // リストに追加
                    devInstList.Add(deviceInfoData.DevInst);
                }

                // The device info set is destroyed here before the list is returned.
                NativeMethods.SetupDiDestroyDeviceInfoList(deviceInfoSet);
                // The list holds DevInst node values, not ID strings; these are the uint roots the
                // other public methods take as deviceRootDevInst.
                return devInstList;

            }

            // Returned when the Windows path gets no usable device set. Because of this, the
            // method returns a list and not null on both paths.
            return new List<uint>();
        }
        #endregion

        #region プリンタ情報取得処理

        /// <summary>
        /// デバイス情報からprint用デバイスインスタンスの取得
        /// </summary>
        /// <param name="deviceRootDevInst">ルートレベルのデバイスインスタンス</param>
        /// <param name="isPrinterMachine">プリンタマシンの場合はtrue</param>
        /// <returns>プリンタドライバのUSBデバイスインスタンスID（ハードウェアID）</returns>
        public static string GetPrinterDeviceInstanceIDString(uint deviceRootDevInst, out bool isPrinterMachine)
        {
            // 返却パラメータ初期化
            isPrinterMachine = false;

            // プリンタの場合はこのデバイスに対してプルクエリを実行
            if (string.Equals(GetDeviceRegistryPropertyValue(deviceRootDevInst, (uint)NativeMethods.CMDeviceRegistryPropertyEnum.CM_DRP_SERVICE), REG_VALUE_USBPRINT_SERVICE, StringComparison.OrdinalIgnoreCase))
            {
                // A root whose own service is usbprint is a single-function printer. The ID of its
                // first child is returned; any further children are not looked at.
                isPrinterMachine = true;
                var result = GetChildDevInst(deviceRootDevInst);
                if (result.ErrorCode == NativeMethods.CrPrefixedErrorCode.CR_SUCCESS)
                {
                    result = GetDeviceInstanceID((uint)result.Value);
                    if (result.ErrorCode == NativeMethods.CrPrefixedErrorCode.CR_SUCCESS)
                        return (result.Value as string);
                }
            }
            // 複合マシンの場合はサービスを見てプルクエリを実行
            else
            {
                // For a composite device the root has some other service, so its direct children
                // are scanned for the usbprint interface, and the first child of that interface is
                // used.
                foreach (uint childDevInst in GetChildDevInstList(deviceRootDevInst))
                {
                    // The service comparison ignores case.
                    if (string.Equals(GetDeviceRegistryPropertyValue(childDevInst, (uint)NativeMethods.CMDeviceRegistryPropertyEnum.CM_DRP_SERVICE), REG_VALUE_USBPRINT_SERVICE, StringComparison.OrdinalIgnoreCase))
            
                    {
                        isPrinterMachine = true;
                        var result = GetChildDevInst(childDevInst);
                        if (result.ErrorCode == NativeMethods.CrPrefixedErrorCode.CR_SUCCESS)
                        {
                            result = GetDeviceInstanceID((uint)result.Value);
                            if (result.ErrorCode == NativeMethods.CrPrefixedErrorCode.CR_SUCCESS)
                                return (result.Value as string);
                        }
                        // The loop stops at the first usbprint child even when that child's own
                        // child or ID lookup fails. isPrinterMachine can therefore be true while
                        // null is returned.
                        break;
                    }

                }
            }

            // Null means either no usbprint node or a failed lookup; isPrinterMachine tells the
            // two apart.
            return null;
        }

        #endregion

        #region スキャナー情報取得処理

        /// <summary>
        /// デバイス情報からスキャナデバイスのデバイス描述の取得
        /// </summary>
        /// <param name="deviceRootDevInst">ルートレベルのデバイスインスタンス</param>
        /// <returns>スキャナデバイスのデバイス描述</returns>
        public static string GetScannerDeviceDescription(uint deviceRootDevInst)
        {
            // スキャナードライバのサービスでクエリをかける
            foreach (var childDevInst in GetChildDevInstList(deviceRootDevInst))
            {
                // First pass: the first child whose service is usbscan gives its device
                // description.
                if (string.Equals(GetDeviceRegistryPropertyValue(childDevInst, (uint)NativeMethods.CMDeviceRegistryPropertyEnum.CM_DRP_SERVICE), REG_VALUE_USBSCAN_SERVICE, StringComparison.OrdinalIgnoreCase))
                {
                    return GetDeviceRegistryPropertyValue(childDevInst, (uint)NativeMethods.CMDeviceRegistryPropertyEnum.CM_DRP_DEVICEDESC);
                }
            }

            // スキャナードライバのサービスで見つからない場合はMI_01でクエリをかける
            foreach (var childDevInst in GetChildDevInstList(deviceRootDevInst))
            {
                // Second pass, reached only when no child has the usbscan service: the child list
                // is walked again, and the first ID containing MI_01 supplies the description.
                var devInstID = GetDeviceInstanceIDString(childDevInst);
                if (devInstID.IndexOf(DEV_ID_MI_01, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return GetDeviceRegistryPropertyValue(childDevInst, (uint)NativeMethods.CMDeviceRegistryPropertyEnum.CM_DRP_DEVICEDESC);
                }
            }
            
            // Null when neither pass matches. A match whose description cannot be read yields an
            // empty string instead, because GetDeviceRegistryPropertyValue falls back to the empty
            // string.
            return null;
        }

        #endregion

        #region Http to USB　検出処理

        /// <summary>
        /// Device インスタンス情報を指定し、 http to USB によるスキャン通信が可能なインスタンスであるか判定する
        /// </summary>
        /// <param name="deviceRootDevInst">Rootレベルのデバイスインスタンス</param>
        /// <returns>判定結果（true=可能）</returns>
        public static bool IsHttpToUsbBridgeSupported(uint deviceRootDevInst)
        {
            // Only direct children of the root are tested; the first one carrying the bridge
            // interface GUID returns true.
            foreach (var childDevInst in GetChildDevInstList(deviceRootDevInst))
            {
                if (IsHttpToUsbBridgeInstance(childDevInst))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Device インスタンス情報を指定し、 http to USB によるスキャン通信が可能なインスタンスであるか判定する
        /// </summary>
        /// <param name="devInst">デバイス インスタンス情報</param>
        /// <returns>判定結果（true=可能）</returns>
        private static bool IsHttpToUsbBridgeInstance(uint devInst)
        {
            // デバイスインスタンスIDのパス文字列を取得
            var devInstIDStr = GetDeviceInstanceIDString(devInst);
            // On this path UsbDeviceTree supplies the DeviceInterfaceGUID parameter directly. The
            // multi-value DeviceInterfaceGUIDs form is not consulted.
            if (UsesBusStandIn)
            {
                return UsbDeviceTree.GetDeviceParameter(devInstIDStr, REG_KEY_DEVICEIF_GUID) as string == REG_VALUE_HTTP_USB_BRIDGE_DEVICEIF_GUID;
            }
            // レジストリパスを作成
            var registryPath = $@"SYSTEM\CurrentControlSet\Enum\{devInstIDStr}\Device Parameters";

            // レジストリ を参照
            var key = Registry.LocalMachine.OpenSubKey(registryPath);
            // 存在する場合
            if (key != null)
            {
                // DeviceInterfaceGUIDの値を参照して、一致すれば true を返却
                var deviceInterfaceGUID = key.GetValue(REG_KEY_DEVICEIF_GUID);
                // The single-value form is checked first. The test is an ordinal, case-sensitive
                // string match against the lower-case constant, braces included.
                if (deviceInterfaceGUID != null)
                {
                    if (deviceInterfaceGUID.ToString() == REG_VALUE_HTTP_USB_BRIDGE_DEVICEIF_GUID)
                    {
                        return true;
                    }
                }

                // DeviceInterfaceGUIDsの値を参照して、一致すれば true を返却
                var deviceInterfaceGUIDs = (IEnumerable<object>)key.GetValue(REG_KEY_DEVICEIF_GUIDS);
                // DeviceInterfaceGUIDs is read as a multi-string value and cast to a sequence.
                // Each entry is compared the same way, and any match returns true.
                if (deviceInterfaceGUIDs != null)
                {
                    foreach (var guid in deviceInterfaceGUIDs)
                    {
                        if (guid.ToString() == REG_VALUE_HTTP_USB_BRIDGE_DEVICEIF_GUID)
                        {
                            return true;
                        }
                    }
                }
            }

            // Reached when the Device Parameters key is missing or neither value matches.
            return false;
        }

        /// <summary>
        /// Http 2 USB がインストールされているかの検出を行う
        /// </summary>
        /// <param name="deviceRootDevInst">Rootレベルのデバイスインスタンス</param>
        /// <returns>検出結果</returns>
        public static bool IsHttpToUsbBridgeInstalled(uint deviceRootDevInst)
        {
            // 子要素から検出
            foreach (var childDevInst in GetChildDevInstList(deviceRootDevInst))
            {
                // デバイスインスタンスIDを取得
                var devInstIDStr = GetDeviceInstanceIDString(childDevInst);

                // Rootレベルの子でMI_nnのインスタンスから検索
                if (devInstIDStr.IndexOf(DEV_ID_MI, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // デバイスの記述を確認
                    var deviceDescription = GetDeviceRegistryPropertyValue(childDevInst, (uint)NativeMethods.CMDeviceRegistryPropertyEnum.CM_DRP_DEVICEDESC);
                    // Only MI_ children are considered. An exact match with
                    // REG_VALUE_HTTP_USB_BRIDGE_DEVICEDESC is enough on its own.
                    if (deviceDescription == REG_VALUE_HTTP_USB_BRIDGE_DEVICEDESC)
                    {
                        return true;
                    }

                    // デバイスインターフェイスGUIDが一致する場合は、ドライバがWinUSBかチェック
                    if (IsHttpToUsbBridgeInstance(childDevInst))
                    {
                        var serviceName = GetDeviceRegistryPropertyValue(childDevInst, (uint)NativeMethods.CMDeviceRegistryPropertyEnum.CM_DRP_SERVICE);
                        if (serviceName == REG_VALUE_HTTP_USB_BRIDGE_SERVICE)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region 再列挙処理
        /// <summary>
        /// デバイス再列挙処理
        /// </summary>
        /// <param name="vendorID">ベンダID（絞込条件）</param>
        /// <param name="productID">プロダクトID（絞込条件）</param>
        /// <returns>実行結果</returns>
        public static async Task<bool> ReenumerationBridgeDevice(string vendorID = null, string productID = null)
        {
            // An empty GUID with DIGCF_ALLCLASSES and the USB enumerator gives every present
            // device under USB, composite interface children included.
            var usbClassGuid = new Guid();
            var flags = NativeMethods.DiGetClassFlags.DIGCF_PRESENT | NativeMethods.DiGetClassFlags.DIGCF_ALLCLASSES;

            var deviceInfoSet = NativeMethods.SetupDiGetClassDevs(ref usbClassGuid, NativeMethods.SetupDiEnumrator.USB, IntPtr.Zero, (uint)flags);
            if (!deviceInfoSet.Equals(NativeMethods.INVALID_HANDLE_VALUE))
            {
                var deviceInfoData = new NativeMethods.SP_DEVINFO_DATA();
                deviceInfoData.cbSize = (UInt32)Marshal.SizeOf(deviceInfoData);
                // This is a while loop, so memberIndex must be advanced by hand on every path that
                // continues; a missed increment would read the same device again and again.
                uint memberIndex = 0;

                while (NativeMethods.SetupDiEnumDeviceInfo(deviceInfoSet, memberIndex, ref deviceInfoData))
                {
                    var res = GetDeviceInstanceID(deviceInfoData.DevInst);
                    // Unlike the listing method, a device whose ID cannot be read ends the whole
                    // scan with break. A device that fails the VID/PID filter is skipped.
                    if (res.ErrorCode != NativeMethods.CrPrefixedErrorCode.CR_SUCCESS)
                        break;
                    var devInstIDStr = res.Value as string;
                    if (string.IsNullOrEmpty(devInstIDStr))
                        break;

                    // ベンダID
                    if (!string.IsNullOrEmpty(vendorID)
                        && devInstIDStr.IndexOf(vendorID, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        memberIndex++;
                        continue;
                    }
                    // プロダクトID
                    if (!string.IsNullOrEmpty(productID)
                        && devInstIDStr.IndexOf(productID, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        memberIndex++;
                        continue;
                    }

                    // Devices that pass the ID filter but are not bridge interfaces are left as
                    // they are.
                    if (IsHttpToUsbBridgeInstance(deviceInfoData.DevInst))
                    {
                        // The parent node is captured before SetupDiRemoveDevice, so there is
                        // still a node to re-enumerate and to poll once the child is removed.
                        uint parentDevInst = (uint)GetParentDevInst(deviceInfoData.DevInst).Value;
                        // ライブラリでWinUSBを再列挙でき無かったので、Removeして再列挙をかける
                        if (NativeMethods.SetupDiRemoveDevice(deviceInfoSet, ref deviceInfoData))
                        {
                            // RETRY_INSTALLATION asks the parent to enumerate its children again
                            // so that the removed interface can be installed anew.
                            NativeMethods.CM_Reenumerate_DevNode_Ex(parentDevInst, (UInt32)NativeMethods.ReenumrateFlags.CM_REENUMERATE_RETRY_INSTALLATION, IntPtr.Zero);

                            // Polls at most 10 times at 500 ms, about 5 seconds in all, and leaves
                            // early once IsHttpToUsbBridgeInstalled finds the bridge under the
                            // parent. If the bridge never appears, the scan moves on to the next
                            // device.
                            int loopCnt = 10;
                            while (loopCnt > 0)
                            {
                                await Task.Delay(500);
                                loopCnt--;
                                if (IsHttpToUsbBridgeInstalled(parentDevInst))
                                {
                                    break;
                                }
                            }
                        }
                    }
                    memberIndex++;
                }
                // The set is destroyed both when enumeration runs out and after a break from an
                // unreadable ID.
                NativeMethods.SetupDiDestroyDeviceInfoList(deviceInfoSet);
                return false;
            }

            return false;
        }
        #endregion

        #region デバイスインスタンスID取得処理
        /// <summary>
        /// デバイスインスタンスID取得
        /// </summary>
        /// <param name="devInst">デバイスインスタンスのキー値</param>
        /// <returns>デバイスインスタンス文字列</returns>
        public static string GetDeviceInstanceIDString(uint devInst)
        {
            // Folds any CR error into null; code that needs the error code calls
            // GetDeviceInstanceID instead.
            var res = GetDeviceInstanceID(devInst);
            if (res.ErrorCode == NativeMethods.CrPrefixedErrorCode.CR_SUCCESS)
            {
                return (res.Value as string);
            }

            return null;
        }

        /// <summary>
        /// デバイスノードのデバイス インスタンスIDを取得する。
        /// </summary>
        /// <param name="devInst">デバイスノード</param>
        /// <returns>デバイス インスタンスIDを取得する</returns>
        private static NativeMethods.CMResult GetDeviceInstanceID(UInt32 devInst)
        {
            if (UsesBusStandIn)
            {
                // A null ID from UsbDeviceTree becomes CR_NO_SUCH_DEVNODE with a null value, and
                // any other ID becomes CR_SUCCESS.
                var id = UsbDeviceTree.GetDeviceID(devInst);
                return StandInResult(id != null, id);
            }
            string devInstIDStr = null;
            int size = NativeMethods.MAX_SIZE;
            // The unmanaged buffer is freed right after the string is copied out, on success and
            // on failure alike.
            IntPtr ptr = Marshal.AllocHGlobal(size);

            var res = NativeMethods.CM_Get_Device_ID(devInst, ptr, size, 0);
            if (res == (int)NativeMethods.CrPrefixedErrorCode.CR_SUCCESS)
            {
                // PtrToStringAuto reads up to the first null character, which matches the
                // CharSet.Auto import of CM_Get_Device_ID.
                devInstIDStr = Marshal.PtrToStringAuto(ptr);
            }
            Marshal.FreeHGlobal(ptr);

            // Any non-zero native return is cast to CrPrefixedErrorCode and comes back with a null
            // value.
            return new NativeMethods.CMResult((NativeMethods.CrPrefixedErrorCode)res, (object)devInstIDStr);
        }
        #endregion

        #region 子インスタンス取得処理
        /// <summary>
        /// デバイスノードの子デバイス インスタンスリストを取得する
        /// </summary>
        /// <param name="devInst">親デバイスノード</param>
        /// <returns>子デバイス インスタンス一覧</returns>
        private static List<UInt32> GetChildDevInstList(UInt32 devInst)
        {
            List<UInt32> devInstList = new List<uint>();

            // Walks one level only: the first child, then each sibling in turn, until a sibling
            // call reports anything but CR_SUCCESS. Grandchildren are not included, and a node
            // without children gives an empty list.
            var res = GetChildDevInst(devInst);
            if (res.ErrorCode == NativeMethods.CrPrefixedErrorCode.CR_SUCCESS)
            {
                do
                {
                    devInstList.Add((UInt32)res.Value);

                    res = GetSiblingDevInst((UInt32)res.Value);
                } while (res.ErrorCode == NativeMethods.CrPrefixedErrorCode.CR_SUCCESS);
            }

            return devInstList;
        }

        /// <summary>
        /// デバイスノードの親デバイス インスタンスを取得する
        /// </summary>
        /// <param name="devInst">子デバイスノード</param>
        /// <returns>親デバイス インスタンスを取得する</returns>
        private static NativeMethods.CMResult GetParentDevInst(UInt32 devInst)
        {
            // Value is always a boxed uint, even when ErrorCode reports failure, so a (uint) cast
            // on it does not throw.
            UInt32 parentDevInst = 0;
            if (UsesBusStandIn)
                return StandInResult(UsbDeviceTree.GetParent(devInst, out parentDevInst), parentDevInst);

            return new NativeMethods.CMResult((NativeMethods.CrPrefixedErrorCode)NativeMethods.CM_Get_Parent(out parentDevInst, devInst, 0), (object)parentDevInst);
        }

        /// <summary>
        /// デバイスノードの子デバイス インスタンスを取得する
        /// </summary>
        /// <param name="devInst">親デバイスノード</param>
        /// <returns>子デバイス インスタンスを取得する</returns>
        private static NativeMethods.CMResult GetChildDevInst(UInt32 devInst)
        {
            UInt32 childDevInst = 0;
            if (UsesBusStandIn)
                return StandInResult(UsbDeviceTree.GetChild(devInst, out childDevInst), childDevInst);

            return new NativeMethods.CMResult((NativeMethods.CrPrefixedErrorCode)NativeMethods.CM_Get_Child(out childDevInst, devInst, 0), (object)childDevInst);
        }

        /// <summary>
        /// デバイスノードに隣接しているデバイス インスタンスを取得する
        /// </summary>
        /// <param name="devInst">デバイスノード</param>
        /// <returns>隣接デバイス インスタンスを取得する</returns>
        private static NativeMethods.CMResult GetSiblingDevInst(UInt32 devInst)
        {
            // Past the last sibling, the call reports a non-success code, and that is what ends
            // the walk in GetChildDevInstList.
            UInt32 siblingDevInst = 0;
            if (UsesBusStandIn)
                return StandInResult(UsbDeviceTree.GetSibling(devInst, out siblingDevInst), siblingDevInst);

            return new NativeMethods.CMResult((NativeMethods.CrPrefixedErrorCode)NativeMethods.CM_Get_Sibling(out siblingDevInst, devInst, 0), (object)siblingDevInst);
        }

        /// <summary>
        /// Maps UsbDeviceTree's found or not-found answer onto CR codes, so the rest of the class
        /// tests ErrorCode the same way on both paths.
        /// </summary>
        private static NativeMethods.CMResult StandInResult(bool found, object value)
        {
            return new NativeMethods.CMResult(found ? NativeMethods.CrPrefixedErrorCode.CR_SUCCESS : NativeMethods.CrPrefixedErrorCode.CR_NO_SUCH_DEVNODE, value);
        }
        #endregion

        #region デバイスレジストリプロパティ取得処理
        /// <summary>
        /// デバイスレジストリプロパティ取得
        /// </summary>
        /// <param name="devInst">子デバイスノード</param>
        /// <param name="property">プロパティ</param>
        /// <returns>プロパティの文字列</returns>
        private static string GetDeviceRegistryPropertyValue(UInt32 devInst, uint property)
        {
            // The empty string is the not-found result on both paths, so the string.Equals and ==
            // comparisons in this class compare against text and not null.
            string propertyValueStr = string.Empty;
            if (UsesBusStandIn)
                return UsbDeviceTree.GetProperty(devInst, property) ?? propertyValueStr;

            RegistryValueKind regDataType;
            UInt32 length = 0;

            // データの長さを確認
            NativeMethods.CM_Get_DevNode_Registry_Property(devInst, property, out regDataType, IntPtr.Zero, ref length, 0);

            // The first call passes no buffer and a length of 0, so it only reports the byte size
            // needed; its return code is ignored. If length is still 0 afterwards, the property is
            // treated as absent and the empty string is returned.
            if (length > 0)
            {
                IntPtr propertyValuePtr = Marshal.AllocHGlobal((int)length);

                // The second call fills a buffer of exactly the reported size. On any error the
                // empty string is kept.
                var res = NativeMethods.CM_Get_DevNode_Registry_Property(devInst, property, out regDataType, propertyValuePtr, ref length, 0);
                if (res == (int)NativeMethods.CrPrefixedErrorCode.CR_SUCCESS)
                {
                    // Reads up to the first null character. That gives the whole value for string
                    // properties such as SERVICE and DEVICEDESC, but only the first entry of a
                    // multi-string property.
                    propertyValueStr = Marshal.PtrToStringAuto(propertyValuePtr);
                }

                // Freed after the copy, whether or not the second call succeeded.
                Marshal.FreeHGlobal(propertyValuePtr);
            }

            return propertyValueStr;
        }
        #endregion
    }
}
