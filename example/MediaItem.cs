// The host's part: media items over files, their printable pages, and the media library that
// tells the plug-in when a file changes on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Cyrofen.GoldenGate.PluginCommon;
using Cyrofen.GoldenGate.PluginCommon.DataSchema;

namespace Example
{
    public class MediaLibrary : IMediaLibrary
    {
        private readonly Dispatcher dispatcher;
        private readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
        private long lastId;

        public MediaLibrary(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public event MediaChange MediaItemChanged;

        /// <summary>
        /// A media item over the file, watched for changes; null, with a message, when the file
        /// cannot be read as media.
        /// </summary>
        public MediaItem Open(string path)
        {
            MediaItem item;
            try
            {
                item = new MediaItem(Path.GetFullPath(path), ++lastId);
            }
            catch (Exception e)
            {
                MessageBox.Show(path + ": " + e.Message);
                return null;
            }

            FileSystemWatcher watcher = new FileSystemWatcher(Path.GetDirectoryName(item.Uri), Path.GetFileName(item.Uri));
            watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size;
            watcher.Changed += (sender, e) => dispatcher.BeginInvoke(new Action(() =>
                MediaItemChanged?.Invoke(MediaChangeEventType.MediaChange_MediaItemModified, (int)item.MediaId)));
            watcher.EnableRaisingEvents = true;
            watchers.Add(watcher);
            return item;
        }
    }

    public class MediaItem : IMediaItem, IServiceProvider
    {
        private static readonly string[] VideoExtensions = { ".avi", ".mp4", ".m4v", ".mov", ".mpg", ".mpeg", ".wmv", ".3gp" };
        private static readonly string[] AudioExtensions = { ".mp3", ".wav", ".wma", ".m4a", ".aac", ".ogg" };
        private const int ThumbnailSize = 160;

        private readonly PrintablePages pages;

        public MediaItem(string path, long id)
        {
            Uri = path;
            MediaId = id;
            Caption = Path.GetFileNameWithoutExtension(path);
            FileSize = new FileInfo(path).Length;
            string extension = Path.GetExtension(path).ToLowerInvariant();
            if (VideoExtensions.Contains(extension) || AudioExtensions.Contains(extension))
            {
                MediaType = VideoExtensions.Contains(extension) ? MediaType.Video : MediaType.Audio;
                byte[] gray = Enumerable.Repeat((byte)128, ThumbnailSize * ThumbnailSize).ToArray();
                BigThumbnail = BitmapSource.Create(ThumbnailSize, ThumbnailSize, 96, 96, PixelFormats.Gray8, null, gray, ThumbnailSize);
                BigThumbnail.Freeze();
                return;
            }

            BitmapDecoder decoder = BitmapDecoder.Create(new Uri(path), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            BitmapFrame first = decoder.Frames[0];
            Width = first.PixelWidth;
            Height = first.PixelHeight;
            double scale = Math.Min(1.0, (double)ThumbnailSize / Math.Max(Width, Height));
            BitmapSource thumbnail = new TransformedBitmap(first, new ScaleTransform(scale, scale));
            thumbnail.Freeze();
            BigThumbnail = thumbnail;
            if (decoder is TiffBitmapDecoder && decoder.Frames.Count > 1)
            {
                MediaType = MediaType.Project;
                pages = new PrintablePages(path, first, decoder.Frames.Count);
            }
            else
            {
                MediaType = MediaType.Image;
            }
        }

        public string Uri { get; private set; }

        public IServiceProvider MediaServiceProvider
        {
            get { return this; }
        }

        public MediaBaseType Type
        {
            get { return MediaBaseType.Item; }
        }

        public MediaType MediaType { get; private set; }

        public FileType FileType
        {
            get { return FileType.None; }
        }

        public long FileSize { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public long MediaId { get; private set; }

        public string Caption { get; private set; }

        public ImageSource BigThumbnail { get; private set; }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IPrintableService) ? pages : null;
        }
    }

    /// <summary>
    /// The pages of a TIFF of several pages, decoded on the thread that asks for them.
    /// </summary>
    public class PrintablePages : IPrintableService
    {
        private readonly string path;

        public PrintablePages(string path, BitmapFrame first, int count)
        {
            this.path = path;
            TotalPageCount = count;
            UserPrintSetting = new PrintSetting
            {
                DPI = first.DpiX,
                PageWidthByInch = first.PixelWidth / first.DpiX,
                PageHeightByInch = first.PixelHeight / first.DpiY,
            };
        }

        public int TotalPageCount { get; private set; }

        public bool PrintPreview { get; set; }

        public PrintSetting UserPrintSetting { get; private set; }

        /// <summary>
        /// The page, scaled down to fit the bound unless the bound is Size.Empty.
        /// </summary>
        public ImageSource GetPage(int index, Size bound)
        {
            BitmapDecoder decoder = new TiffBitmapDecoder(new Uri(path), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            BitmapSource page = decoder.Frames[index];
            if (!bound.IsEmpty)
            {
                double scale = Math.Min(bound.Width / page.PixelWidth, bound.Height / page.PixelHeight);
                if (scale < 1)
                {
                    page = new TransformedBitmap(page, new ScaleTransform(scale, scale));
                }
            }

            page.Freeze();
            return page;
        }
    }
}
