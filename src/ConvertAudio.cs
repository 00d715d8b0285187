namespace Cyrofen.GoldenGate.Share.Email
{
    using System;
    using System.ComponentModel;
    using Cyrofen.GoldenGate.PluginCommon;
    /// <summary>
    /// Encapsulate the audio convert action
    /// </summary>
    public class ConvertAudio : IConvertAction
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
            // Reading clears the message, so a second read after a failure returns "No error";
            // callers must read it once per converting call.
            get
            {
                string error = lastErrorMessage;
                lastErrorMessage = "No error";
                return error;
            }
        }

        #region IConvertAction members ====================
        /// <summary>
        /// Progress changed event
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
        /// then wrap the source as a mail item that refers to the original file.
        /// If operation failed, keep the error message.
        /// </summary>
        /// <param name="itemSource">Items source</param>
        /// <param name="itemTarget">Items converted</param>
        public void PerformConverting(IMediaItem itemSource, out IConvertedItem itemTarget)
        {
            // Set out parameter
            itemTarget = null;
            // A null source leaves itemTarget null and the error message untouched, so the caller
            // cannot tell it apart from success by reading LastErrorMessage.
            if (itemSource == null)
            {
                return;
            }

            try
            {
                // The check requires at least 10 MB of free disk space before any item is wrapped.
                long minNeedSize = 10;
                if (!EngineModel.GetInstance().IsSpaceEnough(minNeedSize, "mb"))
                {
                    throw new NotSupportedException(ResourceLoader.LoadString("DiskSpaceIsTooLow"));
                }

                /// If has canceled the action, then stop converting.
                if (IsCancelRaised(this, new EventArgs()))
                {
                    // A cancel is reported through the same catch path as a failure, so the cancel
                    // text becomes the last error message and itemTarget stays null.
                    throw new Exception(ResourceLoader.LoadString("UserInterruptsProcedure"));
                }

                // Get the new MailItem instance
                itemTarget = new MailItem(itemSource, itemSource.MediaType, -1d);
                // No copy is made: the mail item points at the source file itself, so the file
                // must still exist when the mail is sent.
                itemTarget.LocalPath = itemSource.Uri;

                // Progress jumps straight to 100 because wrapping is a single step with no partial
                // work to report.
                OnProgressChanged(100, String.Format(ResourceLoader.LoadString("ConvertingPhoto"), itemSource.Uri));
            }
            catch (Exception exp)
            {
                // Every exception is swallowed here; a caller detects failure only by itemTarget
                // being null.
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
            // With no subscriber the action can never be canceled.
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
