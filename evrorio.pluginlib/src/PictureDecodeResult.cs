/*
 * Carries the outcome of a picture decode, as returned by CreateBitmapAsync: the bitmap plus
 * picture info before and after decoding, all set once by the constructor.
 */
using evrorio.annotations;
using evrorio.baselib;

namespace evrorio.pluginlib
{
    public sealed class PictureDecodeResult
    {
        [NotNull]
        public PictureInfo OriginalInfo { get; }
        [NotNull]
        public PictureInfo DecodedInfo { get; }

        [NotNull]
        public System.Windows.Media.Imaging.BitmapSource DecodedPicture { get; }

        /// <summary>
        /// Stored as passed; nothing here derives it from comparing the two infos.
        /// </summary>
        public bool IsModified { get; }

        public PictureDecodeResult([NotNull] PictureInfo originalInfo,
            [NotNull] PictureInfo decodedInfo,
            [NotNull] System.Windows.Media.Imaging.BitmapSource decodedPicture,
            bool isModified)
        {
            OriginalInfo = originalInfo;
            DecodedInfo = decodedInfo;
            DecodedPicture = decodedPicture;
            IsModified = isModified;
        }
    }
}
