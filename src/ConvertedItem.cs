using System;
using System.IO;
using System.ComponentModel;
using Cyrofen.GoldenGate.AppFramework;
using Cyrofen.GoldenGate.PluginCommon;
using Cyrofen.GoldenGate.UFIOImageWrapper;

namespace Cyrofen.GoldenGate.Share.Email
{
    /// <summary>
    /// A media file on disk plus a thumbnail that is created when first requested.
    /// </summary>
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
        protected int thumbnailMaxDimension = 150;

        #region Implementation of IConvertedItem
        public string LocalPath
        {
            get { return localPath; }
            // Setting the path clears the cached thumbnail and throws FileNotFoundException if the
            // file is missing.
            set { localPath = value; ResetBaseMemeber(); }
        }
        public string ThumbnailLocalPath
        {
            get
            {
                // The thumbnail is created once and cached; an empty path means not created yet.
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
            // The path is lower-cased and ".jpg" replaced by "_t.jpg"; for any other extension the
            // result equals the source path, so the resize writes over the original file.
            string tPath = this.localPath.ToLower().Replace(".jpg", "_t.jpg");

            UFIOImageItem img = new UFIOImageItem(localPath);
            img.ResizeImageAndSaveAs(tPath, this.ThumbnailMaxDimension, 
                UFIOIMG_FILE_FORMAT.UFIOIMG_FILE_FORMAT_JPEG);
            return tPath;
        }
        # endregion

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
