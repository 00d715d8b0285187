using Cyrofen.GoldenGate.SharedUI;

namespace Cyrofen.GoldenGate.Share.Email
{
    using System;
    using System.ComponentModel;
    using Cyrofen.GoldenGate.PluginCommon;
    using Cyrofen.GoldenGate.UFIOImageWrapper;
    using System.IO;

    /// <summary>
    /// Convert an image to a jpeg image.
    /// </summary>
    public class ConvertImage : IConvertAction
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
        /// <param name="sender">event triger sender</param>
        /// <param name="e">event argument</param>
        /// <returns>The result from cancel event raising</returns>
        private bool IsCancelRaised(Object sender, EventArgs e)
        {
            if (this.cancelRaised != null)
            {
                return this.cancelRaised(this, new EventArgs());
            }

            return false;
        }

        /// <summary>
        /// Property to determine if there are any errors or not. It will be cleared when
        /// user peek the error info
        /// </summary>
        public string LastErrorMessage
        {
            get
            {
                string err = this.lastErrorMessage;

                this.lastErrorMessage = "No error";

                return err;
            }
        }
       
        /// <summary>
        /// Convert the item source to target
        /// </summary>
        /// <param name="itemSource">The image source of the item to be converted</param>
        /// <param name="itemTarget">out parameter, the converted item</param>
        public void PerformConverting(IMediaItem itemSource, out IConvertedItem itemTarget)
        {
            itemTarget = null;

            if (itemSource == null)
            {
                return;
            }

            UFIOImageItem imageSource = null;
            try
            {
                // total size = source file size + 10MB additional space
                long lenNeeded = 10 * 1024 * 1024; // 10MB

                // rough estimation of the space needed to create the temp output file
                // add to the 10MB additional space needed in anticipation

                // check for size before processing                
                TraceEx.WriteLine(
                    @"Converting now... (Checking if the space is enough.)",
                    ResourceLoader.LoadString("ProjectTitle"));
                // Requires the source size plus 10 MB free, for example a 4 MB photo needs 14 MB.
                if (!EngineModel.GetInstance().IsSpaceEnough(lenNeeded + itemSource.FileSize, "BYTE"))
                {
                    throw new NotSupportedException(ResourceLoader.LoadString("DiskSpaceIsTooLow"));
                }

                TraceEx.WriteLine(
                     @"Converting now... (Checking if Cancel is triggered.)",
                     ResourceLoader.LoadString("ProjectTitle"));
                if (this.IsCancelRaised(this, new EventArgs()))
                {
                    // Cancel uses its own exception type so it is caught apart from real failures.
                    throw new OperationCanceledException(ResourceLoader.LoadString("UserInterruptsProcedure"));
                }

                string src = itemSource.Uri;
                FileInfo srcInfo = new FileInfo(src);
                TraceEx.WriteLine(
                    @"Converting now... (Checking if the file is zero size or not exists.)",
                    ResourceLoader.LoadString("ProjectTitle"));
                // A missing or empty source file is treated as not valid before any decoding
                // starts.
                if (!srcInfo.Exists || srcInfo.Length == 0) //not valid
                {
                    throw new InvalidDataException(string.Format(ResourceLoader.LoadString("InvalidFile"), srcInfo.FullName));
                }

                // get src image name from URI, IMediaBase.URI gives the full path
                string fileName = Path.GetFileName(itemSource.Uri);
                // destination temporary image
                string dst = ExternalService.GetInstance().TempPath;
                TraceEx.WriteLine(
                    @"Converting now... (Checking if the path to be saved is valid.)",
                    ResourceLoader.LoadString("ProjectTitle"));
                // When the temp folder plus the file name would reach MAX_PATH, the short form of
                // the source name is used to keep the output path shorter.
                if ((dst.Length + fileName.Length) >= EngineModel.GetInstance().MAX_PATH)
                {                    
                    System.Text.StringBuilder shortName = null;
                    EngineModel.GetInstance().ToShortPathName(itemSource.Uri, out shortName);
                    fileName = Path.GetFileName(shortName.ToString());
                }

                // Keeps the name up to the last dot and adds ".jpg", so "IMG_01.png" becomes
                // "IMG_01.jpg" in a temp folder of the item's media ID, so two sources with the
                // same name keep their own output.
                fileName = Path.GetFileNameWithoutExtension(fileName);
                dst = ExternalService.GetInstance().TempPath + itemSource.MediaId + @"\";
                Directory.CreateDirectory(dst);
                dst += fileName + ".jpg";
                
                imageSource = new UFIOImageItem(itemSource.Uri);
                if (imageSource == null)
                {     
                    TraceEx.WriteLine(
                        @"Converting now... (Instance, UFIOImageItem, not created)",
                        ResourceLoader.LoadString("ProjectTitle"));
                    throw new InvalidDataException(string.Format(ResourceLoader.LoadString("InvalidFile"), srcInfo.FullName));
                }

                TraceEx.WriteLine(
                        @"Converting now... (Created instance: UFIOImageItem)",
                        ResourceLoader.LoadString("ProjectTitle"));
                
                // The error code is reset first, so the code logged below belongs to this read
                // only.
                imageSource.ErrInfo.ResetLastErrCode();
                System.Windows.Media.Imaging.BitmapSource originalContentV2 = imageSource.FullSizeImage;

                if (originalContentV2 == null)
                {
                    TraceEx.WriteLine(
                            @"Converting now...(Can't retrieve the content of the image)",
                            ResourceLoader.LoadString("ProjectTitle"));
                    TraceEx.WriteLine(
                            @"Converting now...(The error code is)" + imageSource.ErrInfo.GetLastErrCode(),
                            ResourceLoader.LoadString("ProjectTitle"));
                    throw new InvalidDataException(string.Format(ResourceLoader.LoadString("InvalidFile"), srcInfo.FullName));
                }

                TraceEx.WriteLine(
                       @"Converting now... (BitmapSource retrieved)",
                       ResourceLoader.LoadString("ProjectTitle"));
              

                // retrieve options from ui, it is 960 in default
                TraceEx.WriteLine(
                       @"Converting now... (Getting option now...)",
                       ResourceLoader.LoadString("ProjectTitle"));
                double mh = 0;
                GetConvertOptionsEventArgs e = new GetConvertOptionsEventArgs("BoundedLength", mh);
                // The handler fills OptionData; it must be subscribed, since the delegate is
                // called without a null check.
                this.getConvertOptions(null, e);

                // A bound of 0, or an image smaller than the bound in both directions, gives 0,
                // which means no resize; otherwise the image is fitted into a square of that
                // bound. For example, with a bound of 960, a 4000 x 3000 photo is resized while a
                // 800 x 600 one is not.
                int boxSize = (int)e.OptionData == 0 || itemSource.Width < (int)e.OptionData && itemSource.Height < (int)e.OptionData ? 0 : (int)e.OptionData;
                // The width is worked out from the chosen bound, so it matches the size the resize
                // step produces: an image below the bound keeps its width.
                int widthAfter = EngineModel.GetInstance().GetEmbedConvertedImageWidth(itemSource.Width, itemSource.Height, (int)e.OptionData);

                TraceEx.WriteLine(
                         @"Converting now... (Options setting: e.OptionData " + (int)e.OptionData + ")",
                         ResourceLoader.LoadString("ProjectTitle"));
                TraceEx.WriteLine(
                        @"Converting now... (Options setting: e.OptionName " + e.OptionName + ")",
                        ResourceLoader.LoadString("ProjectTitle"));
                
                // squeeze and convert the image 
                TraceEx.WriteLine(
                        @"Converting now... (Start to convert and save the image)",
                        ResourceLoader.LoadString("ProjectTitle"));
                // A failed save stops the conversion, so a file left from an earlier conversion is
                // not taken as its output; the file checks below catch a save that left no data.
                bool success = imageSource.ResizeImageAndSaveAs(dst, boxSize, UFIOIMG_FILE_FORMAT.UFIO_FORMAT_JPEG);

                if (!success)
                {
                    TraceEx.WriteLine(
                        @"Converting now... (Image not saved. Error code: " + imageSource.ErrInfo.GetLastErrCode() + @")",
                        ResourceLoader.LoadString("ProjectTitle"));
                    throw new FileNotFoundException(string.Format(ResourceLoader.LoadString("FailConvertFile"), itemSource.Uri));
                }
                else
                {
                    TraceEx.WriteLine(
                        @"Converting now... (Image saved.)",
                        ResourceLoader.LoadString("ProjectTitle"));
                }

                // Progress is reported as 50 twice, once after saving and once at the end.
                OnProgressChanged(50, string.Format(ResourceLoader.LoadString("ConvertingPhoto"), itemSource.Uri));               

                FileInfo convertedImgFile = new FileInfo(dst);
                if (!convertedImgFile.Exists)
                {
                    TraceEx.WriteLine(
                        @"Converting now... (Image saved but not exist.)",
                        ResourceLoader.LoadString("ProjectTitle"));
                    throw new FileNotFoundException(string.Format(ResourceLoader.LoadString("FailConvertFile"), itemSource.Uri));
                }

                // A file that exists but is empty is still a failed conversion.
                if (convertedImgFile.Length == 0)
                {
                    imageSource.Dispose();
                    imageSource = null;
                    TraceEx.WriteLine(
                        @"Converting now... (Image saved but size is zero.)",
                        ResourceLoader.LoadString("ProjectTitle"));
                    throw new FileLoadException(ResourceLoader.LoadString("FailLocateFile"));
                }

                // transfer into container
                itemTarget = new MailItem(itemSource, itemSource.MediaType, widthAfter);
                // Setting LocalPath resets the item's cached data, so it must happen after the
                // item is made and before anything reads from it.
                itemTarget.LocalPath = dst;

                OnProgressChanged(50, string.Format(ResourceLoader.LoadString("ConvertingPhoto"), itemSource.Uri));
            }
            catch (InvalidDataException e)
            {
                this.lastErrorMessage = e.Message;
            }
            catch (OperationCanceledException e)
            {
                this.lastErrorMessage = e.Message;
            }
            catch (FileLoadException e)
            {
                this.lastErrorMessage = e.Message;
            }
            catch (NotSupportedException e)
            {
                this.lastErrorMessage = e.Message;
            }
            catch (FileNotFoundException e)
            {
                this.lastErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                TraceEx.WriteLine(
                        @"Error: Exception is not expected." + e.Message,
                        ResourceLoader.LoadString("ProjectTitle"));

                this.lastErrorMessage = e.Message;
            }
            finally
            {
                if (imageSource != null)
                    imageSource.Dispose();
                // Logs the stored message without reading LastErrorMessage, which would clear it
                // before the caller sees it.
                TraceEx.WriteLine(
                    @"Converting end and the last error is " + lastErrorMessage,
                    ResourceLoader.LoadString("ProjectTitle"));
            }
        }        
    }
}
