/*
 * Decodes .bmp and .gif bytes with WPF imaging, as the built-in picture decoder. Every frame and
 * result is frozen, so bitmaps made on worker threads can be read on other threads. Thumbnails
 * scale the longest side to the requested size. Full decodes shrink to fit the host's limit. Both
 * are then given 96 DPI by ConvertDpi. Initialize starts a dedicated thread that serves a queue of
 * Request objects, and Uninitialize stops it. The async interface methods decode on the thread
 * pool.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using evrorio.baselib;
using evrorio.pluginlib;
using evrorio.pluginlib.abstracts;

namespace evrorio.servicelib.plugin.builtin
{
    public sealed class WpfDecoder : IPictureDecodePlugin
    {
        /// <summary>
        /// WPF lays out in 1/96-inch units, so at 96 DPI a bitmap's display size equals its pixel
        /// size.
        /// </summary>
        private const double DefaultDpi = 96d;

        /// <summary>
        /// Set by Initialize; CreateBitmapAsync and the background thread read the decode limit
        /// from it, so both need Initialize first.
        /// </summary>
        private IPluginHost? _host;
        private ConcurrentQueue<Request>? _queue;
        private Thread? _thread;
        /// <summary>
        /// Read by Background on each loop turn; once set, the loop ends within one 100 ms wait
        /// plus any decode already running.
        /// </summary>
        private bool _quit;

        public void Initialize(IPluginHost host)
        {
            _host = host;
            _queue = new ConcurrentQueue<Request>();
            _thread = new Thread(Background)
            {
                Name = nameof(WpfDecoder) + "Thread",
                Priority = ThreadPriority.Highest,
            };
            _thread.Start();
        }

        /// <summary>
        /// Must follow Initialize, because _thread is null before it. The queue is cleared only
        /// after Join, so the thread never reads a null queue.
        /// </summary>
        public void Uninitialize()
        {
            _quit = true;
            _thread!.Join();
            _queue = null;
        }

        /// <summary>
        /// Returns a new array on each read.
        /// </summary>
        string[] IFilePlugin.SupportSuffixes => new[] { ".bmp", ".gif" };

        /// <summary>
        /// Example: 400x200 at size 100 gives 100x50; 300x200 gives 100x66, because the cast
        /// truncates; a square image gives size×size.
        /// </summary>
        public BitmapSource? CreateThumbnail(ArchiveItem item, byte[] data, int size)
        {
            BitmapSource? result = null;
            using (var stream = new MemoryStream(data, writable: false))
            {
                var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.None);
                foreach (var decodedFrame in decoder.Frames)
                {
                    decodedFrame.Freeze();
                }

                var frame0 = decoder.Frames[0];
                var width = size;
                var height = size;

                // Only the shorter side changes; the longer side keeps the full size.
                if (frame0.PixelWidth > frame0.PixelHeight)
                {
                    height = (int)(frame0.PixelHeight * ((double)size / frame0.PixelWidth));
                }
                else if (frame0.PixelWidth < frame0.PixelHeight)
                {
                    width = (int)(frame0.PixelWidth * ((double)size / frame0.PixelHeight));
                }

                // Separate X and Y factors bring the frame to width×height, even where truncation
                // changed the aspect ratio a little.
                var transformed = new TransformedBitmap(frame0,
                    new ScaleTransform((double)width / frame0.PixelWidth, (double)height / frame0.PixelHeight));
                transformed.Freeze();

                var frame = BitmapFrame.Create(transformed);
                frame.Freeze();

                result = new WriteableBitmap(frame);
                result.Freeze();

                // Returns the same bitmap when it is already at 96 DPI on both axes.
                result = ConvertDpi(DefaultDpi, result);
            }

            return result;
        }

        Task<BitmapSource?> IPictureDecodePlugin.CreateThumbnailAsync(ArchiveItem item, byte[]? data, int size,
            CancellationToken token)
        {
            // The token only stops a task that has not started yet; it cannot stop a decode
            // already running.
            return Task.Run(() => CreateThumbnail(item, data!, size), token);
        }

        Task<PictureDecodeResult?> IPictureDecodePlugin.CreateBitmapAsync(ArchiveItem item, byte[]? data,
            CancellationToken token)
        {
            // Reads the limit from the host on each call, so changes to the limit apply to the
            // next decode.
            return Task.Run(() => Decode(data!, _host!.GetPictureDecodeLimitSize()), token);
        }

        /// <summary>
        /// Returns the original first frame's info, the info of the bitmap it produced, that
        /// bitmap, and a flag that is true if scaling or a DPI change happened.
        /// </summary>
        private PictureDecodeResult? Decode(byte[] data, Size limitSize)
        {
            using (var stream = new MemoryStream(data, writable: false))
            {
                var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.IgnoreColorProfile,
                    BitmapCacheOption.None);
                foreach (var frame in decoder.Frames)
                {
                    frame.Freeze();
                }

                var frame0 = decoder.Frames[0];
                var width = frame0.PixelWidth;
                var height = frame0.PixelHeight;
                var changed = false;
                // Size.Empty means no limit; the image then keeps its size apart from the DPI
                // change.
                if (!limitSize.IsEmpty)
                {
                    var limitWidth = limitSize.Width;
                    var limitHeight = limitSize.Height;
                    // Only shrinks: an image within the limit is never enlarged.
                    if (width > limitWidth || height > limitHeight)
                    {
                        // The smaller of the two ratios fits both sides inside the limit. For
                        // example, 1900x1200 under a 1920x1080 limit gives 0.9, so 1710x1080.
                        var scale = Math.Min(limitWidth / width, limitHeight / height);
                        var transformed = new TransformedBitmap(frame0, new ScaleTransform(scale, scale));
                        transformed.Freeze();

                        frame0 = BitmapFrame.Create(transformed);
                        frame0.Freeze();

                        changed = true;
                    }
                }

                var bitmap = new WriteableBitmap(frame0);
                bitmap.Freeze();

                var newBitmap = ConvertDpi(DefaultDpi, bitmap);
                // Reference check: ConvertDpi returns its argument unchanged when no conversion
                // was needed.
                if (newBitmap != bitmap)
                {
                    // 元データと見た目のサイズが変わっている
                    changed = true;
                }

                // decoder.Frames[0] is still the unscaled original, because only the local frame0
                // was replaced.
                return new PictureDecodeResult(new PictureInfo(decoder.Frames[0]),
                    new PictureInfo(newBitmap), newBitmap, changed);
            }
        }

        /// <summary>
        /// Changes only the DPI metadata, not the pixels. Example: a 100-pixel-wide image at 72 DPI
        /// shows as about 133 units wide; at 96 it shows as 100. It returns early only when both
        /// axes already equal dpi.
        /// </summary>
        private BitmapSource? ConvertDpi(double dpi, BitmapSource? source)
        {
            if (source!.DpiX.Equals(source.DpiY))
            {
                if (source.DpiX.Equals(dpi))
                {
                    return source;
                }
            }

            var width = source.PixelWidth;
            var height = source.PixelHeight;

            var stride = PictureInfo.CalculateStride(width, source.Format);
            // One buffer holds all rows, stride bytes each; the palette is passed along so indexed
            // formats keep their colors.
            var data = new byte[stride * height];
            source.CopyPixels(data, stride, 0);

            var newBitmap = BitmapSource.Create(width, height,
                dpi, dpi, source.Format, source.Palette,
                data, stride);
            newBitmap.Freeze();

            return newBitmap;
        }

        /// <summary>
        /// If the queue has items, the signal is set so WaitOne returns at once; otherwise it times
        /// out after 100 ms, which limits how long the loop takes to notice _quit.
        /// </summary>
        private void Background()
        {
            using (var signal = new AutoResetEvent(initialState: false))
            {
                while (!_quit)
                {
                    if (_queue!.Count > 0)
                    {
                        signal.Set();
                    }

                    if (signal.WaitOne(100))
                    {
                        if (_queue.TryDequeue(out var request))
                        {
                            PictureDecodeResult? result = default;
                            // A request cancelled while queued is not decoded; its Result stays
                            // null and Completion is still set, so the waiter is released.
                            if (!request.Token.IsCancellationRequested)
                            {
                                try
                                {
                                    result = Decode(request.Data, _host!.GetPictureDecodeLimitSize());
                                }
                                catch (Exception error)
                                {
                                    // The error is stored, not thrown, so this thread keeps
                                    // serving later requests and the waiter can read the
                                    // exception.
                                    request.Error = error;
                                }
                            }

                            request.Result = result;
                            // Result is written before Completion is set, so a waiter woken by the
                            // event sees the final Result.
                            request.Completion.Set();
                        }
                        else
                        {
                            request.Result = default;
                            request.Completion.Set();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Carries one decode job to the background thread. Completion is an AutoResetEvent, so
        /// each Set releases a single waiter.
        /// </summary>
        private sealed class Request
        {
            public Request(byte[] data, CancellationToken token)
            {
                Data = data;
                Token = token;
            }

            public byte[] Data { get; }
            public CancellationToken Token { get; }
            public PictureDecodeResult? Result { get; set; }
            public Exception? Error { get; set; }
            public AutoResetEvent Completion { get; } = new AutoResetEvent(initialState: false);
        }
    }
}
