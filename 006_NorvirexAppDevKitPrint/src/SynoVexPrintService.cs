/*
 * Implements a print service on top of the SynoVex engine. It resolves a device's printer spec and
 * turns it into PrintCapabilities, computes imaging sizes, renders JPEG previews into a cache
 * directory, and sends print jobs to network printers. GetPrintCapabilities or RestoreServiceImple
 * must run first, because preview and print throw while _capabilities is null and both read
 * _SynoVexDeviceSpec. Previews and prints run on worker tasks, report through caller callbacks,
 * and are guarded by MarkTask so each kind runs once at a time per instance. Printing builds PDL
 * data on its own thread while an LPR client sends it, and PrintProgressCounter merges both phases
 * into one 0 to 100 progress value. Abort sets cancel flags that the worker loops poll, and it can
 * also cancel the builder and the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using System.IO;

using Norvirex.AppDevKit.Common;
using Norvirex.Common;
using Norvirex.Common.Device;
using Norvirex.Common.DeviceControl;

using Norvirex.DataBuilder;
using Norvirex.Connection.Network;
using Norvirex.Platform.Win32;
using Norvirex.IO;
using System.Diagnostics;

using Norvirex.Imaging;

namespace Norvirex.AppDevKit.Print
{
    /// <summary>
    /// Performs main processes for print service.
    /// Its engine is SynoVex library.
    /// </summary>
    internal class SynoVexPrintService : PrintService
    {
        /// <summary>
        /// Set only while StartPrint is sending, so that Abort can force-cancel the client. The
        /// worker's finally clears it to null.
        /// </summary>
        private IBrPrintClient _printClient;
        /// <summary>
        /// The PDL build running for the current document during StartPrint. Abort cancels through
        /// it, and the worker clears it when the job ends.
        /// </summary>
        private PDLCreateTask _pdlCreateTask;
        /// <summary>
        /// Progress is reported on a 0 to 100 scale. PrintProgressCounter derives its full range
        /// from these two bounds, and every final PrintResultCallback passes PROGRESS_END.
        /// </summary>
        private static readonly int PROGRESS_START = 0;
        private static readonly int PROGRESS_END = 100;

        /// <summary>
        /// Internal and unique BrDeviceSpec as Norvirex SynoVex.
        /// </summary>
        private BrDeviceSpec _SynoVexDeviceSpec = null;

        /// <summary>
        /// PrintCapabilities for passed device as argument.
        /// </summary>
        private PrintCapabilities _capabilities = null;

        /// <summary>
        /// Busy flags for preview and print, read and written only inside MarkTask under _lockObj.
        /// The two are independent, so a preview may run while a print is in progress.
        /// </summary>
        private bool _previewProcessing = false;
        private bool _printProcessing = false;

        /// <summary>
        /// Cancel requests set by Abort and polled by the worker loops between documents and
        /// sheets. Each Start method resets its own flag to false after it has taken its busy slot.
        /// </summary>
        private bool _cancelPreview = false;
        private bool _cancelPrint = false;

        /// <summary>
        /// Serializes MarkTask, so two callers cannot both see a busy flag as false and start the
        /// same task.
        /// </summary>
        private object _lockObj = new object();

        /// <summary>
        /// Keeps the capabilities passed in, which may be null. For virtual or remote devices it
        /// also builds a spec from the DeviceInfo at once; for real devices the spec stays null
        /// until GetPrintCapabilities fills it from master data or from the device.
        /// </summary>
        internal SynoVexPrintService(DeviceInfo deviceInfo, PrintCapabilities caps = null)
            : base(deviceInfo)
        {
            _capabilities = caps;

            if (SynoVexPrintUtils.IsVirtualDevice(_deviceInfo) || SynoVexPrintUtils.IsRemoteDevice(_deviceInfo))
            {
                _SynoVexDeviceSpec = SynoVexPrintUtils.CreateVirtualDeviceSpec(_deviceInfo);
            }
        }
        /// <summary>
        /// Rebuilds a service from capabilities that carry the serialized data produced by
        /// GetPrintCapabilities, so preview and print can run without querying the device again.
        /// </summary>
        internal static SynoVexPrintService RestoreServiceImple(PrintCapabilities capabilities)
        {
            var serializable = capabilities.SerializedData;
            // Without the persisted device string the DeviceInfo cannot be rebuilt, so the call
            // throws instead of returning a service with no device.
            if (serializable == null || string.IsNullOrEmpty(serializable.DevicePersistentInfo))
            {
                throw new InvalidOperationException(
                    "PrintCapabilities must be restored for appropriate SerializableObject, or which had been generated for DeviceInfo.");
            }
            var service = new SynoVexPrintService(new DeviceInfo(serializable.DevicePersistentInfo), capabilities);
            // The constructor may already have built a virtual spec. This overwrites it with the
            // spec stored in ExtraData, which is the one GetPrintCapabilities serialized alongside
            // the capabilities.
            service._SynoVexDeviceSpec = SerializableObject.DeserializeFrom<BrDeviceSpec>(serializable.ExtraData);
            return service;
        }

        /// <summary>
        /// Get PrintCapabilities for passed device.
        /// </summary>
        /// <param name="capabilities">PrintCapabilities for passed device, or null in failure.</param>
        /// <returns></returns>
        public override PrintServiceResult GetPrintCapabilities(out PrintCapabilities capabilities)
        {
            // Capabilities come from one of three places: the ones given to the constructor for
            // virtual or remote devices, the stored master data for the model, or a live query
            // over network or USB. Every failure path sets both the out value and _capabilities to
            // null, so a failed call disables preview and print until a later call succeeds.
            string ipAddressWhenNetwork = null;

            // 仮想デバイスのとき
            if (SynoVexPrintUtils.IsVirtualDevice(_deviceInfo) || SynoVexPrintUtils.IsRemoteDevice(_deviceInfo))
            {
                // すでに_capabilitiesがPrintCapabilities型で与えられると考えられるべき。
                capabilities = _capabilities;
                // Virtual and remote devices skip the connection check. This returns whatever
                // capabilities the constructor received, null included, and still reports Success.
                return new PrintServiceResult()
                {
                    State = PrintState.Success
                };
            }

            // 通信状態の確認
            PrintServiceResult result = ValidateDeviceConnection(_deviceInfo, out ipAddressWhenNetwork);
            // The IP address filled by the connection check is used later only by the network spec
            // query.
            if (result.State != PrintState.Success)
            {
                capabilities = null;
                _capabilities = null;

                return result;
            }

            // The spec lookup runs only for devices that list RENTANIXPrint. For other devices the
            // spec keeps its constructor value, which is null for real devices and leads to the
            // unsupported error below.
            if (_deviceInfo.SupportedFunctions.Contains(SupportFunction.RENTANIXPrint))
            {
                // prefer master data.
                _SynoVexDeviceSpec = GetPrinterSpecFromMasterData(_deviceInfo);

                // fill with device info if not masterdata.
                if (_SynoVexDeviceSpec?.PrinterSpec == null)
                {
                    // Every interface other than IPv4 network, not only USB, reaches the USB query
                    // through the default label.
                    switch (_deviceInfo.ConnectionInfo.Interface)
                    {
                        case ConnectionType.IPv4Network:

                            result = GetPrinterSpecFromNetworkDevice(ipAddressWhenNetwork, _deviceInfo, out _SynoVexDeviceSpec);
                            break;

                        case ConnectionType.USB:
                        default:

                            result = GetPrinterSpecFromUSBDevice(_deviceInfo, out _SynoVexDeviceSpec);
                            break;
                    }

                    if (result.State != PrintState.Success)
                    {
                        capabilities = null;
                        _capabilities = null;

                        return result;
                    }
                }
            }

            // Reached when no spec was found, or when a real device does not list RENTANIXPrint.
            // It is reported as a connection failure with an explanatory detail.
            if (_SynoVexDeviceSpec == null) // 対象機種がない場合
            {
                capabilities = null;
                _capabilities = null;

                return new PrintServiceResult()
                {
                    State = PrintState.ErrorConnectionFailure,
                    ErrorLocation = new StackTrace(),
                    Detail = "Specified device is not supported by RENTANIX print service."
                };
            }

            // A model listed by IsDuplexSupportDisabledDevice has duplex switched off before
            // conversion, so its capabilities do not offer duplex. The change is made on the spec
            // object itself, so it also reaches the serialized copy stored below.
            if(_SynoVexDeviceSpec.PrinterSpec.SupportPrintDuplex)
            {
                if (BrDeviceSpec.IsDuplexSupportDisabledDevice(_deviceInfo.ModelName))
                {
                    _SynoVexDeviceSpec.PrinterSpec.SupportPrintDuplex = false;
                }
            }

            // PrintCapabilities へ変換
            PrintCapabilities caps = SynoVexPrintUtils.SpecToCapabilities(_SynoVexDeviceSpec);
            // SpecToCapabilities returns null when the spec yields no usable PDL type. That case
            // is reported as an unsupported device rather than as a connection fault.
            if (caps == null) // SynoVex独自のBrDeviceSpecで記述されていない場合でPDLタイプが取得できない
            {
                capabilities = null;
                _capabilities = null;

                return new PrintServiceResult()
                {
                    State = PrintState.ErrorOthers,
                    ErrorLocation = new StackTrace(),
                    Detail = "The device is not supported."
                };
            }

            // PrintCapabilities capにのみ渡すSerializedData変数として、DeviceInfo、PrintCapabilities、SynoVex独自のBrDeviceSpecのシリアライズ文字列が渡されている
            caps.SerializedData = new PrintSerializableObject(_deviceInfo, caps, _SynoVexDeviceSpec);

            // 実プリントで使用するため大きなクラス変数へ与えている。
            capabilities = caps;
            // Keeping the result in _capabilities is what enables preview, print and ticket
            // validation on this instance. The same object goes to the caller carrying
            // SerializedData, so RestoreServiceImple can rebuild the service later.
            _capabilities = caps;

            return new PrintServiceResult()
            {
                State = PrintState.Success
            };
        }

        /// <summary>
        /// Validates device connection, such as found or not.
        /// </summary>
        /// <param name="deviceInfo">Pointed device to check.</param>
        /// <param name="ipAddressWhenNetwork">If when ConnectionType is Network, its pointed IP address</param>
        /// <returns>PrintServiceResult value</returns>
        private PrintServiceResult ValidateDeviceConnection(DeviceInfo deviceInfo, out string ipAddressWhenNetwork)
        {
            // Validated gives Success and DeviceNotFound gives ErrorDeviceIsNotFound.
            // UnexpectedFailure and any other status give ErrorSystemInterfaceAccessFailure.
            // ValidateConnection, which StartPrint uses, differs by treating unknown statuses as
            // success.
            DeviceConnectionChecker.DeviceValidationStatus varidationStatus = DeviceConnectionChecker.IsDeviceConnected(deviceInfo, out ipAddressWhenNetwork);
            switch (varidationStatus)
            {
                case DeviceConnectionChecker.DeviceValidationStatus.Validated:

                    return new PrintServiceResult()
                    {
                        State = PrintState.Success
                    };

                case DeviceConnectionChecker.DeviceValidationStatus.DeviceNotFound:

                    return new PrintServiceResult()
                    {
                        State = PrintState.ErrorDeviceIsNotFound,
                        ErrorLocation = new StackTrace(),
                        Detail = "Connection to pointed device has not been found. Please check if device is connected, or power supply is made."
                    };

                case DeviceConnectionChecker.DeviceValidationStatus.UnexpectedFailure:

                default:
                    return new PrintServiceResult()
                    {
                        State = PrintState.ErrorSystemInterfaceAccessFailure,
                        ErrorLocation = new StackTrace(),
                        Detail = "System interface for connection to pointed device could not been accessed properly. Please check if system interface works normally."
                    };
            }
        }

        /// <summary>
        ///  プリンタデバイスのスペックをマスターデータから取得（SynoVex）
        /// </summary>
        /// <param name="info">変換したいDeviceInfo</param>
        /// <returns>変換後のSynoVexデバイス情報（変換に失敗した場合はnull）</returns>
        private static BrDeviceSpec GetPrinterSpecFromMasterData(DeviceInfo info)
        {
            // Looks the model name up in the stored spec table. A null result, or a spec with no
            // PrinterSpec, makes GetPrintCapabilities fall back to querying the device.
            return BrDeviceSpec.StoredDeviceInfo(info.ModelName);
        }

        /// <summary>
        /// ネットワークプリンタの情報を取得
        /// </summary>
        /// <param name="info">DeviceInfo</param>
        /// <param name="spec">SynoVexスペック情報(out)</param>
        /// <returns>通信結果</returns>
        private PrintServiceResult GetPrinterSpecFromNetworkDevice(string currentIPAddress, DeviceInfo info, out BrDeviceSpec spec)
        {
            // On failure the utility's result passes through with its own state and detail. On
            // success a fresh plain Success result is returned, dropping any detail the utility
            // set. The spec comes back through the out parameter in both cases.
            PrintServiceResult result = SynoVexPrintUtils.GetNetworkPrinterSpec(currentIPAddress, info.Category,
                info.ModelName, out spec);

            if (result.State != PrintState.Success)
            {
                return result;
            }
            else
            {
                return new PrintServiceResult()
                {
                    State = PrintState.Success
                };
            }
        }

        /// <summary>
        /// USBプリンタの情報を取得
        /// </summary>
        /// <param name="info">DeviceInfo</param>
        /// <param name="spec">SynoVexスペック情報(out)</param>
        /// <returns>通信結果</returns>
        private PrintServiceResult GetPrinterSpecFromUSBDevice(DeviceInfo info, out BrDeviceSpec spec)
        {
            // Follows the same pattern as the network query: failures pass through unchanged, and
            // success is replaced by a bare Success result.
            PrintServiceResult result = SynoVexPrintUtils.GetUSBPrinterSpec(info, out spec);

            if (result.State != PrintState.Success)
            {
                return result;
            }
            else
            {
                return new PrintServiceResult()
                {
                    State = PrintState.Success
                };
            }
        }

        /// <summary>
        /// Gets printable image size and resolution.
        /// </summary>
        /// <param name="ticket">Ticket for current state</param>
        /// <param name="rect">Got image size measured in thousandths of millimeters (Valid only when call is succeeded)</param>
        /// <returns>PrintServiceResult value. true when success.</returns>
        public override PrintServiceResult GetImagingInfo(PrintTicket ticket, out ImagingInfo rect)
        {
            // This method also dereferences _SynoVexDeviceSpec, so it depends on
            // GetPrintCapabilities or RestoreServiceImple having set a spec. A null spec raises an
            // exception that the catch below reports as ErrorInvalidParam.
            if (ticket == null)
            {
                throw new ArgumentNullException("Argument must not be null");
            }

            // Declared outside the try so the finally can publish it. ret is assigned only just
            // before the Success return, so rect is null unless every step succeeded.
            ImagingInfo ret = null;

            try
            {
                var paper = SynoVexPrintUtils.GetPrintPaper(ticket.PagePaper.SizeType);
                // The printable area depends on the printer type in the spec and on whether the
                // ticket asks for borderless output, which selects the margin mode.
                var area = paper.GetPrintableArea(_SynoVexDeviceSpec.PrinterSpec.PrinterType, ticket.PagePaper.Borderless ? BrPrintMargin.Borderless : BrPrintMargin.WithMargin);

                RectSize sizeMicron = new RectSize();
                sizeMicron.Unit = MeasurementUnit.Micrometer;
                // The paper dimensions are multiplied by 1000 and truncated into a micrometer
                // RectSize. For example, a width of 210 becomes 210000 micrometers.
                sizeMicron.Width = (int)(paper.Width * 1000);
                sizeMicron.Height = (int)(paper.Height * 1000);

                var ticketRes = ticket.PageInputResolution;

                ImagingInfo.PixelArea area2 = new ImagingInfo.PixelArea();
                // The pixel area is the printable area times the ticket's dots per inch on each
                // axis, truncated. An area 8 wide at 300 XDpi gives 2400 pixels, so the area is in
                // inches here, unlike the paper size above.
                area2.Width = (int)(area.Width * ticketRes.XDpi);
                area2.Height = (int)(area.Height * ticketRes.YDpi);

                ret = new ImagingInfo(sizeMicron, ticketRes, area2);

                return new PrintServiceResult()
                {
                    State = PrintState.Success
                };
            }
            catch (Exception e)
            {
                // Any exception thrown while computing the sizes is returned as ErrorInvalidParam,
                // with the exception's message and stack, rather than thrown to the caller.
                return new PrintServiceResult()
                {
                    State = PrintState.ErrorInvalidParam,
                    Detail = e.Message,
                    ErrorLocation = new StackTrace(e)
                };
            }
            finally
            {
                rect = ret;
            }
        }

        /// <summary>
        /// Starts to create asynchronously preview image with passed arguments.
        /// Get preview image and page indexes via PrintPreviewCallback implementation instance.
        /// If success or failure, PreviewCallback function will be called as arguments has non-null image.
        /// </summary>
        /// <param name="job">PrintJob about targeted print.</param>
        /// <param name="previewWidthMax">Resulted image width would never exceed this.</param>
        /// <param name="previewHeightMax">Resulted image height would never exceed this.</param>
        /// <param name="callback">Callback instance to get result.</param>
        /// <exception cref="ArgumentNullException">Arguments must not be null</exception>
        /// <exception cref="ArgumentException">previewWidthMax and previewHeightMax must be positive.</exception>
        /// <exception cref="InvalidOperationException">This instance has been called StartCreatePrintPreview while processing</exception>
        public override async Task StartCreatePrintPreview(PrintJob job, int previewWidthMax, int previewHeightMax, PrintPreviewCallback callback)
        {
            // All argument checks run synchronously and throw before MarkTask, so a rejected call
            // neither occupies the preview slot nor invokes the callback.
            if (_capabilities == null)
            {
                throw new InvalidOperationException("This api might not be supported for your device.");
            }
            if (job == null || callback == null)
            {
                throw new ArgumentNullException("Argument must not be null.");
            }
            if (previewWidthMax <= 0 || previewHeightMax <= 0)
            {
                throw new ArgumentException("Preview max must be positive.");
            }
            if (job.CacheDir == null || !job.CacheDir.Exists)
            {
                throw new ArgumentException("Valid argument directory for cache must be passed.");
            }
            if ((job.DefaultTicket == null) || (job.Documents == null) || (job.Documents.Count < 1))
            {
                throw new ArgumentException("Valid argument member must be set.");
            }

            // MarkTask returns false when a preview is already running on this instance. The
            // finally below releases the flag whether the work succeeds, fails or is cancelled.
            if (!MarkTask(ExecutionTask.CreatePreview, true))
            {
                throw new InvalidOperationException("This api could not be called again during previous call processing.");
            }

            try
            {
                // Reset only after the slot is taken, so an Abort issued before this call does not
                // cancel the new preview.
                _cancelPreview = false;

                IBrDirectoryInfo cacheDir = Norvirex.Environment.Current.FileSystem.CreateBrDirectoryInfo(job.CacheDir);

                // At least, one page thumbnail must be exist for streaming UI
                var result = await Task.Run(() =>
                {
                    // The whole render loop runs on a thread-pool task. Any exception inside it,
                    // such as an unsupported media size or file type, becomes an ErrorOthers
                    // result instead of escaping the awaited task.
                    try
                    {
                        // One image creator is reused for every sheet of every document in the
                        // job.
                        BrPageImageCreator creator = new BrPageImageCreator();
                        var pageIndex = 1;
                        // numTotal is the page total the caller is told. It includes the duplex
                        // padding added by CountPrintPages(job).
                        var numTotal = CountPrintPages(job);
                        // numTotal is padded by one for an odd duplex total, so the last page is
                        // found by the unpadded sheet count instead.
                        var numSheets = job.Documents.Sum(d => CountPrintPages(d, job.DefaultTicket));

                        // Sent once, before any image is rendered, so the UI can size its list.
                        // Preview images follow, with one callback per sheet.
                        callback.PrintTotalPagesCallback(
                            new PrintServiceResult() { State = PrintState.InProcessing }, numTotal);

                        // The PDL is chosen from the job's encoding exactly as for a real print,
                        // so the preview parameters match what StartPrint would build.
                        BrPrinterPDL pdl = GetPDLForPrinting(job.Encoding, _SynoVexDeviceSpec.PrinterSpec);

                        // One random name is shared by every preview file of this call, with the
                        // page index appended. Files from one run therefore group together and do
                        // not clash with other runs in the same cache directory.
                        string randName = Path.GetRandomFileName();

                        // Documents are rendered in order and pageIndex keeps counting across
                        // them, so indexes run from 1 to n over the whole job, not per document.
                        foreach (var doc in job.Documents)
                        {
                            if (_cancelPreview)
                            {
                                break;
                            }

                            // A document's own ticket overrides the job default for paper,
                            // orientation, layout and resolution. Color matching below still
                            // follows the default ticket's CopyPrint.
                            var ticket = doc.Ticket != null ? doc.Ticket : job.DefaultTicket;

                            // An unknown size throws here, which ends the whole preview with an
                            // ErrorOthers result through the catch.
                            BrMediaSize mediaType = SynoVexPrintUtils.ToBrMediaSize(ticket.PagePaper.SizeType);
                            if (mediaType == BrMediaSize.Unknown)
                            {
                                throw new ArgumentException("Not supported media size.");
                            }
                            var paper = BrInchSize.GetInchSize(mediaType);

                            // fix to fit pass max, x or y, whichever proper
                            double previewImageResolution;
                            double ticketConvertRatio;
                            // Picks the limiting axis so the page fits inside the box; if the box
                            // is relatively taller than the paper, width limits. For a 400 by 800
                            // box and 8.5 by 11 paper, 800/400 = 2 exceeds 11/8.5 ≈ 1.29. The
                            // resolution is then 400/8.5 ≈ 47.06, and with a 300 XDpi ticket the
                            // ratio is about 0.157.
                            if ((double)previewHeightMax / previewWidthMax > paper.Height / paper.Width)
                            {
                                previewImageResolution = (double)previewWidthMax / paper.Width;
                                ticketConvertRatio = previewImageResolution / ticket.PageInputResolution.XDpi;
                            }
                            else
                            {
                                // Otherwise height limits. The resolution is the height budget per
                                // unit of paper height, and the ratio is scaled from the ticket's
                                // YDpi instead of XDpi.
                                previewImageResolution = (double)previewHeightMax / paper.Height;
                                ticketConvertRatio = previewImageResolution / ticket.PageInputResolution.YDpi;
                            }

                            // Only Item2 is used here, to tell the creator whether to reverse the
                            // input image. The orientation given to the creator comes from the
                            // built parameters.
                            var tuple = SynoVexPrintUtils.ToBrPrintOrientationAndNeedReverse(ticket.PageOrientation);
                            bool isReverse = tuple.Item2;

                            var colorMatching = BrPrintColorMatching.None;
                            var contentType = BrContentType.Normal;
                            if (job.DefaultTicket.CopyPrint)
                            {
                                colorMatching = BrPrintColorMatching.ForCopy;
                            }

                            // The preview resolution is truncated to an int for the parameters,
                            // while the unrounded ratio goes to the creator separately.
                            BrPrintParameters pParams = SynoVexPrintUtils.GetBrPrintParameters(ticket,
                                                    (int)previewImageResolution,
                                                    job.PrintDuplex,
                                                    contentType,
                                                    job.Copy,
                                                    job.Collate,
                                                    colorMatching,
                                                    _SynoVexDeviceSpec.PrinterSpec.BRJPCSpec,
                                                    pdl);

                            // Couples the print parameters with the device spec, so previews
                            // follow this printer's layout rules. Built once per document and
                            // reused for all its sheets.
                            var imageParam = new BrPageImageParams(pParams, _SynoVexDeviceSpec);

                            // Passed by ref to the creator, so a value changed while rendering one
                            // sheet carries into the next sheet of the same document. It is reset
                            // for each document.
                            BrPrintOrientation resultOrientation = pParams.pageOrientation;

                            var pageInDoc = 0;
                            var countInDoc = doc.Document.Count;
                            // Each pass takes up to Layout images and renders them onto one sheet.
                            // With 5 images and a Layout of 2, the passes take 2, 2 and 1 images
                            // and produce 3 preview files, matching CountPrintPages(doc).
                            while (pageInDoc < countInDoc)
                            {
                                var unit = (int)ticket.Layout;

                                // Gather FileInfo in each unit image creator input
                                var files = new List<FileInfo>();
                                var brFileInfos = new List<IBrFileInfo>();
                                // Every file is checked against the device's printable types
                                // before rendering. One unsupported file aborts the whole preview,
                                // not just its sheet.
                                for (int n = 0; n < unit && pageInDoc < countInDoc; ++n)
                                {
                                    var f = doc.Document[pageInDoc];

                                    if (!CheckFileExtSupport(f.Name))
                                    {
                                        throw new ArgumentException("Not supported file type.");
                                    }

                                    files.Add(f);

                                    IBrFileInfo info = Norvirex.Environment.Current.FileSystem.CreateBrFileInfo(f);
                                    brFileInfos.Add(info);
                                    ++pageInDoc;
                                }

                                int angle;
                                PrintPreviewImage prevImage;
                                // The rendered bitmap is disposed as soon as it is saved as a
                                // quality-100 JPEG. Only the file on disk and the image's size and
                                // rotation survive in the PrintPreviewImage.
                                using (var image = creator.CreatePrintableImage(
                                    brFileInfos, imageParam, out angle,
                                    ref resultOrientation, isIgnoreCopyrightThumbnail: true,
                                    needReverse: isReverse, needClip: true, ratio: ticketConvertRatio))
                                {
                                    var prevFile = cacheDir.CreateNewFile(
                                        "PreviewImage_" + randName + "_" + pageIndex.ToString() + ".jpg");
                                    image.SaveTo(prevFile, BrImageFormat.Jpeg, 100);

                                    // SourceImages lists the FileInfo objects that went into this
                                    // sheet, so the caller can map a preview back to its inputs.
                                    prevImage = new PrintPreviewImage()
                                    {
                                        WidthPixel = image.Width,
                                        HeightPixel = image.Height,
                                        PageIndex = pageIndex,
                                        PreviewFileType = FileType.JPEG,
                                        PreviewImage = new FileInfo(prevFile.GetAbsolutePath()),
                                        SourceImages = files,
                                        TopSideAngle = (RotateDegree)angle
                                    };
                                }

                                // Checked after rendering, so a cancel that arrives during a
                                // render suppresses this sheet's callback. The JPEG already
                                // written stays in the cache.
                                if (_cancelPreview)
                                {
                                    break;
                                }

                                // Every sheet but the last reports InProcessingPageSent, and the
                                // last reports Success. The test uses numSheets, so with 3 sheets
                                // in a duplex job (numTotal 4), sheet 3 carries Success.
                                callback.PrintPreviewCallback(
                                        new PrintServiceResult()
                                        {
                                            State = ((pageIndex < numSheets) ? PrintState.InProcessingPageSent : PrintState.Success)
                                        }, prevImage);
                                ++pageIndex;
                            }
                        }

                        // A cancel produces an ErrorCancel result, which the code after the task
                        // forwards to the callback with a null image.
                        if (_cancelPreview)
                        {
                            return new PrintServiceResult()
                            {
                                State = PrintState.ErrorCancel,
                                Detail = "Service is aborted.",
                                ErrorLocation = new StackTrace()
                            };
                        }

                        return new PrintServiceResult()
                        {
                            State = PrintState.Success
                        };
                    }
                    catch (Exception e)
                    {
                        return new PrintServiceResult()
                        {
                            State = PrintState.ErrorOthers,
                            Detail = e.Message,
                            ErrorLocation = new StackTrace(e)
                        };
                    }
                }).ConfigureAwait(false);

                // Success needs no extra callback because the last sheet already reported Success.
                // Errors and cancels get one final callback with a null image.
                if (result.State != PrintState.Success)
                {
                    callback.PrintPreviewCallback(result, null);
                }
            }
            finally
            {
                // force garbage collection for returning resource of dot net.
                GC.Collect();

                // Releases the preview slot even when the task faulted or a callback threw.
                MarkTask(ExecutionTask.CreatePreview, false);
            }
        }

        /// <summary>
        /// Return image file path which expresses the result image of printing.
        /// </summary>
        /// <param name="cacheDir">Directory path where image file is to be drawn.</param>
        /// <param name="pages">File path which expresses the page which should be drawn.</param>
        /// <param name="ticket">Print ticket. It cannot be null.</param>
        /// <param name="previewWidthMax">Width of preview image. It cannot exceed this width.</param>
        /// <param name="previewHeightMax">Height of preview image. It cannot exceed this height.</param>
        /// <param name="image">Generated preview image. null when function return value is false.</param>
        /// <returns>True when convert done successfully. False when failure.</returns>
        /// <exception cref="ArgumentNullException">Arguments must not be null.</exception>
        /// <exception cref="ArgumentException">Arguments must be valid. Check each argument explicitly.</exception>
        public override PrintServiceResult CreatePrintPreview(DirectoryInfo cacheDir, List<FileInfo> pages, PrintTicket ticket,
                                                              int previewWidthMax, int previewHeightMax, out PrintPreviewImage image)
        {
            // Synchronous single-sheet preview. Unlike the async version, it renders only the
            // given images, which must fit on one sheet, and returns the image through the out
            // parameter.
            if (_capabilities == null)
            {
                throw new InvalidOperationException("This api might not be supported for your device.");
            }
            if (cacheDir == null || pages == null || ticket == null)
            {
                throw new ArgumentNullException("Arguments must not be null.");
            }
            if (!cacheDir.Exists)
            {
                throw new ArgumentException("Valid argument directory for cache must be passed.");
            }
            if (previewWidthMax <= 0 || previewHeightMax <= 0)
            {
                throw new ArgumentException("Preview max must be positive.");
            }
            if (ticket.PagePaper == null || ticket.PageScale == null)
            {
                throw new ArgumentException("PrintTicket must have value.");
            }
            // The image count must be between 1 and the layout's count, because all images are
            // composed onto one sheet. For a Layout of 4, five pages are rejected.
            if (pages.Count < 1 || pages.Count > (int)ticket.Layout)
            {
                throw new ArgumentException("Passed images are inconsistent with ticket.");
            }

            // Set before validation so that a ticket failing ValidatePrintTicket returns with a
            // null image.
            image = null;

            string detail = "";
            // Ticket validation reports problems as an ErrorInvalidParam result with the
            // accumulated details, whereas the argument checks above throw.
            if (!ValidatePrintTicket(ticket, ref detail))
            {
                return new PrintServiceResult() { State = PrintState.ErrorInvalidParam, Detail = detail, ErrorLocation = new StackTrace() };
            }

            BrPageImageCreator creator = new BrPageImageCreator();

            IBrDirectoryInfo cache = Norvirex.Environment.Current.FileSystem.CreateBrDirectoryInfo(cacheDir);

            /////////////////////////////////
            // convert paper size to inch, and calculate conversion ratio

            // mediatype     : ticket.PagePaper.SizeType
            // paper         : converted paper size
            // convertRatio  : conversion ratio

            BrMediaSize mediaType = SynoVexPrintUtils.ToBrMediaSize(ticket.PagePaper.SizeType);
            if (mediaType == BrMediaSize.Unknown)
            {
                throw new ArgumentException("Not supported media size.");
            }
            var paper = BrInchSize.GetInchSize(mediaType);

            // fix to fit pass max, x or y, whichever proper
            double previewResMax = 0;
            double convertRatio;
            // Uses the same fitting rule as the async preview: the box's aspect ratio compared
            // with the paper's decides whether width or height bounds the image.
            if ((double)previewHeightMax / previewWidthMax > paper.Height / paper.Width)
            {
                previewResMax = (double)previewWidthMax / paper.Width;
                convertRatio = previewResMax / ticket.PageInputResolution.XDpi;
            }
            else
            {
                previewResMax = (double)previewHeightMax / paper.Height;
                convertRatio = previewResMax / ticket.PageInputResolution.YDpi;
            }

            // print ticket orientation to Norvirex's orientation

            var tuple = SynoVexPrintUtils.ToBrPrintOrientationAndNeedReverse(ticket.PageOrientation);

            // reverse input image
            bool isReverse = tuple.Item2;

            var imgList = new List<IBrFileInfo>();
            // All files are checked before any rendering. An unsupported extension throws rather
            // than returning an error result.
            for (int i = 0; i < pages.Count; ++i)
            {
                if (!CheckFileExtSupport(pages[i].Name))
                {
                    throw new ArgumentException("Not supported file type.");
                }
                imgList.Add(Norvirex.Environment.Current.FileSystem.CreateBrFileInfo(pages[i]));
            }


            var contentType = BrContentType.Normal;

            // Fixed simplex, one copy, no collation, no color matching and an Unknown PDL. This
            // single-sheet preview ignores job-level settings and any CopyPrint on the ticket.
            var pParams = SynoVexPrintUtils.GetBrPrintParameters(ticket,
                                                    (int)previewResMax,
                                                    AppDevKit.Common.Duplex.Simplex,
                                                    contentType,
                                                    1,
                                                    false,
                                                    BrPrintColorMatching.None,
                                                    _SynoVexDeviceSpec.PrinterSpec.BRJPCSpec,
                                                    BrPrinterPDL.Unknown);

            var resultOrientation = pParams.pageOrientation;
            var imageParam = new BrPageImageParams(pParams, _SynoVexDeviceSpec);

            int angle;
            using (var bmp = creator.CreatePrintableImage(imgList, imageParam, out angle, ref resultOrientation,
                       isIgnoreCopyrightThumbnail: true, needReverse: isReverse, needClip: true, ratio: convertRatio))
            {
                // Each call writes a fresh, randomly named JPEG into the cache. Files are not
                // removed here, so cleanup is up to the caller.
                var filename = Path.GetRandomFileName();
                var bmpFile = cache.CreateNewFile("PreviewImage_" + filename + ".jpg");
                bmp.SaveTo(bmpFile, BrImageFormat.Jpeg, 100);

                // PageIndex is fixed at 1 because only one sheet is produced.
                image = new PrintPreviewImage()
                {
                    WidthPixel = bmp.Width,
                    HeightPixel = bmp.Height,
                    PageIndex = 1,
                    PreviewFileType = FileType.JPEG,
                    PreviewImage = new FileInfo(bmpFile.GetAbsolutePath()),
                    SourceImages = pages,
                    TopSideAngle = (RotateDegree)angle
                };
            }

            return new PrintServiceResult() { State = PrintState.Success };
        }


        /// <summary>
        /// Executes print job. This operation is performed asynchronously.
        /// </summary>
        /// <param name="job">The job information that wants to print</param>
        /// <param name="callback">a callback for progress and result</param>
        public override async Task StartPrint(PrintJob job, PrintResultCallback callback)
        {
            // Argument problems and a busy print slot throw synchronously. Everything from the
            // connection check onward is reported through the callback, with each outcome ending
            // in a PrintResultCallback at PROGRESS_END.
            if (_capabilities == null)
            {
                throw new InvalidOperationException("This api might not be supported for your device.");
            }
            if ((job == null) || (callback == null))
            {
                throw new ArgumentNullException("Argument must not be null.");
            }
            if (job.CacheDir == null || !job.CacheDir.Exists)
            {
                throw new ArgumentException("Valid argument directory for cache must be passed.");
            }
            if ((job.DefaultTicket == null) || (job.Documents == null) || (job.Documents.Count < 1))
            {
                throw new ArgumentException("Valid argument member must be set.");
            }
            // Only IPv4 network connections are accepted, which matches CreatePrintClient building
            // a network client only.
            if (_deviceInfo.ConnectionInfo.Interface != ConnectionType.IPv4Network)
            {
                throw new InvalidOperationException("This connection is not supported.");
            }

            // MarkTask rejects a second print on this instance while one runs. The outer finally
            // releases the slot after the worker task ends.
            if (!MarkTask(ExecutionTask.Printing, true))
            {
                throw new InvalidOperationException("This api could not be called again during previous call processing.");
            }

            try
            {
                _cancelPrint = false;

                // connect the connection structure
                await Task.Run(() =>
                {
                    PrintServiceResult result;
                    try
                    {
                        // Virtual and remote devices report immediate Success at 100 without
                        // building or sending any data.
                        if (SynoVexPrintUtils.IsVirtualDevice(_deviceInfo) || SynoVexPrintUtils.IsRemoteDevice(_deviceInfo))
                        {
                            // 仮想デバイスは常にNoErrorを返却
                            callback.PrintResultCallback(new PrintServiceResult()
                            {
                                State = PrintState.Success,
                            }, PROGRESS_END);
                            return;
                        }

                        // 通信状態の確認
                        string ipAddress;
                        // The out address is what the network client connects to later. Unlike
                        // ValidateDeviceConnection, only DeviceNotFound and UnexpectedFailure fail
                        // here.
                        result = ValidateConnection(_deviceInfo, out ipAddress);
                        if (result.State != PrintState.Success)
                        {
                            callback.PrintResultCallback(result, PROGRESS_END);
                            return;
                        }

                        // validate param
                        string details = "";
                        // All job and ticket checks run and their messages accumulate in details,
                        // so a single failure report lists every problem at once.
                        if (!ValidateJobAndPrintTickets(job, ref details))
                        {
                            callback.PrintResultCallback(new PrintServiceResult()
                            {
                                State = PrintState.ErrorInvalidParam,
                                Detail = details,
                                ErrorLocation = new StackTrace()
                            }, PROGRESS_END);
                            return;
                        }

                        BrPrinterPDL pdl = GetPDLForPrinting(job.Encoding, _SynoVexDeviceSpec.PrinterSpec);

                        // set all pages before loop
                        int allPageNum = CountPrintPages(job) * job.Copy;
                        // The announced total counts sheets including duplex padding, multiplied
                        // by the copy count. For example, 3 sheets duplexed become 4, and with 2
                        // copies the total is 8.
                        callback.PrintTotalPagesCallback(new PrintServiceResult()
                        {
                            State = PrintState.InProcessing
                        }, allPageNum);

                        // PDL build percentage = 40 %
                        int perPdlPhase = 40;

                        // SynoVex put arg value between 0 - 100, but need old values.
                        // SynoVex process is seems precisely linear, 
                        // so we can set its logical value start to end.
                        var prForPdl = new PrintProgressCallback();
                        // Two separate progress sinks let the PDL build, which runs on its own
                        // thread, and the send report at the same time. They are mapped to the 0
                        // to 40 and 40 to 100 parts of each page's slot.
                        var prForSend = new PrintProgressCallback();

                        // Both sinks are registered with the same page total, so each page gets an
                        // equal share of the 0 to 100 scale.
                        PrintProgressCounter progressCounter = new PrintProgressCounter(callback);
                        progressCounter.RegisterCallback(prForPdl, PROGRESS_START, perPdlPhase, allPageNum);
                        progressCounter.RegisterCallback(prForSend, perPdlPhase, PROGRESS_END, allPageNum);

                        var cacheDir = Norvirex.Environment.Current.FileSystem.CreateBrDirectoryInfo(job.CacheDir);
                        foreach (var doc in job.Documents)
                        {
                            // Cancel is checked between documents. A document that is already
                            // sending is stopped only through Abort's cancellation of the build
                            // task and the client.
                            if (_cancelPrint)
                            {
                                break;
                            }

                            var ticket = doc.Ticket != null ? doc.Ticket : job.DefaultTicket;
                            var pageNum = (int)ticket.Layout;

                            // Document unit
                            var imgList = new List<IBrFileInfo>();
                            foreach (var file in doc.Document)
                            {
                                var info = Norvirex.Environment.Current.FileSystem.CreateBrFileInfo(file);
                                imgList.Add(info);
                            }

                            var pageCountInDoc = CountPrintPages(doc, job.DefaultTicket);

                            var contentType = BrContentType.Normal;
                            var colorMatching = BrPrintColorMatching.None;

                            // As in the preview, color matching follows the job's default ticket
                            // even when the document has its own ticket.
                            if (job.DefaultTicket.CopyPrint)
                            {
                                colorMatching = BrPrintColorMatching.ForCopy;
                            }
                            // define resolution value
                            int resolutionValue = Math.Max(ticket.PageInputResolution.XDpi, ticket.PageInputResolution.YDpi);

                            // 使用するトレイの設定
                            BrPaperEjectionTray sendBin = BrPaperEjectionTray.Default;
                            // The output bin is converted from the job only when the device lists
                            // output bins; otherwise the default tray is used.
                            if (_capabilities.OutputBins.Count != 0)
                            {
                                sendBin = ParamConverter.Convert(ParamConverter.OutputBinDict, job.OutputBin);
                            }
                            // The resolution passed on is the larger of the two axes, so a 600 by
                            // 300 ticket prints at 600. The last three arguments carry the tray,
                            // the full-bin fallback and the slow-drying settings, which the
                            // preview omits.
                            var pParams = SynoVexPrintUtils.GetBrPrintParameters(ticket,
                                                    resolutionValue,
                                                    job.PrintDuplex,
                                                    contentType,
                                                    job.Copy,
                                                    job.Collate,
                                                    colorMatching,
                                                    _SynoVexDeviceSpec.PrinterSpec.BRJPCSpec,
                                                    pdl,
                                                    sendBin,
                                                    job.UseStandardOutputBinWhenFull,
                                                    ticket.LabelSlowDryingPrint);

                            // The builder reports image conversion progress through prForPdl and
                            // works in the job's cache directory. The images it reads come from
                            // the document's files.
                            var builder = CreatePrintPDLBuilder(_SynoVexDeviceSpec, pParams, prForPdl, cacheDir);
                            builder.ImageFiles = SynoVexPrintUtils.ToIBrFileInfoList(doc.Document);

                            var pageCounter = new BrPageCounter();
                            // Each counted page moves the progress counter forward, flushing any
                            // progress held for that page. It also tells the caller which page
                            // index has been sent.
                            pageCounter.PageCounted += (object s, BrPageCounter.PageCountedEventArgs e) =>
                                {
                                    // Update in PDL creation process 
                                    progressCounter.UpdatePageIndex(e.PageIndex);
                                    // Update in send process
                                    callback.PrintPageIndexCallback(new PrintServiceResult() 
                                    { 
                                        State = PrintState.InProcessingPageSent 
                                    }, e.PageIndex);
                                };

                            // The send side reports through the proxy into prForSend. No extra
                            // actions are attached, so the proxy only forwards.
                            var callbackProxy = new BrProcessCallbackProxy(prForSend);

                            // A second cancel check, right before the build thread starts, avoids
                            // launching work for a document cancelled while its parameters were
                            // being prepared.
                            if (_cancelPrint)
                            {
                                break;
                            }

                            // Assigning to the field as well as to the using variable lets Abort
                            // cancel this build. The build thread starts in the constructor, so
                            // sending can begin while blocks are still being produced.
                            using (PDLCreateTask pdlCreateTask = _pdlCreateTask = new PDLCreateTask(builder, pageCounter))
                            {
                                // The client consumes the same data blocks the build thread fills.
                                // The client is disposed before the task, and the task's Dispose
                                // then waits for the build thread to finish.
                                using (IBrPrintClient client = CreatePrintClient(_deviceInfo, _pdlCreateTask.PDLBlocks, callbackProxy))
                                {
                                    _printClient = client;

                                    if (null == client)
                                    {
                                        callback.PrintResultCallback(new PrintServiceResult()
                                        {
                                            State = PrintState.ErrorOthers,
                                            Detail = "The connection is not supported.",
                                            ErrorLocation = new StackTrace()
                                        }, PROGRESS_END);
                                        return;
                                    }

                                    // Connects to the address from the connection check. A failure
                                    // ends the job with ErrorConnectionFailure, and the remaining
                                    // documents are not printed.
                                    if (!client.Connect(ipAddress))
                                    {
                                        callback.PrintResultCallback(new PrintServiceResult()
                                        {
                                            State = PrintState.ErrorConnectionFailure,
                                            Detail = "Connecting failed.",
                                            ErrorLocation = new StackTrace()
                                        }, PROGRESS_END);
                                        return;
                                    }

                                    // Send runs until this document's data has been sent. A state
                                    // other than NoError is mapped through ConvertToPrintState and
                                    // stops the job.
                                    BrPrintState sts = _printClient.Send();
                                    if (sts != BrPrintState.NoError)
                                    {
                                        callback.PrintResultCallback(new PrintServiceResult()
                                        {
                                            State = ConvertToPrintState(sts),
                                            Detail = "Printing has failed.",
                                            ErrorLocation = new StackTrace()
                                        }, PROGRESS_END);
                                        return;
                                    }
                                }
                            }
                        }

                        // show that print operation has been aborted.
                        if (_cancelPrint)
                        {
                            // A cancel between documents ends with ErrorCancel at 100 and no
                            // Success.
                            callback.PrintResultCallback(new PrintServiceResult()
                            {
                                State = PrintState.ErrorCancel
                            }, PROGRESS_END);
                            return;
                        }

                        if (_deviceInfo.ConnectionInfo.Interface == ConnectionType.USB)
                        {
                            // A USB connection gets a fixed five-second wait before Success is
                            // reported.
                            Task.Delay(5000).Wait();
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception from validation, building or sending is reported as
                        // ErrorOthers at 100 instead of faulting the awaited task.
                        PrintServiceResult ret = new PrintServiceResult()
                        {
                            State = PrintState.ErrorOthers,
                            Detail = e.Message,
                            ErrorLocation = new StackTrace(e)
                        };

                        callback.PrintResultCallback(ret, PROGRESS_END);
                        return;
                    }
                    finally
                    {
                        // Runs on every exit of the worker, including early returns, so Abort
                        // never reaches the client or build task of a finished job.
                        _printClient = null;
                        _pdlCreateTask = null;
                    }

                    // Reached only when no branch returned early, so Success is sent once, after
                    // all documents have printed.
                    result = new PrintServiceResult()
                    {
                        State = PrintState.Success
                    };
                    callback.PrintResultCallback(result, PROGRESS_END);
                }).ConfigureAwait(false);
            }
            finally
            {
                // Releases the print slot after the worker finishes, including when a callback
                // threw.
                MarkTask(ExecutionTask.Printing, false);
            }
        }

        /// <summary>
        /// Delegates to the factory, which picks a builder for the spec and parameters. The result
        /// is the PDL source that PDLCreateTask runs.
        /// </summary>
        private BrPrintPDLBuilderBase CreatePrintPDLBuilder(BrDeviceSpec deviceSpec, BrPrintParameters pParams, PrintProgressCallback imageCallback, IBrDirectoryInfo cacheDir)
        {
            BrPrintPDLBuilderBase builder = null;

            builder = BrPrintPDLBuilderFactory.createPDLBuilder(
                deviceSpec, pParams, imageCallback, cacheDir);

            return builder;
        }

        /// <summary>
        /// Merges progress from several phase callbacks into one 0 to 100 value per job. Each
        /// registered callback owns a slice of every page's slot. In the default mode, progress for
        /// pages ahead of the page counter is held back until UpdatePageIndex reaches those pages.
        /// </summary>
        private class PrintProgressCounter
        {
            /// <summary>
            /// CountThroughEachPage buffers progress against counted pages. CountOnEachCallback
            /// reports every event at once, mapped linearly into the callback's own range.
            /// </summary>
            public enum ProgressCounterType
            {
                CountThroughEachPage,
                CountOnEachCallback
            }

            // Assign logical phase without actual measurement.
            // Reason is this takes approximately linear progress.
            private static readonly int PROGRESS_MAX = SynoVexPrintService.PROGRESS_END - SynoVexPrintService.PROGRESS_START;
            /// <summary>
            /// One past the page index the page counter most recently reported. Progress events for
            /// pages above it are buffered.
            /// </summary>
            private int _currentPage = 0;

            private PrintResultCallback _printResultCallback = null;

            /// <summary>
            /// For each callback: minimum, maximum and total pages, in that order, as used by the
            /// progress formulas.
            /// </summary>
            private Dictionary<PrintProgressCallback, Tuple<int, int, int>> _callbacks =
                new Dictionary<PrintProgressCallback, Tuple<int, int, int>>();

            /// <summary>
            /// The newest buffered progress for each page index, kept until that page is counted.
            /// </summary>
            private Dictionary<int, int> _pageProgresses = new Dictionary<int, int>();

            // The PDL builder thread and the sending thread both raise progress events, so the
            // held page progresses are only touched under this lock.
            private object _lockObj = new object();

            // print progress time have two types.
            // one is send process start to end.
            // another is image to pdl data convert process includes image receive process start to end.
            // Actually these 2 process is executed simultaneously, this is the reason of seperating into two callbacks.
            // If actual measurement is ongoing bacause of detailed progress report...
            // use PrintProgressCounter.UpdatePageIndex to count.
            // BrPageCounter is useful to construct that.
            private ProgressCounterType _counterType = ProgressCounterType.CountThroughEachPage;

            /// <summary>
            /// The mode defaults to per-page counting, which is the only mode StartPrint uses.
            /// </summary>
            public PrintProgressCounter(PrintResultCallback printCallback, ProgressCounterType type = ProgressCounterType.CountThroughEachPage)
            {
                _counterType = type;
                _printResultCallback = printCallback;
            }

            /// <summary>
            /// Null and already registered callbacks are ignored, so registering twice does not
            /// double the event subscription.
            /// </summary>
            public void RegisterCallback(PrintProgressCallback callback, int minValueOnProgress, int maxValueOnProgress, int totalPages)
            {
                if (callback == null || _callbacks.ContainsKey(callback))
                {
                    return;
                }

                callback.ProgressUpdated += Callback_ProgressUpdated;
                _callbacks.Add(callback, new Tuple<int,int,int>(minValueOnProgress, maxValueOnProgress, totalPages));
            }

            /// <summary>
            /// Acts only in per-page mode. Reaching page index i makes i+1 the current page and
            /// flushes any progress buffered for page i+1 as an InProcessing report.
            /// </summary>
            public void UpdatePageIndex(int currentPage)
            {
                if (_counterType == ProgressCounterType.CountThroughEachPage)
                {
                    var newPage = currentPage + 1;
                    lock (_lockObj)
                    {
                        if (_pageProgresses.ContainsKey(newPage))
                        {
                            // update print progress in the scope of setting page as whole.
                            var measuredProgress = _pageProgresses[newPage];
                            _pageProgresses.Remove(newPage);
                            _printResultCallback?.PrintResultCallback(
                                new PrintServiceResult() { State = PrintState.InProcessing }, measuredProgress);
                        }

                        _currentPage = newPage;
                    }
                }
            }

            /// <summary>
            /// Converts a callback's per-page progress into job progress. It then either reports
            /// the value or buffers it, depending on whether the page counter has reached the
            /// event's page.
            /// </summary>
            private void Callback_ProgressUpdated(object sender, ProgressUpdatedEventArgs e)
            {
                // Events from callbacks not registered with this counter are ignored.
                var proCb = (sender as PrintProgressCallback);
                if (_callbacks.ContainsKey(proCb))
                {
                    if (_counterType == ProgressCounterType.CountThroughEachPage)
                    {
                        // _currentPage is read before the lock is taken, so the comparison below
                        // uses the value seen at this moment.
                        var pageInCountNow = _currentPage;
                        var pageInTheEvent = e.PageIndex;
                        var progressInPage = e.Progress;

                        var postProgPair = _callbacks[proCb];
                        // increParAll is each page's share of the 0 to 100 range. With 4 pages it
                        // is 25.
                        double increParAll = (double)PROGRESS_MAX / postProgPair.Item3;
                        // The result is the page slot start, plus the phase offset, plus the
                        // progress within the phase range, all scaled to the slot. With 4 pages
                        // (slot 25), the send phase 40 to 100 at page 1 and 50 percent gives 25 +
                        // 40*25/100 = 10 + 50*60*25/10000 = 7.5, a total of 42.5, truncated to 42.
                        var postProgress = (int)(
                            pageInTheEvent * increParAll + 
                            postProgPair.Item1 * increParAll / PROGRESS_MAX + 
                            progressInPage * (postProgPair.Item2 - postProgPair.Item1) * increParAll / (PROGRESS_MAX * PROGRESS_MAX));

                        // Page progress calculated using logical phase, might be earlier than actual result.
                        // So using dictionary, I got it to update last state progress at the exact timing.
                        lock (_lockObj)
                        {
                            // An event for a page beyond the current one is stored, overwriting
                            // older values for that page, and is reported later by
                            // UpdatePageIndex. Otherwise it is reported now.
                            if (pageInTheEvent > pageInCountNow)
                            {
                                if (_pageProgresses.ContainsKey(pageInTheEvent))
                                {
                                    _pageProgresses[pageInTheEvent] = postProgress;
                                }
                                else
                                {
                                    _pageProgresses.Add(pageInTheEvent, postProgress);
                                }
                            }
                            else
                            {
                                _printResultCallback?.PrintResultCallback(
                                    new PrintServiceResult() { State = PrintState.InProcessing }, postProgress);
                            }
                        }
                    }
                    else
                    {   
                        var pageInProgress = e.PageIndex;
                        var progressInPage = e.Progress;

                        var progPair = _callbacks[proCb];
                        // In per-callback mode, the callback's own range is spread over the pages.
                        // The division is between ints, so a 40-wide range over 3 pages gives 13
                        // per page, not 13.33.
                        var diff = progPair.Item2 - progPair.Item1;
                        double incremental = diff / progPair.Item3;

                        // Minimum, plus whole pages, plus the fraction within the page. For
                        // example, a minimum of 40 and a range of 60 over 3 pages (20 each), at
                        // page 1 and 50 percent, gives 40 + 20 + 10 = 70. Values above 100 are
                        // capped.
                        var resultProgress = (int)(progPair.Item1 + pageInProgress * incremental + progressInPage * incremental / PROGRESS_MAX);
                        if (resultProgress > PROGRESS_MAX)
                        {
                            resultProgress = PROGRESS_MAX;
                        }
                        _printResultCallback?.PrintResultCallback(
                            new PrintServiceResult() { State = PrintState.InProcessing }, resultProgress);
                    }
                }
            }
        }


        /// <summary>
        /// Carries one progress report from a library callback: the progress within the current
        /// page and the page index it belongs to.
        /// </summary>
        private class ProgressUpdatedEventArgs : EventArgs
        {
            public int Progress { get; set; }
            public int PageIndex { get; set; }
        }

        /// <summary>
        /// Adapts the library's process callback to a .NET event so that PrintProgressCounter can
        /// subscribe. Alive notifications are dropped.
        /// </summary>
        private class PrintProgressCallback : IBrProcessCallback
        {
            public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

            public void OnNotifyProcessAlive()
            {
            }
            /// <summary>
            /// page defaults to 0, so callers that omit it report against the first page. The event
            /// is raised only when there is a subscriber.
            /// </summary>
            public void OnUpdateProcessProgress(int progress, int page = 0)
            {
                if(ProgressUpdated != null)
                {
                    ProgressUpdated(this, new ProgressUpdatedEventArgs()
                    {
                        Progress = progress,
                        PageIndex = page
                    });
                }
            }
        }

        /// <summary>
        /// SynoVex Print Usb process convert PDLStream into data bit.
        /// If built data stream size is soo large, it will occupy memory and need long process time.
        /// This task build PDL ahead in a thread, prevent to wait for end of build process.
        /// </summary>
        private class PDLCreateTask : IDisposable
        {
            /// <summary>
            /// Shared with the print client, which reads the blocks the build thread produces. The
            /// page counter inside reports pages as they are counted.
            /// </summary>
            public BrPDLDataBlocks PDLBlocks { get; private set; }
            /// <summary>
            /// Background thread that runs the builder. It is joined on Dispose, so the task is not
            /// released while the build is still writing.
            /// </summary>
            private Thread _thread;
            private BrPDLBuilderBase _pdlBuilder;
            private bool disposedValue = false;

            public PDLCreateTask(BrPDLBuilderBase pdlBuilder, BrPageCounter pageCounter)
            {
                _pdlBuilder = pdlBuilder;

                PDLBlocks = new BrPDLDataBlocks()
                {
                    PageCounter = pageCounter
                };

                // Exceptions from the build are caught and discarded inside the thread, so they
                // neither end the process nor reach StartPrint directly.
                _thread = new Thread(() =>
                {
                    try
                    {
                        _pdlBuilder.BuildDataBlocks(PDLBlocks);
                    }
                    catch (Exception)
                    {
                    }
                });

                // Started in the constructor, so building begins as soon as the task exists,
                // before any client connects.
                _thread.Start();
            }

            /// <summary>
            /// A normal cancel cancels only the data blocks; force also tells the builder itself to
            /// stop.
            /// </summary>
            public void Cancel(bool force = false)
            {
                if (force)
                {
                    _pdlBuilder.Cancel();
                }

                PDLBlocks.Cancel(force);
            }

            /// <summary>
            /// Joins the build thread once, and repeated calls do nothing because of disposedValue.
            /// Without the join, the using block in StartPrint could move on while the builder
            /// still writes into the shared blocks.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        if (_thread != null)
                        {
                            _thread.Join();
                            _thread = null;
                        }
                    }

                    disposedValue = true;
                }
            }

            // This code added for unexpected resource release.
            public void Dispose()
            {
                // Do not change here.
                Dispose(true);
            }
        }


        /// <summary>
        /// A print client that opens a USB socket instead of a network port. It sends either a
        /// stream or data blocks, depending on which constructor was used.
        /// </summary>
        private class BrUSBPrintClient : BrPort9100Client, IBrPrintClient
        {
            // In some case, PDL data must be sent all at once.
            // To do so, types of PDL are classified into two types:
            //		1.	BrPDLStream
            //			To send PDL data continuously.
            //		2.	BrPDLDataBlocks
            //			To send PDL data at once.
            private BrPDLStream _pdlStream;

            private BrPDLDataBlocks _pdlBlocks;

            private IBrProcessCallback _processCallback;

            /// <summary>
            /// True when the client was built from data blocks. Send uses it to choose between the
            /// two send paths.
            /// </summary>
            private bool _sendDataAtAnyTime = false;

            public BrUSBPrintClient(BrPDLStream pdl, IBrProcessCallback sendCallback)
            {
                _pdlStream = pdl;
                _processCallback = sendCallback;
            }

            public BrUSBPrintClient(BrPDLDataBlocks pdl, IBrProcessCallback sendCallback)
            {
                _pdlBlocks = pdl;
                _processCallback = sendCallback;
                _sendDataAtAnyTime = true;
            }

            /// <summary>
            /// The host name carries USB identifiers rather than an address. Any parse or connect
            /// failure yields null instead of an exception.
            /// </summary>
            protected override IBrConnection CreateConnection(string hostName)
            {
                try
                {
                    ConnectInfo info = new ConnectInfo(hostName);
                    BrUsbPrintSocket newSocket = new BrUsbPrintSocket();
                    // Only a successful socket connect is wrapped into a connection. A failed
                    // connect falls through to return null.
                    if (newSocket.Connect(info.VendorID, info.ProductID, info.SerialNumber))
                    {
                        PrintPortController.BrUsbConnection connection =
                            new PrintPortController.BrUsbConnection(newSocket);

                        return connection;
                    }
                }
                catch(Exception)
                {
                }
                return null;
            }

            /// <summary>
            /// Picks the block path or the stream path. A missing source or callback throws, and
            /// that exception, like any other, is returned as SendDataFailure.
            /// </summary>
            public BrPrintState Send()
            {
                try
                {
                    if (_sendDataAtAnyTime)
                    {
                        if (_pdlBlocks == null || _processCallback == null)
                        {
                            throw new InvalidOperationException();
                        }
                        return Send(_pdlBlocks, _processCallback);
                    }
                    else
                    {
                        if (_pdlStream == null || _processCallback == null)
                        {
                            throw new InvalidOperationException();
                        }
                        return Send(_pdlStream, _processCallback);
                    }
                }
                catch (Exception)
                {
                    return BrPrintState.SendDataFailure;
                }
            }

            /// <summary>
            /// Parses a host name of the form vendor;product;serial. For example, "1234;5678;ABC"
            /// gives vendor 1234, product 5678 and serial ABC. Fewer than three parts or
            /// non-numeric ids throw, which CreateConnection turns into null.
            /// </summary>
            private struct ConnectInfo
            {
                public int VendorID;
                public int ProductID;
                public string SerialNumber;
                public ConnectInfo(string hostName)
                {
                    string cuttingName = hostName.Trim();
                    string[] splitNames = cuttingName.Split(new char[] { ';' });
                    VendorID = Int32.Parse(splitNames[0]);
                    ProductID = Int32.Parse(splitNames[1]);
                    SerialNumber = splitNames[2];
                }
            }
        }

        /// <summary>
        /// Forwards process callbacks to the wrapped callback and then to the optional actions. Any
        /// of the three may be null and is then skipped.
        /// </summary>
        private class BrProcessCallbackProxy : IBrProcessCallback
        {
            private IBrProcessCallback _original;

            // for progress only.
            private Action<int> _onUpdateProgress;

            // for alive only.
            private Action _onNotifyAlive;

            public BrProcessCallbackProxy(IBrProcessCallback original, Action<int> onUpdateProgress = null, Action onNotifyAlive = null)
            {
                _original = original;
                _onUpdateProgress = onUpdateProgress;
                _onNotifyAlive = onNotifyAlive;
            }

            /// <summary>
            /// Both values reach the wrapped callback, but only the first goes to the progress
            /// action.
            /// </summary>
            public void OnUpdateProcessProgress(int value, int value2 = 0)
            {
                if(_original != null)
                {
                    _original.OnUpdateProcessProgress(value, value2);
                }
                if(_onUpdateProgress != null)
                {
                    _onUpdateProgress(value);
                }
            }

            public void OnNotifyProcessAlive()
            {
                if (_original != null)
                {
                    _original.OnNotifyProcessAlive();
                }
                if (_onNotifyAlive != null)
                {
                    _onNotifyAlive();
                }
            }
        }

        /// <summary>
        /// Maps the three library states that have a direct equivalent. Every other state, NoError
        /// included, becomes ErrorOthers, so StartPrint calls this only after seeing a state other
        /// than NoError.
        /// </summary>
        private static PrintState ConvertToPrintState(BrPrintState state)
        {
            PrintState printState = PrintState.ErrorOthers;
            switch (state)
            {
                case BrPrintState.PrinterBusy:
                    printState = PrintState.ErrorPrinterBusy;
                    break;

                case BrPrintState.PrintCancel:
                    printState = PrintState.ErrorCancel;
                    break;

                case BrPrintState.ConnectFailure:
                    printState = PrintState.ErrorConnectionFailure;
                    break;

            }

            return printState;
        }

        /// <summary>
        /// print設定からPDLを算出
        /// </summary>
        /// <param name="encoding">プリント設定</param>
        /// <param name="PrinterSpec">SynoVex独自のプリンタスペック</param>
        /// <returns>PDLの形式を返却（文字コードが不正の場合は、どのPDLにも該当しない値が返却されます）</returns>
        private static BrPrinterPDL GetPDLForPrinting(PrintEncoding encoding, BrPrinterSpec printerSpec)
        {
            //
            // It does not return BrPrinterPDL.Unknown.
            // When no PDL types match, default value is returned.
            // Client might want to choose own preferred PDL type.
            // Client shall choose another type to print.
            //

            BrPrinterPDL pdl = printerSpec.DefaultPDLType;
            // Starts from the spec's default PDL and switches only when the requested encoding
            // maps to a type listed in SupportPDLTypes. Auto, unlisted encodings and unsupported
            // requests keep the default. For BrGeneric on a spec that supports only BJRaster3,
            // BJRaster3 is chosen.
            switch (encoding)
            {
                case PrintEncoding.PostScript:

                    if (printerSpec.SupportPDLTypes.Contains(BrPrinterPDL.PostScript3))
                    {
                        pdl = BrPrinterPDL.PostScript3;
                    }
                    break;

                case PrintEncoding.PCLBaseMonochromeLaserSpecific:

                    if (printerSpec.SupportPDLTypes.Contains(BrPrinterPDL.PCL6))
                    {
                        pdl = BrPrinterPDL.PCL6;
                    }
                    break;

                case PrintEncoding.PWGRaster:

                    if (printerSpec.SupportPDLTypes.Contains(BrPrinterPDL.Mopria))
                    {
                        pdl = BrPrinterPDL.Mopria;
                    }
                    break;

                case PrintEncoding.BrGeneric:

                    // The Norvirex PDL is preferred over BJRaster3 when both are supported.
                    if (printerSpec.SupportPDLTypes.Contains(BrPrinterPDL.Norvirex))
                    {
                        pdl = BrPrinterPDL.Norvirex;
                    }
                    else if (printerSpec.SupportPDLTypes.Contains(BrPrinterPDL.BJRaster3))
                    {
                        pdl = BrPrinterPDL.BJRaster3;
                    }

                    break;

                case PrintEncoding.Auto:
                default:
                    break;
            }

            return pdl;
        }

        /// <summary>
        /// Validate the communication status (including pinging to target if necessary)
        /// </summary>
        /// <param name="deviceInfo">device info.</param>
        /// <param name="hostName">IP address</param>
        /// <returns></returns>
        private PrintServiceResult ValidateConnection(DeviceInfo deviceInfo, out string hostName)
        {
            // Only two statuses fail. Any other value from the checker counts as success, whereas
            // ValidateDeviceConnection treats unknown statuses as failures.
            DeviceConnectionChecker.DeviceValidationStatus varidationStatus = DeviceConnectionChecker.IsDeviceConnected(deviceInfo, out hostName);
            if (varidationStatus == DeviceConnectionChecker.DeviceValidationStatus.DeviceNotFound)
            {
                return new PrintServiceResult()
                {
                    State = PrintState.ErrorDeviceIsNotFound,
                    ErrorLocation = new StackTrace(),
                    Detail = "Connection to pointed device has not been found. Please check if device is connected, or power supply is made."
                };
            }
            else if (varidationStatus == DeviceConnectionChecker.DeviceValidationStatus.UnexpectedFailure)
            {
                return new PrintServiceResult()
                {
                    State = PrintState.ErrorSystemInterfaceAccessFailure,
                    ErrorLocation = new StackTrace(),
                    Detail = "System interface for connection to pointed device could not been accessed properly. Please check if system interface works normally."
                };
            }

            return new PrintServiceResult()
            {
                State = PrintState.Success
            };
        }

        /// <summary>
        /// Builds an LPR receive-job command over the shared data blocks and wraps it in a network
        /// client, with a fresh context on each call. Other interfaces return null, which
        /// StartPrint reports as an unsupported connection.
        /// </summary>
        private IBrPrintClient CreatePrintClient(DeviceInfo deviceInfo, BrPDLDataBlocks pdl, IBrProcessCallback sendCallback)
        {
            if (deviceInfo.ConnectionInfo.Interface == ConnectionType.IPv4Network)
            {
                BrLprClient.LprContext context = new BrLprClient.LprContext();
                BrLprReceiveJobCommand command = new BrLprReceiveJobCommand(context, pdl, sendCallback);

                BrNetworkLprClient networkClient = new BrNetworkLprClient(command);

                return networkClient;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// プリントチケットに対してバリデーションを実行
        /// </summary>
        /// <param name="rentanixTicket">プリントチケット</param>
        /// <param name="validationDetail">エラー内容</param>
        /// <returns>true:成功、false:失敗</returns>
        private bool ValidatePrintTicket(PrintTicket rentanixTicket, ref string validationDetail)
        {
            // Checks each ticket field against the capabilities and keeps going after a failure,
            // appending one line per problem. For media sizes, media types, colors, trays and
            // output qualities, an empty capability list means no restriction. Resolutions,
            // scaling types, layouts and layout directions have no such guard, so an empty list
            // there rejects every ticket.
            bool valid = true;

            // Check PagePaper.SizeType key
            if (_capabilities.MediaSizes.Count > 0 && !_capabilities.MediaSizes.Contains(rentanixTicket.PagePaper.SizeType))
            {
                validationDetail += string.Format("[PagePaper.SizeType] : {0} is not supported. Check MediaSizes on PrintCapabilities",
                                                    rentanixTicket.PagePaper.SizeType) + System.Environment.NewLine;
                valid = false;
            }

            // Check MediaType key
            if (_capabilities.MediaTypes.Count > 0 && !_capabilities.MediaTypes.Contains(rentanixTicket.MediaType))
            {
                validationDetail += string.Format("[MediaType] : {0} is not supported. Check MediaTypes on PrintCapabilities.",
                                                    rentanixTicket.MediaType) + System.Environment.NewLine;
                valid = false;
            }

            // Check Color key
            if (_capabilities.Colors.Count > 0 && !_capabilities.Colors.Contains(rentanixTicket.Color))
            {
                validationDetail += string.Format("[Color] : {0} is not supported. Check Colors on PrintCapabilities.",
                                                    rentanixTicket.Color) + System.Environment.NewLine;
                valid = false;
            }

            // Check PageInputResolution key
            if (!IsResolutionContained(_capabilities.Resolutions, rentanixTicket.PageInputResolution))
            {
                validationDetail += string.Format("[PageInputResolution] : {0} is not supported. Check Resolutions on PrintCapabilities.",
                                                    rentanixTicket.PageInputResolution) + System.Environment.NewLine;
                valid = false;
            }

            // Check Tray key
            if (_capabilities.Trays.Count > 0 && !_capabilities.Trays.Contains(rentanixTicket.Tray))
            {
                validationDetail += string.Format("[Tray] : {0} is not supported. Check Trays on PrintCapabilities.",
                                                    rentanixTicket.Tray) + System.Environment.NewLine;
                valid = false;
            }

            // Check PageOutputQuality key
            if (_capabilities.PageOutputQualities.Count > 0 && !_capabilities.PageOutputQualities.Contains(rentanixTicket.PageOutputQuality))
            {
                validationDetail += string.Format("[PageOutputQuality] : {0} is not supported. Check PageOutputQualities on PrintCapabilities.",
                                                    rentanixTicket.PageOutputQuality) + System.Environment.NewLine;
                valid = false;
            }

            // Check PageScale.ScalingType key
            if (!_capabilities.ScalingTypes.Contains(rentanixTicket.PageScale.ScalingType))
            {
                validationDetail += string.Format("[PageScale.ScalingType] : {0} is not supported. Check ScalingTypes on PrintCapabilities.",
                                                    rentanixTicket.PageScale.ScalingType) + System.Environment.NewLine;
                valid = false;
            }

            // Check Layout key
            if (!_capabilities.Layouts.Contains(rentanixTicket.Layout))
            {
                validationDetail += string.Format("[Layout] : {0} is not supported. Check Layouts on PrintCapabilities.",
                                                    rentanixTicket.Layout) + System.Environment.NewLine;
                valid = false;
            }

            // Check LayoutDirection key
            if (!_capabilities.LayoutDirections.Contains(rentanixTicket.LayoutDirection))
            {
                validationDetail += string.Format("[LayoutDirection] : {0} is not supported. Check LayoutDirections on PrintCapabilities.",
                                                    rentanixTicket.LayoutDirection) + System.Environment.NewLine;
                valid = false;
            }

            // Check CopyPrint key
            if (!_capabilities.CopyPrintSupport && rentanixTicket.CopyPrint)
            {
                validationDetail += "[CopyPrint] : Parameter is not supported. Check CopyPrintSupport on PrintCapabilities." + System.Environment.NewLine;
                valid = false;
            }
            return valid;
        }
        
        /// <summary>
        /// プリントジョブ、全てのプリントチケットに対してバリデーションを実行
        /// </summary>
        /// <param name="job">プリントジョブ情報</param>
        /// <param name="detail">エラー内容</param>
        /// <returns>true:成功、false:失敗</returns>
        private bool ValidateJobAndPrintTickets(PrintJob job, ref string detail)
        {
            // Runs the job checks, the default ticket, each document's own ticket and the device
            // constraints without stopping early, so detail collects every problem. Documents
            // without a ticket are covered by the default ticket check.
            bool result = true;

            if (!ValidatePrintJobParam(job, ref detail))
            {
                result = false;
            }

            // デフォルトプリントチケットを確認
            if (!ValidatePrintTicket(job.DefaultTicket, ref detail))
            {
                result = false;
            }

            // ドキュメントプリントチケットを確認（デフォルトで良い場合その限りではない）
            foreach (var doc in job.Documents)
            {
                if (doc.Ticket != null)
                {
                    if (!ValidatePrintTicket(doc.Ticket, ref detail))
                    {
                        result = false;
                    }
                }
            }

            //ドキュメントプリントチケットを確認（機種固有の制約）
            if (!ValidatePrintConstraint(job, ref detail))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// セットしたパラメータが機種情報にある値か始めにバリデーションを実施
        /// </summary>
        /// <param name="job">セットしたプリントジョブ</param>
        /// <param name="validationDetail">エラー内容</param>
        /// <returns>true:成功、false:失敗</returns>
        internal bool ValidatePrintJobParam(PrintJob job, ref string validationDetail)
        {
            // Checks job-wide settings. As in the ticket check, each failure appends a line and
            // the remaining checks still run. Copy fails only when it exceeds MaxCopyCount, so a
            // MaxCopyCount of 5 accepts 5 copies and rejects 6.
            bool valid = true;

            // Duplex key
            if (!_capabilities.DuplexSupport && (job.PrintDuplex != Duplex.Simplex))
            {
                validationDetail += string.Format("[PrintDuplex] : {0} is not supported. Check DuplexSupport on PrintCapabilities.",
                                   job.PrintDuplex) + System.Environment.NewLine;
                valid = false;
            }

            // Check Copy key
            if (_capabilities.MaxCopyCount < job.Copy)
            {
                validationDetail += string.Format("[Copy] : {0} is over MaxCopyCount. Check MaxCopyCount on PrintCapabilities.",
                                                    job.Copy) + System.Environment.NewLine;
                valid = false;
            }           

            // Check Encoding key
            if (_capabilities.Encodings.Count > 0 && !_capabilities.Encodings.Contains(job.Encoding))
            {
                validationDetail += string.Format("[Encoding] : {0} is not supported. Check Encodings on PrintCapabilities.",
                                                    job.Encoding) + System.Environment.NewLine;
                valid = false;
            }

            // Check OutputBin key
            if (_capabilities.OutputBins != null)
            {
                // OutputBins may be null here. A null or empty list accepts any bin.
                if (_capabilities.OutputBins.Count > 0 && !_capabilities.OutputBins.Contains(job.OutputBin))
                {
                    validationDetail += string.Format("[OutputBin] : {0} is not supported. Check OutputBins on PrintCapabilities.",
                                                           job.OutputBin) + System.Environment.NewLine;
                    valid = false;
                }
            }

            // Check EconoMode key
            if (!_capabilities.EconoModeSupport && job.EconoMode)
            {
                validationDetail += "[EconoMode] : Parameter is not supported. Check EconoModeSupport on PrintCapabilities." + System.Environment.NewLine;
                valid = false;
            }

            // Check CopyPrint key
            if (!_capabilities.CopyPrintSupport && job.DefaultTicket.CopyPrint)
            {
                validationDetail += "[CopyPrint] : Parameter is not supported. Check CopyPrintSupport on PrintCapabilities." + System.Environment.NewLine;
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// With no Constraint object, every job passes. Otherwise the default ticket and each
        /// document's own ticket are checked, all with the job's duplex flag.
        /// </summary>
        private bool ValidatePrintConstraint(PrintJob job, ref string validationDetail)
        {
            bool valid = true;

            // Not to have constarint for each device
            if (_capabilities.Constraint == null)
            {
                return valid;
            }

            if (!ValidatePrintConstraintForPrintTicket((job.PrintDuplex != Duplex.Simplex), job.DefaultTicket, ref validationDetail))
            {
                valid = false;
            }

            // for each PrintDocument if with own ticket.
            foreach (var doc in job.Documents)
            {
                if (doc.Ticket != null)
                {
                    if (!ValidatePrintConstraintForPrintTicket((job.PrintDuplex != Duplex.Simplex), doc.Ticket, ref validationDetail))
                    {
                        valid = false;
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// Applies the tray, borderless and duplex constraints in turn. Each constraint restricts
        /// sizes and types only when its list is non-null and non-empty. Several can fail for the
        /// same ticket, and each adds its own line.
        /// </summary>
        private bool ValidatePrintConstraintForPrintTicket(bool duplex, PrintTicket rentanixTicket, ref string validationDetail)
        {
            bool valid = true;
            
            // TrayConstraint
            if (null != _capabilities.Constraint.TrayConstraint && _capabilities.Constraint.TrayConstraint.Count > 0)
            {
                // A tray with no entry in the table is unconstrained.
                if (_capabilities.Constraint.TrayConstraint.ContainsKey(rentanixTicket.Tray))
                {
                    var constraint = _capabilities.Constraint.TrayConstraint[rentanixTicket.Tray];
                    if (constraint.SupportMediaSizes != null && constraint.SupportMediaSizes.Count > 0 &&
                        !constraint.SupportMediaSizes.Contains(rentanixTicket.PagePaper.SizeType))
                    {
                        validationDetail += string.Format("[PrintConstraint.TrayConstraint] : {0} is constrained. Check Constraint on PrintCapabilities",
                                                            rentanixTicket.PagePaper.SizeType) + System.Environment.NewLine;
                        valid = false;
                    }
                    if (constraint.SupportMediaTypes != null && constraint.SupportMediaTypes.Count > 0 &&
                        !constraint.SupportMediaTypes.Contains(rentanixTicket.MediaType))
                    {
                        validationDetail += string.Format("[PrintConstraint.TrayConstraint] : {0} is constrained. Check Constraint on PrintCapabilities",
                                                            rentanixTicket.MediaType) + System.Environment.NewLine;
                        valid = false;
                    }
                }
            }

            // BorderlessConstraint
            if (_capabilities.Constraint.BorderlessConstraint != null)
            {
               // Borderless limits apply only when the ticket asks for borderless output.
               if (rentanixTicket.PagePaper.Borderless)
                {
                    var constraint = _capabilities.Constraint.BorderlessConstraint;
                    if (constraint.SupportMediaSizes != null && constraint.SupportMediaSizes.Count > 0 &&
                        !constraint.SupportMediaSizes.Contains(rentanixTicket.PagePaper.SizeType))
                    {
                        validationDetail += string.Format("[PrintConstraint.BorderlessConstraint] : {0} is constrained. Check Constraint on PrintCapabilities",
                                                            rentanixTicket.PagePaper.SizeType) + System.Environment.NewLine;
                        valid = false;
                    }
                    if (constraint.SupportMediaTypes != null && constraint.SupportMediaTypes.Count > 0 &&
                        !constraint.SupportMediaTypes.Contains(rentanixTicket.MediaType))
                    {
                        validationDetail += string.Format("[PrintConstraint.BorderlessConstraint] : {0} is constrained. Check Constraint on PrintCapabilities",
                                                            rentanixTicket.MediaType) + System.Environment.NewLine;
                        valid = false;
                    }
                }
            }

            // DuplexConstraint
            if (_capabilities.Constraint.DuplexConstraint != null && _capabilities.Constraint.DuplexConstraint.Count > 0)
            {
                // In duplex, exactly one of the borderless or plain PC print constraints applies,
                // chosen by the ticket's Borderless flag. The copy constraint is checked in
                // addition when the ticket is a copy print.
                if (duplex)
                {
                    // Multiple Constraint might be valid at same time.
                    // For example, Duplex parameter PCPrint is pointed for MediaType PostCard,
                    // another constraint CopyPrint for MediaSize Plain(ver1) is pointed.
                    // MediaType PostCard and MediaSize Plain(ver1) is constrained, both.

                    if (rentanixTicket.PagePaper.Borderless)
                    {
                        if (_capabilities.Constraint.DuplexConstraint.ContainsKey(
                                            PrintConstraint.DuplexConstraintType.BorderlessPCPrint))
                        {
                            var constraint = _capabilities.Constraint.DuplexConstraint[
                                            PrintConstraint.DuplexConstraintType.BorderlessPCPrint];
                            if (null != constraint.SupportMediaSizes && constraint.SupportMediaSizes.Count > 0 &&
                                !constraint.SupportMediaSizes.Contains(rentanixTicket.PagePaper.SizeType))
                            {
                                validationDetail += string.Format("[PrintConstraint.BorderlessDuplexConstraint] : {0} is constrained. Check Constraint on PrintCapabilities",
                                                                    rentanixTicket.PagePaper.SizeType) + System.Environment.NewLine;
                                valid = false;
                            }
                            if (null != constraint.SupportMediaTypes && constraint.SupportMediaTypes.Count > 0 &&
                                !constraint.SupportMediaTypes.Contains(rentanixTicket.MediaType))
                            {
                                validationDetail += string.Format("[PrintConstraint.BorderlessDuplexConstraint] : {0} is constrained. Check Constraint on PrintCapabilities",
                                                                    rentanixTicket.MediaType) + System.Environment.NewLine;
                                valid = false;
                            }
                        }
                    }
                    else
                    {
                        if (_capabilities.Constraint.DuplexConstraint.ContainsKey(
                                                    PrintConstraint.DuplexConstraintType.PCPrint))
                        {
                            var constraint = _capabilities.Constraint.DuplexConstraint[
                                                    PrintConstraint.DuplexConstraintType.PCPrint];
                            if (null != constraint.SupportMediaSizes && constraint.SupportMediaSizes.Count > 0 &&
                                !constraint.SupportMediaSizes.Contains(rentanixTicket.PagePaper.SizeType))
                            {
                                validationDetail += string.Format("[PrintConstraint.DuplexConstraint] : {0} is constrained. Check Constraint on PrintCapabilities",
                                                                    rentanixTicket.PagePaper.SizeType) + System.Environment.NewLine;
                                valid = false;
                            }
                            if (null != constraint.SupportMediaTypes && constraint.SupportMediaTypes.Count > 0 &&
                                !constraint.SupportMediaTypes.Contains(rentanixTicket.MediaType))
                            {
                                validationDetail += string.Format("[PrintConstraint.DuplexConstraint] : {0} is constrained. Check Constraint on PrintCapabilities",
                                                                    rentanixTicket.MediaType) + System.Environment.NewLine;
                                valid = false;
                            }
                        }
                    }
                    // Copy
                    if (rentanixTicket.CopyPrint)
                    {
                        if (_capabilities.Constraint.DuplexConstraint.ContainsKey(
                                                    PrintConstraint.DuplexConstraintType.CopyPrint))
                        {
                            var constraint = _capabilities.Constraint.DuplexConstraint[
                                                    PrintConstraint.DuplexConstraintType.CopyPrint];
                            if (null != constraint.SupportMediaSizes && constraint.SupportMediaSizes.Count > 0 &&
                                !constraint.SupportMediaSizes.Contains(rentanixTicket.PagePaper.SizeType))
                            {
                                validationDetail += string.Format("[PrintConstraint.CopyDuplexConstraint] : {0} is constrained. Check Constraint on PrintCapabilities",
                                                                    rentanixTicket.PagePaper.SizeType) + System.Environment.NewLine;
                                valid = false;
                            }
                            if (null != constraint.SupportMediaTypes && constraint.SupportMediaTypes.Count > 0 &&
                                !constraint.SupportMediaTypes.Contains(rentanixTicket.MediaType))
                            {
                                validationDetail += string.Format("[PrintConstraint.CopyDuplexConstraint] : {0} is constrained. Check Constraint on PrintCapabilities",
                                                                    rentanixTicket.MediaType) + System.Environment.NewLine;
                                valid = false;
                            }
                        }
                    }
                }
            }
            return valid;
        }

        /// <summary>
        /// Matches on both axes, so 600 by 300 does not match 300 by 600. An empty list never
        /// matches.
        /// </summary>
        private static bool IsResolutionContained(List<Resolution> resolutions, Resolution res)
        {
            foreach (var aRes in resolutions)
            {
                if (aRes.XDpi == res.XDpi &&
                    aRes.YDpi == res.YDpi)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Forcefully abort the current task.
        /// If the function has finished, do nothing.
        /// </summary>
        /// <param name="force">if true, force abort.</param>
        public override void Abort(bool force = false)
        {
            // Sets both cancel flags whichever task is running, so one Abort stops a running
            // preview and a running print alike. The loops notice at their next check.
            _cancelPrint = true;
            _cancelPreview = true;

            // The build task is cancelled on every Abort, with force passed through. The print
            // client is cancelled only when force is set.
            if(_pdlCreateTask != null)
            {
                _pdlCreateTask.Cancel(force);
            }

            if(force)
            {
                if (_printClient != null)
                {
                    _printClient.Cancel(force);
                }
            }
        }

        /// <summary>
        /// 対応ファイルの判定
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool CheckFileExtSupport(string fileName)
        {
            // Without capabilities or printable types, every file is rejected.
            if (_capabilities == null || _capabilities.PrintableFileTypes == null || fileName == null)
            {
                return false;
            }

            // The extension is lowercased, so .JPG and .jpg are treated alike. Each extension is
            // accepted only if its mapped FileType is in PrintableFileTypes.
            string ext = Path.GetExtension(fileName).ToLower();

            // check .jpeg and .jpg file
            if (ext.Equals(".jpeg") || ext.Equals(".jpg"))
            {
                return _capabilities.PrintableFileTypes.Contains(FileType.JPEG);
            }

            // check .png file
            else if (ext.Equals(".png"))
            {
                return _capabilities.PrintableFileTypes.Contains(FileType.PNG);
            }

            // check .bmp file
            else if (ext.Equals(".bmp"))
            {
                return _capabilities.PrintableFileTypes.Contains(FileType.BMP);
            }

            // check .tiff and .tif file
            else if (ext.Equals(".tiff") || ext.Equals(".tif"))
            {
                return _capabilities.PrintableFileTypes.Contains(FileType.TIFF);
            }

            // check .pdf file
            else if (ext.Equals(".pdf"))
            {
                return _capabilities.PrintableFileTypes.Contains(FileType.XPS);
            }

            // check .xml file
            else if (ext.Equals(".xml"))
            {
                return _capabilities.PrintableFileTypes.Contains(FileType.FixedPageDocument);
            }

            // check .gif file
            else if (ext.Equals(".gif"))
            {
                return _capabilities.PrintableFileTypes.Contains(FileType.GIF);
            }

            // Any other extension, or none at all, is rejected.
            return false;
        }

        // mark flag
        private bool MarkTask(ExecutionTask task, bool taskStart)
        {

            // A start request returns true only when the flag was clear and is now set. A start on
            // a busy task returns false, and so does every end request, whose return value callers
            // ignore.
            lock (_lockObj)
            {
                switch (task)
                {
                    case ExecutionTask.Printing:
                        if (taskStart)
                        {
                            if (!_printProcessing)
                            {
                                _printProcessing = true;
                                return true;
                            }
                        }
                        else
                        {
                            _printProcessing = false;
                        }
                        break;

                    case ExecutionTask.CreatePreview:
                        if (taskStart)
                        {
                            if (!_previewProcessing)
                            {
                                _previewProcessing = true;
                                return true;
                            }
                        }
                        else
                        {
                            _previewProcessing = false;
                        }
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// The two tasks guarded by MarkTask, each with its own busy flag.
        /// </summary>
        private enum ExecutionTask
        {
            CreatePreview,
            Printing
        };

        /// <summary>
        /// Count total pages of job.
        /// It also has duplex feature to adjust valid page number.
        /// </summary>
        /// <param name="job">PrintJob containing page counted.</param>
        /// <returns>Number of print pages contained in job.</returns>
        private static int CountPrintPages(PrintJob job)
        {
            // Sums sheets over all documents, then for duplex pads an odd total by one: 3 becomes
            // 4, while 4 stays 4. Simplex totals are left unchanged.
            int pages = 0;
            foreach(var doc in job.Documents)
            {
                pages += CountPrintPages(doc, job.DefaultTicket);
            }

            // for duplex print
            if (job.PrintDuplex != Duplex.Simplex &&
                pages % 2 != 0)
            {
                pages += 1;
            }
            
            return pages;
        }

        /// <summary>
        /// Count total pages of PrintDocument. 
        /// Layout of defaultTicket is used when using doc.Ticket is null.
        /// </summary>
        /// <param name="doc">PrintDocument containing page counted.</param>
        /// <param name="defaultTicket">Layout info for when doc ticket is unavailable.</param>
        /// <returns>Number of print pages contained in doc.</returns>
        private static int CountPrintPages(PrintDocument doc, PrintTicket defaultTicket)
        {
            // Counts sheets as the image count divided by Layout, rounded up; for example, 5
            // images at a Layout of 2 give 3. An empty or missing document throws, which ends a
            // preview or print with an error result.
            var result = 0;

            if (doc.Document == null || doc.Document.Count == 0)
            {
                throw new Exception("PrintDocument must have proper image items.");
            }

            var pageInDoc = 0;
            var countInDoc = doc.Document.Count;
            while (pageInDoc < countInDoc)
            {
                // The ticket is resolved inside the loop but does not change between passes, so
                // one Layout applies to the whole document.
                var ticket = doc.Ticket != null ? doc.Ticket : defaultTicket;
                var unit = (int)ticket.Layout;

                for (int n = 0; n < unit && pageInDoc < countInDoc; ++n)
                {
                    ++pageInDoc;
                }
                ++result;
            }

            return result;
        }

    }
}
