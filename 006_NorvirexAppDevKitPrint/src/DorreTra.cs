using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Security;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

using Norvirex.AppDevKit.Common;


using System;


namespace Norvirex.AppDevKit.Print
{
    #region Enum

    /// <summary>
    /// the state of process.
    /// </summary>
    public enum PrintState
    {
        /// <summary>
        /// Printing successfully done
        /// </summary>
        Success,

        /// <summary>
        ///　Abort printing
        /// </summary>
        ErrorCancel,

        /// <summary>
        /// Not supported file type.
        /// </summary>
        ErrorNotSupportFileType,

        /// <summary>
        /// Connection failed.
        /// </summary>
        ErrorConnectionFailure,

        /// <summary>
        /// Invalid setting for printing or you can't get printer informations.
        /// </summary>
        ErrorInvalidParam,

        /// <summary>
        /// Error of other system.
        /// </summary>
        ErrorOthers,

        /// <summary>
        /// cannot assign necessary memory for printing.
        /// </summary>
        ErrorLowMemory,

        /// <summary>
        /// Couldn't find the printer.
        /// </summary>
        ErrorDeviceIsNotFound,

        /// <summary>
        /// system interface access failure.
        /// </summary>
        ErrorSystemInterfaceAccessFailure,

        /// <summary>
        /// image processing failed.
        /// </summary>
        ErrorImageProcessingFailed,

        /// <summary>
        /// printer is busy.
        /// </summary>
        ErrorPrinterBusy,
        /// <summary>
        /// converting document to printable format.
        /// </summary>
        InProcessing,
        /// <summary>
        /// converting complete, send to printer. 
        /// </summary>
        InProcessingImageConverted,
        /// <summary>
        /// sent to printer.
        /// </summary>
        InProcessingPageSent,
    }


    /// <summary>
    /// Print data format.
    /// </summary>
    public enum PrintEncoding
    {
        /// <summary>
        /// Post Script
        /// </summary>
        PostScript,

        /// <summary>
        /// BrGeneric for image binary data
        /// </summary>
        BrGeneric,

        /// <summary>
        /// PCL-Based Monochrome Laser Specific
        /// </summary>
        PCLBaseMonochromeLaserSpecific,

        /// <summary>
        /// InkjetModel Specific
        /// </summary>
        InkjetModelSpecific,

        /// <summary>
        /// PWG Raster
        /// </summary>
        PWGRaster,

        /// <summary>
        /// Leave for device to select - JPEG preferred
        /// </summary>
        Auto
    }

    /// <summary>
    /// Type of media for print job.
    /// </summary>
    public enum PrintMediaType
    {
        /// <summary>
        /// Use plain pager as media. 
        /// </summary>
        PlainPaper,

        /// <summary>
        /// Use inkjet paper as media. 
        /// </summary>
        InkjetPaper,

        /// <summary>
        /// Use glossy paper as media. 
        /// </summary>
        GlossyPaper,

        /// <summary>
        /// Use Br photo paper as media. 
        /// </summary>
        BrPhotoPaper,

        /// <summary>
        /// Use envelope as media. 
        /// </summary>
        Envelope,

        /// <summary>
        /// Use Printable label as media. 
        /// </summary>
        PrintableLabel,
    }

    /// <summary>
    /// Type of scaling for print job.
    /// </summary>
    public enum PrintScalingType
    {
        /// <summary>
        /// Prints the document where the upper left corner of the document reaches the upper left corner of the printable area.
        /// </summary>
        NoScalingAtOrigin,

        /// <summary>
        /// Enlarges or reduces the document to fit the printable area, with respect to the upper left corner of the page. 
        /// </summary>
        FitToImageableArea,

        /// <summary>
        /// Enlarges or reduces the document to fit the printable area and with respect to the center of the page.
        /// </summary>
        UniformFitToImageableArea,

        /// <summary>
        /// Enlarges or reduces the document to fit the printable area and with respect to the center of the page. If the page is landscape, the page will be rotated.
        /// </summary>
        UniformFitToImageableAreaWithAutoRotation,

        /// <summary>
        /// Enlarges or reduces the document to fit the printable area and with respect to the center of the page.
        /// </summary>
        UniformFillImageableArea,

        /// <summary>
        /// Prints the document enlarged or reduced as necessary to fill the printable area while maintaining its relative diminsons, and rotating the document if the content is landscape.
        /// </summary>
        UniformFillImageableAreaWithAutoRotation,

        /// <summary>
        /// Prints the document to fit within the physical area while maintaining its relative dimensions.
        /// </summary>
        UniformFitToPhysicalArea,

        /// <summary>
        /// Prints the document to fit within the physical area while maintaining its relative dimensions. If the content is landscape, the page will be rotated. 
        /// </summary>
        UniformFitToPhysicalAreaWithAutoRotation,

        /// <summary>
        /// Prints the document scaled as much as the application's code requires.
        /// </summary>
        CustomScaling
    }

    /// <summary>
    /// Color tone setting of the print job.
    /// </summary>
    public enum PrintColor
    {
        /// <summary>
        /// Print by simple two-tone printing mode.
        /// </summary>
        BlackAndWhite,

        /// <summary>
        ///  Print by error diffusion mode.
        /// </summary>
        ErrorDiffusion,

        /// <summary>
        /// Print by Grayscale printing mode. (in research mode, not thoroughly tested)
        /// </summary>
        Grayscale,

        /// <summary>
        /// Print by full color printing mode.
        /// </summary>
        FullColor,
    }

    /// <summary>
    /// Page setting of the print job.
    /// </summary>
    public enum PrintPageOrientation
    {
        /// <summary>
        /// Print in portrait orientation.
        /// </summary>
        Portrait,

        /// <summary>
        /// Print in landscape orientation.
        /// </summary>
        Landscape,

        /// <summary>
        /// Print in reverse portrait orientation.
        /// </summary>
        ReversePortrait,

        /// <summary>
        /// Print in reverse landcape orientation.
        /// </summary>
        ReverseLandscape,
    }

    /// <summary>
    /// Print want form of the print job.
    /// </summary>
    public enum PrintPageOutputQuality
    {
        /// <summary>
        /// Print by drafting mode.
        /// </summary>
        Draft,

        /// <summary>
        /// Print by document mode.
        /// </summary>
        Document,

        /// <summary>
        /// Print by photo mode.
        /// </summary>
        Photo,

        /// <summary>
        /// Print with outline font. (not tested on device now)
        /// </summary>
        Normal,

        /// <summary>
        /// Print by outline font mode. (not tested on device now)
        /// </summary>
        High,

        /// <summary>
        /// Print by eco mode.
        /// </summary>
        Eco,
    }

    /// <summary>
    /// Number of pages of the print job.
    /// </summary>
    public enum PrintLayout
    {
        /// <summary>
        /// Print one page original data into one page paper.
        /// </summary>
        Layout_1in1 = 1,

        /// <summary>
        /// Print two page original data into one page paper.
        /// </summary>
        Layout_2in1 = 2,

        /// <summary>
        /// Print four page original data into one page paper.
        /// </summary>
        Layout_4in1 = 4,

        /// <summary>
        /// Print nine page original data into one page paper.
        /// </summary>
        Layout_9in1 = 9,

        /// <summary>
        /// Print 16 page original data into one page paper.
        /// </summary>
        Layout_16in1 = 16,

        /// <summary>
        /// Print one original data on four pages paper as poster size.
        /// </summary>
        Poster_1to4 = -4,

        /// <summary>
        /// Print one original data on 9 pages paper as poster size.
        /// </summary>
        Poster_1to9 = -9,

    }

    /// <summary>
    /// Page layout direction of the print job.
    /// </summary>
    public enum PrintLayoutDirection
    {
        /// <summary>
        /// Lay out page number at bottom then right direction. (Z)
        /// </summary>
        BottomThenRight,

        /// <summary>
        /// Lay out page number at right then bottom direction.(N)
        /// </summary>
        RightThenBottom,

        /// <summary>
        /// Lay out page number at left then bottom direction.
        /// </summary>
        LeftThenBottom,

        /// <summary>
        /// Lay out page number at bottom then left direction.
        /// </summary>
        BottomThenLeft,
    }

    /// <summary>
    /// Paper input tray settings of the print job.
    /// </summary>
    public enum PrintInputTray
    {
        /// <summary>
        /// Uses current tray.
        /// </summary>
        DefaultTray,

        /// <summary>
        /// Sets tray 1.
        /// </summary>
        Tray1,

        /// <summary>
        /// Sets tray 2.
        /// </summary>
        Tray2,

        /// <summary>
        /// Sets tray 3.
        /// </summary>
        Tray3,

        /// <summary>
        /// Sets tray 4.
        /// </summary>
        Tray4,
        /// <summary>
        /// Sets tray 5.
        /// </summary>
        Tray5,
        /// <summary>
        /// Sets MP Tray.
        /// </summary>
        MPTray,
        /// <summary>
        /// Sets manual tray.
        /// </summary>
        ManualTray,
        /// <summary>
        /// Sets auto tray.
        /// </summary>
        AutoTray,
    }

    /// <summary>
    /// Paper output tray settings of the print job.
    /// </summary>
    public enum PrintOutputBin
    {
        /// <summary>
        /// Values have no explicit numbers, so each member's underlying value is its position
        /// starting at zero. Inserting or reordering members changes the numbers that any stored or
        /// cast value maps to. Only the names are shown here, so which bin each one selects depends
        /// on how the value is consumed.
        /// </summary>
        AutoSelect,
        /// <summary>
        /// BuiltinBin is 1 because it follows AutoSelect at 0. AutoSelect is also what a
        /// default-initialised PrintOutputBin field holds.
        /// </summary>
        BuiltinBin,
        Stacker,
        Sorter,
        /// <summary>
        /// The five mailbox members run consecutively from 4 to 8. Code that derives a mailbox
        /// number by arithmetic on the value relies on this order staying unbroken.
        /// </summary>
        MailBox1,
        MailBox2,
        MailBox3,
        MailBox4,
        MailBox5,
    }

    /// <summary>
    /// The information and parameter that used in print job.
    /// </summary>
    public class PrintTicket
    {
        /// <summary>
        /// Paper setting
        /// </summary>
        public PrintPaper PagePaper { get; set; }

        /// <summary>
        /// Media text attribute.
        /// </summary>
        public PrintMediaType MediaType { get; set; }

        /// <summary>
        /// Page orientations.
        /// </summary>
        public PrintPageOrientation PageOrientation { get; set; }

        /// <summary>
        /// Print media in use.
        /// </summary>
        public PrintInputTray Tray { get; set; }

        /// <summary>
        /// Color attribute in print.
        /// </summary>
        public PrintColor Color { get; set; }

        /// <summary>
        /// Resolution of print job.
        /// </summary>
        public Resolution PageInputResolution { get; set; }

        /// <summary>
        /// A printer's setting for resolution.
        /// </summary>
        public PrintPageOutputQuality PageOutputQuality { get; set; }

        /// <summary>
        /// Page scale for printing.
        /// </summary>
        public PrintPageScale PageScale { get; set; }

        /// <summary>
        /// Number of page for print.
        /// </summary>
        public PrintLayout Layout { get; set; }

        /// <summary>
        /// Layout print direction
        /// </summary>
        public PrintLayoutDirection LayoutDirection { get; set; }

        /// <summary>
        /// Sets copy print enable if true.
        /// </summary>
        public bool CopyPrint { get; set; }

        /// <summary>
        /// Sets slow drying slow dry printing if true.
        /// </summary>
        public bool LabelSlowDryingPrint { get; set; }


        /// <summary>
        /// Default constructor.
        /// Default is portrait, 1 in 1 and full color print, 600 dpi.
        /// </summary>
        public PrintTicket()
        {
            // Every reference-type property gets its own fresh instance here. Two tickets built by
            // this constructor never share a paper or scale object, so changing one ticket's
            // PagePaper does not affect another's. Assigning a shared instance later through the
            // setters would break that.
            PagePaper = new PrintPaper();
            // Media, tray, colour and layout are set explicitly even where they equal the enum's
            // zero value. PlainPaper and DefaultTray are both member 0, so the ticket would look
            // the same without these lines. Writing them out keeps the defaults visible if the
            // enum order changes.
            MediaType = PrintMediaType.PlainPaper;
            Tray = PrintInputTray.DefaultTray;
            // FullColor is the last PrintColor member, value 3. It is the one default here that
            // differs from what an uninitialised field would hold, which would be BlackAndWhite.
            Color = PrintColor.FullColor;
            // Input resolution defaults to a square 600 x 600 dpi. As a worked number, an A4 page
            // of 8.27 x 11.69 inches at this resolution comes to about 4962 x 7014 pixels.
            PageInputResolution = new Resolution() { XDpi = 600, YDpi = 600 };
            // The default quality is Normal, value 3, rather than the zero value Draft. The enum's
            // own notes mark Normal as not tested on a device.
            PageOutputQuality = PrintPageOutputQuality.Normal;
            PageScale = new PrintPageScale();
            // Layout_1in1 has the explicit value 1, so the zero value is not a named PrintLayout
            // member. Leaving Layout unset would give an unnamed value of 0. The layout values
            // encode pages per sheet: a positive value is how many original pages share one sheet,
            // and a negative value is how many sheets one original is split across as a poster.
            // For example, Layout_4in1 is 4 and Poster_1to9 is -9.
            Layout = PrintLayout.Layout_1in1;
            // RightThenBottom is member 1, so this default differs from the zero value
            // BottomThenRight. Removing this line would silently change the page order used for
            // N-in-1 layouts.
            LayoutDirection = PrintLayoutDirection.RightThenBottom;

            // Both flags are already false by default for bool. These assignments only document
            // the intended starting state.
            CopyPrint = false;
            LabelSlowDryingPrint = false;
        }

    }

    #endregion



    #region Printer delegate callback interface

    /// <summary>
    /// Receiver for ImagePrinter status report
    /// </summary>
    /// <remarks>
    /// Must be implemented by the client
    /// </remarks>
    public interface PrintResultCallback
    {
        /// <summary>
        /// Return notification the of the status of current job, including progress and the result from system modules
        /// </summary>
        /// <param name="result"> result from opertion</param>
        /// <param name="progress"> job progress in percentage</param>
        void PrintResultCallback(PrintServiceResult result, int progress);

        /// <summary>
        /// Inform total page numbers in job
        /// </summary>
        /// <param name="result"> result from opertion</param>
        /// <param name="totalPages">total page numbers in job</param>
        void PrintTotalPagesCallback(PrintServiceResult result, int totalPages);

        /// <summary>
        /// Inform the index for page in processing
        /// </summary>
        /// <param name="result"> result from opertion</param>
        /// <param name="pageIndex">The index for page in processing that the notification for</param>
        void PrintPageIndexCallback(PrintServiceResult result, int pageIndex);
    }

    /// <summary>
    /// This is the callback contract for preview rendering, to be implemented by the client like
    /// PrintResultCallback. It reports each rendered preview image along with its result, plus the
    /// total page count. The member name PrintTotalPagesCallback is the same as the one in
    /// PrintResultCallback. A single class implementing both interfaces therefore satisfies both
    /// with one method, unless it uses explicit interface implementation.
    /// </summary>
    public interface PrintPreviewCallback
    {
        /// <summary>
        /// Called with a result and the preview image for a page. The preview argument may not be
        /// usable when the result reports an error, so implementations should check the result
        /// first.
        /// </summary>
        void PrintPreviewCallback(PrintServiceResult result, PrintPreviewImage preview);
        /// <summary>
        /// The signature matches PrintResultCallback.PrintTotalPagesCallback, so one shared
        /// implementation receives total-page counts from both print and preview.
        /// </summary>
        void PrintTotalPagesCallback(PrintServiceResult result, int totalPages);
    }

    #endregion
}
