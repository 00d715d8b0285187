/*
 * Wraps a file on disk so the email share flow can use it with a small JPEG preview. Setting
 * LocalPath, which the path constructor also does, runs ResetBaseMemeber: it clears any cached
 * thumbnail path, rebuilds the FileInfo and throws FileNotFoundException if the file is absent.
 * ThumbnailLocalPath builds the thumbnail on first read through the virtual CreateThumbnail and
 * caches its path until LocalPath changes again. With the parameterless constructor, fileInfo
 * stays null until LocalPath is set, so FileName needs that set first.
 */
using System;
using System.IO;
using System.ComponentModel;
using Cyrofen.GoldenGate.AppFramework;
using Cyrofen.GoldenGate.PluginCommon;
using Cyrofen.GoldenGate.UFIOImageWrapper;

namespace Cyrofen.GoldenGate.Share.Email
{
    public class ConvertedItem : IConvertedItem, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected string localPath = string.Empty;
        protected string thumbnailLocalPath = string.Empty;
        protected FileInfo fileInfo;
        /// <summary>
        /// Largest thumbnail side in pixels, passed to ResizeImageAndSaveAs; a change only affects
        /// thumbnails created afterwards, because a cached path is not rebuilt.
        /// </summary>
        protected int thumbnailMaxDimension = 150;

        #region Implementation of IConvertedItem
        public string LocalPath
        {
            get { return localPath; }
            set { localPath = value; ResetBaseMemeber(); }
        }
        public string ThumbnailLocalPath
        {
            get
            {
                // An empty path means no thumbnail yet; if CreateThumbnail throws, the cache stays
                // empty and the next read tries again.
                if (thumbnailLocalPath != string.Empty)
                    return thumbnailLocalPath;

                thumbnailLocalPath = CreateThumbnail();
                return thumbnailLocalPath;

            }
        }
        public int ThumbnailMaxDimension
        {
            get { return thumbnailMaxDimension; }
            set { thumbnailMaxDimension = value; }
        } 
        public string FileName
        {
            get { return fileInfo.Name; }
        }
        #endregion

        #region Constructor
        public ConvertedItem(string filePath)
        {
            this.LocalPath = filePath;
        }

        //for inheritance
        public ConvertedItem()
        { }
        #endregion

        #region Virtual methods
        virtual protected string CreateThumbnail()
        {
            // The extension is replaced by "_t.jpg", so "a.jpg" or "a.png" gives "a_t.jpg" beside
            // the file and never the file itself.
            string tPath = Path.ChangeExtension(this.localPath, null) + "_t.jpg";

            // The image item is disposed as soon as the resized copy is saved.
            using (UFIOImageItem img = new UFIOImageItem(localPath))
                img.ResizeImageAndSaveAs(tPath, this.ThumbnailMaxDimension, 
                    UFIOIMG_FILE_FORMAT.UFIOIMG_FILE_FORMAT_JPEG);
            return tPath;
        }
        # endregion

        /// <summary>
        /// The new path is already stored in localPath when this runs, so a missing file leaves
        /// localPath and a FileInfo for the missing file in place, with no thumbnail cached.
        /// </summary>
        protected void ResetBaseMemeber()
        {
            this.fileInfo = null;
            this.thumbnailLocalPath = string.Empty;
            this.fileInfo = new FileInfo(this.localPath);
            if (!this.fileInfo.Exists)
                throw new FileNotFoundException(localPath);
        }
    }
}
