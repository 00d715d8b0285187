namespace Cyrofen.GoldenGate.Share.Email
{
    using System;
    using PluginCommon;
    using System.Collections.Generic;
    using System.Windows.Media;
    using Cyrofen.GoldenGate.SharedUI;    

    /// <summary>
    /// ConvertedItem for export.
    /// </summary>
    public class MailItem : ConvertedItem
    {
        /// <summary>
        /// For secondry attributes
        /// </summary>
        private static IList<string> CIDList = new List<string>();
        
        /// <summary>
        /// media ID
        /// </summary>
        private long mediaID = -1;
        
        /// <summary>
        /// content ID
        /// </summary>
        private string cid = string.Empty;

        /// <summary>
        /// media type
        /// </summary>
        private MediaType mediaType = MediaType.None;

        /// <summary>
        /// media item
        /// </summary>
        private IMediaItem sourceItem;

        /// <summary>
        /// width of embed image
        /// </summary>
        private double width_EmbedImage;

        /// <summary>
        /// ImageSource of converted media.
        /// </summary>
        private ImageSource thumbnailImageSource = null;

        /// <summary>
        /// inner page for pdf and presentation
        /// </summary>
        private MailItem innerPage = null;

        /// <summary>
        /// Initializes a new instance of MailItem class.
        /// This class is the carrier for data which is created by convert action class.
        /// </summary>
        /// <param name="mediaItem">IMediaItem instance.</param>
        /// <param name="mediaType">Media type.</param>
        public MailItem(Cyrofen.GoldenGate.PluginCommon.IMediaItem mediaItem, MediaType mediaType)
        {
            // Width is not set here and stays 0; the other constructor is used when an embed width
            // or -1 for an attachment matters.
            this.mediaID = mediaItem.MediaId;
            this.mediaType = mediaType;
            this.sourceItem = mediaItem;
        }

        /// <summary>
        /// Initializes a new instance of Convertedmedia class
        /// This class is the carrier for data which is created by convert action class.
        /// Use for Embed image matter.
        /// </summary>
        /// <param name="mediaItem">The image source of the item to be converted</param>
        /// <param name="mediaType">the type of media</param>
        /// <param name="width">the width of embed image, -1 represents attachment</param>
        public MailItem(IMediaItem mediaItem, MediaType mediaType, double width)
        {
            this.mediaID = mediaItem.MediaId;
            this.mediaType = mediaType;
            this.sourceItem = mediaItem;
            this.width_EmbedImage = width;
        }

        /// <summary>
        /// Width of embed image
        /// </summary>
        public double Width_EmbedImage
        {
            get
            {
                return this.width_EmbedImage;
            }

            set
            {
                this.width_EmbedImage = value;
            }
        }
        
        /// <summary>
        /// local path of file 
        /// </summary>
        public string LocalPath
        {
            get
            {
                return this.localPath;
            }

            set
            {
                // A new file makes every derived value stale: the base data, the content ID, the
                // page chain and the cached thumbnail are all reset.
                this.localPath = value;
                this.ResetBaseMemeber();
                this.cid = string.Empty;
                this.innerPage = null;
                thumbnailImageSource = null;
            }
        }
        /// <summary>
        /// media ID
        /// </summary>
        public long MediaID
        {
            get
            {
                return this.mediaID;
            }
        }

        /// <summary>
        /// File size
        /// </summary>
        public long FileSize
        {
            get
            {
                // Reads the base class's file info, which is assumed to be set up once LocalPath
                // is set.
                return this.fileInfo.Length;
            }
        }

        /// <summary>
        /// content ID
        /// </summary>
        public string CID
        {
            get
            {
                // The content ID is created lazily, as a random six-digit number from 100000 to
                // 999998, and then reused.
                if (cid == string.Empty)
                {
                    // A new Random is made on each call; it tries up to 101 draws to find a number
                    // not already in the list.
                    Random r = new Random();
                    int j = 100;
                    string cid2 = string.Empty;

                    do
                    {
                        cid2 = r.Next(100000, 999999).ToString();
                        if (!MailItem.CIDList.Contains(cid2))
                        {
                            this.cid = cid2;
                            CIDList.Add(cid2);
                            break;
                        }

                        // If all 101 draws collide, cid stays empty and the next read tries again.
                        j--;
                    }
                    while (j >= 0);

                    return this.cid;
                }
                else
                {
                    return this.cid;
                }
            }
        }

        /// <summary>
        /// inner page for pdf and presentation
        /// </summary>
        public MailItem InnerPage
        {
            get
            {
                return this.innerPage;
            }

            set
            {
                this.innerPage = value;
            }
        }

        /// <summary>
        /// Media Type
        /// </summary>
        public MediaType MType 
        {
            get 
            {
                return this.mediaType;
            }
        }

        /// <summary>
        /// media item
        /// </summary>
        public IMediaItem SourceItem
        {
            get
            {
                return this.sourceItem;
            }
        }

        /// <summary>
        /// ImageSource of converted media.
        /// </summary>
        public ImageSource ThumbnailImageSource
        {
            get
            {
                // The thumbnail is loaded once and then cached until LocalPath changes.
                if (this.thumbnailImageSource == null)
                {
                    int imgWidth;
                    int imgHeight;
                    EngineModel.GetInstance().GetImageSourceFromPath(ThumbnailLocalPath, out thumbnailImageSource, out imgWidth, out imgHeight);
                    // Freezing lets the image be used from other threads, such as the UI thread.
                    if (thumbnailImageSource.CanFreeze)
                    {
                        thumbnailImageSource.Freeze();
                    }
                }

                return thumbnailImageSource;
            }
        }

        /// <summary>
        /// Create temp image for thumbnail. Rewrite the base class
        /// </summary>
        /// <returns>Temp image file path.</returns>
        protected override string CreateThumbnail()
        {
            if (mediaType == MediaType.Image)
            {
                // A width of -1 marks an image sent as an attachment; its thumbnail comes from the
                // source item's big thumbnail instead of the converted file.
                if (this.Width_EmbedImage == -1)
                {
                    string filename = System.IO.Path.GetFileName(this.localPath);
                    // Drops the extension, so "a.png" becomes "a" and the thumbnail file is
                    // "a_t.jpg" in the temp folder.
                    filename = System.IO.Path.GetFileNameWithoutExtension(filename);
                    filename = ExternalService.GetInstance().TempPath + filename + "_t.jpg";
                    EngineModel.GetInstance().SaveImageSourceAsJpegFile(filename, this.SourceItem.BigThumbnail);
                    return filename;
                }
                else
                {
                    return base.CreateThumbnail();
                }
            }
            else if (mediaType == MediaType.PDF)
            {
                string filename = System.IO.Path.GetFileName(this.localPath);
                filename = filename.Substring(0, filename.LastIndexOf('.'));
                filename = ExternalService.GetInstance().TempPath + filename + "_t.jpg";
                EngineModel.GetInstance().SaveImageSourceAsJpegFile(filename, this.SourceItem.BigThumbnail);
                return filename;
            }
            else if (mediaType == MediaType.Presentation)
            {
                string filename = System.IO.Path.GetFileName(this.localPath);
                filename = filename.Substring(0, filename.LastIndexOf('.'));
                filename = ExternalService.GetInstance().TempPath + filename + "_t.jpg";
                EngineModel.GetInstance().SaveImageSourceAsJpegFile(filename, this.SourceItem.BigThumbnail);
                return filename;
            }
            else
            {
                // Other media types, such as video, have no thumbnail.
                return string.Empty;
            }
        }
    }
}
