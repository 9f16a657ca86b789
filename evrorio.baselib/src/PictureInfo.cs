using System.Windows.Media;
using System.Windows.Media.Imaging;
using evrorio.annotations;

namespace evrorio.baselib
{
    /// <summary>
    /// Pixel size, format, resolution and memory size of a bitmap.
    /// </summary>
    public sealed class PictureInfo
    {
        public int PixelWidht { get; }

        public int PixelHeight { get; }

        /// <summary>
        /// Bytes of the pixel buffer: stride times height.
        /// </summary>
        public long Size { get; }

        public PixelFormat Format { get; }

        public double DpiX { get; }

        public double DpiY { get; }

        public PictureInfo([NotNull] BitmapSource source)
        {
            PixelWidht = source.PixelWidth;
            PixelHeight = source.PixelHeight;
            Format = source.Format;
            DpiX = source.DpiX;
            DpiY = source.DpiY;
            Size = (long)CalculateStride(PixelWidht, Format) * PixelHeight;
        }

        /// <summary>
        /// Bytes of one row of pixels, rounded up to whole bytes.
        /// </summary>
        public static int CalculateStride(int pixelWidth, PixelFormat format)
        {
            return (pixelWidth * format.BitsPerPixel + 7) / 8;
        }
    }
}
