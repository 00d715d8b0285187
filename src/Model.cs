/*
 * Keeps the state of an email-sharing component that turns the host application's media tray into
 * a message. It tracks which tray items were added, removed or changed on disk since the last
 * sync, converts them on a background worker, and files the results either as attachments or as
 * images embedded in a FlowDocument letter. Tray events feed originalAddingList and
 * originalRemovingList. ChangeToEpistolizingView runs workerThread_DoWork behind a progress bar;
 * the worker fills convertedAddingList and convertedRemovingList, and their change handlers update
 * attachmentList, embedList and the letter through the dispatcher captured at construction.
 * CreateMessengerInstance picks a MAPI or SMTP messenger for the chosen service, and errors travel
 * through lastErrorMessage, which holds the sentinel "No error" while nothing has failed.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Cyrofen.GoldenGate.SharedUI;

namespace Cyrofen.GoldenGate.Share.Email
{
    /// <summary>
    /// Must be created on the UI thread, because the constructor captures
    /// Dispatcher.CurrentDispatcher and every later edit to the letter is invoked through it. Close
    /// must be called to detach the handlers the constructor adds to the host's media library and
    /// tray.
    /// </summary>
    public class Model : INotifyPropertyChanged
    {
        #region Data Members

        /// <summary>
        /// Null until CreateMessengerInstance builds one, and set back to null when the messenger's
        /// CreateInstance fails.
        /// </summary>
        IMessenger messenger = null;

        /// <summary>
        /// Signature of the UI-thread callbacks that insert or remove an image in the letter; a
        /// false result means the edit threw and the exception was traced.
        /// </summary>
        delegate bool SynchronizeFlowdocumentDelegate(MailItem item);

        PluginCommon.IProgressBar progressBar;
        /// <summary>
        /// Dispatcher of the thread that built the model; AppendEmbedItem and RemoveEmbedItem reach
        /// the letter through it from the worker thread.
        /// </summary>
        Dispatcher mainThread;
        /// <summary>
        /// Exists only while ChangeToEpistolizingView is converting and is set to null afterwards,
        /// which progressBar_CancelClick checks before cancelling.
        /// </summary>
        BackgroundWorker workerThread;

        /// <summary>
        /// Set by GetFilterList: each flag is true only when the tray view is non-empty and every
        /// non-null item in it is video, or audio, respectively.
        /// </summary>
        private bool isOnlyVideo = false;
        private bool isOnlyAudio = false;

        IFileConverter<IList<PluginCommon.IMediaItem>, ObservableCollection<MailItem>>
        fileConverter = new FileConverter();

        /// <summary>
        /// While true, changes to convertedAddingList and convertedRemovingList are mirrored into
        /// attachmentList, embedList and the letter; a successful ChangeToEpistolizingView sets it
        /// to the opposite of the direction it was given.
        /// </summary>
        private bool forwardToEpistolizingView = true; 

        private MailService selectedService;
        /// <summary>
        /// Holds the exact text "No error" unless something failed; several methods compare against
        /// that string, so any new error path must store a different text.
        /// </summary>
        private string lastErrorMessage = "No error";

        /// <summary>
        /// True embeds images in the letter and false attaches them; video and audio are attached
        /// whatever this holds, as the converted-list handlers show.
        /// </summary>
        private bool isImageEmbed = true;
        private string[] toList;
        /// <summary>
        /// Passed to the converter as "resizedLength" in workerThread_DoWork.
        /// </summary>
        private int boundedLength = -1;

        private string account = "";
        private string password = "";

        /// <summary>
        /// Both fields are rewritten by EstimateMailSize, so they are current only after MailSize
        /// has been read.
        /// </summary>
        private string mailSizeUnit = ResourceLoader.LoadString("mailSizeUnit_Byte(s)");
        private bool isMailSizeExceeded = true;

        private string subject = string.Empty;
        /// <summary>
        /// Starts with one empty Paragraph; each embedded image is appended as a BlockUIContainer
        /// followed by a new empty Paragraph.
        /// </summary>
        private FlowDocument letter = new FlowDocument(new Paragraph());        

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The same tray collection the constructor subscribes to; the backward view change removes
        /// items from it, and Close sets it to null.
        /// </summary>
        private PluginCommon.ObservableList<PluginCommon.IMediaBase> mediaOneTray;

        /// <summary>
        /// Tray items added since the last successful conversion, initially the whole filtered tray
        /// view, and, below, tray items removed since then.
        /// </summary>
        private IList<PluginCommon.IMediaItem> originalAddingList;
        private List<PluginCommon.IMediaItem> originalRemovingList;

        /// <summary>
        /// Filled by the worker; their CollectionChanged handlers, not the lists themselves, are
        /// what change the message contents.
        /// </summary>
        private ObservableCollection<MailItem> convertedAddingList;
        private ObservableCollection<MailItem> convertedRemovingList;

        /// <summary>
        /// attachmentList and embedList hold what the message will carry; sourceModifiedList holds
        /// listed items whose source changed in the media library and must be reconverted.
        /// </summary>
        private IList<MailItem> attachmentList;
        private IList<MailItem> embedList;
        private IList<MailItem> sourceModifiedList;

        /// <summary>
        /// Running total of the percentages the worker reports, reset at the start of each
        /// workerThread_DoWork and shown against progressBar.Maximum.
        /// </summary>
        private int progressCount;

        #endregion

        #region Public properites

        #region Readonly

        public IMessenger Messenger
        {
            get
            {
                return messenger;
            }
        }

        /// <summary>
        /// Reading it also resets the stored text to "No error", so each error can be read only
        /// once.
        /// </summary>
        public string LastErrorMessage
        {
            get
            {
                string temp = lastErrorMessage;
                lastErrorMessage = "No error";
                return temp;
            }
        }

        /// <summary>
        /// True when no tray items are pending addition; a successful forward conversion clears
        /// that list, so this also reads true afterwards.
        /// </summary>
        public bool IsWorkspaceEmpty
        {
            get
            {
                if (originalAddingList.Count == 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// True when any addition, removal or changed source is pending; ChangeToEpistolizingView
        /// skips the conversion entirely when this is false.
        /// </summary>
        public bool IsMediaTrayModified
        {
            get
            {
                if (originalAddingList.Count != 0 ||
                    originalRemovingList.Count != 0 ||
                    sourceModifiedList.Count != 0)
                    return true;
                else
                    return false;
            }

        }

        public bool IsOnlyAudio
        {
            get
            {
                return isOnlyAudio;
            }
            set
            {
                isOnlyAudio = value;
            }
        }

        public bool IsOnlyVideo
        {
            get
            {
                return isOnlyVideo;
            }
            set
            {
                isOnlyVideo = value;
            }
        }

        public bool IsImageEmbed
        {
            get
            {
                return isImageEmbed;
            }
            set
            {
                isImageEmbed = value;
            }
        }

        public int BoundedLength
        {
            get
            {
                return boundedLength;
            }
            set
            {
                boundedLength = value;
            }
        }

        public MailService SelectedService
        {
            get
            {
                return selectedService;
            }
            set
            {
                selectedService = value;
            }
        }

        public string Account
        {
            get
            {
                return account;
            }
            set
            {
                account = value;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        /// <summary>
        /// True when the host started this code for the MediaFile purpose; TrayFilter shows page
        /// items only in that case.
        /// </summary>
        public bool IsInvokedFromExternal
        {
            get
            {
                return ExternalService.GetInstance().PluginService.Purpose ==
                    PluginCommon.ExecutePurpose.MediaFile;
            }
        }

        /// <summary>
        /// Returns null unless the selected service uses the "smtp" protocol, carries the localized
        /// Gmail name, and a messenger has been created.
        /// </summary>
        public IList<string> GmailContacts
        {
            get
            {
                if (selectedService.Protocal != "smtp")
                    return null;

                if (selectedService.Name != ResourceLoader.LoadString("Gmail"))
                    return null;

                if (messenger == null)
                    return null;

                return (messenger as SMTPMessenger).ContactsMailAddress;
            }
        }

        /// <summary>
        /// Recomputed on every read, and each read also updates MailSizeUnit and
        /// IsMailSizeExceeded.
        /// </summary>
        public double MailSize
        {
            get
            {
                return EstimateMailSize();
            }
        }

        public string MailSizeUnit
        {
            get
            {
                return mailSizeUnit;
            }
        }

        public bool IsMailSizeExceeded
        {
            get
            {
                return isMailSizeExceeded;
            }
        }

        public string[] ToList
        {
            get
            {
                return toList;
            }
            set
            {
                toList = value;
            }
        }

        public string Subject
        {
            get
            {
                return subject;
            }
            set
            {
                subject = value;
            }
        }


        public FlowDocument Letter
        {
            get
            {
                return letter;
            }
        }

        /// <summary>
        /// Converted from the letter on every read, so it always reflects the letter's current
        /// blocks.
        /// </summary>
        public string LetterHTML
        {
            get
            {
                return XmlTranslator.Xaml2Html(letter);
            }
        }

        #endregion

        #endregion

        #region Notification

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Files Library     

        public ObservableCollection<MailItem> ConvertedAddingList
        {
            get
            {
                return convertedAddingList;
            }
        }

        public ObservableCollection<MailItem> ConvertedRemovingList
        {
            get
            {
                return convertedRemovingList;
            }
        }

        public IList<MailItem> AttachmentList
        {
            get
            {
                return attachmentList;
            }
        }

        public IList<MailItem> EmbedList
        {
            get
            {
                return embedList;
            }
        }

        public IList<MailItem> SourceModifiedList
        {
            get
            {
                return sourceModifiedList;
            }
        }
        #endregion

        #region Standard Procedure

        /// <summary>
        /// Shows no box for the user-interrupt text and returns None; workerThread_DoWork stores
        /// that text on cancel, so a cancelled conversion ends without an error dialog.
        /// </summary>
        public MessageBoxResult ShowMessage(string message, MessageBoxButton button, MessageBoxImage icon)
        {
            if (message == ResourceLoader.LoadString("UserInterruptsProcedure"))
                return MessageBoxResult.None;

            return ExternalService.GetInstance().ApplicationService.MessageBox.Show(
                message, string.Empty, icon, button);
        }

        /// <summary>
        /// Hooks the media library and tray, installs TrayFilter before GetFilterList reads the
        /// tray's View, and creates the temp folder that Close deletes. The converted lists get
        /// their handlers here, so replacing those lists later would stop the message from
        /// following them.
        /// </summary>
        public Model()
        {
            ExternalService.GetInstance().ApplicationService.MediaLibrary.MediaItemChanged
                += new PluginCommon.MediaChange(MediaLibrary_MediaItemChanged);
            var collection = ExternalService.GetInstance()
                .ApplicationService.WorkspaceController.MediaTrayItemCollection as PluginCommon.ObservableList<PluginCommon.IMediaBase>;
            collection.CollectionChanged += new NotifyCollectionChangedEventHandler(mediaTrayItemCollection_CollectionChanged);
            ExternalService.GetInstance().ApplicationService.WorkspaceController.MediaTrayItemCollection.TrayFilter = new Predicate<PluginCommon.IMediaBase>(TrayFilter);
            this.mediaOneTray = ExternalService.GetInstance()
                .ApplicationService.WorkspaceController.MediaTrayItemCollection as PluginCommon.ObservableList<PluginCommon.IMediaBase>;
            // Captured here so the worker thread can later edit the letter on this thread.
            mainThread = Dispatcher.CurrentDispatcher;

            originalAddingList = GetFilterList();
            originalRemovingList = new List<PluginCommon.IMediaItem>();

            convertedRemovingList = new ObservableCollection<MailItem>();
            convertedRemovingList.CollectionChanged += new NotifyCollectionChangedEventHandler(removingList_CollectionChanged);

            convertedAddingList = new ObservableCollection<MailItem>();
            convertedAddingList.CollectionChanged += new NotifyCollectionChangedEventHandler(addingList_CollectionChanged);

            attachmentList = new List<MailItem>();
            embedList = new List<MailItem>();
            sourceModifiedList = new List<MailItem>();

            if (!Directory.Exists(ExternalService.GetInstance().TempPath))
                Directory.CreateDirectory(ExternalService.GetInstance().TempPath);
           
        }

        /// <summary>
        /// Reverses the constructor's subscriptions; unsubscribing with a freshly built delegate
        /// works because delegates compare equal by target and method. The attachment, embed and
        /// modified lists are emptied, and a failure to delete the temp folder is only traced.
        /// </summary>
        public void Close()
        {
            ExternalService.GetInstance().ApplicationService.MediaLibrary.MediaItemChanged
                -= new PluginCommon.MediaChange(MediaLibrary_MediaItemChanged);
            ExternalService.GetInstance().ApplicationService.WorkspaceController.MediaTrayItemCollection.TrayFilter = null;
            var collection = ExternalService.GetInstance()
               .ApplicationService.WorkspaceController.MediaTrayItemCollection as PluginCommon.ObservableList<PluginCommon.IMediaBase>;
            collection.CollectionChanged -= new NotifyCollectionChangedEventHandler(mediaTrayItemCollection_CollectionChanged);

            this.mediaOneTray = null;

            sourceModifiedList.Clear();
            embedList.Clear();
            attachmentList.Clear();

            try
            {
                Directory.Delete(ExternalService.GetInstance().TempPath, true);
            }
            catch (System.Exception e)
            {
                TraceEx.WriteLine("Delete temp files with exception:" + e.Message, ResourceLoader.LoadString("ProjectTitle"));
            }
        }

        /// <summary>
        /// Only media-item modifications matter; when the changed id belongs to an item already in
        /// the message, that item is queued in sourceModifiedList so the next conversion reconverts
        /// it. Which list is searched follows isImageEmbed alone, not the item's media type.
        /// </summary>
        private void MediaLibrary_MediaItemChanged(PluginCommon.MediaChangeEventType eType, int lMediaId)
        {
            if (eType != PluginCommon.MediaChangeEventType.MediaChange_MediaItemModified)
                return;

            MailItem removedMailItem = null;
            if (isImageEmbed)
            {
                foreach (MailItem mailItem in this.embedList)
                    if (mailItem.MediaID == lMediaId)
                    {
                        removedMailItem = mailItem;
                        break;
                    }
            }
            else
            {
                foreach (MailItem mailItem in this.attachmentList)
                    if (mailItem.MediaID == lMediaId)
                    {
                        removedMailItem = mailItem;
                        break;
                    }
            }

            if (removedMailItem == null)
                return;                

            // Keeps one entry per item even when the library reports several modifications of it.
            if (!sourceModifiedList.Contains(removedMailItem))
                sourceModifiedList.Add(removedMailItem);
        }

        /// <summary>
        /// Keeps the pending net change between the tray and the message. Example: removing an item
        /// that was added but not yet converted just drops it from originalAddingList, so nothing
        /// is converted or removed for it.
        /// </summary>
        private void mediaTrayItemCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (PluginCommon.IMediaItem temp in e.NewItems)
                    {
                        if (originalRemovingList.Contains(temp))    /// if the item was removed before, and now it's being added back,
                                                                    /// it only needs to leave the removing list.
                        {
                            originalRemovingList.Remove(temp);
                        }
                        else
                            originalAddingList.Add(temp);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (PluginCommon.IMediaItem temp in e.OldItems)
                    {
                        if (originalAddingList.Contains(temp))    /// if the item was added before, and now it's being deleted,
                                                                    /// all the same we need to remove it from the list.
                        {
                            originalAddingList.Remove(temp);
                        }
                        else
                            originalRemovingList.Add(temp);
                    }
                    break;

                // A reset empties the tray: every item now in the message is queued for removal by
                // its source item, and pending additions are dropped.
                case NotifyCollectionChangedAction.Reset:
                    // With nothing in the message there is nothing to queue, so only the pending
                    // additions are dropped.
                    if (embedList.Count == 0 && attachmentList.Count == 0)
                    {
                        originalAddingList.Clear();
                        break;
                    }
                    foreach (MailItem mailItem in embedList)
                    {
                        originalRemovingList.Add(mailItem.SourceItem);
                    }
                    foreach (MailItem mailItem in attachmentList)
                    {
                        originalRemovingList.Add(mailItem.SourceItem);
                    }
                    originalAddingList.Clear();
                    break;

                default: break;
            }
        }

        /// <summary>
        /// Shows images, audio, video other than DocSmart files, folders, and page items only when
        /// IsInvokedFromExternal is true; null and every other type are hidden.
        /// </summary>
        public bool TrayFilter(PluginCommon.IMediaBase mediaBase)
        {
            if (mediaBase == null)
                return false;

            if (mediaBase is PluginCommon.IMediaItem)
            {
                PluginCommon.IMediaItem item = mediaBase as PluginCommon.IMediaItem;
                switch (item.MediaType)
                {
                    case PluginCommon.MediaType.image:
                        return true;
                    case PluginCommon.MediaType.video:
                        if (item.FileType == PluginCommon.FileType.DocSmart)
                            return false;
                        else
                            return true;
                    case PluginCommon.MediaType.audio:
                        return true;
                    case PluginCommon.MediaType.page:
                        return IsInvokedFromExternal;
                    default:
                        return false;
                }
            }
            else if (mediaBase.Type == PluginCommon.MediaBaseType.Folder)
                return true;

            else
                return false;
        }

        /// <summary>
        /// Collects the non-null items of the tray view and derives isOnlyVideo and isOnlyAudio.
        /// Example: a view holding one video and one audio item leaves both flags false; an empty
        /// view leaves both flags as they were.
        /// </summary>
        private IList<PluginCommon.IMediaItem> GetFilterList()
        {
            IList<PluginCommon.IMediaItem> originalAddingList = new List<PluginCommon.IMediaItem>();

            if (!ExternalService.GetInstance().ApplicationService.WorkspaceController.MediaTrayItemCollection.View.IsEmpty)
            {
                // Both start true, and each item clears whichever flag its type does not match.
                isOnlyVideo = true;
                isOnlyAudio = true;

                foreach (PluginCommon.IMediaItem item in ExternalService.GetInstance().ApplicationService.WorkspaceController.MediaTrayItemCollection.View)
                {
                    if (item != null)
                    {
                        originalAddingList.Add(item);

                        if (item.MediaType != PluginCommon.MediaType.video)
                            isOnlyVideo = false;

                        if (item.MediaType != PluginCommon.MediaType.audio)
                            isOnlyAudio = false;
                    }
                }
            }

            return originalAddingList;
        }

        #endregion

        /// <summary>
        /// Routes a converted addition into the message: video and audio, or any item when
        /// embedding is off, become attachments, and other items become embedded images. Only the
        /// first item of each event is read, and forwarding stays off from a successful forward
        /// view change until the backward one.
        /// </summary>
        private void addingList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (forwardToEpistolizingView == false) return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    MailItem addedItem = e.NewItems[0] as MailItem;
                    if (addedItem.MType == PluginCommon.MediaType.video || addedItem.MType == PluginCommon.MediaType.audio ||
                        !isImageEmbed)
                        AppendAttachItem(addedItem);
                    else
                        AppendEmbedItem(addedItem);
                    break;
                case NotifyCollectionChangedAction.Remove:

                    MailItem removedItem = e.OldItems[0] as MailItem;
                    if (removedItem.MType == PluginCommon.MediaType.video || removedItem.MType == PluginCommon.MediaType.audio || !isImageEmbed)
                        RemoveAttachItem(removedItem);
                    else
                        RemoveEmbedItem(removedItem);

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Mirror of addingList_CollectionChanged: adding to convertedRemovingList takes the item
        /// out of the message, and removing it from that list puts it back, which
        /// workerThread_DoWork uses to undo a cancelled removal. Reset events, as raised by Clear,
        /// are ignored and leave the message unchanged.
        /// </summary>
        private void removingList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (forwardToEpistolizingView == false) return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems == null) return;

                    MailItem addedItem = e.NewItems[0] as MailItem;
                    if (addedItem.MType == PluginCommon.MediaType.video || addedItem.MType == PluginCommon.MediaType.audio || !isImageEmbed)
                        RemoveAttachItem(addedItem);
                    else
                        RemoveEmbedItem(addedItem);
                    break;

                case NotifyCollectionChangedAction.Remove:

                    MailItem removedItem = e.OldItems[0] as MailItem;
                    
                    if (removedItem.MType == PluginCommon.MediaType.video || removedItem.MType == PluginCommon.MediaType.audio ||
                        !isImageEmbed)
                        AppendAttachItem(removedItem);
                    else
                        AppendEmbedItem(removedItem);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Walks the item and its InnerPage chain. For each page it records the page in embedList
        /// and, on the UI thread, appends an Image sized from the file plus an empty Paragraph to
        /// the letter. A failed insertion throws, which ends the chain there.
        /// </summary>
        private void AppendEmbedItem(MailItem addedItem)
        {
            do
            {
                // The delegate reads the captured addedItem rather than its parameter; both refer
                // to the same page because Invoke runs it synchronously before addedItem moves on
                // to InnerPage.
                SynchronizeFlowdocumentDelegate addImageDelegate =
                (MailItem item) =>
                {
                    try
                    {
                        ImageSource imgSrc;
                        int width, height;
                        EngineModel.GetInstance().GetImageSourceFromPath(addedItem.LocalPath, out imgSrc, out width, out height);

                        Image image = new Image();
                        image.Width = width;
                        image.Height = height;
                        image.Source = imgSrc;
                        image.Stretch = Stretch.None;
                        //Add a name string to support getting item.MediaID while removing
                        image.Name = "ImageCell" + addedItem.MediaID;
                        image.Tag = addedItem.CID;

                        TraceEx.WriteLine("Item " + addedItem.MediaID + "'s CID: " + image.Tag, ResourceLoader.LoadString("ProjectTitle"));

                        BlockUIContainer container = new BlockUIContainer();
                        container.TextAlignment = TextAlignment.Left;
                        container.Child = image;

                        // An empty Paragraph follows each image; RemoveEmbedItem removes only the
                        // image block, so that paragraph stays in the letter.
                        letter.Blocks.Add(container);
                        letter.Blocks.Add(new Paragraph());

                        return true;
                    }
                    catch (Exception e)
                    {
                        TraceEx.WriteLine(e.Message, ResourceLoader.LoadString("ProjectTitle"));
                        return false;
                    }
                };
                embedList.Add(addedItem);
                // Invoke blocks the worker until the UI thread has run the delegate, then returns
                // its bool result boxed as object.
                bool result = (bool)mainThread.Invoke(
                    DispatcherPriority.Normal, addImageDelegate, addedItem);
                if (!result)
                {
                    throw new OutOfMemoryException(ResourceLoader.LoadString("AddImageDelegateFail"));
                }
                addedItem = addedItem.InnerPage;
            }
            while (addedItem != null);
        }

        /// <summary>
        /// On the UI thread, finds the first image block whose name carries the item's media id and
        /// removes it, then drops the item and each page of its InnerPage chain from embedList. A
        /// false result from the delegate becomes the exception below.
        /// </summary>
        private void RemoveEmbedItem(MailItem removedItem)
        {
            SynchronizeFlowdocumentDelegate removeImageDelegate =
            (MailItem item) =>
            {
                try
                {
                    Block block = letter.Blocks.FirstBlock;
                    do
                    {
                        if (block is BlockUIContainer)
                        {
                            BlockUIContainer container = block as BlockUIContainer;
                            // A container holding anything but an Image makes the whole removal
                            // fail; the exception is caught, traced and turned into a false
                            // result.
                            if (container.Child is Image)
                            {
                                Image image = container.Child as Image;
                                // Takes the digits after the last 'l', the final letter of the
                                // "ImageCell" prefix. Example: "ImageCell57" gives LastIndexOf 8
                                // and Substring(9, 2) = "57", so mediaId is 57.
                                long mediaId = Int64.Parse(image.Name.Substring(image.Name.LastIndexOf('l') + 1, image.Name.Length - image.Name.LastIndexOf('l') - 1));

                                if (mediaId == item.MediaID)
                                {
                                    container.Child = null;
                                    letter.Blocks.Remove(block);
                                    break;
                                }
                            }
                            else
                                throw new NotSupportedException("The UIElement in BlockUIContainer is not the type, Image");
                        }
                        block = block.NextBlock;
                    } while (block != null);

                    return true;
                }
                catch (Exception e)
                {
                    TraceEx.WriteLine(e.Message, ResourceLoader.LoadString("ProjectTitle"));
                    return false;
                }
            };
            bool result = (bool)mainThread.Invoke(
                DispatcherPriority.Normal, removeImageDelegate, removedItem);
            if (!result)
            {
                throw new Exception("FailRemoveImageFromUI");
            }
            // A reference match comes first; the MediaID fallback covers a MailItem built afresh
            // for the same media, such as those workerThread_DoWork creates for removed tray
            // items.
            do
            {
                if (embedList.Contains(removedItem))
                    embedList.Remove(removedItem);
                else
                {
                    foreach (MailItem item in embedList)
                    {
                        if (item.MediaID == removedItem.MediaID)
                        {
                            embedList.Remove(item);
                            break;
                        }
                    }
                }
                removedItem = removedItem.InnerPage;
            } while (removedItem != null);
        }

        /// <summary>
        /// Appends the item and each page of its InnerPage chain; attachments never touch the
        /// letter.
        /// </summary>
        private void AppendAttachItem(MailItem addedItem)
        {
            do
            {
                attachmentList.Add(addedItem);
                addedItem = addedItem.InnerPage;
            }
            while (addedItem != null);
        }

        /// <summary>
        /// Uses the same two-step match as RemoveEmbedItem for each page of the chain; a page found
        /// by neither match is skipped.
        /// </summary>
        private void RemoveAttachItem(MailItem removedItem)
        {
            do
            {
                if (attachmentList.Contains(removedItem))
                    attachmentList.Remove(removedItem);
                else
                {
                    foreach (MailItem item in attachmentList)
                    {
                        if (item.MediaID == removedItem.MediaID)
                        {
                            attachmentList.Remove(item);
                            break;
                        }
                    }
                }
                removedItem = removedItem.InnerPage;
            }
            while (removedItem != null);
        }


        /// <summary>
        /// Checks the network, builds the messenger for the selected service's protocol, and calls
        /// its CreateInstance under the busy cursor. Each failure leaves lastErrorMessage set, and
        /// a failed CreateInstance also sets messenger back to null.
        /// </summary>
        public void CreateMessengerInstance()
        {           
            if (!EngineModel.GetInstance().CheckNetwork())
            {
                lastErrorMessage = ResourceLoader.LoadString("NoNetworkAvailable");
                return;
            }
            TraceEx.WriteLine("Start to switch (this.SelectedService.Protocal)", ResourceLoader.LoadString("ProjectTitle"));
            
            switch (SelectedService.Protocal)
            {
                case "mapi":
                    TraceEx.WriteLine("Start EngineModel.GetInstance().CheckMailSoftware();", ResourceLoader.LoadString("ProjectTitle"));

                    if (!EngineModel.GetInstance().CheckMailSoftware())
                    {
                        lastErrorMessage = ResourceLoader.LoadString("NoMailClientFound");
                        return;
                    }
                    TraceEx.WriteLine("End EngineModel.GetInstance().CheckMailSoftware();", ResourceLoader.LoadString("ProjectTitle"));

                    // Extended MAPI is used when it is provided; otherwise Simple MAPI, for which
                    // a notice is shown below when embedding is on.
                    if (ExtendedMAPIMessenger.IsExtendedMAPIProvided)
                    {
                        TraceEx.WriteLine("this.messenger = new ExtendedMAPIMessenger(this);", ResourceLoader.LoadString("ProjectTitle"));
                        messenger = new ExtendedMAPIMessenger(this);
                    }
                    else
                    {
                        TraceEx.WriteLine("this.messenger = new SimpleMAPIMessenger(this);", ResourceLoader.LoadString("ProjectTitle"));
                        messenger = new SimpleMAPIMessenger(this);
                    }
                    break;

                case "smtp":
                    messenger = new SMTPMessenger(this);
                    break;
              
                default:
                    break;
            }
            TraceEx.WriteLine("End to switch (this.SelectedService.Protocal)", ResourceLoader.LoadString("ProjectTitle"));
            TraceEx.WriteLine("Start ExternalService.GetInstance().ApplicationService.BusyCursor.Show();", ResourceLoader.LoadString("ProjectTitle"));
            ExternalService.GetInstance().ApplicationService.BusyCursor.Show();
            TraceEx.WriteLine("Start bool instanceCreated = this.messenger.CreateInstance();", ResourceLoader.LoadString("ProjectTitle"));
            bool instanceCreated = messenger.CreateInstance();
            TraceEx.WriteLine("End bool instanceCreated = this.messenger.CreateInstance();", ResourceLoader.LoadString("ProjectTitle"));
            ExternalService.GetInstance().ApplicationService.BusyCursor.Close();
            TraceEx.WriteLine("Start ExternalService.GetInstance().ApplicationService.BusyCursor.Close();", ResourceLoader.LoadString("ProjectTitle"));

            // Waits a second after the busy cursor closes and then brings the main window back to
            // the front.
            Thread.Sleep(1000);
            Application.Current.MainWindow.Activate();

            if (!instanceCreated)
            {
                lastErrorMessage = messenger.LastErrorMessage;
                messenger = null;
                return;
            }
            // With Simple MAPI and embedding on, the user is told embedded images are not
            // supported; the messenger is still kept and the SMTP settings below are not reached.
            if (messenger is SimpleMAPIMessenger && isImageEmbed)
            {
                ShowMessage(ResourceLoader.LoadString("NotSupportEmbedImage"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // The SMTP messenger gets the service's host and both ports only after its
            // CreateInstance has succeeded.
            if (messenger is SMTPMessenger)
            {
                (messenger as SMTPMessenger).Port1 = selectedService.Port;
                (messenger as SMTPMessenger).Port2 = selectedService.Port2;
                (messenger as SMTPMessenger).SMTPHost = selectedService.Host;
            }
        }

        /// <summary>
        /// When forward is true, converts pending tray changes before entering the letter view;
        /// otherwise takes items queued for removal out of the tray. Returns false when the tray
        /// holds more than 100 items or the conversion failed, and flips the forwarding flag only
        /// on success.
        /// </summary>
        public bool ChangeToEpistolizingView(bool forward)
        {
            bool result = false;

            if (forward)
            {
                if (ExternalService.GetInstance().ApplicationService.WorkspaceController.MediaTrayItemCollection.Count > 100)
                {
                    ShowMessage(ResourceLoader.LoadString("OverTrayItemCountLimitation"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                if (!IsMediaTrayModified)
                {
                    result = true;
                }
                else    /// MediaTray is modified, need to coditioning the files
                {
                    // Reset so the check after Show sees only errors from this run.
                    lastErrorMessage = "No error";
                    this.progressBar = ExternalService.GetInstance().ApplicationService.ProgressBar;
                    progressBar.CancelClick += new System.EventHandler(this.progressBar_CancelClick);

                    // Each pending item is worth 100 progress units. Example: 2 additions, 1
                    // removal and no modified sources give a Maximum of 300; the removal reports
                    // 50 twice, so it supplies 100 of that.
                    progressBar.Maximum = 100 * (originalAddingList.Count + originalRemovingList.Count + this.sourceModifiedList.Count);
                    progressBar.Title = ResourceLoader.LoadString("ConvertingTitle");

                    workerThread = new BackgroundWorker();
                    workerThread.WorkerReportsProgress = true;
                    workerThread.WorkerSupportsCancellation = true;
                    workerThread.DoWork += new DoWorkEventHandler(workerThread_DoWork);
                    workerThread.ProgressChanged += new ProgressChangedEventHandler(workerThread_ProgressChanged);
                    workerThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerThread_RunWorkerCompleted);

                    /// FIO need "ImageExpressFix.dll" which locates in Share folder.
                    /// But the managed DLL in GoldenGate application folder (e.g. GC_SD_2.5_DEV\GCsec\Apps) 
                    /// has higher priority than my unmanaged one in the Share folder (search path).
                    /// And there is already a "ImageExpressFix.dll" in the folder above. However, it's no sense for me.
                    /// So I had to change my process's(MAIN_UI.exe) environment variable temporarily.
                    /// The operation above will not affect other plugin or GoldenGate. I will reset the variable afterwards.
                    string oldValue = Environment.GetEnvironmentVariable("Path");

                    // use the environment that GoldenGate loads its Share plugins, the AppBaseFolder 
                    // will be equal to the root folder of Share, eg. c:\programdata\cyrofen\goldengate ver
                    // helps FIO path definition 
                    string appendValue = ";" + Cyrofen.GoldenGate.AppFramework.AppFrameworkSettings.AppBaseFolder + "fio";

                    Environment.SetEnvironmentVariable("Path", oldValue + appendValue);

                    TraceEx.WriteLine("WorkerThread and ProgressBar are ready to run.", ResourceLoader.LoadString("ProjectTitle"));

                    // The worker is started from Opened, so the conversion begins only once the
                    // bar is shown.
                    progressBar.Opened += new System.EventHandler(progressBar_Opened);
                    // The steps after Show read the worker's results, so they rely on Show
                    // returning only after workerThread_RunWorkerCompleted has closed the bar; the
                    // PATH change stays in force for that whole time.
                    progressBar.Show();
                    
                    Environment.SetEnvironmentVariable("Path", oldValue);

                    //clear events
                    workerThread.DoWork -= new DoWorkEventHandler(workerThread_DoWork);
                    workerThread.ProgressChanged -= new ProgressChangedEventHandler(workerThread_ProgressChanged);
                    workerThread.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(workerThread_RunWorkerCompleted);
                    workerThread = null;
                    progressBar.CancelClick -= new System.EventHandler(this.progressBar_CancelClick);
                    progressBar.Opened -= new System.EventHandler(progressBar_Opened);
                    progressBar.Maximum = 100;

                    if (lastErrorMessage != "No error")
                    {
                        ShowMessage(lastErrorMessage, MessageBoxButton.OK, MessageBoxImage.Hand);
                        result = false;
                    }
                    else
                    {                      
                        // Pending changes are cleared only on success, so a failed or cancelled
                        // run leaves them for the next attempt.
                        originalAddingList.Clear();
                        originalRemovingList.Clear();
                        result = true;
                    }
                    // Clear raises a Reset that both converted-list handlers ignore, so emptying
                    // the lists here does not undo what was forwarded into the message.
                    convertedAddingList.Clear();
                    convertedRemovingList.Clear();
                }
            }
            else
            {
                // Each source item still in the tray is removed from it; that fires the tray
                // handler, which queues it in originalRemovingList again, so that list is cleared
                // afterwards.
                foreach (MailItem item in convertedRemovingList)
                {
                    if (mediaOneTray.Contains(item.SourceItem))
                    {
                        mediaOneTray.Remove(item.SourceItem);
                    }
                }
                convertedRemovingList.Clear();
                originalRemovingList.Clear();
                result = true;
            }
            if (result == true)
                forwardToEpistolizingView = !forward;
            return result;
        }

        /// <summary>
        /// Runs when the bar opens; RunWorkerAsync starts workerThread_DoWork on a thread-pool
        /// thread.
        /// </summary>
        private void progressBar_Opened(object sender, EventArgs e)
        {
            TraceEx.WriteLine("Progress bar is opened.", ResourceLoader.LoadString("ProjectTitle"));
            workerThread.RunWorkerAsync();
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending; the removal loop in workerThread_DoWork
        /// checks it once per item.
        /// </summary>
        private void progressBar_CancelClick(object sender, EventArgs e)
        {
            TraceEx.WriteLine("Cancel button on progress bar is clicked.", ResourceLoader.LoadString("ProjectTitle"));
            if (workerThread != null)
            {
                TraceEx.WriteLine("Change to the epistolizing view has been canceled.", ResourceLoader.LoadString("ProjectTitle"));
                workerThread.CancelAsync();
            }
        }

        /// <summary>
        /// An exception thrown out of workerThread_DoWork arrives here as e.Error, and its message
        /// becomes lastErrorMessage. Closing the bar ends the run that ChangeToEpistolizingView
        /// waits on.
        /// </summary>
        private void workerThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                lastErrorMessage = e.Error.Message;
            progressBar.Close();
            TraceEx.WriteLine("WorkerThread has been completed, and the progress bar is closed.", ResourceLoader.LoadString("ProjectTitle"));
        }

        /// <summary>
        /// Adds each reported percentage to the total and shows it as a whole percent of Maximum.
        /// Example: with Maximum 300 and progressCount 150, (150 / 300) * 100 gives 50.
        /// </summary>
        private void workerThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressCount += e.ProgressPercentage;
            progressBar.UpdateProgress(progressCount,
                string.Format( ResourceLoader.LoadString("ConvertingNow"),
                (int)(((double)progressCount / (double)progressBar.Maximum) * 100)));

            TraceEx.WriteLine(
                    string.Format("Progress updated {0} of {1}", progressCount, progressBar.Maximum),
            ResourceLoader.LoadString("ProjectTitle"));
        }


        /// <summary>
        /// Runs on the worker in three steps: convert pending additions, queue pending removals,
        /// then reconvert changed sources. A converter error in step one or three sets
        /// lastErrorMessage and returns, skipping later steps.
        /// </summary>
        public void workerThread_DoWork(object sender, DoWorkEventArgs e)
        {
            progressCount = 0;
            TraceEx.WriteLine("Action 1 is going to start: Convert and add the new files.", ResourceLoader.LoadString("ProjectTitle"));

            workerThread.ReportProgress(0, ResourceLoader.LoadString("NowConverting"));

            // A new converter is built for each run and given convertedAddingList as Target, so
            // items it places there reach addingList_CollectionChanged and from there the message.
            fileConverter = new FileConverter();
            fileConverter.Source = originalAddingList;
            fileConverter.Target = convertedAddingList;
            fileConverter.SetConvertingInformation("resizedLength", boundedLength);
            fileConverter.AsyncConvert(sender, e);


            // Returning here skips the removals; additions already forwarded into the message stay
            // there.
            if (fileConverter.LastErrorMessage != "No error")
            {
                lastErrorMessage = fileConverter.LastErrorMessage;
                TraceEx.WriteLine("Action 1 gets some errors and is going to return.", ResourceLoader.LoadString("ProjectTitle"));
                return;
            }

            TraceEx.WriteLine("Action 1 is completed without errors.", ResourceLoader.LoadString("ProjectTitle"));

            TraceEx.WriteLine("Action 2 is going to start: Remove the old files.", ResourceLoader.LoadString("ProjectTitle"));

            workerThread.ReportProgress(0, ResourceLoader.LoadString("NowCheckingRemovedFiles"));
            foreach (PluginCommon.IMediaItem item in originalRemovingList)
            {
                if (workerThread.CancellationPending)
                {
                    lastErrorMessage = ResourceLoader.LoadString("UserInterruptsProcedure");
                    break;
                }

                // The two reports of 50 add up to the 100 units this item was given in
                // progressBar.Maximum.
                workerThread.ReportProgress(50, string.Format(ResourceLoader.LoadString("NowRemovingItem"), item.Uri));
                // A new MailItem of size 0 represents the removed tray item; adding it to
                // convertedRemovingList takes the matching entry out of the message, found by
                // MediaID because it is a new instance.
                convertedRemovingList.Add(new MailItem(item, item.MediaType, 0));
                
                workerThread.ReportProgress(50, string.Format(ResourceLoader.LoadString("NowRemovingItem"), item.Uri));
            }
            // On cancel, entries are removed one at a time so the Remove branch of
            // removingList_CollectionChanged puts each back into the message; the foreach takes
            // only the first entry, since removing during enumeration would invalidate it.
            if (lastErrorMessage != "No error")
            {
                TraceEx.WriteLine("Action 2 gets some errors and is going to reverted the newly converted files", ResourceLoader.LoadString("ProjectTitle"));

                while (convertedRemovingList.Count != 0)
                {
                    foreach (MailItem item in convertedRemovingList)
                    {
                        convertedRemovingList.Remove(item);
                        break;
                    }
                }
                TraceEx.WriteLine("Reverted is completed.", ResourceLoader.LoadString("ProjectTitle"));

            }
            // Clear raises Reset, which the handler ignores, so removals already applied stay in
            // the message.
            convertedRemovingList.Clear();

            TraceEx.WriteLine("Action 2 is completed without errors.", ResourceLoader.LoadString("ProjectTitle"));

            TraceEx.WriteLine("Action 3 is going to start: Detect if any source files have been modified.", ResourceLoader.LoadString("ProjectTitle"));
            workerThread.ReportProgress(0, ResourceLoader.LoadString("NowCheckingUpdatedFiles"));
            if (sourceModifiedList.Count == 0)
            {
                TraceEx.WriteLine("No source files were modified.", ResourceLoader.LoadString("ProjectTitle"));
                return;
            }

            // Changed sources are converted into a local target and only the new LocalPath is
            // copied back, so the existing MailItems and their places in the lists are kept.
            IList<PluginCommon.IMediaItem> mediaItemList = new List<PluginCommon.IMediaItem>();
            ObservableCollection<MailItem> target = new ObservableCollection<MailItem>();

            foreach (MailItem mailItem in sourceModifiedList)
                mediaItemList.Add(mailItem.SourceItem);

            fileConverter.Source = mediaItemList;
            fileConverter.Target = target;
            fileConverter.AsyncConvert(sender, e);

            if (fileConverter.LastErrorMessage != "No error")
            {
                TraceEx.WriteLine("Action 3 gets some errors, and is going to return.", ResourceLoader.LoadString("ProjectTitle"));
                lastErrorMessage = fileConverter.LastErrorMessage;
                return;
            }

            // Pairs outputs with inputs by index, so the converter must fill target in source
            // order with one item per source.
            for (int i = 0; i < mediaItemList.Count; i++)
            {
                sourceModifiedList[i].LocalPath = target[i].LocalPath;
            }
            target.Clear();

            TraceEx.WriteLine("Action 3 is completed without errors.", ResourceLoader.LoadString("ProjectTitle"));
        }


        /// <summary>
        /// Sums FileSize over embedded and attached items and divides by 1024 while the value
        /// exceeds 1024, picking the unit from the number of divisions. Example: 3,145,728 bytes
        /// gives 3072 after one division and 3 after two, so it returns 3 with the MB unit.
        /// </summary>
        public double EstimateMailSize()
        {
            long totalSize = 0;
            float finalSize;

            foreach (MailItem mailItem in embedList)
                totalSize += mailItem.FileSize;
            foreach (MailItem mailItem in attachmentList)
                totalSize += mailItem.FileSize;

            finalSize = totalSize;
            float tempSize = 0;

            mailSizeUnit = ResourceLoader.LoadString("mailSizeUnit_Byte(s)");

            for (int i = 0; finalSize > 1024; i++)
            {
                finalSize /= 1024;

                mailSizeUnit = (i == 0) ? ResourceLoader.LoadString("mailSizeUnit_KB") 
                    : (i == 1) ? ResourceLoader.LoadString("mailSizeUnit_MB")
                    : (i == 2) ? ResourceLoader.LoadString("mailSizeUnit_GB") 
                    : ResourceLoader.LoadString("mailSizeUnit_TB");

                // tempSize keeps the megabyte figure, set only when the total exceeds 1,048,576
                // bytes and otherwise left at 0; IsMailSizeExceeded compares SizeLimit against it,
                // so a SizeLimit of 0 counts as exceeded even for a small mail.
                if (i == 1)
                {
                    tempSize = finalSize;
                }
            }

            if (selectedService.SizeLimit <= tempSize)
                isMailSizeExceeded = true;
            else
                isMailSizeExceeded = false;

            return finalSize;
        }

        /// <summary>
        /// Predicts the mail size in bytes before conversion from the pending additions only, using
        /// the bound passed in rather than the field. Video and audio count at full size, pages and
        /// images are scaled by the rules below, and other types add nothing. Any exception is
        /// traced and yields 0.
        /// </summary>
        public double RoughlyEstimateMailSize(int boundedLength)
        {
            if (IsWorkspaceEmpty)
                return 0;

            double totalSize = 0;
            try
            {
                foreach (PluginCommon.IMediaItem item in originalAddingList)
                {
                    if (item.MediaType == PluginCommon.MediaType.video || item.MediaType == PluginCommon.MediaType.audio)
                    {
                        totalSize += item.FileSize;
                        continue;
                    }
                    if (item.MediaType == PluginCommon.MediaType.page)
                    {
                        PluginCommon.IPrintableService pageService = item.MediaServiceProvider.GetService(typeof(PluginCommon.IPrintableService)) as PluginCommon.IPrintableService;
                        if (pageService == null)
                        {
                            continue;
                        }

                        // With no bound a page costs a tenth of a byte per pixel; with a bound
                        // that tenth is divided by the floored square root of how many bound-sized
                        // squares the page covers. Example: 300 DPI on 8.5 by 11 inches gives 2550
                        // by 3300 = 8,415,000 pixels; bound 1024 gives 8,415,000 / 1,048,576 = 8,
                        // root 2, so 0.05 and 420,750 bytes per page.
                        double jpgCoefficient;
                        if (boundedLength == 0)
                        {
                            jpgCoefficient = 0.1;
                        }
                        else
                        {
                            int horizonPixel = (int)(pageService.UserPrintSetting.DPI * pageService.UserPrintSetting.PageWidthByInch);
                            int verticalPixel = (int)(pageService.UserPrintSetting.DPI * pageService.UserPrintSetting.PageHeightByInch);
                            int imageArea = (int)((double)verticalPixel * (double)horizonPixel) / (boundedLength * boundedLength);
                            // A page that already fits in the bound is not resized, so its root
                            // counts as 1, as for a page up to four times the bound's area.
                            imageArea = Math.Max(1, (int)Math.Pow(imageArea, 0.5));
                            jpgCoefficient = 0.1 / imageArea;
                        }
                        totalSize += pageService.TotalPageCount * (pageService.UserPrintSetting.DPI.Value * pageService.UserPrintSetting.PageHeightByInch) *
                                                                      (pageService.UserPrintSetting.DPI.Value * pageService.UserPrintSetting.PageWidthByInch) * jpgCoefficient;
                        continue;
                    }
                    if (item.MediaType == PluginCommon.MediaType.image)
                    {

                        // Only the extension .jpg, in any letter case, takes this branch; .jpeg
                        // and every other extension go to the branch with the 0.2 factor.
                        if (Path.GetExtension(item.Uri).ToLower() == ".jpg")
                        {
                            int max = item.Width > item.Height ? item.Width : item.Height;

                            // An image inside the bound, or any image when the bound is 0, counts
                            // at its full file size.
                            if (boundedLength == 0 || item.Width <= boundedLength && item.Height <= boundedLength)
                            {
                                totalSize += item.FileSize;
                                continue;
                            }

                            // Scales by the area of a bound-by-bound square over the image's area.
                            // Example: a 4000 by 3000 image of 2,000,000 bytes with bound 1000
                            // gives 1,000,000 / 12,000,000, about 0.083, so about 166,667 bytes.
                            double coefficient = (double)boundedLength * (double)boundedLength / ((double)item.Width * (double)item.Height);
                            totalSize += item.FileSize * coefficient;

                            continue;
                        }
                        else
                        {
                            // Non-jpg images count at a fifth of their file size, times the same
                            // area ratio when they exceed the bound.
                            double jpgCoefficient = 0.2;
                            int max = item.Width > item.Height ? item.Width : item.Height;

                            if (boundedLength == 0 || item.Width <= boundedLength && item.Height <= boundedLength)
                            {
                                totalSize += item.FileSize * jpgCoefficient;
                                continue;
                            }

                            double coefficient = (double)boundedLength * (double)boundedLength / ((double)item.Width * (double)item.Height);
                            totalSize += item.FileSize * coefficient * jpgCoefficient;

                            continue;
                        }
                    }
                }
                return totalSize;
            }
            catch (Exception e)
            {
                TraceEx.WriteLine("Unknown errors occur in RoughlyEstimateMailSize(): " + e.Message, ResourceLoader.LoadString("ProjectTitle"));
                return 0;
            }
            finally
            {
                TraceEx.WriteLine("RoughlyEstimateMailSize() ended.", ResourceLoader.LoadString("ProjectTitle"));
            }

        }

        /// <summary>
        /// Re-enables forwarding, rebuilds the pending additions from the current tray view, which
        /// also recomputes the only-video and only-audio flags, and empties the attachment and
        /// embed lists; the letter's blocks and originalRemovingList are left as they are.
        /// </summary>
        public void RevertOriginalAddingList()
        {
            forwardToEpistolizingView = true;
            originalAddingList = GetFilterList();
            attachmentList.Clear();
            embedList.Clear();
        }
    }
}
