using System;
using System.ComponentModel;
using Cyrofen.GoldenGate.PluginCommon;
 
namespace Cyrofen.GoldenGate.Share.Email
{
    /// <summary>
    /// both jpg and imagewrkspzmo format, send the original picture out.
    /// </summary>
    public class ConvertImage_OriginalAttach : IConvertAction
    {
        /// <summary>
        /// Error message
        /// </summary>
        private string lastErrorMessage = "No error";

        /// <summary>
        /// Progress changed event handler
        /// </summary>
        private ProgressChangedEventHandler progressChanged = null;

        /// <summary>
        /// Get last error message
        /// </summary>
        public string LastErrorMessage
        {
            get
            {
                string error = lastErrorMessage;
                // Reading resets the stored message, so each failure can be read only once.
                lastErrorMessage = "No error";
                return error;
            }
        }

        #region IConvertAction members ====================

        /// <summary>
        /// Progress Changed event
        /// </summary>
        public event ProgressChangedEventHandler ReportProgress
        {
            add
            {
                progressChanged += value;
            }
            remove
            {
                progressChanged -= value;
            }
        }

        /// <summary>
        /// Occur when need to check whether the converting has been canceled
        /// </summary>
        public event CancelRaisedEventHanlder CancelRaised;

        /// <summary>
        /// Occur when need to get convert option
        /// </summary>
        public event GetConvertOptionsEventHandler GetConvertOption;

        /// <summary>
        /// Check that there is enough disk space and that the action has not been canceled,
        /// then wrap the source as a mail item that refers to the original picture.
        /// If operation failed, keep the error message.
        /// </summary>
        /// <param name="itemSource">Items source</param>
        /// <param name="itemTarget">Items converted</param>
        public void PerformConverting(IMediaItem itemSource, out IConvertedItem itemTarget)
        {
            // Set out parameter
            itemTarget = null;
            // A null source returns with no target and without setting an error message.
            if (itemSource == null)
            {
                return;
            }

            try
            {
                // The disk space check asks for at least 10 MB before anything is attached.
                long minNeedSize = 10;
                if (!EngineModel.GetInstance().IsSpaceEnough(minNeedSize, "mb"))
                {
                    throw new NotSupportedException(ResourceLoader.LoadString("DiskSpaceIsTooLow"));
                }

                /// If has canceled the action, then stop converting.
                if (IsCancelRaised(this, new EventArgs()))
                {
                    // Cancelling is turned into an exception so it leaves through the same catch
                    // as a failure, keeping itemTarget null.
                    throw new Exception(ResourceLoader.LoadString("UserInterruptsProcedure"));
                }
                
                // Get the new MailItem instance
                itemTarget = new MailItem(itemSource, itemSource.MediaType, -1d);
                // The original picture is attached as it is, with no resizing or re-encoding; the
                // mail refers to the source file path.
                itemTarget.LocalPath = itemSource.Uri;
                
                // The whole conversion is one step, so only the final 100 percent is reported.
                OnProgressChanged(100, String.Format(ResourceLoader.LoadString("ConvertingPhoto"), itemSource.Uri));
            }
            catch (Exception exp)
            {
                // All exceptions end here; the only failure signals are a null itemTarget and the
                // stored message.
                lastErrorMessage = exp.Message;
            }
        }

        #endregion

        /// <summary>
        /// Returns true when the converting has been aborted.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        /// <returns>True is raised, otherwise false</returns>
        private bool IsCancelRaised(object sender, EventArgs e)
        {
            // When nobody subscribes to CancelRaised, the action is treated as never canceled.
            return (CancelRaised != null) && CancelRaised(this, new EventArgs());
        }

        /// <summary>
        /// If ReportProgress event has any client, and after getting the ratio,
        /// report the current progress to the invoker.
        /// </summary>
        /// <param name="progressPercent">The ratio of converting progress</param>
        /// <param name="description">Description of current progress</param>
        private void OnProgressChanged(int progressPercent, string description)
        {
            if (progressChanged != null)
            {
                progressChanged(this, new ProgressChangedEventArgs(progressPercent, description));
            }
        }
    }
}
