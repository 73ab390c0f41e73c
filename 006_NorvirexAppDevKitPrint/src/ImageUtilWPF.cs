/*
 * Builds WPF canvases that place one or more image files on a printed sheet, plus helpers that
 * rasterise a canvas and turn it gray. CreatePrintableImage turns the inch-based paper size and
 * unprintable offset into device pixels and snaps the printable area to whole output-DPI pixels.
 * It then hands that area to CreateNin1PrintableCanvas, which loads each file as an Image, settles
 * the sheet orientation and puts one transformed, clipped image per grid cell on a white canvas.
 * Each image's matrix is built in a fixed order: optional quarter turn, scaling, centering shift,
 * then a translate into its cell. The ref orientation argument carries the first sheet's decision
 * into later calls so a job's sheets are turned alike.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using Norvirex.AppDevKit.Common;

namespace Norvirex.AppDevKit.Print
{
    /// <summary>
    /// You must be an uplevel WPF dependent process to call the method of this class.
    /// </summary>
    internal class ImageUtilWPF
    {
        /// <summary>
        /// Angle in degrees handed back through CreateNin1PrintableCanvas's angle output when the
        /// sheet is composed landscape; the same 90 is used to turn the finished canvas.
        /// </summary>
        private const int LEFT_ROTATE = 90;

        private const int SIZE_1KB = 1024;
        /// <summary>
        /// 1,048,576 bytes; MayProcessImage divides a byte estimate by this so it can be compared
        /// with a counter that reports megabytes.
        /// </summary>
        private const int SIZE_1MB = SIZE_1KB * 1024;

        #region <<Helper>>

        // ReSharper disable once RedundantDefaultMemberInitializer
        internal enum PageOrientation { Portrait = 0, Landscape = 1, AutoRotation = 2 };

        /// <summary>
        /// How CreateNin1PrintableCanvas treats each value: NoScaling and
        /// NoScalingAtPrintableAreaCenter keep size (the latter centered), FitToPrintableArea
        /// stretches each axis separately, the two Uniform values use SettingConverter's single
        /// factor, and CustomScaling uses PrintCustomScaling's factors and alignment.
        /// </summary>
        internal enum PageScale
        {
            NoScaling = 0,
            FitToPrintableArea = 1,
            UniformFitToPrintableArea = 2,
            UniformFillPrintableArea = 3,
            CustomScaling = 4,
            NoScalingAtPrintableAreaCenter = 5
        };

        /// <summary>
        /// Per-side user margins in inches; CreatePrintableImage multiplies them by DPI and clips
        /// the sheet to the area inside them, so Left 0.5 at 600 DPI hides the first 300 pixels.
        /// </summary>
        internal class PaperMargin
        {
            public double Top { get; set; }
            public double Bottom { get; set; }
            public double Left { get; set; }
            public double Right { get; set; }
        }
        /// <summary>
        /// Lengths here are inches and become pixels by multiplying with DPI; OutputDPI only
        /// affects how the printable area is rounded, and Layout's numeric value caps how many
        /// files one sheet may take.
        /// </summary>
        public class PrintImageParameters
        {
            public Size MediaSize { get; set; }             // Paper Size (Landscape)
            /// <summary>
            /// Each value is an inch margin per edge and is subtracted twice, once for each
            /// opposite edge.
            /// </summary>
            public Point Offset { get; set; }               // Paper unprintable margin (pram1 , param2)

            public PaperMargin Margin { get; set; }

            /// <summary>
            /// Required: CreatePrintableImage throws ArgumentException when it is null.
            /// </summary>
            public Resolution DPI { get; set; }
            public Resolution OutputDPI { get; set; }
            public PageOrientation Orientation { get; set; }
            public PageScale ScalingType { get; set; }
            public PrintCustomScaling CustomScaling { get; set; }
            public PrintLayout Layout { get; set; }
            public PrintLayoutDirection LayoutDirection { get; set; }

        }
        /// <summary>
        /// One counter instance shared by every MayProcessImage call, created when the class is
        /// first used; the category and name select the available physical memory in megabytes.
        /// </summary>
        private static PerformanceCounter RAM_COUNTER = new PerformanceCounter("Memory", "Available MBytes");

        #region AutoOreientationSeedling
        /// <summary>
        /// Decides, for one image and one cell, whether the image takes a quarter turn and which
        /// uniform factor to use; CreateNin1PrintableCanvas reads these fields to build the image's
        /// matrix.
        /// </summary>
        public class SettingConverter
        {
            /// <summary>
            /// True when the image's shape disagrees with the cell's shape; only set when
            /// checkOrientation is on.
            /// </summary>
            public bool NeedRotation = false;
            /// <summary>
            /// Uniform factor that either fits the whole image inside the cell or, for
            /// UniformFillPrintableArea, covers the whole cell.
            /// </summary>
            public double Scaling = 1;
            /// <summary>
            /// True when Scaling matched the image height to the cell height, so the spare or
            /// overflowing space lies on the horizontal axis.
            /// </summary>
            public bool FitToVerticalDirection = false;
            /// <summary>
            /// Image size after the optional quarter turn, i.e. width and height swapped when
            /// NeedRotation is set; all later offsets are measured against these two.
            /// </summary>
            public double SetInputWidth;
            public double SetInputHeight;

            /// <summary>
            /// Initialize scaling converter
            /// </summary>
            /// <param name="inputWidth">Image width未調整</param>
            /// <param name="inputHeight">Image height未調整</param>
            /// <param name="drawWidth">描画領域 width</param>
            /// <param name="drawHeight">描画領域 height</param>
            /// <param name="scaling">スケーリング方式</param>
            /// <param name="checkOrientation">横になってる原稿を勝手に直さないオプション</param>
            public SettingConverter(double inputWidth, double inputHeight, double drawWidth, double drawHeight, ImageUtilWPF.PageScale scaling, bool checkOrientation = true)
            {
                SetInputWidth = inputWidth;
                SetInputHeight = inputHeight;

                //setting rotate flags
                if (checkOrientation)
                { //回転有
                    // Portrait or square cell: only a strictly wide image is turned; a square
                    // image stays upright.
                    if (drawHeight >= drawWidth)
                    { //印刷領域縦
                        NeedRotation = inputHeight >= inputWidth ? false : true;
                    }
                    else
                    {//印刷領域横
                        // Landscape cell: only a strictly tall image is turned. Example: 800x1000
                        // into a 1200x900 cell turns, giving 1000x800.
                        NeedRotation = inputHeight > inputWidth ? true : false;
                    }
                }
                if (NeedRotation)
                {
                    SetInputWidth = inputHeight;
                    SetInputHeight = inputWidth;
                }
                else
                {
                    SetInputWidth = inputWidth;
                    SetInputHeight = inputHeight;
                }

                //scaling flags
                if (SetInputHeight / drawHeight >= SetInputWidth / drawWidth)
                { //リサイズあり:短辺が長い．
                    //各描画スケーリング方式の計算

                    if (scaling == PageScale.UniformFillPrintableArea)
                    {
                        //uniform, fill printable area
                        Scaling = drawWidth / SetInputWidth;
                        // Fill takes the larger of the two ratios, so the width matches and the
                        // height overflows, to be cropped later by the cell clip.
                        FitToVerticalDirection = false;
                    }
                    else
                    {
                        // Fit with a relatively taller image: height governs. Example: 800x1000
                        // into 1000x1000 gives 1000/1000 = 1.0 with 200 spare across; fill would
                        // take 1000/800 = 1.25 and overflow by 250 vertically.
                        Scaling = drawHeight / SetInputHeight;
                        FitToVerticalDirection = true;
                    }
                }
                else
                {
                    // Image relatively wider: the roles swap, so fill matches the height and fit
                    // matches the width.
                    if (scaling == PageScale.UniformFillPrintableArea)
                    { //リサイズあり:長辺が長い．
                        //各描画スケーリング方式の計算
                        //uniform, fill printable area
                        Scaling = drawHeight / SetInputHeight;
                        FitToVerticalDirection = true;
                    }
                    else
                    {
                        Scaling = drawWidth / SetInputWidth;
                        FitToVerticalDirection = false;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Image Processing Exception
        /// </summary>
        public class ImageProcessingException : Exception
        {
            /// <summary>
            /// Keeps the underlying error as InnerException so the cause of a load or decode
            /// failure is not lost.
            /// </summary>
            public ImageProcessingException(string message, Exception baseException)
                : base(message, baseException)
            {
            }
        }

        #endregion

        // Method indicating whether we can process image from available ram.
        public static bool MayProcessImage(double width, double height, double channel, double estimatedAvailableMemory)
        {
            // Current free physical memory in megabytes.
            var free_memory = RAM_COUNTER.NextValue();
            // Raw raster size in MB. Example: 2000 x 3000 pixels x 4 channels = 24,000,000 bytes,
            // about 22.9 MB.
            double memory_cost = (width * height * channel) / SIZE_1MB;

            // True only when free memory exceeds the raster plus the caller's reserve; with 500 MB
            // free, a 22.9 MB raster and a 480 MB reserve, 500 > 502.9 fails and the result is
            // false.
            if (free_memory > memory_cost + estimatedAvailableMemory)
            {
                return true;
            }
            else
                return false;
        }

        #region Function

        /// <summary>
        /// create BitMapImage from file then create Image.
        /// </summary>
        /// <param name="file">image file</param>
        /// <returns>Image</returns>
        public static System.Windows.Controls.Image CreateImage(FileInfo file)
        {
            // Load and decode failures surface as ImageProcessingException.
            BitmapImage bmp = LoadBitmapImage(file);
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();

            // BitmapImage Width and Height are device-independent units derived from the file's
            // own DPI, not pixels: 3000 pixels stored at 300 DPI give 960, and all later layout
            // math works in these units.
            img.Width = bmp.Width;
            img.Height = bmp.Height;
            img.Source = bmp;
            img.Stretch = Stretch.Uniform;

            return img;
        }

        /// <summary>Create gray scale canvas from coler picture.
        /// </summary>
        /// <param name="canvas">Reference Canvas</param>
        /// <returns></returns>
        public static Canvas CreateGrayCanvas(Canvas canvas)
        {
            // Rendered at 96 DPI, so pixel and device-independent sizes agree for the Image
            // created below.
            var bmp = SaveAsWriteableBitmap(canvas);

            // create gray scale canvas
            int w = bmp.PixelWidth;
            int h = bmp.PixelHeight;
            int size = w * h;
            byte[] data = new byte[size];
            bmp.Lock();
            unsafe
            {
                // Pbgra32 gives 4 bytes per pixel, ordered blue, green, red, alpha.
                int bytesPerPixel = (bmp.Format.BitsPerPixel) / 8;
                // Direct writes to the back buffer are only valid between Lock and Unlock, and
                // need the assembly built with unsafe code enabled.
                byte* pImgData = (byte*)((IntPtr)bmp.BackBuffer).ToPointer();

                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {

                        // Row start uses BackBufferStride, which can exceed width x 4, so rows are
                        // not assumed to be packed.
                        byte* p = pImgData + (y * bmp.BackBufferStride) + (x * bytesPerPixel);
                        // Weights 0.11 blue, 0.59 green and 0.3 red sum to 1.0, keeping brightness
                        // roughly the same; the byte at p+3 (alpha) is left as it was.
                        byte gray = (byte)(*p * 0.11 + *(p + 1) * 0.59 + *(p + 2) * 0.3);
                        *p = gray;
                        *(p + 1) = gray;
                        *(p + 2) = gray;
                    }
                }
            }
            // Marking the whole bitmap dirty makes WPF pick up the changed back buffer; it has to
            // precede Unlock.
            bmp.AddDirtyRect(new Int32Rect(0, 0, w, h));
            bmp.Unlock();

            // Shown at its own pixel size, so Fill draws the bitmap 1:1.
            var img = new Image
            {
                Width = bmp.PixelWidth,
                Height = bmp.PixelHeight,
                Stretch = Stretch.Fill,
                Source = bmp
            };

            // White background so transparent areas print white rather than transparent.
            var printableCanvas = new Canvas()
            {
                Width = img.Width,
                Height = img.Height,
                Background = new SolidColorBrush(System.Windows.Media.Colors.White)
            };
            printableCanvas.Children.Add(img);

            return printableCanvas;
        }

        /// <summary>
        /// Save Canvas as WriteableBitmap
        /// </summary>
        /// <param name="canvas">Source Canvas</param>
        /// <returns></returns>
        public static WriteableBitmap SaveAsWriteableBitmap(Canvas canvas)
        {
            // A null canvas throws ArgumentNullException with an empty parameter name.
            if (canvas == null) { throw new ArgumentNullException(""); }
            // The LayoutTransform is cleared during measure and render so the bitmap shows the
            // canvas unscaled and unrotated, then put back.
            var lt = canvas.LayoutTransform;
            canvas.LayoutTransform = null;

            // Width and Height must be set explicitly; the bitmap size truncates them to whole
            // pixels at 96 DPI, so 100.7 becomes 100.
            var size = new Size(canvas.Width, canvas.Height);
            canvas.Measure(size);
            canvas.Arrange(new Rect(size));

            var bmp = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(canvas);
            canvas.LayoutTransform = lt;
            // Copies the rendered pixels into a writable bitmap that CreateGrayCanvas edits in
            // place.
            return new WriteableBitmap(bmp);
        }

        /// <summary>
        /// Create Canvas for print preview
        /// </summary>
        /// <param name="orgImages">Source Image file</param>
        /// <param name="param">ImageUtilWPF.PrintImageParameters</param>
        /// <param name="angle">rotation angle</param>
        /// <param name="firstPageOrientation">PageOrientation</param>
        /// <param name="withPaperMargin">bool WithPaperMargin</param>
        /// <returns></returns>
        public static Canvas CreatePrintableImage(List<FileInfo> orgImages, PrintImageParameters param, out int angle, ref PageOrientation firstPageOrientation, bool withPaperMargin = false)
        {
            // Either argument null throws with an empty parameter name.
            if (orgImages == null || param == null) { throw new ArgumentNullException(""); }

            var size = param.MediaSize;
            var offset = param.Offset;

            // Device DPI is needed for each inch-to-pixel step below.
            if (param.DPI == null)
            {
                throw new ArgumentException("");
            }

            // paper size「inch」⇒「pixel」
            double pixelPaperWidth = (size.Width * param.DPI.XDpi);  // Landscape
            // Example: 8.27 x 11.69 inch paper at 600 DPI gives 4962 x 7014 pixels.
            double pixelPaperHeight = (size.Height * param.DPI.YDpi);    // Portrait

            // update offset from Site pixel
            double unprintableMarginWidth = offset.X * param.DPI.XDpi;  // Landscape Width Margin
            // Example: a 0.17 inch offset at 600 DPI is 102 pixels, removed from both opposite
            // edges below.
            double unprintableMarginHeight = offset.Y * param.DPI.YDpi; // Landscape Height Margin

            //  Canvas width「inch」⇒「pixel」
            double printableAreaWidthByDevice = pixelPaperWidth - (unprintableMarginWidth * 2);      // Landscape width
            // Example: 4962 - 2 x 102 = 4758 printable pixels across.
            double printableAreaHeightByDevice = pixelPaperHeight - (unprintableMarginHeight * 2);   // Landscape height

            // Holds the N-in-1 sheet, later possibly wrapped in paper-sized canvases.
            Canvas printableArea;
            // Resolution target compatible　（When screen rending DPI is different from print DPI.）
            double calcPrintableAreaWidth = (Math.Truncate(printableAreaWidthByDevice * param.OutputDPI.XDpi / param.DPI.XDpi) * param.DPI.XDpi / param.OutputDPI.XDpi);
            double calcPrintableAreaHeight = (Math.Truncate(printableAreaHeightByDevice * param.OutputDPI.YDpi / param.DPI.YDpi) * param.DPI.YDpi / param.OutputDPI.YDpi);

            // Truncates to two decimals, so 4756.256 becomes 4756.25; the float literal is widened
            // to double.
            printableAreaWidthByDevice = (Math.Truncate(calcPrintableAreaWidth * 100) / 100.0f);
            printableAreaHeightByDevice = (Math.Truncate(calcPrintableAreaHeight * 100) / 100.0f);

            // N in 1 Print.
            printableArea = CreateNin1PrintableCanvas(orgImages, printableAreaWidthByDevice, printableAreaHeightByDevice,param, out angle, ref firstPageOrientation);

            // Without paper margin the caller gets the printable-area canvas alone; with it, that
            // canvas is placed on a full paper-sized canvas.
            if (withPaperMargin)
            {
                //印字エリアをページ単位に戻して、マージン分を足す＆マージン分だけマイナスした大きさのクリッピング領域を作成
                //Offsetの分ずらす
                var matrix = new System.Windows.Media.Matrix();
                // Shifts the content by the unprintable margin so it sits where the printer prints
                // on the full paper.
                matrix.Translate(unprintableMarginWidth, unprintableMarginHeight);
                TransformGroup tg = new TransformGroup();
                // TransformGroup applies its children in order, so the sheet rotation from
                // CreateNin1PrintableCanvas runs first and the margin shift moves the already
                // rotated canvas.
                tg.Children.Add(printableArea.RenderTransform);
                tg.Children.Add(new MatrixTransform(matrix));
                printableArea.RenderTransform = tg;

                //print base
                Canvas tempCanvas = new Canvas()
                {
                    Width = pixelPaperWidth,
                    Height = pixelPaperHeight,
                    Background = new SolidColorBrush(System.Windows.Media.Colors.White),
                };
                tempCanvas.Children.Add(printableArea);

                // Cuts anything the transforms push past the paper edge.
                tempCanvas.ClipToBounds = true;

                if (param.Margin != null)
                {
                    //下辺上辺に余分に余白ががあるので
                    double paddingLeft = (param.Margin.Left * param.DPI.XDpi);
                    double paddingTop = (param.Margin.Top * param.DPI.YDpi);

                    double paddingWidth = (pixelPaperWidth - ((param.Margin.Left + param.Margin.Right) * param.DPI.XDpi));
                    double paddingHeight = (pixelPaperHeight - ((param.Margin.Top + param.Margin.Bottom) * param.DPI.YDpi));

                    //print border margin
                    Canvas printCanvas = new Canvas()
                    {
                        Width = pixelPaperWidth,
                        Height = pixelPaperHeight,
                        Background = new SolidColorBrush(System.Windows.Media.Colors.White),
                    };

                    // The clipped paper canvas sits inside a second white paper canvas so the
                    // clipped-off margin shows white.
                    printCanvas.Children.Add(tempCanvas);
                    printCanvas.ClipToBounds = true;

                    tempCanvas.Clip = new RectangleGeometry(new Rect(paddingLeft, paddingTop, paddingWidth, paddingHeight));

                    // From here on the outer canvas is the one returned.
                    tempCanvas = printCanvas;
                }

                printableArea = tempCanvas;
            }

            return printableArea;
        }

        #endregion

        #region 内部メソッド

        /// <summary>
        ///   create printable N in 1 canvas
        /// </summary>
        /// <param name="orgFiles">ページで分けられてる原稿ファイル</param>
        /// <param name="width">Width: width of whole area per printable paper size / ページで space </param>
        /// <param name="height">Height: height of whole area per printable paper size / ページで space</param>
        /// <param name="parameters">print parameters</param> <param name="angle">渡したcanvasを回転させるための角度</param>
        /// <param name="refFirstOrientation">orientation of first print page (auto paper rotation means whole pages of certain file has uniform orientation</param>
        /// <returns></returns>
        private static Canvas CreateNin1PrintableCanvas(List<FileInfo> orgFiles, double width, double height, PrintImageParameters parameters, out int angle, ref PageOrientation refFirstOrientation)
        {
            // Either argument null throws ArgumentNullException.
            if (orgFiles == null || parameters == null) { throw new ArgumentNullException(); }
            // Between 1 and (int)Layout files are accepted, so the Layout value's number caps the
            // pages per sheet; a zero or negative area is rejected.
            if (orgFiles.Count < 1 || orgFiles.Count > (int)parameters.Layout || width <= 0 || height <= 0) { throw new ArgumentException(); }

            bool isFirst = true;
            // The first file is loaded before the loop because its size drives the orientation
            // decision; the loop reuses this Image for index 0.
            var tmpImg = CreateImage(orgFiles[0]);
            double orgWidth = tmpImg.Width;
            double orgHeight = tmpImg.Height;

            // Only AutoRotation sets this, and it is passed to SettingConverter, so fixed Portrait
            // or Landscape never turns single pages.
            bool needAutoRotation = false;

            #region Check and Reset Orientation setting
            var layout = parameters.Layout;
            var layoutDirection = parameters.LayoutDirection;
            var scaling = parameters.ScalingType;
            var orient = parameters.Orientation;

            if (orient == PageOrientation.AutoRotation)
            {
                //orienationのダイナミック変更(N in 1 なのでPageOrientaionは２種類のみ,(N in 1の縦横制限を超えない場合のみor 300%のような不定なN_in_1パラメータ)
                if (refFirstOrientation == PageOrientation.AutoRotation)
                {
                    // First sheet of a job: decide from the first image and the printable area.
                    orient = DecidePageOrientation(orient, width, height, orgWidth, orgHeight);
                }
                else
                {
                    // refFirstOrientationで決定する
                    orient = refFirstOrientation;
                    // Later sheets: the ref value was stored after the 2-in-1 flip below, so
                    // flipping here first cancels that flip and the sheet ends up with the stored
                    // orientation.
                    if (layout == PrintLayout.Layout_2in1)
                    {
                        orient = orient == PageOrientation.Portrait ? PageOrientation.Landscape : PageOrientation.Portrait;
                    }
                }

                // Lets each page in the loop be turned to match its cell.
                needAutoRotation = true;
            }

            // Two pages share a sheet by halving one side, and each half has the opposite shape of
            // the whole sheet, so the orientation is flipped, including a fixed Portrait or
            // Landscape.
            if (layout == PrintLayout.Layout_2in1)
            {
                //orienationのダイナミック変更(N in 1 なのでPageOrientaionは２種類のみ,(N in 1の縦横制限を超えない場合のみor 300%のような不定なN_in_1パラメータ)
                orient = orient == PageOrientation.Portrait ? PageOrientation.Landscape : PageOrientation.Portrait;

                // Portrait after the flip: the height is split into two rows, so side-by-side
                // directions are remapped to the stacked variants that ConvertIndexToArray places
                // in rows.
                if (orient == PageOrientation.Portrait)
                {
                    // 回転後はPageOrient縦
                    // 左、右の並びは、回転後は横向きになってしまう。並びを変更する
                    if (layoutDirection == PrintLayoutDirection.LeftThenBottom)
                    {
                        layoutDirection = PrintLayoutDirection.BottomThenLeft;
                    }
                    else if (layoutDirection == PrintLayoutDirection.RightThenBottom)
                    {
                        layoutDirection = PrintLayoutDirection.BottomThenRight;
                    }
                }
                else
                {
                    // 回転後はPageOrient縦
                    // 左、右の並びは、回転後は横向きになってしまう。並びを変更する
                    if (layoutDirection == PrintLayoutDirection.BottomThenLeft)
                    {
                        // Landscape: the width is split into two columns, so stacked directions
                        // become side-by-side ones.
                        layoutDirection = PrintLayoutDirection.LeftThenBottom;
                    }
                    else if (layoutDirection == PrintLayoutDirection.BottomThenRight)
                    {
                        layoutDirection = PrintLayoutDirection.RightThenBottom;
                    }
                }
            }

            // Whenever AutoRotation comes in, the final orientation is written back into the
            // caller's variable; later calls that pass that variable reuse it instead of deciding
            // again.
            if (refFirstOrientation == PageOrientation.AutoRotation)
            {
                refFirstOrientation = orient;
            }

            #endregion


            // 0 tells the caller no sheet rotation was applied; 90 means the returned canvas
            // carries a quarter-turn RenderTransform.
            angle = 0;
            #region Rotate Setting
            // A landscape sheet is composed in landscape coordinates: width and height swap here
            // and the whole canvas is turned back by 90 after the loop.
            if (orient == PageOrientation.Landscape)
            {
                var tmp = width;
                width = height;
                height = tmp;

                angle = LEFT_ROTATE; // Canvas印刷後に回転しなきゃならない場合
            }
            #endregion

            #region Calc N_in1 WholeSize
            // 固定サイズ印刷
            double nupCanvasWidth, nupCanvasHeight, nupPaperAreaWidth, nupPaperAreaHeight;
            // Yields the image cell size (nupCanvas values) and the cell pitch including margins
            // (nupPaperArea values) for the chosen grid.
            CalculatePrintLayoutPrintableCanvasSize(width, height, orient, parameters, out nupCanvasWidth, out nupCanvasHeight, out nupPaperAreaWidth, out nupPaperAreaHeight);

            #endregion

            // Clip and ClipToBounds keep transformed images that overflow their cell from drawing
            // outside the sheet.
            var printableCanvas = new Canvas() //このcanvas全体がトレイ1枚としてマージンを含め用紙の大きさと一致する,余白を含めた１ページ分が入る
            {
                Width = width,
                Height = height,
                Background = new SolidColorBrush(System.Windows.Media.Colors.White), //OpenXpsDocument では白にしておかないと背景が透明になってしまう
                ClipToBounds = true,
                Clip = new RectangleGeometry(new Rect(0, 0, width, height))
            };

            // 原稿をバインドしてるとする
            for (int i = 0; i < orgFiles.Count; i++)
            {
                // Index 0 reuses the Image loaded before the loop.
                if (!isFirst)
                { // first pageじゃない providing orientation is Auto
                    tmpImg = CreateImage(orgFiles[i]);
                    orgWidth = tmpImg.Width;
                    orgHeight = tmpImg.Height;
                }

                // Each page gets its own converter because image sizes can differ per file.
                var converter = new SettingConverter(orgWidth, orgHeight, nupCanvasWidth, nupCanvasHeight, scaling, checkOrientation: needAutoRotation);
                // Stays null for 1-in-1, which means the image is added without a clip canvas of
                // its own.
                RectangleGeometry viewPortOfPrintableArea = null;

                // 1ページのUI上に印刷データ描写, 回転、平行移動
                var transform = new Matrix();

                if (converter.NeedRotation)
                {
                    // Quarter turn: maps (x, y) to (-y, x), so the image lands at x from
                    // -orgHeight to 0.
                    transform.Append(new System.Windows.Media.Matrix()
                    {
                        M11 = 0,
                        M21 = -1,
                        M12 = 1,
                        M22 = 0,
                        OffsetX = 0,
                        OffsetY = 0
                    });
                    var rotationShift = new Matrix();
                    // Shifting by orgHeight brings it back to x from 0 to orgHeight; the turned
                    // image is orgHeight wide and orgWidth tall, matching the converter's swapped
                    // size.
                    rotationShift.Translate(orgHeight, 0);
                    transform.Append(rotationShift);
                }

                // 用紙の物理サイズからprintableareaへの倍率 only vertical scaling mode
                if (parameters.ScalingType == PageScale.CustomScaling)
                {
                    PrintCustomScaling customScaling = parameters.CustomScaling;
                    // A null CustomScaling leaves only the optional quarter turn.
                    if (customScaling != null)
                    {
                        // Offsets align the scaled image in the cell. Example: cell 1000 wide,
                        // image 800 at 1.1 gives 880, so Center shifts 60 and Right shifts 120; an
                        // image larger than the cell gets a negative shift.
                        float offsetX = 0;
                        //X offset
                        if (customScaling.HAlign == Norvirex.AppDevKit.Common.HorizontalAlignment.Center)
                            offsetX = (float)((nupCanvasWidth - converter.SetInputWidth * customScaling.XScaling) / 2);
                        else if (customScaling.HAlign == Norvirex.AppDevKit.Common.HorizontalAlignment.Right)
                            offsetX = (float)(nupCanvasWidth - converter.SetInputWidth * customScaling.XScaling);

                        //Y offset
                        float offsetY = 0;
                        // Center and Bottom shift down; Top or any other alignment keeps 0.
                        if (customScaling.VAlign == Norvirex.AppDevKit.Common.VerticalAlignment.Center)
                            offsetY = (float)((nupCanvasHeight - converter.SetInputHeight * customScaling.YScaling) / 2);
                        else if (customScaling.VAlign == Norvirex.AppDevKit.Common.VerticalAlignment.Bottom)
                            offsetY = (float)(nupCanvasHeight - converter.SetInputHeight * customScaling.YScaling);

                        // scaling: org logic
                        var customScale = new Matrix();
                        // Scaling follows the quarter turn, so XScaling acts on the sheet's
                        // horizontal axis.
                        customScale.Scale((float)customScaling.XScaling, (float)customScaling.YScaling);
                        transform.Append(customScale);

                        // A nonzero offset on either axis appends the shift.
                        if (offsetX > 0 || offsetY > 0 ||  // org logic
                            offsetX < 0 || offsetY < 0)
                        {
                            var customShift = new Matrix();
                            customShift.Translate(offsetX, offsetY);
                            transform.Append(customShift);//centering
                        }
                    }
                }
                else if (parameters.ScalingType == PageScale.NoScalingAtPrintableAreaCenter)
                {
                    // Centers the unscaled image; a larger image gets negative offsets and is
                    // cropped equally on both sides by the cell clip.
                    float offsetX = (float)(nupCanvasWidth - converter.SetInputWidth) / 2; //縦横逆にしてあるので入れ替え
                    float offsetY = (float)(nupCanvasHeight - converter.SetInputHeight) / 2;
                    var centerShift = new Matrix();
                    centerShift.Translate(offsetX, offsetY);
                    transform.Append(centerShift);
                }
                else if (parameters.ScalingType == PageScale.FitToPrintableArea)
                {
                    // Scales each axis separately so the image fills the cell exactly, without
                    // keeping its aspect. Example: 800x1000 into 1000x1000 gives 1.25 and 1.0.
                    float ratioL = (float)(nupCanvasWidth / converter.SetInputWidth); //縦横逆にしてあるので入れ替え
                    float ratioP = (float)(nupCanvasHeight / converter.SetInputHeight); //縦横逆にしてあるので入れ替え
                    var fitScale = new Matrix();
                    fitScale.Scale(ratioL, ratioP);
                    transform.Append(fitScale);
                }
                else if (parameters.ScalingType != PageScale.NoScaling)
                {
                    // convert page
                    var uniformScale = new Matrix();
                    // Among the named values only UniformFitToPrintableArea and
                    // UniformFillPrintableArea reach here; both use the converter's single factor.
                    uniformScale.Scale(converter.Scaling, converter.Scaling);
                    transform.Append(uniformScale);

                    if (parameters.ScalingType == PageScale.UniformFitToPrintableArea)
                    {
                        // org logic
                        // to center horizontal or vertical axis, modify axis of start point by offset
                        float offsetX = (float)((nupCanvasWidth - converter.SetInputWidth * converter.Scaling) / 2);
                        float offsetY = (float)((nupCanvasHeight - converter.SetInputHeight * converter.Scaling) / 2);

                        var uniformShift = new Matrix();
                        uniformShift.Translate(offsetX, offsetY);
                        transform.Append(uniformShift);
                    }
                    else
                    {
                        // Fill: the matched axis needs no shift and the overflowing axis is
                        // centered with a negative offset. Example: 800x1000 into 1000x1000 at
                        // 1.25 is 1250 tall, so offsetY = -125.
                        float offsetX = 0, offsetY = 0;
                        //オリジナルは縦横逆にしてあるので入れ替え
                        if (converter.FitToVerticalDirection)
                        {
                            offsetX = (float)((nupCanvasWidth - converter.SetInputWidth * converter.Scaling) / 2);
                        }
                        else
                        {
                            offsetY = (float)((nupCanvasHeight - converter.SetInputHeight * converter.Scaling) / 2);
                        }
                        var fillShift = new Matrix();
                        fillShift.Translate(offsetX, offsetY);
                        transform.Append(fillShift);
                    }
                }
                // ページ数によって座標を変更する => N in 1 的に
                //Layput 1:1
                if (parameters.Layout != PrintLayout.Layout_1in1)
                {
                    // Appended last, so the cell translate moves the already turned, scaled and
                    // centered image into its grid slot.
                    var mtNUp = CreateNUpImageTransform(layout, layoutDirection, i, nupPaperAreaWidth, nupPaperAreaHeight);
                    transform.Append(mtNUp);

                    // Set ViewPortArea 
                    var targetRect = new System.Windows.Rect(0, 0, nupCanvasWidth, nupCanvasHeight);
                    var threeCorners = GetThreeCornersOfRectangle(targetRect);
                    mtNUp.Transform(threeCorners);
                    // Because mtNUp is a pure translation, the three corners give an axis-aligned
                    // rectangle of the cell's size.
                    var viewPortRect = new System.Windows.Rect(threeCorners[0].X, threeCorners[0].Y, //左上x, y
                        threeCorners[1].X - threeCorners[0].X, //左上x - 右上x：通常横幅
                        threeCorners[2].Y - threeCorners[0].Y);//左上y - 左下y：通常高さ

                    viewPortOfPrintableArea = new RectangleGeometry(viewPortRect);
                }

                // As a RenderTransform the matrix changes where the image draws without changing
                // its layout size.
                tmpImg.RenderTransform = new MatrixTransform(transform);

                //新しい Canvasの描画: uniform utilizedMode & _1in1以外のLayoutではClipとCanvasが必要
                if (viewPortOfPrintableArea != null)
                {
                    // Per-page canvas at full sheet size whose clip limits this page to its cell,
                    // so overflow from fill or custom scaling cannot cover a neighbouring page.
                    var nUpCanvas = new Canvas();
                    nUpCanvas.Children.Add(tmpImg);
                    nUpCanvas.Width = width;
                    nUpCanvas.Height = height;
                    nUpCanvas.Background = new SolidColorBrush(System.Windows.Media.Colors.White);

                    nUpCanvas.Clip = viewPortOfPrintableArea;
                    nUpCanvas.ClipToBounds = true;

                    printableCanvas.Children.Add(nUpCanvas);
                }
                else
                    printableCanvas.Children.Add(tmpImg);

                // Following iterations load their own file.
                isFirst = false;
            }

            // rotation for inch down
            if (angle > 0)
            {
                // Turns the landscape-composed canvas 90 and shifts it by height, which after the
                // earlier swap is the original printable width, so the result covers the original
                // printable area from the origin.
                var transform = new Matrix();
                var pageRotation = new Matrix();
                pageRotation.Rotate(angle);
                transform.Append(pageRotation);
                var pageShift = new Matrix();
                pageShift.Translate(height, 0);
                transform.Append(pageShift);

                printableCanvas.RenderTransform = new MatrixTransform(transform);
            }
            return printableCanvas;
        }

        /// <summary>
        /// Portrait when image and area shapes agree, Landscape when they differ; a square image
        /// counts as wide, and a square area counts as wide. Example: a 1000x800 image on a
        /// 4756x6900 area gives Landscape.
        /// </summary>
        private static PageOrientation DecidePageOrientation(PageOrientation orient, double printWidth, double printHeight, double imageWidth, double imageHeight)
        {
            if (imageHeight > imageWidth)
            {
                if (printHeight > printWidth)
                {
                    // image縦長 & printer縦長
                    return PageOrientation.Portrait;
                }
                else
                {
                    return PageOrientation.Landscape;
                }
            }
            else
            {
                if (printHeight > printWidth)
                {
                    //image横長 & printer縦長
                    return PageOrientation.Landscape;
                }
                else
                {
                    // imageと印刷用紙の向きが合っている
                    return PageOrientation.Portrait;
                }
            }//image横長 and printer横長の場合はscalingで縮小して向きを統一しない
        }

        /// <summary>
        /// Cell pitch: one page plus its two margins, scaled by L / D, where D = n x L + 2 x (n -
        /// 1) x o is the n printable lengths plus the margins between them. Example: n 2, L 1000, o
        /// 50 gives D 2100 and pitch 1000 x 1100 / 2100, about 523.8.
        /// </summary>
        private static double PageToNUpCanvas(int nCanvas, double fImageL, double fOffsetL)
        {
            // 用紙内 $1Upキャンバス あたりの画像領域の長さ
            return fImageL * (fImageL + 2 * fOffsetL) / (nCanvas * fImageL + 2 * (nCanvas - 1) * fOffsetL);
        }

        private static double PageToNUpCanvasOffset(int nCanvas, double fImageL, double fOffsetL)
        {
            // The per-cell gap, scaled the same way. Nothing calls it.
            return fImageL * fOffsetL / (nCanvas * fImageL + 2 * (nCanvas - 1) * fOffsetL);
        }

        /// <summary>
        /// Cell image length L x L / D; with n 2, L 1000, o 50 this is about 476.2, so the second
        /// cell starts at 523.8 and ends exactly at 1000, with a 47.6 gap between cells; n 1 gives
        /// L itself.
        /// </summary>
        private static double PageToNUpImage(int nCanvas, double fImageL, double fOffsetL)
        {
            // 用紙内 = 1Upキャンバス = = 印刷する１ページ あたりの画像領域の長さ
            //      Whole print page containing this canvas
            //      || |              ' (L + 2offset) '      || |
            //                ^ canvas-------> | L |
            return fImageL * fImageL / (nCanvas * fImageL + 2 * (nCanvas - 1) * fOffsetL);
        }

        /// <summary>
        /// Maps a page index to a grid column x and row y. The "Left/Bottom" directions fill
        /// columns first, and the others fill rows first; for 2-in-1, the "Bottom then" directions
        /// stack the two pages. Layouts that are not listed give 0,0.
        /// </summary>
        private static void ConvertIndexToArray(int index, PrintLayout layout, PrintLayoutDirection direction, out int x, out int y)
        {
            x = 0;
            y = 0;
            switch (layout)
            {
                // A 1-in-1 sheet always uses the origin cell.
                case PrintLayout.Layout_1in1:
                    return;
                case PrintLayout.Layout_2in1:
                    {
                        if (direction == PrintLayoutDirection.BottomThenRight || direction == PrintLayoutDirection.BottomThenLeft)
                        {
                            x = 0;
                            y = index % 2;
                        }
                        else
                        {
                            x = index % 2;
                            y = 0;
                        }
                    }
                    return;
                // Example for index 2: LeftThenBottom or BottomThenLeft gives column 1, row 0; the
                // other directions give column 0, row 1.
                case PrintLayout.Layout_4in1:
                    {
                        if (direction == PrintLayoutDirection.LeftThenBottom || direction == PrintLayoutDirection.BottomThenLeft)
                        {
                            x = index / 2;
                            y = index % 2;
                        }
                        else
                        {
                            x = index % 2;
                            y = index / 2;
                        }
                    }
                    return;
                // Example for index 5: column-first gives column 1, row 2; row-first gives column
                // 2, row 1.
                case PrintLayout.Layout_9in1:
                    {
                        if (direction == PrintLayoutDirection.LeftThenBottom || direction == PrintLayoutDirection.BottomThenLeft)
                        {
                            x = index / 3;
                            y = index % 3;
                        }
                        else
                        {
                            x = index % 3;
                            y = index / 3;
                        }
                    }
                    return;
                case PrintLayout.Layout_16in1:
                    {
                        if (direction == PrintLayoutDirection.LeftThenBottom || direction == PrintLayoutDirection.BottomThenLeft)
                        {
                            x = index / 4;
                            y = index % 4;
                        }
                        else
                        {
                            x = index % 4;
                            y = index / 4;
                        }
                    }
                    return;
            }
        }

        /// <summary>
        ///  parameter for laying canvas up or down. callback method for 
        /// </summary>
        /// <param name="layout"> PrintLayout select by user from menu</param>
        /// <param name="direction">PrintLayout select by user form menu</param>
        /// <param name="index">page counter for each one of images utilized in printer setting</param>
        /// <param name="ncanvas_w">N倍サイズでのCanvas（1up(A4) x N）を置く領域の幅</param>
        /// <param name="ncanvas_h">N倍サイズでのCanvas（1up(A4) x N）を置く領域の高さ</param>
        /// <returns></returns>
        private static Matrix CreateNUpImageTransform(PrintLayout layout, PrintLayoutDirection direction, int index, double ncanvas_w, double ncanvas_h)
        {
            // Grid slot times pitch gives the cell origin; index 1 of a side-by-side 2-in-1 sheet
            // with pitch 523.8 moves right by 523.8.
            int x = 0;
            int y = 0;
            ConvertIndexToArray(index, layout, direction, out x, out y);

            double m_x = x * ncanvas_w;
            double m_y = y * ncanvas_h;
            Matrix transform = new Matrix();
            transform.Translate((float)m_x, (float)m_y);

            return transform;
        }

        /// <summary>
        /// １ページ: N_In_1制限下での最大サイズを求める ページでキャンバスの大きさが変わる
        /// </summary>
        /// <param name="orgCanvasWidth">N_In_1制限下でのクリップされる幅</param>
        /// <param name="orgCanvasHeight">N_In_1制限下でのクリップされる高さ</param>
        /// <param name="orient">portrait or landscape(includes AutorotationParameter)</param>
        /// <param name="param">ImageUtilWPF.PrintImageParameters</param>
        /// <param name="nupCanvasWidth">N倍サイズでのCanvas（1up(A4) x N）を置く領域の幅</param>
        /// <param name="nupCanvasHeight">N倍サイズでのCanvas（1up(A4) x N）を置く領域の高さ</param>
        /// <param name="nupPaperAreaWidth">N倍用紙内での1up(A4) x Nの置く領域の幅</param>
        /// <param name="nupPaperAreaHeight">N倍用紙内での1up(A4) x Nの置く領域の高さ</param>
        private static void CalculatePrintLayoutPrintableCanvasSize(double orgCanvasWidth, double orgCanvasHeight,
            PageOrientation orient, PrintImageParameters param,
            out double nupCanvasWidth, out double nupCanvasHeight, out double nupPaperAreaWidth, out double nupPaperAreaHeight)
        {
            // Converts the per-edge unprintable inches into this canvas's units: canvas length per
            // printable inch times the offset. Example: 4756 over 7.93 printable inches with a
            // 0.17 offset gives about 102.
            double offsetX = orgCanvasWidth * param.Offset.X / (param.MediaSize.Width - 2 * param.Offset.X);
            double offsetY = orgCanvasHeight * param.Offset.Y / (param.MediaSize.Height - 2 * param.Offset.Y);

            switch (param.Layout)
            {
                // Any layout not listed falls back to a single cell.
                case PrintLayout.Layout_1in1:
                default:
                    nupCanvasWidth = PageToNUpImage(1, orgCanvasWidth, offsetX);
                    nupCanvasHeight = PageToNUpImage(1, orgCanvasHeight, offsetY);

                    nupPaperAreaWidth = PageToNUpCanvas(1, orgCanvasWidth, offsetX);
                    nupPaperAreaHeight = PageToNUpCanvas(1, orgCanvasHeight, offsetY);
                    break;
                case PrintLayout.Layout_2in1:

                    // Portrait 2-in-1 stacks two rows; Landscape puts two columns side by side,
                    // matching the direction remap in CreateNin1PrintableCanvas.
                    if (orient == PageOrientation.Portrait)
                    {
                        nupCanvasWidth = PageToNUpImage(1, orgCanvasWidth, offsetX);
                        nupCanvasHeight = PageToNUpImage(2, orgCanvasHeight, offsetY);

                        nupPaperAreaWidth = PageToNUpCanvas(1, orgCanvasWidth, offsetX);
                        nupPaperAreaHeight = PageToNUpCanvas(2, orgCanvasHeight, offsetY);
                    }
                    else
                    {
                        nupCanvasWidth = PageToNUpImage(2, orgCanvasWidth, offsetX);
                        nupCanvasHeight = PageToNUpImage(1, orgCanvasHeight, offsetY);

                        nupPaperAreaWidth = PageToNUpCanvas(2, orgCanvasWidth, offsetX);
                        nupPaperAreaHeight = PageToNUpCanvas(1, orgCanvasHeight, offsetY);
                    }
                    break;
                case PrintLayout.Layout_4in1:
                    nupCanvasWidth = PageToNUpImage(2, orgCanvasWidth, offsetX);
                    nupCanvasHeight = PageToNUpImage(2, orgCanvasHeight, offsetY);

                    nupPaperAreaWidth = PageToNUpCanvas(2, orgCanvasWidth, offsetX);
                    nupPaperAreaHeight = PageToNUpCanvas(2, orgCanvasHeight, offsetY);
                    break;
                case PrintLayout.Layout_9in1:
                    nupCanvasWidth = PageToNUpImage(3, orgCanvasWidth, offsetX);
                    nupCanvasHeight = PageToNUpImage(3, orgCanvasHeight, offsetY);

                    nupPaperAreaWidth = PageToNUpCanvas(3, orgCanvasWidth, offsetX);
                    nupPaperAreaHeight = PageToNUpCanvas(3, orgCanvasHeight, offsetY);
                    break;
                case PrintLayout.Layout_16in1:
                    nupCanvasWidth = PageToNUpImage(4, orgCanvasWidth, offsetX);
                    nupCanvasHeight = PageToNUpImage(4, orgCanvasHeight, offsetY);

                    nupPaperAreaWidth = PageToNUpCanvas(4, orgCanvasWidth, offsetX);
                    nupPaperAreaHeight = PageToNUpCanvas(4, orgCanvasHeight, offsetY);
                    break;
            }
        }

        /// <summary>
        /// Top-left, top-right and bottom-left are enough to rebuild the rectangle after a
        /// translate.
        /// </summary>
        private static System.Windows.Point[] GetThreeCornersOfRectangle(Rect rect)
        {
            var leftTop = new System.Windows.Point(rect.X, rect.Y);
            var rightTop = new System.Windows.Point(rect.X + rect.Width, rect.Y);
            var leftBottom = new System.Windows.Point(rect.X, rect.Y + rect.Height);

            return new[] { leftTop, rightTop, leftBottom };
        }


        #region メソッド

        /// <summary>
        /// Load BitmapImage from image file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private static BitmapImage LoadBitmapImage(FileInfo file)
        {
            // An exception raised while setting up the bitmap, including a malformed path in the
            // Uri, is wrapped in ImageProcessingException.
            try
            {
                // create BitmapImage.
                BitmapImage bmp = new BitmapImage();

                // Decode/Download Failure
                bmp.DownloadFailed += new EventHandler<ExceptionEventArgs>(BitmapImage_DownloadFailed);
                // Handlers are attached before BeginInit so failures raised during loading reach
                // them.
                bmp.DecodeFailed += new EventHandler<ExceptionEventArgs>(BitmapImage_DecodeFailed);

                // load image
                bmp.BeginInit();
                // An absolute file path becomes a file Uri; caching and creation options stay at
                // their BitmapImage defaults.
                bmp.UriSource = new Uri(file.FullName, UriKind.RelativeOrAbsolute);
                bmp.EndInit();

                return bmp;
            }
            catch (Exception ex)
            {
                throw new ImageProcessingException("Any errors has occurred on BitmapImage initiliaze.", ex);
            }
        }

        /// <summary>
        /// In the case of the decode process fails when using the [BitmapImage]. Raised event.
        /// </summary>
        private static void BitmapImage_DecodeFailed(object sender, ExceptionEventArgs e)
        {
            // Turns the decode event into an exception carrying the event's error as
            // InnerException.
            throw new ImageProcessingException("Decode of BitmapImage has failed.", e.ErrorException);
        }

        /// <summary>
        /// void BitmapImage_DownloadFailed(object sender, ExceptionEventArgs e)
        /// </summary>
        private static void BitmapImage_DownloadFailed(object sender, ExceptionEventArgs e)
        {
            // Same for a download failure raised by the bitmap.
            throw new ImageProcessingException("Download of BitmapImage has failed.", e.ErrorException);
        }

        #endregion

        #endregion
    }
}
