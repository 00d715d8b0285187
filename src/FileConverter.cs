/*
 * Converts a list of media items into mail items on a background worker while a progress bar is
 * shown, then turns the outcome into a return value or an exception. Convert wires the worker and
 * the bar's cancel event, sizes the bar at 100 units per item, starts AsyncConvert and shows the
 * bar. AsyncConvert creates one IConvertAction per media type when first needed and runs each item
 * through DoConvert, appending results to Target. Actions call back through ReportProgress,
 * CancelRaised and GetConvertOption, which relay to the worker and to options stored by
 * SetConvertingInformation. Success, cancellation and failure travel through the shared
 * lastErrorMessage string, so Source, Target and any "resizedLength" option must be set before
 * Convert.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Drawing;
using WIC = System.Windows.Media.Imaging;
using Cyrofen.GoldenGate.PluginCommon;
using Cyrofen.GoldenGate.SharedUI;

namespace Cyrofen.GoldenGate.Share.Email
{
    /// <summary>
    /// Presents actions to implement converting process from source files
    /// to target files.
    /// </summary>
    public class FileConverter : IFileConverter<IList<IMediaItem>, ObservableCollection<MailItem>>
    {
        #region fields

        /// <summary>
        /// Items to convert, handled in list order; each one adds 100 units to the progress bar
        /// maximum.
        /// </summary>
        private IList<IMediaItem> source;
        private IProgressBar progressBar;
        /// <summary>
        /// Receives one entry per converted source item; it is emptied again when a run fails or is
        /// cancelled.
        /// </summary>
        private ObservableCollection<MailItem> target;

        /// <summary>
        /// Options keyed by name; "resizedLength" is read as an int both when choosing the image
        /// action and in FileConverter_GetConvertOption.
        /// </summary>
        private IDictionary<string, object> convertInformation =
            new Dictionary<string, object>();

        /// <summary>
        /// Static, so one event is shared by every instance; it is signalled on each progress
        /// report.
        /// </summary>
        private static AutoResetEvent autoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// The literal "No error" is the success sentinel compared in Convert and AsyncConvert; any
        /// other text means the run did not succeed.
        /// </summary>
        private string lastErrorMessage = "No error";
        /// <summary>
        /// Created fresh by each Convert call and set to null at its end; the cancel and progress
        /// callbacks dereference it while a run is active.
        /// </summary>
        private BackgroundWorker workerThread;

        /// <summary>
        /// Cache holding one action per media type for the current run, cleared in AsyncConvert's
        /// finally so the next run rebuilds actions with the current options.
        /// </summary>
        private IDictionary<MediaType, IConvertAction> convertAction =
            new Dictionary<MediaType, IConvertAction>();

        /// <summary>
        /// Running sum of reported percentages across all items, e.g. two items give Maximum 200
        /// and a position of 100 once the first item has reported 100 in total.
        /// </summary>
        double progressStep;

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the item source collection that the converting processs
        /// will perform with.
        /// </summary>
        public IList<IMediaItem> Source
        {
            get
            {
                return source;
            }
            set
            {
                // The assert only signals through trace listeners; a null value is still stored,
                // and AsyncConvert later throws NotSupportedException for a null source.
                if(value == null)
                {
                    System.Diagnostics.Trace.Assert(false, "Source is null!");
                }
                source = value;
            }
        }

        /// <summary>
        /// Gets or sets the instance used to indicate the converting process
        /// to users.
        /// </summary>
        public IProgressBar ProgressBar
        {
            get
            {
                return progressBar;
            }
            set
            {
                progressBar = value;
            }
        }

        /// <summary>
        /// Gets or sets the item collection which save the result of the 
        /// converting process.  
        /// </summary>
        public ObservableCollection<MailItem> Target
        {
            get
            {
                return target;
            }
            set
            {
                // As with Source, the assert does not stop a null value from being stored.
                if (value == null)
                {
                    System.Diagnostics.Trace.Assert(false, "Target is null!");
                }
                target = value;
            }
        }

        #endregion

        #region methods
        
        /// <summary>
        /// Set the converting information.
        /// </summary>
        /// <param name="infoKey">Key for checking some converting info exsiting or not.</param>
        /// <param name="information">Converting information.</param>
        /// <returns>True for success,false for fail.</returns>
        public bool SetConvertingInformation(string infoKey, Object information)
        {
            try
            {
                // An existing key is overwritten instead of Add throwing on a duplicate; a null
                // key makes ContainsKey throw, which ends in the catch and returns false.
                if (convertInformation.ContainsKey(infoKey))
                {
                    TraceEx.WriteLine(String.Format("Information \"{0}\" is modified", infoKey));
                    convertInformation[infoKey] = information;
                }
                else
                {
                    convertInformation.Add(infoKey, information);
                    TraceEx.WriteLine(String.Format("Information \"{0}\" is newly added", infoKey));
                }
                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.Assert(false);
                TraceEx.WriteLine("Error: SetConvertingInformation() " + 
                    e.Message, ResourceLoader.LoadString("ProjectName"));
                return false;
            }
        }

        /// <summary>
        /// Gets the description about the exception occurred when the converting
        /// process is performed.
        /// </summary>
        public string LastErrorMessage
        {
            get
            {
                return lastErrorMessage;
            }
        }

        /// <summary>
        /// Performs a user action  to converting.
        /// </summary>
        /// <returns>
        /// 1 if Action converts successfully, 0 if the user interrupts it.
        /// </returns>
        public int Convert()
        {
            // A new worker per call; the handlers added below are removed at the end, and removing
            // with new delegate instances works because delegates compare equal by target and
            // method.
            workerThread = new BackgroundWorker();
            workerThread.WorkerReportsProgress = true;
            workerThread.WorkerSupportsCancellation = true;

            workerThread.DoWork += new DoWorkEventHandler(AsyncConvert);
            workerThread.ProgressChanged += 
                new ProgressChangedEventHandler(workerThread_ProgressChanged);
            workerThread.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(workerThread_Completed);
            // The handler for this event casts its sender to a Button.
            progressBar.CancelClick += new EventHandler(workerThread_CancelClick);
            // Each item gets 100 units because actions report percentages, so three items give a
            // Maximum of 300.
            progressBar.Maximum = 0;
            progressStep = 0;

            foreach( IMediaItem item in source )
            {
                progressBar.Maximum += 100;
            }

            // AsyncConvert runs on a thread-pool thread; ProgressChanged and RunWorkerCompleted
            // are raised through the synchronization context captured here, so they reach the UI
            // thread when Convert is called from it.
            workerThread.RunWorkerAsync();
            
            // Everything below reads the outcome of the run once this call returns.
            progressBar.Show();
            
            // workaround to fix eMailShare playback crash
            //   when there is an invalid character for WMP in file path.
            bool isLargeNumCharsPath = false;
            int numCurrentCharsInPath = 0;
            foreach (IMediaItem imedia in Source)
            {
                if (imedia.MediaType == MediaType.Audio ||
                    imedia.MediaType == MediaType.Video)
                {
                    // AbsolutePath is percent-escaped, so the length counted here includes escape
                    // sequences, not just the characters of the original path.
                    string path = new Uri(imedia.Uri).AbsolutePath;
                    numCurrentCharsInPath = path.Length;
                    if (numCurrentCharsInPath > 1700) //not sure about the real number, so enlarge it.
                    {
                        isLargeNumCharsPath = true;
                        break;
                    }
                }
            }

            // Close progress bar
            if (!isLargeNumCharsPath)
            {
                progressBar.Close();
            }
            else
            {
                bool isCompleted = false;

                // There is no retry cap: the loop ends only when Close returns without throwing,
                // waiting two seconds between attempts.
                while (!isCompleted)
                {
                    try
                    {
                        progressBar.Close();
                        isCompleted = true;
                    }
                    catch
                    {
                        isCompleted = false;
                        Thread.Sleep(2000);
                    }
                }
            }

            // Detaching here keeps handlers from piling up on the progress bar across repeated
            // Convert calls.
            workerThread.DoWork -= new DoWorkEventHandler(AsyncConvert);
            workerThread.ProgressChanged -=
                new ProgressChangedEventHandler(workerThread_ProgressChanged);
            workerThread.RunWorkerCompleted -=
                new RunWorkerCompletedEventHandler(workerThread_Completed);
            progressBar.CancelClick -= new EventHandler(workerThread_CancelClick);
            workerThread = null;

            // Maps the shared message to the result: the success sentinel gives 1, the localized
            // interrupt text gives 0 with an empty Target, and anything else is rethrown.
            if (lastErrorMessage.Equals("No error"))
            {
                return 1;
            }
            else if (lastErrorMessage.Equals(ResourceLoader.LoadString("UserInterruptsProcedure")))
            {
                target.Clear();
                //It is a work around
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                return 0;
            }
            else
            {
                // Only the message survives; the original exception type and stack are not carried
                // over.
                throw new Exception(lastErrorMessage);
            }
            
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending, which actions see through IsCancelRaised;
        /// disabling the button prevents repeated clicks, and the message lets AsyncConvert and
        /// Convert treat the run as cancelled.
        /// </summary>
        private void workerThread_CancelClick(object sender, EventArgs e)
        {
            if (workerThread != null)
            {
                workerThread.CancelAsync();
                Button cancelButton = sender as Button;
                cancelButton.IsEnabled = false;
                lastErrorMessage = ResourceLoader.LoadString("UserInterruptsProcedure");
            }
        }

        private void workerThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage is treated as an increment, not an absolute value, and UserState
            // must be a string or null for the cast to succeed.
            progressStep += e.ProgressPercentage;
            progressBar.UpdateProgress((int)progressStep, (string)e.UserState);
            autoResetEvent.Set();

            // Update percentage
            // Update status description
        }

        private void workerThread_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Closing here ends the displayed bar once AsyncConvert returns, whether it succeeded,
            // failed or was cancelled.
            progressBar.Close();
            // Close progress bar
        }

        /// <summary>
        /// Asynchronous operation for converting to avoid lagging for user interface.
        /// </summary>
        public void AsyncConvert(object sender, DoWorkEventArgs e)
        {
            try
            {
                // When this handler runs under a worker other than the one Convert created, it
                // adopts that worker so cancellation and progress relaying still have one to use.
                if (workerThread == null)
                {
                    // User can call the IFileConverter.Convert directly,
                    // in this case, IFileConverter.Convert will create a background thread
                    // which is a private.  Here we assigned base on IO.Thread.IsBackground 
                    // unspecified 
                    workerThread = sender as BackgroundWorker;
                }
                if (source == null)
                {
                    throw new NotSupportedException("Source of FileConverter " +
                        "must be initialized before converting.");
                }

                // Main process, loop to convert all source
                foreach (IMediaItem itemSource in source)
                {
                    // Sepecify different convert action for different mediatype

                    if (!convertAction.ContainsKey(itemSource.MediaType))
                    {
                        // The action for a type is created only the first time that type appears
                        // in a run, so later items of the same type reuse it and its registered
                        // handlers.
                        switch (itemSource.MediaType)
                        {
                            case MediaType.Project:
                                convertAction.Add(MediaType.Project, new ConvertProject());
                                break;
                            // Reading "resizedLength" throws KeyNotFoundException if it was never
                            // set, or InvalidCastException if it is not an int; both fall to the
                            // general catch and fail the run. A value of 0 selects the attaching
                            // action, any other value the converting one.
                            case MediaType.Image:
                                // ArcSoft UFIO boundle lib crash during image converting
                                if ((int)convertInformation["resizedLength"] == 0)
                                {
                                    convertAction.Add(MediaType.Image, new ConvertImage_OriginalAttach());
                                }
                                else
                                {
                                    convertAction.Add(MediaType.Image, new ConvertImage());
                                }
                                break;
                            case MediaType.Video:
                                // Video is not ready to edit
                                convertAction.Add(MediaType.Video, new ConvertVideo());
                                break;
                            case MediaType.Audio:
                                convertAction.Add(MediaType.Audio, new ConvertAudio());
                                break;
                            default:
                                throw new NotSupportedException(String.Format(
                                    ResourceLoader.LoadString("FileFormatNotSupported"),
                                    itemSource.Uri));
                        }
                        // Register delegate
                        convertAction[itemSource.MediaType].ReportProgress += 
                            new ProgressChangedEventHandler(UpdateProgressBar);
                        // Actions poll this callback to learn whether the user pressed Cancel.
                        convertAction[itemSource.MediaType].CancelRaised += 
                            new CancelRaisedEventHanlder(IsCancelRaised);
                        convertAction[itemSource.MediaType].GetConvertOption += 
                            new GetConvertOptionsEventHandler(FileConverter_GetConvertOption);
     
                        TraceEx.WriteLine("Convert action has been set.", 
                            ResourceLoader.LoadString("ProjectTitle"));
                    }

                    // Stays null if DoConvert returns early or the action produces nothing.
                    IConvertedItem targetItem = null;

                    // Start to convert
                    TraceEx.WriteLine("Start to convert", ResourceLoader.LoadString("ProjectTitle"));

                    // DoConvert copies the action's LastErrorMessage into lastErrorMessage, which
                    // the checks below inspect.
                    DoConvert(itemSource, out targetItem);

                    TraceEx.WriteLine("End to convert", ResourceLoader.LoadString("ProjectTitle"));

                    // Interrupt process is stressed by user
                    if (this.lastErrorMessage.Equals(ResourceLoader.LoadString("UserInterruptsProcedure")))
                    {
                        // The specific checks compare against localized resource texts, so an
                        // action must report exactly these texts for its message to pass through;
                        // any other non-success text is replaced by the generic FailConvertFile
                        // message.
                        throw new Exception(lastErrorMessage);
                    }
                    // source file could not be accessed
                    if (this.lastErrorMessage.Equals(ResourceLoader.LoadString("FailLocateFile")))
                    {
                        throw new Exception(lastErrorMessage);
                    }
                    //A large file causes Disk space is too low
                    if (this.lastErrorMessage.Equals(ResourceLoader.LoadString("DiskSpaceIsTooLow")))
                    {
                        throw new Exception(lastErrorMessage);
                    }
                    // any other error
                    if (!this.lastErrorMessage.Equals("No error"))
                    {
                        // Throwing here stops the loop, so items after the failed one are never
                        // converted.
                        throw new Exception(String.Format(
                            ResourceLoader.LoadString("FailConvertFile"),
                            itemSource.Uri));
                    }

                    // The as cast yields null for a result of another type, and that null is still
                    // added.
                    TraceEx.WriteLine("Converted item is added", ResourceLoader.LoadString("ProjectTitle"));
                    // Add result into target file list
                    target.Add(targetItem as MailItem);
                }

                // Delay for UpdateUI function to update media url field
                // Otherwise the Share button will disappear first
                // Then percentage until Converting comes across an exception
                Thread.Sleep(200); 
            }
            catch (OutOfMemoryException oe)
            {
                // Out-of-memory failures keep the runtime's message rather than a localized one,
                // and the partial results are discarded the same way as below.
                lastErrorMessage = oe.Message;
                // Removes the first element and breaks before the enumerator moves on, since
                // removing inside foreach would invalidate it; this repeats until the collection
                // is empty.
                while (target.Count != 0)
                {
                    foreach (MailItem media in target)
                    {
                        target.Remove(media);
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                // The logged text is the message from before the exception's message replaces it.
                TraceEx.WriteLine("AsyncConverFiles fails for the reason: " + lastErrorMessage, ResourceLoader.LoadString("ProjectTitle"));
                // Remove all result if error occurs in the converting progress
                lastErrorMessage = exception.Message;
                while(target.Count != 0)
                {
                    foreach(MailItem media in target)
                    {
                        target.Remove(media);
                        break;
                    }
                }
            }
            finally
            {
                // Runs on success and failure alike, so every Convert call starts with freshly
                // created actions.
                convertAction.Clear();
            }
        }

        /// <summary>
        /// Returns false when "resizedLength" was never set, or when it is not an int, since the
        /// cast then throws into the catch; for example a stored 640 sets OptionData to 640 and
        /// returns true.
        /// </summary>
        private bool FileConverter_GetConvertOption(object sender, GetConvertOptionsEventArgs e)
        {
            try
            {
                TraceEx.WriteLine("Start to get option.", ResourceLoader.LoadString("ProjectTitle"));
                if (!convertInformation.ContainsKey("resizedLength"))
                {
                    TraceEx.WriteLine("Convert information is not enough.", ResourceLoader.LoadString("ProjectTitle"));
                    return false;
                }
                else
                {
                    int resizedLength = (int)convertInformation["resizedLength"];
                    if (resizedLength == 0)
                    {
                        e.OptionData = 0;
                    }
                    else
                    {
                        e.OptionData = convertInformation["resizedLength"];
                    }
                    
                    TraceEx.WriteLine(String.Format("Convert information retrieved: {0}", (int)e.OptionData), ResourceLoader.LoadString("ProjectTitle"));
                    return true;
                }
            }
            catch (Exception ex)
            {
                TraceEx.WriteLine("Error to get options: " + ex.Message, ResourceLoader.LoadString("ProjectTitle"));
                return false;
            }
            
        }

        /// <summary>
        /// Relies on workerThread being non-null, which Convert or AsyncConvert ensures for the
        /// duration of a run.
        /// </summary>
        private bool IsCancelRaised(object sender, EventArgs e)
        {
            return workerThread.CancellationPending;
        }

        /// <summary>
        /// Relays action progress through the worker so it reaches workerThread_ProgressChanged;
        /// ReportProgress needs WorkerReportsProgress to be true, which Convert sets.
        /// </summary>
        private void UpdateProgressBar(object sender, ProgressChangedEventArgs e)
        {
            
            workerThread.ReportProgress(e.ProgressPercentage, e.UserState);
        }

        // Do convert action
        private void DoConvert(IMediaItem itemSource, out IConvertedItem targetItem)
        {
            // Set output param to null
            targetItem = null;

            // With no source, the method returns with a null result and leaves lastErrorMessage
            // unchanged.
            if (source == null)
            {
                return;
            }

            // The action for this media type was created earlier in the same AsyncConvert run.
            TraceEx.WriteLine("Start to apply convert action", ResourceLoader.LoadString("ProjectTitle"));
            // Call the converting function of specific mediatype

            convertAction[itemSource.MediaType].PerformConverting(itemSource, out targetItem);

            // The action's message then overwrites whatever lastErrorMessage held, including text
            // written earlier by a cancel click.
            TraceEx.WriteLine("End to apply convert action", ResourceLoader.LoadString("ProjectTitle"));
            // Get converting result
            lastErrorMessage = convertAction[itemSource.MediaType].LastErrorMessage; 
        }

        #endregion
    }
}
