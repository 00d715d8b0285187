using Cyrofen.GoldenGate.SharedUI;

namespace Cyrofen.GoldenGate.Share.Email
{
    using System;
    using System.ComponentModel;
    using Cyrofen.GoldenGate.PluginCommon;
    using System.IO;

    /// <summary>
    /// Convert a presentation to a jpeg image.
    /// </summary>
    public class ConvertProject : IConvertAction
    {
        /// <summary>
        /// For reporting the progress
        /// </summary>
        private ProgressChangedEventHandler reportProgressEvent;

        /// <summary>
        /// For the cancel event.
        /// </summary>
        private CancelRaisedEventHanlder cancelRaised;

        /// <summary>
        /// For option transfer
        /// </summary>
        private GetConvertOptionsEventHandler getConvertOptions;

        /// <summary>
        /// If there are any errors, this member holds the error value and will be
        /// cleared when user peek the error info.
        /// </summary>
        private string lastErrorMessage = "No error";

        /// <summary>
        /// Property to determine if there are any errors or not. It will be cleared when
        /// user peek the error info
        /// </summary>
        public string LastErrorMessage
        {
            get
            {
                string errorMsg = this.lastErrorMessage;

                this.lastErrorMessage = "No error";

                return errorMsg;
            }
        }
        
        /// <summary>
        /// For ReportProgress event. A handler will be called while progress is changed. It means while something need to be reported by this class.
        /// </summary>
        public event ProgressChangedEventHandler ReportProgress
        {
            add
            {
                this.reportProgressEvent += value;
            }

            remove
            {
                this.reportProgressEvent -= value;
            }
        }

        /// <summary>
        /// For Cancel event. A handler will be called while cancel event is raised. Its handler's job is to judge if the conversion activity will be canceled.
        /// </summary>
        public event CancelRaisedEventHanlder CancelRaised
        {
            add
            {
                this.cancelRaised += value;
            }

            remove
            {
                this.cancelRaised -= value;
            }
        }

        /// <summary>
        /// For GetConvertOption event. A handler will be called while the project need to get some convert options. Its handler will setup these options.
        /// </summary>
        public event GetConvertOptionsEventHandler GetConvertOption
        {
            add
            {
                this.getConvertOptions += value;
            }

            remove
            {
                this.getConvertOptions -= value;
            }
        }
        
        /// <summary>
        /// Fire report progress event
        /// </summary>
        /// <param name="progressPercent">progress status indicator</param>
        /// <param name="description">description to accompany the event</param>
        private void OnProgressChanged(int progressPercent, string description)
        {
            if (this.reportProgressEvent != null)
            {
                this.reportProgressEvent(this, new ProgressChangedEventArgs(progressPercent, description));
            }
        }
        
        /// <summary>
        /// Fire cancel event
        /// </summary>
        /// <returns>The result from cancel event raising</returns>
        private bool IsCancelRaised()
        {
            if (this.cancelRaised != null)
            {
                return this.cancelRaised(this, new EventArgs());
            }

            return false;
        }

        /// <summary>
        /// Perform converting currrent media
        /// </summary>
        /// <param name="itemSource">media of data know that could be converted</param>
        /// <param name="itemTarget">converted item</param>
        public void PerformConverting(IMediaItem itemSource, out IConvertedItem itemTarget)
        {
            // The out value stays null on any failure; callers see the reason only through
            // LastErrorMessage.
            itemTarget = null;

            if (itemSource == null)
            {
                return;
            }
            
            MailItem current = null;

            try
            {
                // space required for this operation
                long lenNeeded = 10 * 1024 * 1024; // 10MB

                // check for size before processing                
                if (!EngineModel.GetInstance().IsSpaceEnough(lenNeeded + itemSource.FileSize, "BYTE"))
                {
                    // Requires the source size plus 10 MB free, for example a 4 MB file needs 14
                    // MB.
                    throw new NotSupportedException(ResourceLoader.LoadString("DiskSpaceIsTooLow"));
                }
                
                if (this.IsCancelRaised())
                {
                    throw new Exception(ResourceLoader.LoadString("UserInterruptsProcedure"));
                }

                // Get presentation interface
                IPrintableService presentation = itemSource.MediaServiceProvider.GetService(typeof(IPrintableService)) as IPrintableService;
                presentation.PrintPreview = false;

                OnProgressChanged(0, ResourceLoader.LoadString("ConvertingProjects"));

                // The pages go to a folder of the item's media ID, so two items with the same
                // caption keep their own files.
                string folder = ExternalService.GetInstance().TempPath + itemSource.MediaId + @"\";
                Directory.CreateDirectory(folder);

                // Each page becomes its own JPEG, and pages are linked as a chain through
                // InnerPage, first page at the head.
                for (int index = 0; index < presentation.TotalPageCount; index++)
                {
                    // report message looks as if it comes from convert project
                    string description = string.Format(ResourceLoader.LoadString("ConvertingProjectsPages"), (index + 1).ToString(), presentation.TotalPageCount);

                    if (this.IsCancelRaised())
                    {
                        throw new Exception(ResourceLoader.LoadString("UserInterruptsProcedure"));
                    }

                    // retrieve options from ui, it is 960 in default

                    double boundedLength = 0;
                    GetConvertOptionsEventArgs e = new GetConvertOptionsEventArgs("BoundedLength", boundedLength);
                    // The handler fills OptionData; it must be subscribed, since the delegate is
                    // called without a null check.
                    this.getConvertOptions(null, e);

                    int width_converted = (int)(presentation.UserPrintSetting.DPI * presentation.UserPrintSetting.PageWidthByInch);
                    int height_converted = (int)(presentation.UserPrintSetting.DPI * presentation.UserPrintSetting.PageHeightByInch);

                    // A bound of 0, or a page smaller than the bound in both directions, means no
                    // resize; otherwise the page is fitted into a square of the bound. For
                    // example, with a bound of 960, a 2550 x 3300 page is fitted in 960 x 960,
                    // while a 800 x 600 page keeps its size.
                    int boxSize = (int)e.OptionData == 0 || width_converted < (int)e.OptionData && height_converted < (int)e.OptionData ? 0 : (int)e.OptionData;
                    System.Windows.Size size = boxSize == 0 ? System.Windows.Size.Empty : new System.Windows.Size(boxSize, boxSize);

                    System.Windows.Media.ImageSource page = presentation.GetPage(index, size);

                    // failing to convert a page aborts the whole operation
                    if (page == null)
                    {
                        throw new Exception(string.Format(ResourceLoader.LoadString("FailConvertFile"), itemSource.Uri));
                    }

                    string path = itemSource.Caption;
                    // The page file is named from the caption and the zero-based index, such as
                    // "Deck_page_0.jpg".
                    path = folder + path + "_page_" + index + ".jpg";
                    this.SaveJpegImage(path, page);                    
                    if (current == null)
                    {
                        // The page's pixel width is stored as the embed width.
                        itemTarget = new MailItem(itemSource, MediaType.Image, page.Width);
                        itemTarget.LocalPath = path;
                        current = itemTarget as MailItem;
                    }
                    else
                    {
                        current.InnerPage = new MailItem(itemSource, MediaType.Image, page.Width);
                        current.InnerPage.LocalPath = path;
                        current = current.InnerPage;
                    }

                    page = null;

                    // Each page reports the same share of the total, for example 33 for three
                    // pages, not a running sum.
                    OnProgressChanged(100 / presentation.TotalPageCount, description);
                }
            }
            catch (Exception e)
            {
                // Any failure, including cancel, sets the message and drops the partial chain;
                // pages already written stay in the temp folder.
                this.lastErrorMessage = e.Message;
                itemTarget = null;
            }
        }
        
        /// <summary>
        /// Save the particular element of the presentation as a image file.
        /// </summary>
        /// <param name="path">Save location</param>
        /// <param name="saveimage">Image Source</param>
        /// <returns>Return the file length as bytes, if saving result is successful</returns>
        private long SaveJpegImage(string path, System.Windows.Media.ImageSource saveimage)
        {
            System.Windows.Media.Imaging.JpegBitmapEncoder jpegBitmapEncoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
            // The image must be a BitmapSource; any other kind turns into a null frame.
            jpegBitmapEncoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(saveimage as System.Windows.Media.Imaging.BitmapSource));

            // The file is overwritten if it exists, and others may still read or write it while it
            // is open.
            using (System.IO.FileStream stream = System.IO.File.Open(path, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite))
            {
                jpegBitmapEncoder.Save(stream);

                // The length is read before the stream is closed, since it cannot be read after.
                long len = stream.Length;
                stream.Dispose();
                stream.Close();  
              
                return len;
            }
        }
    }
}
