/*
 * Wraps one System.Drawing Bitmap as an IBrImage. It draws other images onto it through an affine
 * matrix, with an optional clip and color matrix. It converts its pixels into new BrPixels buffers
 * in several channel layouts, changes contrast and brightness in place, and saves it as JPEG, PNG,
 * BMP or TIFF. Pixel access locks the bitmap with a chosen PixelFormat; GetNativeColorIndexes then
 * gives the byte offset of A, R, G and B inside one locked pixel, and GetPixels pairs these with
 * the target offsets from BrPixels.QuantumIndex to reorder bytes. The wrapped bitmap is the only
 * state: Replace swaps it for another image's bitmap and Dispose releases it, so no other member
 * should be called after Dispose.
 */
using Norvirex.IO;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using DrawingImgFormat = System.Drawing.Imaging.ImageFormat;

namespace Norvirex.Imaging
{
    /// <summary>
    /// Every operation works directly on the single wrapped Bitmap, and GetNativeImageObject hands
    /// out that same instance, so anything a caller draws into or disposes through it changes this
    /// object too.
    /// </summary>
    internal class Net45BrImage : IBrImage
    {
        /// <summary>
        /// Assigned by the constructor and by Replace; disposed by Dispose and by Replace before
        /// the new bitmap is adopted.
        /// </summary>
        private Bitmap _bitmap;

        #region Constractor
        /// <summary>
        /// Stores the given reference as is, so from here on this instance disposes that bitmap in
        /// Dispose or Replace.
        /// </summary>
        internal Net45BrImage(Bitmap bitmap)
        {
            _bitmap = bitmap;
        }

        #endregion Constractor

        /// <summary>
        /// Height of the image.
        /// </summary>
        public int Height
        {
            get { return _bitmap.Height; }
        }

        /// <summary>
        /// Width of the image.
        /// </summary>
        public int Width
        {
            get { return _bitmap.Width; }
        }

        public void Dispose()
        {
            // After this the wrapped Bitmap is disposed and every other member of this instance
            // reaches a disposed object.
            _bitmap.Dispose();
        }

        private const byte BackGroundGrayscaleColor = 255;

        public void DrawTransformedImage(IBrImage drawnImage, BrAffineMatrix affineMatrix, BrRectangle clipRect = null, BrColorMatrix colorMatrix = null)
        {
            // The drawn image's native object must be a Bitmap, otherwise this cast throws
            // InvalidCastException before anything is drawn.
            var clippedBmp = (Bitmap)drawnImage.GetNativeImageObject();
            // Covers the whole source bitmap at its own origin; placement, scaling and rotation
            // come only from the affine matrix.
            var drawRect = new Rectangle(0, 0, clippedBmp.Width, clippedBmp.Height);

            using (Graphics g = Graphics.FromImage(_bitmap))
            {
                // Maps A, B, C, D, Tx, Ty to GDI+ m11, m12, m21, m22, dx, dy, so a source point
                // (x, y) lands at (A*x + C*y + Tx, B*x + D*y + Ty); for example A=D=1, B=C=0,
                // Tx=10, Ty=5 shifts the image 10 pixels right and 5 down.
                Matrix renderingMatrix = new Matrix(affineMatrix.A, affineMatrix.B, affineMatrix.C, affineMatrix.D, affineMatrix.Tx, affineMatrix.Ty);
                if (clipRect != null)
                {
                    // The clip is set while the transform is still identity, so clipRect is given
                    // in this bitmap's own pixel coordinates, not in the coordinates of the drawn
                    // image.
                    g.Clip = new Region(new Rectangle(clipRect.X, clipRect.Y, clipRect.Width, clipRect.Height));
                }

                // A fresh Graphics starts with an identity transform, so after this multiply the
                // world transform is exactly renderingMatrix.
                g.MultiplyTransform(renderingMatrix);

                if (colorMatrix != null)
                {
                    // GDI+ multiplies the row vector [R G B A 1] by this matrix, so column 0 is
                    // VectorR: new red = VectorR[0]*R + VectorR[1]*G + VectorR[2]*B + VectorR[3]*A
                    // + VectorR[4], with channels scaled to 0..1. The last row holds offsets, the
                    // fixed fifth column keeps the homogeneous term at 1, and each vector needs at
                    // least five entries or the indexing throws.
                    var drawColorMatrix = new ColorMatrix(
                        new float[][]
                        {
                            new float[]{colorMatrix.VectorR[0], colorMatrix.VectorG[0], colorMatrix.VectorB[0], colorMatrix.VectorA[0], 0},
                            new float[]{colorMatrix.VectorR[1], colorMatrix.VectorG[1], colorMatrix.VectorB[1], colorMatrix.VectorA[1], 0},
                            new float[]{colorMatrix.VectorR[2], colorMatrix.VectorG[2], colorMatrix.VectorB[2], colorMatrix.VectorA[2], 0},
                            new float[]{colorMatrix.VectorR[3], colorMatrix.VectorG[3], colorMatrix.VectorB[3], colorMatrix.VectorA[3], 0},
                            new float[]{colorMatrix.VectorR[4], colorMatrix.VectorG[4], colorMatrix.VectorB[4], colorMatrix.VectorA[4], 1}
                        });

                    var imageAttributes = new ImageAttributes();
                    imageAttributes.SetColorMatrix(drawColorMatrix);
                    // This overload takes the source rectangle in pixels so the attributes, and
                    // with them the color matrix, are applied while drawing.
                    g.DrawImage(clippedBmp, drawRect, 0, 0, drawRect.Width, drawRect.Height, GraphicsUnit.Pixel, imageAttributes);
                }
                else
                {
                    // The destination rectangle is the same size as the source, so the only
                    // scaling is what the transform adds.
                    g.DrawImage(clippedBmp, drawRect);
                }
            }
        }

        public object GetNativeImageObject()
        {
            // Returns the live wrapped instance, not a copy; DrawTransformedImage and Replace cast
            // this result to Bitmap.
            return _bitmap;
        }

        /// <summary>
        /// Bit Light のバグ回避
        /// フォーマットがFormat24bppRgbで仮にバイトアライメントが入っていないビットマップを渡されたときに
        /// ストライドが考慮されていないので洋サイズでシフトしていく。透明度に0またはビットオーバーフローが入ってしまう。
        /// </summary>
        public BrPixels GetPixels(BrPixels.BrColorFormat format = BrPixels.BrColorFormat.ARGB8888)
        {
            // Builds a new BrPixels buffer in the requested layout from a read-only lock of the
            // whole bitmap. The lock format requested from GDI+ decides how stored pixels are
            // converted before they are read, and the 32-bit-with-alpha paths blend over white
            // before dropping alpha. Unsupported combinations of requested and stored format throw
            // before anything is locked.
            int width = this.Width;
            int height = this.Height;
            // Byte offsets of each channel inside one destination pixel; only the four 32-bit
            // layouts read iA.
            BrPixels.BrQuantumIndex srcQuantumIdx = BrPixels.QuantumIndex(format);
            int iA = srcQuantumIdx.A;
            int iR = srcQuantumIdx.R;
            int iG = srcQuantumIdx.G;
            int iB = srcQuantumIdx.B;
            int srcIndexA;
            int srcIndexR;
            int srcIndexG;
            int srcIndexB;

            PixelFormat srcPixelFormat;
            BitmapData srcData = null;

            // The try wraps the whole switch so the finally unlocks srcData whichever case locked
            // it, including returns from inside a case and exceptions thrown during conversion.
            try
            {
                // 4byteでカラーデータを取得するのでそれを今からもどうとしているフォーマットに対し4byteずつ入れていく
                switch (format)
                {
                    // フォーマットが4バイトの（アルファチャンネルあり）の場合
                    // Format32bbp...ARGB8888でアライメントが４で割り切れるのと4byte保証されてるのでそのままイテレーションできる
                    case BrPixels.BrColorFormat.ARGB8888:
                    // All four 32-bit targets lock as Format32bppArgb whatever the stored format
                    // is, so GDI+ converts to ARGB first and every source pixel is 4 bytes.
                    case BrPixels.BrColorFormat.BGRA8888:
                    case BrPixels.BrColorFormat.RGBA8888:
                    case BrPixels.BrColorFormat.ABGR8888:
                        {
                            srcPixelFormat = PixelFormat.Format32bppArgb;
                            srcData = _bitmap.LockBits(new Rectangle(0, 0, _bitmap.Width, _bitmap.Height),
                                                                      ImageLockMode.ReadOnly,
                                                                      srcPixelFormat);
                            GetNativeColorIndexes(srcPixelFormat, out srcIndexA, out srcIndexR,
                                                                  out srcIndexG, out srcIndexB);
                            unsafe
                            {
                                var srcDataHead = (byte*)srcData.Scan0;
                                var srcStride = srcData.Stride;
                                // The output keeps the locked stride, so the destination rows have
                                // the same length and padding as the locked rows.
                                var srcBuf = new byte[height * srcStride];
                                {
                                    int srcByteIndex;
                                    int baseIndex;
                                    for (int bY = 0; bY < height; bY++)
                                    {
                                        baseIndex = bY * srcStride;
                                        for (int bX = 0; bX < width; bX++)
                                        {
                                            // One offset serves both buffers because source and
                                            // destination share 4 bytes per pixel and one stride;
                                            // only the channel offsets differ. For example, on a
                                            // little-endian machine the source bytes are B, G, R,
                                            // A at 0..3, and a target whose offsets are R=0, G=1,
                                            // B=2, A=3 receives R, G, B, A.
                                            srcByteIndex = baseIndex + bX * 4;
                                            srcBuf[srcByteIndex + iA] = srcDataHead[srcByteIndex + srcIndexA];
                                            srcBuf[srcByteIndex + iR] = srcDataHead[srcByteIndex + srcIndexR];
                                            srcBuf[srcByteIndex + iG] = srcDataHead[srcByteIndex + srcIndexG];
                                            srcBuf[srcByteIndex + iB] = srcDataHead[srcByteIndex + srcIndexB];
                                        }
                                    }
                                }
                                // Returning from inside the try still runs the outer finally,
                                // which unlocks the bitmap.
                                return new BrPixels(srcBuf, width, height, srcStride, format);
                            }
                        }
                    // フォーマットがアルファを持たないの場合
                    case BrPixels.BrColorFormat.RGB888:
                    // The three-byte targets get rows padded to a multiple of 4 bytes by
                    // GetStride, and the stored format decides the path; any stored format other
                    // than 32bppArgb or 24bppRgb throws NotImplementedException.
                    case BrPixels.BrColorFormat.BGR888:
                        var destStride = GetStride(width, PixelFormat.Format24bppRgb);
                        if (_bitmap.PixelFormat == PixelFormat.Format32bppArgb)
                        {
                            srcPixelFormat = PixelFormat.Format32bppArgb;
                            srcData = _bitmap.LockBits(new Rectangle(0, 0, _bitmap.Width, _bitmap.Height),
                                                                      ImageLockMode.ReadOnly,
                                                                      srcPixelFormat);
                            GetNativeColorIndexes(srcPixelFormat, out srcIndexA, out srcIndexR,
                                                                  out srcIndexG, out srcIndexB);
                            unsafe
                            {
                                var srcDataHead = (byte*)srcData.Scan0;
                                var srcStride = srcData.Stride;
                                // Sized from the padded destination stride, while reads advance by
                                // the locked 32-bit stride, so source and destination rows are
                                // addressed separately.
                                var buf = new byte[height * destStride];
                                {
                                    int srcIndex;
                                    int destIndex;
                                    int srcBaseIndex;
                                    int destBaseIndex;
                                    for (int bY = 0; bY < height; bY++)
                                    {
                                        srcBaseIndex = bY * srcStride;
                                        destBaseIndex = bY * destStride;

                                        for (int bX = 0; bX < width; bX++)
                                        {
                                            srcIndex = srcBaseIndex + bX * 4;
                                            destIndex = destBaseIndex + bX * 3;
                                            byte aColor = srcDataHead[srcIndex + srcIndexA];
                                            // Blends the channel over white: c*a/255 + (255 - a).
                                            // Example: red 200 with alpha 128 gives (25600 +
                                            // 32385) / 255 = 227.39, stored as 227; alpha 255
                                            // keeps the channel and alpha 0 gives white 255.
                                            buf[destIndex + iR] = (byte)((srcDataHead[srcIndex + srcIndexR] * aColor + 255 * (0xFF - aColor)) / 255d);
                                            buf[destIndex + iG] = (byte)((srcDataHead[srcIndex + srcIndexG] * aColor + 255 * (0xFF - aColor)) / 255d);
                                            buf[destIndex + iB] = (byte)((srcDataHead[srcIndex + srcIndexB] * aColor + 255 * (0xFF - aColor)) / 255d);
                                        }
                                    }
                                }
                                return new BrPixels(buf, width, height, destStride, format);
                            }

                        }
                        else if (_bitmap.PixelFormat == PixelFormat.Format24bppRgb)
                        {
                            // Locks in the stored 24-bit format, so GDI+ does no conversion and
                            // there is no alpha byte to blend.
                            srcPixelFormat = PixelFormat.Format24bppRgb;

                            srcData = _bitmap.LockBits(new Rectangle(0, 0, _bitmap.Width, _bitmap.Height),
                                                                      ImageLockMode.ReadOnly,
                                                                      srcPixelFormat);
                            GetNativeColorIndexes(srcPixelFormat, out srcIndexA, out srcIndexR, out srcIndexG, out srcIndexB);
                            unsafe
                            {
                                var sourceImageData = (byte*)srcData.Scan0;
                                var srcStride = srcData.Stride;
                                var outputBuffer = new byte[height * destStride];

                                var y = 0;
                                {
                                    int srcIndex;
                                    int destIndex;
                                    int srcBaseIndex;
                                    for (; y < srcData.Height; y++)
                                    {
                                        srcBaseIndex = y * srcStride;
                                        var x = 0;

                                        for (; x < srcData.Width; x++)
                                        {

                                            // Each pixel is written at the same byte offset it has
                                            // in the locked data, with its channels moved from the
                                            // source offsets to the target offsets.
                                            srcIndex = srcBaseIndex + x * 3;
                                            destIndex = srcIndex;
                                            outputBuffer[destIndex + iR] = sourceImageData[srcIndex + srcIndexR];
                                            outputBuffer[destIndex + iG] = sourceImageData[srcIndex + srcIndexG];
                                            outputBuffer[destIndex + iB] = sourceImageData[srcIndex + srcIndexB];
                                        }
                                    }
                                }
                                return new BrPixels(outputBuffer, width, height, destStride, format);
                            }
                        }
                        else
                        {
                            throw new NotImplementedException($"Unknown {nameof(PixelFormat)}: {_bitmap.PixelFormat}");
                        }

                    // Produces one byte per pixel, with the row stride equal to the width and no
                    // padding.
                    case BrPixels.BrColorFormat.Gray8:
                        {
                            // フォーマットがアルファを持っている場合
                            if (_bitmap.PixelFormat == PixelFormat.Format32bppArgb)
                            {
                                // Same alpha blend over white as the RGB path, done per channel
                                // before the luminance is taken.
                                srcPixelFormat = PixelFormat.Format32bppArgb;
                                srcData = _bitmap.LockBits(new Rectangle(0, 0, _bitmap.Width, _bitmap.Height),
                                                                          ImageLockMode.ReadOnly,
                                                                          srcPixelFormat);
                                GetNativeColorIndexes(srcPixelFormat, out srcIndexA, out srcIndexR,
                                                                      out srcIndexG, out srcIndexB);
                                unsafe
                                {
                                    byte* srcDataHead = (byte*)srcData.Scan0;
                                    int srcStride = srcData.Stride;
                                    byte[] buf = new byte[width * height];
                                    for (int bY = 0; bY < srcData.Height; bY++)
                                    {
                                        int srcBaseIndex = bY * srcStride;
                                        int dstBaseIndex = bY * width;
                                        for (int bX = 0; bX < srcData.Width; bX++)
                                        {
                                            int srcIndex = srcBaseIndex + bX * 4;
                                            byte alpha = srcDataHead[srcIndex + srcIndexA];
                                            byte valR = (byte)((srcDataHead[srcIndex + srcIndexR] * alpha + 255 * (0xFF - alpha)) / 255d);
                                            byte valG = (byte)((srcDataHead[srcIndex + srcIndexG] * alpha + 255 * (0xFF - alpha)) / 255d);
                                            byte valB = (byte)((srcDataHead[srcIndex + srcIndexB] * alpha + 255 * (0xFF - alpha)) / 255d);
                                            // Luminance with weights 0.3, 0.59 and 0.11, truncated
                                            // by the cast; for example (100, 150, 200) gives 30 +
                                            // 88.5 + 22 = 140.5, stored as 140.
                                            buf[dstBaseIndex + bX] = (byte)(0.3 * valR + 0.59 * valG + 0.11 * valB);
                                        }
                                    }
                                    return new BrPixels(buf, width, height, width, format);
                                }
                            }
                            else
                            {
                                // Every stored format other than 32bppArgb is locked as 24bppRgb,
                                // so GDI+ converts it and no alpha byte is read on this path.
                                srcPixelFormat = PixelFormat.Format24bppRgb;
                                srcData = _bitmap.LockBits(new Rectangle(0, 0, _bitmap.Width, _bitmap.Height),
                                                                          ImageLockMode.ReadOnly,
                                                                          srcPixelFormat);
                                GetNativeColorIndexes(srcPixelFormat, out srcIndexA, out srcIndexR,
                                                                      out srcIndexG, out srcIndexB);

                                unsafe
                                {
                                    byte* srcDataHead = (byte*)srcData.Scan0;
                                    int srcStride = srcData.Stride;
                                    byte[] buf = new byte[width * height];
                                    for (int bY = 0; bY < srcData.Height; bY++)
                                    {
                                        int srcBaseIndex = bY * srcStride;
                                        int dstBaseIndex = bY * width;
                                        for (int bX = 0; bX < srcData.Width; bX++)
                                        {
                                            int srcIndex = srcBaseIndex + bX * 3;
                                            byte valR = srcDataHead[srcIndex + srcIndexR];
                                            byte valG = srcDataHead[srcIndex + srcIndexG];
                                            byte valB = srcDataHead[srcIndex + srcIndexB];
                                            buf[dstBaseIndex + bX] = (byte)(0.3 * valR + 0.59 * valG + 0.11 * valB);
                                        }
                                    }
                                    return new BrPixels(buf, width, height, width, format);
                                }
                            }
                        }

                    case BrPixels.BrColorFormat.Gray8withPadding:
                        {
                            // The padded gray layout is only built from a stored 24bppRgb bitmap;
                            // anything else throws NotSupportedException before the lock.
                            if (_bitmap.PixelFormat != PixelFormat.Format24bppRgb)
                            {
                                throw new NotSupportedException($"{string.Format("It is not supported for {0} to get pixels from {1}.", format.ToString(), _bitmap.PixelFormat)}");
                            }
                            srcPixelFormat = PixelFormat.Format24bppRgb;
                            srcData = _bitmap.LockBits(new Rectangle(0, 0, _bitmap.Width, _bitmap.Height),
                                                                      ImageLockMode.ReadOnly,
                                                                      srcPixelFormat);
                            GetNativeColorIndexes(srcPixelFormat, out srcIndexA, out srcIndexR,
                                                                  out srcIndexG, out srcIndexB);

                            unsafe
                            {
                                byte* srcDataHead = (byte*)srcData.Scan0;
                                int srcStride = srcData.Stride;
                                // Pads each gray row to a multiple of 4 bytes; for example width
                                // 10 gives a stride of 12, and bytes 10 and 11 of each row stay 0.
                                int dstStride = GetStride(width, PixelFormat.Format8bppIndexed);
                                byte[] buf = new byte[dstStride * height];
                                for (int bY = 0; bY < srcData.Height; bY++)
                                {
                                    int srcBaseIndex = bY * srcStride;
                                    int dstBaseIndex = bY * dstStride;
                                    for (int bX = 0; bX < srcData.Width; bX++)
                                    {
                                        int srcIndex = srcBaseIndex + bX * 3;
                                        byte valR = srcDataHead[srcIndex + srcIndexR];
                                        byte valG = srcDataHead[srcIndex + srcIndexG];
                                        byte valB = srcDataHead[srcIndex + srcIndexB];
                                        buf[dstBaseIndex + bX] = (byte)(0.3 * valR + 0.59 * valG + 0.11 * valB);
                                    }
                                }
                                return new BrPixels(buf, width, height, dstStride, format);
                            }
                        }

                    case BrPixels.BrColorFormat.BW1:
                    // Both one-bit layouts need a stored 24bppRgb bitmap; they threshold each
                    // pixel on lightness and pack 8 pixels per byte.
                    case BrPixels.BrColorFormat.WB1:

                        if (_bitmap.PixelFormat != PixelFormat.Format24bppRgb)
                        {
                            throw new NotSupportedException($"{string.Format("It is not supported for {0} to get pixels from {1}.", format.ToString(), _bitmap.PixelFormat)}");
                        }

                        // Threshold 128 on lightness (max + min) / 2, compared below as max + min
                        // against 256 so no division is needed.
                        int borderColorVale = 128;
                        srcData = _bitmap.LockBits(new Rectangle(0, 0, _bitmap.Width, _bitmap.Height),
                                                                  ImageLockMode.ReadOnly,
                                                                  PixelFormat.Format24bppRgb);

                        int scanLine = srcData.Stride;
                        // Abs keeps the copy length positive even if GDI+ reports a negative
                        // stride, and the copy lets the loop read managed bytes.
                        int dataLength = Math.Abs(scanLine) * srcData.Height;
                        var buffer = new Byte[dataLength];
                        Marshal.Copy(srcData.Scan0, buffer, 0, dataLength);

                        // This 1bpp bitmap is locked only to learn the size and row stride GDI+
                        // uses for that format; the bits go into a managed buffer, not into
                        // destBmp.
                        using (var destBmp = new Bitmap(_bitmap.Width, _bitmap.Height, PixelFormat.Format1bppIndexed))
                        {

                            BitmapData destData = null;
                            try
                            {
                                destData = destBmp.LockBits(new Rectangle(0, 0, destBmp.Width, destBmp.Height),
                                                                                ImageLockMode.WriteOnly, destBmp.PixelFormat);

                                var w = destData.Width;
                                var h = destData.Height;
                                var dataStride = destData.Stride;

                                var outputBuffer = new byte[destData.Stride * destData.Height];

                                int borderColorTwice = borderColorVale * 2;
                                for (int y = 0; y < h; y++)
                                {
                                    for (int x = 0; x < w; x++)
                                    {
                                        var index = 3 * x + scanLine * y;
                                        // Max and min ignore which channel is which, so the byte
                                        // order of the 24-bit pixel has no effect on the result.
                                        var r = buffer[index];
                                        var g = buffer[index + 1];
                                        var b = buffer[index + 2];

                                        var max = (r > g) ? r : g;
                                        max = (max > b) ? max : b;
                                        var min = (r < g) ? r : g;
                                        min = (min < b) ? min : b;

                                        // BW1 sets a bit when max + min > 256 and WB1 sets one
                                        // when max + min < 256, so a pixel at exactly 256 stays 0
                                        // in both. Example: (200, 100, 50) sums to 250, so WB1
                                        // sets the bit and BW1 leaves it clear.
                                        if (!((format == BrPixels.BrColorFormat.BW1) ?
                                             max + min <= borderColorTwice : max + min >= borderColorTwice))
                                        {
                                            // ビットマップ1bitの場合は左から右の順でデータが並ぶんで8個ごとに列(X軸移動)して
                                            // xには8個ずつアドレスは一個ずつ列する(x軸を除した値)
                                            // つまりx/8(bit)が列番号となって,正しいx番号を導き出すには8bit=1byteだから*8で
                                            // x番号が導き出さる
                                            // さらにそこの下位3bitがビット単位のx位置となる
                                            int dataIndex = (x >> 3) + dataStride * y;
                                            // The most significant bit is the leftmost pixel; for
                                            // example x = 10 goes to byte 1 of the row with mask 1
                                            // << 5 = 0x20.
                                            outputBuffer[dataIndex] |= (byte)(1 << (0x07 - (x % 8)));
                                        }
                                    }
                                }
                                // The inner finally unlocks destData and the using then disposes
                                // destBmp; the returned buffer is a separate managed array, so it
                                // survives both.
                                return new BrPixels(outputBuffer, width, height, dataStride, format);
                            }
                            finally
                            {
                                if (destData != null)
                                    destBmp.UnlockBits(destData);
                            }
                        }
                    default:
                        // Any other requested layout throws here, and the outer finally unlocks
                        // nothing because no lock was taken.
                        throw new NotSupportedException($"It is not supported for {format.ToString()} to get pixels.");
                }
            }
            finally
            {
                if (srcData != null)
                    _bitmap.UnlockBits(srcData);
            }
        }

        /// <summary>
        /// ストライド(iterable bytes in scanline lenght)を取得する
        /// </summary>
        private int GetStride(int width, PixelFormat pixelFormat)
        {
            // Computes the byte length of one row padded to a multiple of 4, for the three formats
            // GetPixels uses as targets.
            switch (pixelFormat)
            {
                // byte accessible stride returned by bitmap rule....(width * 3 [bi-byte] + aligment)
                case PixelFormat.Format24bppRgb:
                    int alignmentMod = ((int)width * 3) % 4;
                    // Example: width 5 gives 15 bytes with remainder 3, so 1 byte of padding and a
                    // stride of 16; width 4 gives 12 with no padding.
                    return ((int)width * 3) + (alignmentMod != 0 ? 4 - alignmentMod : alignmentMod);

                // byte accessible stride returnde by bitmap rule....4 * (w / 4 + (w % 4 != 0))
                case PixelFormat.Format8bppIndexed:
                    // Rounds the width up to the next multiple of 4 bytes: width 10 gives (2 + 1)
                    // * 4 = 12, width 8 gives 8.
                    return ((int)width / 4 + ((int)width % 4 != 0 ? 1 : 0)) * 4;

                // byte accessible stride returnde by bitmap rule....4 * 1 * width
                case PixelFormat.Format32bppArgb:     
                    // Four bytes per pixel is already a multiple of 4, so no padding is added.
                    return (int)width * 4;

                default:
                    // Other formats throw NotImplementedException rather than guessing a stride.
                    throw new NotImplementedException($"Unknown {nameof(PixelFormat)}: {pixelFormat}");
            }
        }

        public BrPixels CreateGray8Pixels()
        {
            // Produces Gray8 pixels from a Format32bppArgb lock. Pixel i is read at byte i*4 from
            // Scan0, with rows taken as contiguous; a 32-bit locked row is width*4 bytes, so the
            // linear index lines up with rows. The unlock comes after the loop, not in a finally
            // block.
            PixelFormat srcFormat = PixelFormat.Format32bppArgb;
            var srcData = _bitmap.LockBits(new Rectangle(0, 0, _bitmap.Width, _bitmap.Height),
                                                           ImageLockMode.ReadOnly,
                                                           srcFormat);
            int indexA;
            int indexR;
            int indexG;
            int indexB;
            GetNativeColorIndexes(srcFormat, out indexA, out indexR, out indexG, out indexB);

            var scan0 = srcData.Scan0;

            int baseIndex;
            byte redData, greenData, blueData;
            double luminance, dRate;
            var dest = new byte[srcData.Height * srcData.Width];

            for (int i = 0; i < dest.Length; i++)
            {
                baseIndex = i * 4;
                // オリジナルがブラックベースだったのでアルファ値と背景の白をあらわすFFで計算を行う

                dRate = Marshal.ReadByte(scan0, baseIndex + indexA) / 255.0;
                redData = Marshal.ReadByte(scan0, baseIndex + indexR);
                greenData = Marshal.ReadByte(scan0, baseIndex + indexG);
                blueData = Marshal.ReadByte(scan0, baseIndex + indexB);

                // 輝度変換計算式
                luminance = redData * 0.3 + greenData * 0.59 + blueData * 0.11;
                // Blends the luminance over white: lum*a + 255*(1 - a). Example: a black pixel
                // with alpha 128 gives 255 * (1 - 128/255) = 127; opaque pixels keep their
                // luminance.
                dest[i] = DoubleToByte(luminance * dRate + 255 * (1 - dRate));
            }
            _bitmap.UnlockBits(srcData);
            // The stride equals the width, with no row padding, matching the Gray8 output of
            // GetPixels.
            return new BrPixels(dest, srcData.Width, srcData.Height, srcData.Width, BrPixels.BrColorFormat.Gray8);

        }

        /// <summary>
        /// コンバート
        /// </summary>
        private byte DoubleToByte(double val)
        {
            // Clamps values at or above 255 to 255; lower values are truncated toward zero by the
            // cast.
            if (val >= 0xFF)
                return 0xFF;
            else
                return (byte)val;
        }

        /// <summary>
        /// 変換等で新しくIBrImageにsetされるイメージに対する置き換え。
        /// </summary>
        public void Replace(IBrImage newImage)
        {
            // The current bitmap is disposed before the new one is adopted. Afterwards both images
            // share one Bitmap, so disposing newImage also disposes this instance's pixels, and
            // passing this instance itself would leave it holding its own disposed bitmap.
            _bitmap.Dispose();
            _bitmap = (Bitmap)newImage.GetNativeImageObject();
        }

        public unsafe void ApplyColorEffect(BrColorEffect effect)
        {
            // Only 32bppArgb and 24bppRgb bitmaps are changed; any other format returns with no
            // change and no exception.
            var format = this._bitmap.PixelFormat;
            if (format == PixelFormat.Format32bppArgb || format == PixelFormat.Format24bppRgb)
            {
                BitmapData srcData = null;
                try
                {
                    // Locks in the bitmap's own format with ReadWrite, so GDI+ converts nothing
                    // and the writes below go straight back into the bitmap on unlock.
                    srcData = this._bitmap.LockBits(new Rectangle(0, 0, _bitmap.Width, _bitmap.Height),
                        ImageLockMode.ReadWrite, format);
                    int indexA;
                    int indexR;
                    int indexG;
                    int indexB;
                    GetNativeColorIndexes(format, out indexA, out indexR, out indexG, out indexB);

                    // A zero setting skips that whole step for every pixel.
                    bool contrastChange = effect.Contrast != 0;
                    bool brightnessChange = effect.Brightness != 0;
                    // Maps Brightness to a channel offset: 50 gives 127, 25 gives 63 (63.5
                    // truncated), and -50 gives -127.
                    int brightLevel = (int)(127 * effect.Brightness / 50.0);
                    // Contrast factor: 1 + |Contrast|/50, squared when raising and inverted when
                    // lowering. Example: 50 gives 2 squared = 4, and -50 gives 1 / 4 = 0.25.
                    float calcContrast = ((float)Math.Abs(effect.Contrast) / 50.0f) + 1;
                    if (effect.Contrast > 0)
                        calcContrast *= calcContrast;
                    else if (effect.Contrast < 0)
                        calcContrast = 1.0f / (calcContrast * calcContrast);

                    var stride = srcData.Stride;
                    var width = srcData.Width;
                    var height = srcData.Height;
                    // Bytes per pixel are taken from stride / width; for 32-bit rows, which are
                    // width*4 bytes, this gives 4.
                    var unitWidth = stride / width;
                    byte *scan0 = (byte*)srcData.Scan0.ToPointer();

                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            var idx = y * stride + x * unitWidth;
                            int red = scan0[idx + indexR];
                            int green = scan0[idx + indexG];
                            int blue = scan0[idx + indexB];

                            if (contrastChange)
                            {
                                float fRed = red / 255.0f;
                                float fGreen = green / 255.0f;
                                float fBlue = blue / 255.0f;

                                // 色の変動を0.5幅をするいて計算する
                                //色調*色調率+明度
                                fRed -= 0.5f;
                                fGreen -= 0.5f;
                                fBlue -= 0.5f;

                                // 色調率計算
                                fRed *= calcContrast;
                                fGreen *= calcContrast;
                                fBlue *= calcContrast;

                                fRed += 0.5f;
                                fGreen += 0.5f;
                                fBlue += 0.5f;

                                // エッジを取る
                                fRed *= 255.0f;
                                fGreen *= 255.0f;
                                fBlue *= 255.0f;

                                // ClipToByte
                                red = (int)fRed;
                                green = (int)fGreen;
                                blue = (int)fBlue;
                                // 色調処理下で出たエッジを再修正（おそらく面質の問題）
                                if (red < 0)
                                {
                                    red = 0;
                                }
                                else if (red > 255)
                                {
                                    red = 255;
                                }
                                if (green < 0)
                                {
                                    green = 0;
                                }
                                else if (green > 255)
                                {
                                    green = 255;
                                }
                                if (blue < 0)
                                {
                                    blue = 0;
                                }
                                else if (blue > 255)
                                {
                                    blue = 255;
                                }
                            }

                            if (brightnessChange)
                            {
                                // 0~255 + bri
                                red += brightLevel;
                                green += brightLevel;
                                blue += brightLevel;

                                // エッジを取る處理
                                if (red < 0)
                                {
                                    red = 0;
                                }
                                else if (red > 255)
                                {
                                    red = 255;
                                }

                                if (green < 0)
                                {
                                    green = 0;
                                }
                                else if (green > 255)
                                {
                                    green = 255;
                                }

                                if (blue < 0)
                                {
                                    blue = 0;
                                }
                                else if (blue > 255)
                                {
                                    blue = 255;
                                }
                            }
                            // Only the three color bytes are written back, so the alpha byte of a
                            // 32-bit pixel keeps its value.
                            scan0[idx + indexR] = (byte)red;
                            scan0[idx + indexG] = (byte)green;
                            scan0[idx + indexB] = (byte)blue;
                        }
                    }
                }
                finally
                {
                    if (srcData != null)
                    {
                        this._bitmap.UnlockBits(srcData);
                    }
                }

            }
        }

        /// <summary>
        /// JPEG and PNG go through an encoder found by MIME type with a Quality parameter (default
        /// 80); BMP and TIFF use the plain format overload; any other format throws
        /// ArgumentException.
        /// </summary>
        public void SaveTo(IBrFileInfo file, BrImageFormat format, int quality = 80)
        {
            DrawingImgFormat imgFormat = null;
            switch (format)
            {
                case BrImageFormat.JPEG:
                case BrImageFormat.PNG:
                    var param = new EncoderParameters(1);

                    var value = new EncoderParameter(Encoder.Quality, quality);
                    param.Param[0] = value;
                    var mimeType = "";
                    if (format == BrImageFormat.JPEG)
                    {
                        mimeType = "image/jpeg";
                    }
                    else if (format == BrImageFormat.PNG)
                    {
                        mimeType = "image/png";
                    }

                    // If no installed encoder has that MIME type this is null, and it is passed to
                    // Save as is.
                    var encoder = GetEncoderInfo(mimeType);

                    // The early return keeps this path away from the format-only Save at the end.
                    _bitmap.Save(file.GetAbsolutePath(), encoder, param);
                    return;

                case BrImageFormat.BMP:
                    imgFormat = DrawingImgFormat.Bmp;
                    break;
                case BrImageFormat.TIFF:
                    imgFormat = DrawingImgFormat.Tiff;
                    break;
                default:
                    throw new ArgumentException($"{format.ToString()} is not supported.");
            }
            // Reached only for BMP and TIFF, which set imgFormat; these saves take no quality
            // setting.
            _bitmap.Save(file.GetAbsolutePath(), imgFormat);
        }

        private static ImageCodecInfo GetEncoderInfo(String mineType)
        {
            // Scans the installed GDI+ encoders and returns the first whose MIME type matches
            // exactly (ordinal, case-sensitive), or null if none does.
            var info = ImageCodecInfo.GetImageEncoders();
            foreach (var enc in info)
            {
                if (enc.MimeType == mineType)
                {
                    return enc;
                }
            }
            return null;
        }

        private static ImageCodecInfo GetEncoderInfo(DrawingImgFormat f)
        {
            // Same scan, but matches the encoder's FormatID against the ImageFormat Guid; returns
            // null when no encoder matches.
            var info = ImageCodecInfo.GetImageEncoders();
            foreach (var enc in info)
            {
                if (enc.FormatID == f.Guid)
                {
                    return enc;
                }
            }
            return null;
        }

        private static BrPixels.BrQuantumIndex GetSrcQuantumIndex(PixelFormat format)
        {
            // Gives the byte offsets of each channel inside one locked pixel, and the -1 entry
            // marks the alpha byte that a 24-bit pixel lacks. On little-endian machines GDI+ keeps
            // a 32bppArgb pixel in memory as B, G, R, A and a 24-bit pixel as B, G, R, and the
            // branch is chosen by BitConverter.IsLittleEndian. Any other format throws
            // NotImplementedException.
            switch (format)
            {
                // バイトアライメントが入っていないので注意ビットマップを渡されたときに
                // ストライドが考慮されていないので洋サイズでシフトしていく。
                case PixelFormat.Format24bppRgb:
                    if (BitConverter.IsLittleEndian)
                    {
                        return new BrPixels.BrQuantumIndex(-1, 2, 1, 0);
                    }
                    else
                    {
                        return new BrPixels.BrQuantumIndex(-1, 0, 1, 2);
                    }
                case PixelFormat.Format32bppArgb:
                    if (BitConverter.IsLittleEndian)
                    {
                        return new BrPixels.BrQuantumIndex(3, 2, 1, 0);
                    }
                    else
                    {
                        return new BrPixels.BrQuantumIndex(0, 1, 2, 3);
                    }
                 default :
                    throw new NotImplementedException($"Unknown {nameof(PixelFormat)}: {format}");
            }
        }

        /// <summary>
        /// Unpacks the offsets from GetSrcQuantumIndex into four ints for the pixel loops; in this
        /// class the 24-bit paths never read indexA.
        /// </summary>
        internal static void GetNativeColorIndexes(PixelFormat format, out int indexA, out int indexR, out int indexG, out int indexB)
        {
            var srcQuantumIdx = GetSrcQuantumIndex(format);
            indexA = srcQuantumIdx.A;
            indexR = srcQuantumIdx.R;
            indexG = srcQuantumIdx.G;
            indexB = srcQuantumIdx.B;
        }

        public int GetColorDepth()
        {
            // Returns 1 and 8 for the two indexed formats; every other format, 32bppArgb included,
            // is reported as 24.
            switch (this._bitmap.PixelFormat)
            {
                case System.Drawing.Imaging.PixelFormat.Format1bppIndexed:
                    return 1;

                case System.Drawing.Imaging.PixelFormat.Format8bppIndexed:
                    return 8;

                default:
                    return 24;
            }
        }

    }
}
