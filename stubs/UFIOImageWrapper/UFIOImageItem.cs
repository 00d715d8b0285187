// Stand-in for the host's native image library wrapper (Cyrofen.GoldenGate.UFIOImageWrapper),
// doing its work with WPF imaging: decode, scale so the longer side is the bound, encode JPEG.
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Cyrofen.GoldenGate.UFIOImageWrapper
{
    public enum UFIOIMG_FILE_FORMAT
    {
        UFIO_FORMAT_JPEG,
        UFIOIMG_FILE_FORMAT_JPEG = UFIO_FORMAT_JPEG
    }

    /// <summary>
    /// The last error of an image item; 0 means none.
    /// </summary>
    public class UFIOErrInfo
    {
        private int lastErrCode;

        public void ResetLastErrCode()
        {
            lastErrCode = 0;
        }

        public int GetLastErrCode()
        {
            return lastErrCode;
        }

        internal void SetLastErrCode(int code)
        {
            lastErrCode = code;
        }
    }

    public class UFIOImageItem : IDisposable
    {
        /// <summary>
        /// Error code set when the file cannot be decoded.
        /// </summary>
        private const int ErrDecode = 1;

        /// <summary>
        /// Error code set when the image cannot be encoded or saved.
        /// </summary>
        private const int ErrSave = 2;

        private readonly string path;
        private readonly UFIOErrInfo errInfo = new UFIOErrInfo();
        private BitmapSource fullSizeImage;

        public UFIOImageItem(string path)
        {
            this.path = path;
        }

        public UFIOErrInfo ErrInfo
        {
            get { return errInfo; }
        }

        /// <summary>
        /// The decoded image at full size, or null with ErrDecode set when it cannot be read.
        /// </summary>
        public BitmapSource FullSizeImage
        {
            get
            {
                if (fullSizeImage == null)
                {
                    try
                    {
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        image.UriSource = new Uri(Path.GetFullPath(path));
                        image.EndInit();
                        image.Freeze();
                        fullSizeImage = image;
                    }
                    catch (Exception)
                    {
                        errInfo.SetLastErrCode(ErrDecode);
                    }
                }

                return fullSizeImage;
            }
        }

        /// <summary>
        /// Saves the image as a JPEG, scaled so that its longer side is bound when it is larger;
        /// a bound of 0 keeps its size. A failure sets the error code and gives false.
        /// </summary>
        public bool ResizeImageAndSaveAs(string targetPath, int bound, UFIOIMG_FILE_FORMAT format)
        {
            BitmapSource source = FullSizeImage;
            if (source == null)
            {
                return false;
            }

            try
            {
                int longer = Math.Max(source.PixelWidth, source.PixelHeight);
                if (bound > 0 && longer > bound)
                {
                    double scale = (double)bound / longer;
                    source = new TransformedBitmap(source, new ScaleTransform(scale, scale));
                }

                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                using (FileStream stream = File.Open(targetPath, FileMode.Create, FileAccess.Write))
                {
                    encoder.Save(stream);
                }

                return true;
            }
            catch (Exception)
            {
                errInfo.SetLastErrCode(ErrSave);
                return false;
            }
        }

        public void Dispose()
        {
            fullSizeImage = null;
        }
    }
}
