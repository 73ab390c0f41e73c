/*
 * Reads a printer's print capabilities over SNMP and exposes them as properties. ExecuteGetMib
 * connects to the stored address, evaluates all sixteen query objects in one batch through BrOID,
 * then copies each result into its property, using a fallback where a value comes back null. A
 * failed connection or any unevaluated query throws FailureInConnectionException, which the method
 * turns into MIBGetResult.FailureInConnection. Other exceptions become FailureInException, and in
 * both cases the exception is kept in OccuredException. After a failure, properties assigned
 * before the failing check keep their new values, so the set of properties is only complete after
 * a Success return.
 */
using System;
using System.Collections.Generic;
using Norvirex.Common.Device;
using Norvirex.Common.DeviceControl;
using static Norvirex.Common.DeviceControl.BrOID;
using Norvirex.Connection.Network;

namespace Norvirex.AppDevKit.Print
{
    /// <summary>
    /// One instance queries one address; calling ExecuteGetMib again reuses the same query objects
    /// and overwrites the properties it reaches.
    /// </summary>
    public class PrintMibGetter
    {
        /// <summary>
        /// Target passed to Connect and used in the connection failure message; it is fixed for the
        /// life of the instance.
        /// </summary>
        private readonly string ipAddress;

        /// <summary>
        /// Non-null after a Success return, because ExecuteGetMib replaces a null device result
        /// with a fixed list.
        /// </summary>
        public virtual List<string> PrintPapersSupport { get; private set; }
        public virtual List<BrPaperFeedingTray> PrintPaperFeedingTraysSupport { get; private set; }
        public virtual List<BrPaperEjectionTray> PrintPaperEjectionTraySupport { get; private set; }
        /// <summary>
        /// False when the device returns no value, like the other boolean support flags read
        /// through GetValue.
        /// </summary>
        public virtual bool PrintDuplexSupport { get; private set; }
        /// <summary>
        /// Unlike the other properties, this one has a public setter, so callers can replace the
        /// value ExecuteGetMib read.
        /// </summary>
        public virtual bool PrintColorSupport { get; set; }
        public virtual bool PrintBrScriptSupport { get; private set; }
        public virtual bool PrintBrCommonPDLSupport { get; private set; }
        public virtual bool PrintBrCommonPDLAutoRotate { get; private set; }
        public virtual bool PrintHBPSupport { get; private set; }
        public virtual bool PrintCopyPrintSupport { get; private set; }
        public virtual OID_PrintIPrintInfo.BRJPCInfo PrintBRJPCInfo { get; private set; }
        public virtual bool PrintLabelPrintSupport { get; private set; }
        public virtual List<BrLabelFormat> PrintLabelPrintFormat { get; private set; }
        public virtual string FirmwareRomSubVersion { get; private set; }
        /// <summary>
        /// Assigned only when the device reports a positive landscape paper count; otherwise it
        /// keeps its previous value, which is null before any assignment.
        /// </summary>
        public virtual List<BrMediaSize> SupportedLandscapePapers { get; private set; }
        public virtual bool PrinterPageRotateCommandSuppress { get; private set; }
        /// <summary>
        /// Set by ExecuteGetMib when it fails and not cleared there on a later success; null after
        /// construction.
        /// </summary>
        public virtual Exception OccuredException { get; private set; } // 発生した例外

        /// <summary>MIB情報の取得タイムアウト（m秒）</summary>
        private static readonly int TIMEOUT = 1000;
        /// <summary>MIB情報の取得試行回数</summary>
        private static readonly int TRYCOUNT = 3;

        // 接続またはいずれかのMIB情報の取得に失敗した場合の例外
        private class FailureInConnectionException : Exception
        {
            /// <summary>
            /// Thrown inside ExecuteGetMib for a failed connection or an unevaluated query; its own
            /// catch maps it to FailureInConnection rather than FailureInException.
            /// </summary>
            public FailureInConnectionException(string msg) : base(msg)
            {
            }
        }

        /// <summary>MIB情報取得結果</summary>
        public enum MIBGetResult
        {
            /// <summary>成功</summary>
            Success,
            /// <summary>コネクションの失敗</summary>
            FailureInConnection,
            /// <summary>例外が発生</summary>
            FailureInException
        }
        
        /// <summary>
        /// Query objects live as long as the instance and are passed to BrOID together; after the
        /// batch, each is read back with IsEvaluated and its getter.
        /// </summary>
        private readonly OID_PrintPapersSupport _oidPrintPapersSupport = new OID_PrintPapersSupport();
        private readonly OID_PrintPaperFeedingTraysSupport _oidPrintPaperFeedingTraysSupport = new OID_PrintPaperFeedingTraysSupport();
        private readonly OID_PrintPaperEjectionTray _oidPrintPaperEjectionTraySupport = new OID_PrintPaperEjectionTray();
        private readonly OID_PrintDuplex _oidPrintDuplexSupport = new OID_PrintDuplex();
        private readonly OID_PrintColor _oidPrintColorSupport = new OID_PrintColor();
        private readonly OID_PrintPSSupport _oidPrintPsSupport = new OID_PrintPSSupport();
        private readonly OID_PrintBrCommonPDLSupport _oidPrintBrCommonPDLSupport = new OID_PrintBrCommonPDLSupport();
        private readonly OID_PrintBrCommonPDLAutoRotate _oidPrintBrCommonPDLAutoRotate = new OID_PrintBrCommonPDLAutoRotate();
        private readonly OID_PrintHBPSupport _oidPrintHBPSupport = new OID_PrintHBPSupport();
        private readonly OID_PrintCopyPrintSupport _oidPrintCopyPrintSupport = new OID_PrintCopyPrintSupport();
        private readonly OID_PrintIPrintInfo _oidPrintIPrintInfo = new OID_PrintIPrintInfo();
        private readonly OID_PrintLabelPrintSupport _oidPrintLabelPrintSupport = new OID_PrintLabelPrintSupport();
        private readonly OID_PrintLabelPrintFormat _oidPrintLabelPrintFormat = new OID_PrintLabelPrintFormat();
        private readonly OID_FirmwareRomSubVersion _oidFirmwareRomSubVersion = new OID_FirmwareRomSubVersion();
        private readonly OID_CapablityLandscapePaperCount _oidLandscapePaperCount = new OID_CapablityLandscapePaperCount();
        private readonly OID_PrinterPageRotateCommandSuppress _oidPageRotateCommandSuppress = new OID_PrinterPageRotateCommandSuppress();

        /// <summary>コンストラクタ</summary>
        public PrintMibGetter(string ipAddress)
        {
            this.ipAddress = ipAddress;
            // No query happens here; properties stay at their defaults until ExecuteGetMib is
            // called.
            OccuredException = null;
        }

        /// <summary>MIB情報取得</summary>
        public virtual MIBGetResult ExecuteGetMib()
        {
            // Assigned on every path before the return: Success inside the try, or one of the
            // failure codes in a catch.
            MIBGetResult retv;

            try
            {
                // The using block disposes the client on every way out, including the exceptions
                // thrown for missing results.
                using (BrSnmpClient client = new BrNetworkSnmpClient())
                {
                    // A false return skips all queries and throws with the address, which yields
                    // FailureInConnection.
                    if (client.Connect(ipAddress) == true)
                    {
                        var oids = new List<MIBQueryObject>()
                        {
                            _oidPrintPapersSupport,
                            _oidPrintPaperFeedingTraysSupport,
                            _oidPrintPaperEjectionTraySupport,
                            _oidPrintDuplexSupport,
                            _oidPrintColorSupport,
                            _oidPrintPsSupport,
                            _oidPrintBrCommonPDLSupport,
                            _oidPrintBrCommonPDLAutoRotate,
                            _oidPrintHBPSupport,
                            _oidPrintCopyPrintSupport,
                            _oidPrintIPrintInfo,
                            _oidPrintLabelPrintSupport,
                            _oidPrintLabelPrintFormat,
                            _oidFirmwareRomSubVersion,
                            _oidLandscapePaperCount,
                            _oidPageRotateCommandSuppress,
                        };
                        
                        var oidWrapper = new BrOID(client);
                        // One batch evaluates all sixteen objects; the literals 10000 and 10 sit
                        // in the positions where the later call passes TIMEOUT and TRYCOUNT.
                        oidWrapper.EvaluateOIDs(oids, 10000, 10);

                        // Set before the checks; any check below that throws sends control to a
                        // catch, which replaces this value.
                        retv = MIBGetResult.Success;

                        #region InputTray OID取得
                        // The blocks below share one rule: an unevaluated query aborts the whole
                        // call, while an evaluated but null value takes a fallback. Here the
                        // fallback is a list holding only Auto.
                        if (_oidPrintPaperFeedingTraysSupport.IsEvaluated())
                        {
                            List<BrPaperFeedingTray> trays = _oidPrintPaperFeedingTraysSupport.GetValue();
                            if (trays == null) // MIBから値が返らない場合
                            {
                                trays = new List<BrPaperFeedingTray>();
                                trays.Add(BrPaperFeedingTray.Auto);
                            }
                            PrintPaperFeedingTraysSupport = trays;
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'PrintPaperFeedingTraysSupport'");
                        }
                        #endregion

                        #region OutputTray OID取得
                        if (_oidPrintPaperEjectionTraySupport.IsEvaluated())
                        {
                            // A null result becomes an empty list rather than staying null.
                            PrintPaperEjectionTraySupport = _oidPrintPaperEjectionTraySupport.GetValue() ?? new List<BrPaperEjectionTray>();
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'PrintPaperEjectionTraySupport'");
                        }
                        #endregion

                        #region PrintBrCommonPDLSupport
                        if (_oidPrintBrCommonPDLSupport.IsEvaluated())
                        {
                            // A null result reads as false, which is default(bool).
                            PrintBrCommonPDLSupport = _oidPrintBrCommonPDLSupport.GetValue() ?? default(bool);
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'PrintBrCommonPDLSupport'");
                        }
                        #endregion

                        #region PrintBrCommonPDLAutoRotate
                        if (_oidPrintBrCommonPDLAutoRotate.IsEvaluated())
                        {
                            PrintBrCommonPDLAutoRotate = _oidPrintBrCommonPDLAutoRotate.GetValue() ?? default(bool);
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'PrintBrCommonPDLAutoRotate'");
                        }
                        #endregion

                        #region PrintCopyPrintSupport
                        if (_oidPrintCopyPrintSupport.IsEvaluated())
                        {
                            PrintCopyPrintSupport = _oidPrintCopyPrintSupport.GetValue() ?? default(bool);
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'PrintCopyPrintSupport'");
                        }
                        #endregion

                        #region PrintHBPSupport
                        if (_oidPrintHBPSupport.IsEvaluated())
                        {
                            PrintHBPSupport = _oidPrintHBPSupport.GetValue() ?? default(bool);
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'PrintHBPSupport'");
                        }
                        #endregion

                        #region PrintPapersSupport
                        if (_oidPrintPapersSupport.IsEvaluated())
                        {
                            // A null result falls back to a fixed list of sixteen media size
                            // names.
                            List<string> papers = _oidPrintPapersSupport.GetValue();
                            if (papers == null) // MIBから値が返らない場合
                            {
                                papers = new List<string>();
                                papers.Add("iso_a4_210x297mm");
                                papers.Add("iso_a5_148x210mm");
                                papers.Add("iso_a6_105x148mm");
                                papers.Add("iso_b5_176x250mm");
                                papers.Add("iso_b6_125x176mm");
                                papers.Add("jis_b5_182x257mm");
                                papers.Add("iso_c5_162x229mm");
                                papers.Add("iso_dl_110x220mm");
                                papers.Add("na_letter_8.5x11in");
                                papers.Add("na_legal_8.5x14in");
                                papers.Add("na_executive_7.25x10.5in");
                                papers.Add("na_5x7_5x7in");
                                papers.Add("na_index-4x6_4x6in");
                                papers.Add("na_foolscap_8.5x13in");
                                papers.Add("na_monarch_3.875x7.5in");
                                papers.Add("om_folio_210x330mm");
                            }
                            PrintPapersSupport = papers;
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'PrintPapersSupport'");
                        }
                        #endregion

                        #region PrintColorSupport
                        if (_oidPrintColorSupport.IsEvaluated())
                        {
                            PrintColorSupport = _oidPrintColorSupport.GetValue() ?? default(bool);
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'PrintColorSupport'");
                        }
                        #endregion

                        #region PrintBrScriptSupport
                        if (_oidPrintPsSupport.IsEvaluated())
                        {
                            PrintBrScriptSupport = _oidPrintPsSupport.GetValue() ?? default(bool);
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'PrintBrScriptSupport'");
                        }
                        #endregion

                        #region PrintDuplexSupport
                        if (_oidPrintDuplexSupport.IsEvaluated())
                        {
                            PrintDuplexSupport = _oidPrintDuplexSupport.GetValue() ?? default(bool);
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'PrintDuplexSupport'");
                        }
                        #endregion

                        #region PrintIPrintInfo
                        if (_oidPrintIPrintInfo.IsEvaluated())
                        {
                            // Stored as GetBRJPCInfo returns it, with no fallback applied.
                            PrintBRJPCInfo = _oidPrintIPrintInfo.GetBRJPCInfo();
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'PrintIPrintInfo'");
                        }
                        #endregion

                        #region PrintCopyPrintSupport
                        if (_oidPrintCopyPrintSupport.IsEvaluated())
                        {
                            PrintCopyPrintSupport = _oidPrintCopyPrintSupport.GetValue() ?? default(bool);
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'PrintCopyPrintSupport'");
                        }
                        #endregion

                        #region PrintLabelPrintSupport
                        if (_oidPrintLabelPrintSupport.IsEvaluated())
                        {
                            PrintLabelPrintSupport = _oidPrintLabelPrintSupport.GetIsSupport();
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'PrintLabelPrintSupport'");
                        }
                        #endregion

                        #region PrintLabelPrintFormat
                        if (_oidPrintLabelPrintFormat.IsEvaluated())
                        {
                            // A null result becomes an empty format list.
                            PrintLabelPrintFormat = _oidPrintLabelPrintFormat.GetFormat() ?? new List<BrLabelFormat>();
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'PrintLabelPrintFormat'");
                        }
                        #endregion

                        #region FWバージョン情報
                        if (_oidFirmwareRomSubVersion.IsEvaluated())
                        {
                            // A null result becomes an empty string.
                            FirmwareRomSubVersion = _oidFirmwareRomSubVersion.GetValue() ?? "";
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'FirmwareRomSubVersion'");
                        }
                        #endregion

                        #region LandscapePaperCount
                        if (_oidLandscapePaperCount.IsEvaluated())
                        {
                            // The count decides how many names to request, so the name query can
                            // only be built after the first batch; a count that is not above zero
                            // skips it entirely.
                            if (_oidLandscapePaperCount.GetValue() > 0)
                            {
                                OID_CapablityLandscapePaperName _oidLandscapePaperName = new OID_CapablityLandscapePaperName((int)_oidLandscapePaperCount.GetValue());
                                var oids2 = new List<MIBQueryObject>()
                                {
                                    _oidLandscapePaperName
                                };
                                // A second round trip on the same wrapper and connection, using
                                // TIMEOUT and TRYCOUNT.
                                oidWrapper.EvaluateOIDs(oids2, TIMEOUT, TRYCOUNT);
                                if (_oidLandscapePaperName.IsEvaluated())
                                {
                                    SupportedLandscapePapers = _oidLandscapePaperName.GetMediaSizes();
                                }
                                else
                                {
                                    throw new FailureInConnectionException("Cannot get MIB 'LandscapePaperIndex'");
                                }
                            }
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'LandscapePaperCount'");
                        }
                        #endregion

                        #region 印刷時画像回転コマンド抑止設定（現在）
                        if (_oidPageRotateCommandSuppress.IsEvaluated())
                        {
                            // A null result reads as false.
                            PrinterPageRotateCommandSuppress = _oidPageRotateCommandSuppress.GetValue() ?? false;
                        }
                        else
                        {
                            throw new FailureInConnectionException("Cannot get MIB 'PrinterPageRotateCommandSuppress'");
                        }
                        #endregion
                    }
                    else
                    {
                        throw new FailureInConnectionException("Cannot connect to " + ipAddress);
                    }
                }
            }
            catch (FailureInConnectionException e)
            {
                // C# requires this catch for the derived type to come before the general one;
                // keeping them separate lets callers tell a failed connection or missing result
                // apart from any other error.
                OccuredException = e;
                retv = MIBGetResult.FailureInConnection;
            }
            catch (Exception e)
            {
                // Any other exception raised in the try, including one from the client or from a
                // query getter, ends up here.
                OccuredException = e;
                retv = MIBGetResult.FailureInException;
            }
            return retv;
        }
    }
}
