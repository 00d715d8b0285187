using Cyrofen.GoldenGate.SharedUI;

namespace Cyrofen.GoldenGate.Share.Email
{
    using System;
    using System.ComponentModel;
    using Cyrofen.GoldenGate.PluginCommon;    
    
    /// <summary>
    /// Pass a video through unchanged as a mail attachment.
    /// </summary>
    public class ConvertVideo : IConvertAction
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
        /// <param name="itemSource">The video source of the item to be attached</param>
        /// <param name="itemTarget">out parameter, the converted item</param>
        public void PerformConverting(IMediaItem itemSource, out IConvertedItem itemTarget)
        {
            // The out value stays null on any failure; callers see the reason only through
            // LastErrorMessage.
            itemTarget = null;

            if (itemSource == null)
            {
                return;
            }

            try
            {
                // space required for this operation
                long lenNeeded = 10; 

                // check for free space
                if (!EngineModel.GetInstance().IsSpaceEnough(lenNeeded, "mb"))
                {
                    throw new NotSupportedException(ResourceLoader.LoadString("DiskSpaceIsTooLow"));
                }

                // can I cancel at any time?
                if (this.IsCancelRaised(this, new EventArgs()))
                {
                    // Cancel throws a plain Exception here, which the single catch below turns
                    // into the error message.
                    throw new Exception(ResourceLoader.LoadString("UserInterruptsProcedure"));
                }

                // the video is attached as it is
                itemTarget = new MailItem(itemSource, itemSource.MediaType, -1);
                // The item points at the original file, so no copy is made and the video is sent
                // unchanged.
                itemTarget.LocalPath = itemSource.Uri;
                // The whole job is done in one step, so progress goes straight to 100.
                OnProgressChanged(100, string.Format(ResourceLoader.LoadString("ConvertingPhoto"), itemSource.Uri));
            }
            catch (Exception e)
            {
                this.lastErrorMessage = e.Message;
            }            
        }        
    }
}
