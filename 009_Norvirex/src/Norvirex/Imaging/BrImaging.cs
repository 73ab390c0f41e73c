using System;

namespace Norvirex.Imaging
{
    /// <summary>
    /// An image the library draws and converts; the native object is the platform's bitmap.
    /// </summary>
    public interface IBrImage : IDisposable
    {
        int Width { get; }
        int Height { get; }
        object GetNativeImageObject();
    }

    public enum BrImageFormat
    {
        JPEG,
        PNG,
        BMP,
        TIFF,
    }

    /// <summary>
    /// Raw pixel rows: Stride bytes a row, channels in the order Format names.
    /// </summary>
    public class BrPixels
    {
        public enum BrColorFormat
        {
            ARGB8888,
            BGRA8888,
            RGBA8888,
            ABGR8888,
            RGB888,
            BGR888,
            Gray8,
            Gray8withPadding,
            BW1,
            WB1,
        }

        /// <summary>
        /// The byte offset of each channel within a pixel; -1 for a channel the format lacks.
        /// </summary>
        public struct BrQuantumIndex
        {
            public BrQuantumIndex(int a, int r, int g, int b)
            {
                A = a;
                R = r;
                G = g;
                B = b;
            }

            public int A { get; }
            public int R { get; }
            public int G { get; }
            public int B { get; }
        }

        public BrPixels(byte[] data, int width, int height, int stride, BrColorFormat format)
        {
            Data = data;
            Width = width;
            Height = height;
            Stride = stride;
            Format = format;
        }

        public byte[] Data { get; }
        public int Width { get; }
        public int Height { get; }
        public int Stride { get; }
        public BrColorFormat Format { get; }

        public static BrQuantumIndex QuantumIndex(BrColorFormat format)
        {
            switch (format)
            {
                case BrColorFormat.ARGB8888: return new BrQuantumIndex(0, 1, 2, 3);
                case BrColorFormat.BGRA8888: return new BrQuantumIndex(3, 2, 1, 0);
                case BrColorFormat.RGBA8888: return new BrQuantumIndex(3, 0, 1, 2);
                case BrColorFormat.ABGR8888: return new BrQuantumIndex(0, 3, 2, 1);
                case BrColorFormat.RGB888: return new BrQuantumIndex(-1, 0, 1, 2);
                case BrColorFormat.BGR888: return new BrQuantumIndex(-1, 2, 1, 0);
                default: return new BrQuantumIndex(-1, 0, 0, 0);
            }
        }
    }

    /// <summary>
    /// A 2-D affine transform: x' = A x + C y + Tx, y' = B x + D y + Ty (GDI+ Matrix order).
    /// </summary>
    public class BrAffineMatrix
    {
        public float A { get; set; } = 1;
        public float B { get; set; }
        public float C { get; set; }
        public float D { get; set; } = 1;
        public float Tx { get; set; }
        public float Ty { get; set; }
    }

    public class BrRectangle
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// Output channel n = input (R, G, B, A, 1) times the vector for n (5 entries, the last an offset).
    /// </summary>
    public class BrColorMatrix
    {
        public float[] VectorR { get; set; } = { 1, 0, 0, 0, 0 };
        public float[] VectorG { get; set; } = { 0, 1, 0, 0, 0 };
        public float[] VectorB { get; set; } = { 0, 0, 1, 0, 0 };
        public float[] VectorA { get; set; } = { 0, 0, 0, 1, 0 };
    }

    /// <summary>
    /// Contrast and brightness changes, each from -50 to 50 (0 = unchanged).
    /// </summary>
    public class BrColorEffect
    {
        public int Contrast { get; set; }
        public int Brightness { get; set; }
    }
}
