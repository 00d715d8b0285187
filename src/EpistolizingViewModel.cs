/*
 * Backs the mail-composing step of email sharing by mirroring the recipients, subject, attachment
 * list and mail-size text of the shared Model as bindable properties. The constructor adds routed
 * command bindings to the view, so the view can call in to request bindings, report width changes,
 * complete recipients, and remove attachments or embedded images. PrepareDataForView loads model
 * state into the properties, VerifyDataOfView checks the network, the recipients and the subject,
 * and PrepareDataForDataModel writes the recipients and subject back. Removals are recorded in
 * model.ConvertedRemovingList, and the size text is then refreshed so the warning and the Next
 * button follow model.IsMailSizeExceeded. ReleaseDataReference nulls the view and the model, so
 * members that touch either cannot be used after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Cyrofen.GoldenGate.PluginCommon;
using Cyrofen.GoldenGate.SharedUI;
using Cyrofen.GoldenGate.ImageExpressFix;
using Cyrofen.GoldenGate.Share.Email.View;
using Google.GData.Client;
using Google.GData.Contacts;

namespace Cyrofen.GoldenGate.Share.Email
{
    public class EpistolizingViewModel : ViewModel
    {
        /// <summary>
        /// Shared data for the whole flow; most handlers read or change it directly.
        /// </summary>
        private Model model;
        /// <summary>
        /// Target for every command this class executes, and owner of the CommandBindings added in
        /// the constructor.
        /// </summary>
        private UserControl view;

        /// <summary>
        /// Raw recipient text, separated by commas or semicolons. Some handlers write this field
        /// directly, which raises no PropertyChanged.
        /// </summary>
        private string to = string.Empty;
        private string selectedTo = string.Empty;
        private string subject = string.Empty;
        private int imageMaxWidth;
        /// <summary>
        /// Gate for DeleteEmbedCommand; while it is false that handler does nothing.
        /// </summary>
        private bool dataReadyForOperation;
        private Visibility backButtonVisibility;
        private string mailSizeInfo = string.Empty;
        private Visibility sizeExceededWarningVisibility = Visibility.Hidden;
        private string nextButtonText = string.Empty;
        private bool isToCandidateWindowPopedup;
        private FlowDocument letter;
        private List<MailItem> attachmentList;
        private MailItem selectedAttachment;
        private bool isNextButtonEnabled;
        private Visibility attachmentPanelVisibility;

        /// <summary>
        /// Both letter widths are always set to the larger of windowWidth and imageMaxWidth.
        /// </summary>
        private double visibleLetterWidth;
        private double actualLetterWidth;
        /// <summary>
        /// Last width reported by LetterWidthChangedCommand; it stays 0 until the first report.
        /// </summary>
        private double windowWidth;

        #region ViewModel attributes
        /// <summary>
        /// Raises no PropertyChanged, unlike most other properties here.
        /// </summary>
        public bool DataReadyForOperation
        {
            get { return dataReadyForOperation; }
            set { dataReadyForOperation = value; }
        }

        public Visibility BackButtonVisibility
        {
            get { return backButtonVisibility; }
            set { backButtonVisibility = value; OnPropertyChanged("BackButtonVisibility"); }
        }

        public string To
        {
            get { return to; }
            set { to = value; OnPropertyChanged("To"); }
        }

        public string SelectedTo
        {
            get { return selectedTo; }
            set { selectedTo = value; OnPropertyChanged("SelectedTo"); }
        }

        public bool IsToCandidateWindowPopedup
        {
            get { return isToCandidateWindowPopedup; }
            set { isToCandidateWindowPopedup = value; OnPropertyChanged("IsToCandidateWindowPopedup"); }
        }

        public string Subject
        {
            get { return subject; }
            set { subject = value; OnPropertyChanged("Subject"); }
        }

        /// <summary>
        /// Raises no PropertyChanged; the view receives the document through SetFlowdocumentCommand
        /// instead.
        /// </summary>
        public FlowDocument Letter
        {
            get { return letter; }
            set { letter = value; }
        }

        public List<MailItem> AttachmentList
        {
            get { return attachmentList; }
            set
            {
                attachmentList = value;
                // A null or empty list collapses the panel; for example, a list with one item
                // makes it Visible.
                AttachmentPanelVisibility = attachmentList == null ? Visibility.Collapsed : (attachmentList.Count == 0 ? Visibility.Collapsed : Visibility.Visible);
                OnPropertyChanged("AttachmentList");
            }
        }

        public MailItem SelectedAttachment
        {
            get { return selectedAttachment; }
            set { selectedAttachment = value; OnPropertyChanged("SelectedAttachment"); }
        }

        /// <summary>
        /// Assigning this also recomputes the warning and the Next button from the model, so it
        /// must be reassigned after any change to the mail size to keep them in step.
        /// </summary>
        public string MailSizeInfo
        {
            get { return mailSizeInfo; }
            set 
            { 
                mailSizeInfo = value;
                SizeExceededWarningVisibility = model.IsMailSizeExceeded ? Visibility.Visible : Visibility.Hidden;
                IsNextButtonEnabled = !model.IsMailSizeExceeded;
                OnPropertyChanged("MailSizeInfo"); 
            }
        }

        public Visibility SizeExceededWarningVisibility
        {
            get { return sizeExceededWarningVisibility; }
            set { sizeExceededWarningVisibility = value; OnPropertyChanged("SizeExceededWarningVisibility"); }
        }

        public string NextButtonText
        {
            get { return nextButtonText; }
            set { nextButtonText = value; OnPropertyChanged("NextButtonText"); }
        }

        public bool IsNextButtonEnabled
        {
            get { return isNextButtonEnabled; }
            set { isNextButtonEnabled = value; OnPropertyChanged("IsNextButtonEnabled"); }
        }

        public Visibility AttachmentPanelVisibility
        {
            get { return attachmentPanelVisibility; }
            set { attachmentPanelVisibility = value; OnPropertyChanged("AttachmentPanelVisibility"); }
        }

        public double VisibleLetterWidth
        {
            get { return visibleLetterWidth; }
            set { visibleLetterWidth = value; OnPropertyChanged("VisibleLetterWidth"); }
        }

        public double ActualLetterWidth
        {
            get { return actualLetterWidth; }
            set { actualLetterWidth = value; OnPropertyChanged("ActualLetterWidth"); }
        }

        /// <summary>
        /// For example, with windowWidth 800 and an image width of 1024, both letter widths become
        /// 1024. Before any width report, windowWidth is 0, so both equal the image width.
        /// </summary>
        public int ImageMaxWidth
        {
            get { return imageMaxWidth; }
            set { imageMaxWidth = value; VisibleLetterWidth = windowWidth > imageMaxWidth ? windowWidth : imageMaxWidth; 
                    ActualLetterWidth = windowWidth > imageMaxWidth ? windowWidth : imageMaxWidth; }
        }
        #endregion

        /// <summary>
        /// SetFlowdocumentCommand is executed on the view with model.Letter before any of this
        /// class's bindings are added.
        /// </summary>
        public EpistolizingViewModel(UserControl view, Model model)
        {
            this.model = model;
            this.view = view;

            EpistolizingCommand.SetFlowdocumentCommand.Execute(this.model.Letter, this.view);


            CommandBinding RequestDataBindingCommand = new CommandBinding(EpistolizingCommand.RequestDataBindingCommand);
            RequestDataBindingCommand.Executed += new ExecutedRoutedEventHandler(RequestDataBindingCommand_Executed);
            this.view.CommandBindings.Add(RequestDataBindingCommand);

            CommandBinding AddReciverCommand = new CommandBinding(EpistolizingCommand.AddReciverCommand);
            AddReciverCommand.Executed += new ExecutedRoutedEventHandler(AddReciverCommand_Executed);
            this.view.CommandBindings.Add(AddReciverCommand);

            CommandBinding DeleteAttachCommand = new CommandBinding(EpistolizingCommand.DeleteAttachCommand);
            DeleteAttachCommand.Executed += new ExecutedRoutedEventHandler(DeleteAttachCommand_Executed);
            this.view.CommandBindings.Add(DeleteAttachCommand);

            CommandBinding DeleteEmbedCommand = new CommandBinding(EpistolizingCommand.DeleteEmbedCommand);
            DeleteEmbedCommand.Executed += new ExecutedRoutedEventHandler(DeleteEmbedCommand_Executed);
            this.view.CommandBindings.Add(DeleteEmbedCommand);

            CommandBinding RevealCandidateContactsCommand = new CommandBinding(EpistolizingCommand.RevealCandidateContactsCommand);
            RevealCandidateContactsCommand.Executed += new ExecutedRoutedEventHandler(RevealCandidateContactsCommand_Executed);
            this.view.CommandBindings.Add(RevealCandidateContactsCommand);

            CommandBinding RevealGContactsCommand = new CommandBinding(EpistolizingCommand.RevealCandidateContactsCommand);
            RevealGContactsCommand.Executed += new ExecutedRoutedEventHandler(RevealCandidateContactsCommand_Executed);
            this.view.CommandBindings.Add(RevealGContactsCommand);

            CommandBinding RequestNonFrameworkElementBindingCommand = new CommandBinding(EpistolizingCommand.RequestNonFrameworkElementBindingCommand);
            RequestNonFrameworkElementBindingCommand.Executed += new ExecutedRoutedEventHandler(RequestNonFrameworkElementBindingCommand_Executed);
            this.view.CommandBindings.Add(RequestNonFrameworkElementBindingCommand);

            CommandBinding LetterWidthChangedCommand = new CommandBinding(EpistolizingCommand.LetterWidthChangedCommand);
            LetterWidthChangedCommand.Executed += new ExecutedRoutedEventHandler(LetterWidthChangedCommand_Executed);
            this.view.CommandBindings.Add(LetterWidthChangedCommand);
            
        }

        #region ViewModel functions
        /// <summary>
        /// Fills the properties from the model before the view is shown. AttachmentList gets a
        /// ToList copy, so later edits to model.AttachmentList reach the view only when the copy is
        /// reassigned.
        /// </summary>
        public override void PrepareDataForView()
        {
            AttachmentList = null;
            BackButtonVisibility = model.IsInvokedFromExternal ? Visibility.Hidden : Visibility.Visible;
            IsToCandidateWindowPopedup = false;
            AttachmentList = model.AttachmentList.ToList<MailItem>();
            // The size is cast to int, so a value such as 2.7 shows as 2, and the unit string is
            // then appended before formatting into MailSizeMessage.
            MailSizeInfo = string.Format(ResourceLoader.LoadString("MailSizeMessage"), (int)model.MailSize + model.MailSizeUnit);
            SizeExceededWarningVisibility = model.IsMailSizeExceeded ? Visibility.Visible : Visibility.Hidden;
            NextButtonText = ResourceLoader.LoadString("SendMail");
            IsNextButtonEnabled = !model.IsMailSizeExceeded;
            SelectedAttachment = null;

            //Resize Letter of FlowDocument scale time when WPF window open.
            ImageMaxWidth = GetImageMaxWidth();
        }

        /// <summary>
        /// Checks run in this order: network, at least one recipient, then confirmation of an empty
        /// subject. Each failure is thrown and caught here; the catch sets the Next button to
        /// Retry, shows the message and returns false.
        /// </summary>
        public override bool VerifyDataOfView()
        {
            try
            {

                if (!EngineModel.GetInstance().CheckNetwork())
                {
                    throw new InvalidOperationException(ResourceLoader.LoadString("NoNetworkAvailable"));
                }

                // RemoveEmptyEntries drops only empty tokens; for example, ",;" yields no entries
                // and fails.
                if (to.Split(new char[]{',',';'}, StringSplitOptions.RemoveEmptyEntries).Length == 0)
                    throw new ArgumentException(ResourceLoader.LoadString("NoReceiverError"));

                //subject field may be empty
                if (subject.Length == 0)
                {
                    MessageBoxResult result = model.ShowMessage(ResourceLoader.LoadString("EmptySubjectWarning"),
                        MessageBoxButton.YesNo, MessageBoxImage.Question);

                    // Answering No becomes an ArgumentException, so it reaches the same catch as
                    // the other validation failures.
                    if (result == MessageBoxResult.No)
                        throw new ArgumentException(ResourceLoader.LoadString("UserInterruptsProcedure"));
                }

                return true;
            }
            catch (InvalidOperationException e)
            {
                RevealRetryInformation();
                model.ShowMessage(e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            catch (ArgumentException e)
            {
                RevealRetryInformation();
                model.ShowMessage(e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        public override void PrepareDataForDataModel()
        {
            model.ToList = to.Split(new char[]{',',';'}, StringSplitOptions.RemoveEmptyEntries);
            model.Subject = subject;
        }        

        /// <summary>
        /// Clears the view-side copy of the attachment list and runs ClearDataReferenceCommand
        /// while view is still set, because Execute needs it as the target; only then are the
        /// references dropped.
        /// </summary>
        public override void ReleaseDataReference()
        {
            attachmentList.Clear();
            EpistolizingCommand.ClearDataReferenceCommand.Execute(null, view);
            this.view = null;
            this.model = null;
        }
        #endregion

        #region Other functions
        /// <summary>
        /// Changes only the button caption; the state is left as it is.
        /// </summary>
        public void RevealRetryInformation()
        {
            NextButtonText = ResourceLoader.LoadString("Retry");
        }

        /// <summary>
        /// For each item in model.SourceModifiedList, finds the image block whose name ends with
        /// that item's MediaID and replaces it. The new Image is built from the item's LocalPath at
        /// its natural size, with the same name and CID tag. The list is cleared at the end, so a
        /// second call does nothing until new entries are added.
        /// </summary>
        public void CheckSourceModifiedOutside()
        {
            TraceEx.WriteLine("Checking if any files are rotated...", ResourceLoader.LoadString("ProjectTitle"));
            if (model.SourceModifiedList.Count == 0)
            {
                TraceEx.WriteLine("No files are rotated.", ResourceLoader.LoadString("ProjectTitle"));
                return;
            }

            foreach (MailItem mailItem in model.SourceModifiedList)
            {
                foreach (Block block in model.Letter.Blocks)
                {
                    if (block is BlockUIContainer)
                    { 
                        BlockUIContainer blockUIContainer = block as BlockUIContainer;
                        if (blockUIContainer.Child is Image)
                        {
                            Image image = blockUIContainer.Child as Image;                           
                            // Takes the text after the last 'l' in the name, matching the
                            // "ImageCell" + MediaID names built below; "ImageCell42" gives 42. A
                            // name not ending in digits after an 'l' makes Int64.Parse throw.
                            long mediaID = Int64.Parse(image.Name.Substring(image.Name.LastIndexOf('l') + 1,
                                                    image.Name.Length - image.Name.LastIndexOf('l') - 1));
                            if (mailItem.MediaID == mediaID)
                            {
                                blockUIContainer.Child = null;
                                ImageSource newImageSource = null;
                                int imageWidth, imageHeight;
                                EngineModel.GetInstance().GetImageSourceFromPath(mailItem.LocalPath, out newImageSource, out imageWidth, out imageHeight);
                                Image newImage = new Image();
                                newImage.Stretch = Stretch.None;
                                newImage.Width = imageWidth;
                                newImage.Height = imageHeight;
                                newImage.Source = newImageSource;
                                newImage.Name = "ImageCell" + mailItem.MediaID;
                                newImage.Tag = mailItem.CID;
                                BlockUIContainer newBlockUIContainer = new BlockUIContainer();
                                newBlockUIContainer.TextAlignment = TextAlignment.Left;
                                newBlockUIContainer.Child = newImage;
                                
                                // Inserting before removing keeps the image at the same position.
                                // The break then leaves the Blocks loop right after that
                                // collection changed.
                                model.Letter.Blocks.InsertAfter(blockUIContainer, newBlockUIContainer);
                                model.Letter.Blocks.Remove(blockUIContainer);
                                break;      //jump to next MailItem
                            }
                        }
                    }
                }
            }
            model.SourceModifiedList.Clear();
        }

        /// <summary>
        /// Removes each empty Paragraph whose next block exists and is not a BlockUIContainer. For
        /// example, in [empty P, empty P, image] only the first is removed, and the last block is
        /// always kept.
        /// </summary>
        public void DeleteEmptySpace()
        {
            TraceEx.WriteLine("Checking if any paragraph before 1st BlockUIContainer is empty...", ResourceLoader.LoadString("ProjectTitle"));
            IList<Block> toBeRemovedParagraphList = new List<Block>();
            if (model.Letter.Blocks.FirstBlock is BlockUIContainer)
            {
                model.Letter.Blocks.InsertBefore(model.Letter.Blocks.FirstBlock, new Paragraph());  // To make it can delete the 1st Paragraph under some widnow;
            }
            
            // Candidates are collected first and removed in a second loop, so the Blocks
            // collection is not changed while it is being enumerated.
            foreach (Block block in model.Letter.Blocks)
            {
                if (block is Paragraph && !(block.NextBlock is BlockUIContainer) && block.NextBlock != null && (block as Paragraph).Inlines.Count == 0)
                {
                    toBeRemovedParagraphList.Add(block);
                }
            }
            foreach (Block block in toBeRemovedParagraphList)
            {
                model.Letter.Blocks.Remove(block);
            }
        }

        /// <summary>
        /// Returns the largest Width_EmbedImage in model.EmbedList, truncated to int, or 0 when the
        /// list is empty; widths 640.7 and 1024.5 give 1024.
        /// </summary>
        private int GetImageMaxWidth()
        {
            double maxWidth = 0;
            foreach (MailItem mailItem in model.EmbedList)
            {
                maxWidth = mailItem.Width_EmbedImage > maxWidth ? mailItem.Width_EmbedImage : maxWidth;
            }
            return (int)maxWidth;
        }
        #endregion

        #region Command handlers

        /// <summary>
        /// The view passes a BindingParameter naming a property of this view model. The binding
        /// uses this object as its source and is set on TargetElement, or on TargetContentElement
        /// when there is no FrameworkElement.
        /// </summary>
        private void RequestDataBindingCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            BindingParameter bindingParameter = e.Parameter as BindingParameter;
            Binding curDataBinding = new Binding();
            curDataBinding.Source = this;
            curDataBinding.Path = new PropertyPath(bindingParameter.PropertyName);
            curDataBinding.Mode = bindingParameter.BindingMode;
            if (bindingParameter.TargetElement != null)
                bindingParameter.TargetElement.SetBinding(bindingParameter.BindingProperty, curDataBinding);
            else
                bindingParameter.TargetContentElement.SetBinding(bindingParameter.BindingProperty, curDataBinding);

        }

        private void LetterWidthChangedCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter must be a boxed double. The value is stored so that later
            // ImageMaxWidth assignments also take the window width into account.
            windowWidth = (double)e.Parameter;
            ActualLetterWidth = windowWidth > imageMaxWidth ? windowWidth : imageMaxWidth;
            VisibleLetterWidth = windowWidth > imageMaxWidth ? windowWidth : imageMaxWidth;
        }

        private void AddReciverCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (selectedTo == null || selectedTo == String.Empty)
                return; 
            int commaIndex = to.LastIndexOf(",");
            int semicolonIndex = to.LastIndexOf(";");
            // The variable now holds whichever separator comes later; -1 if there is none.
            semicolonIndex = semicolonIndex > commaIndex ? semicolonIndex : commaIndex;
            to = to.Substring(0, semicolonIndex + 1);
            if (to.Length != 0)
            {
                to += " ";
            }
            to += selectedTo;
            // Only this last step goes through the setter, so PropertyChanged is raised once, for
            // the finished text.
            To += ",";

            //move cursor to the end of "To" in the UI
            EpistolizingCommand.SetCaretCommand.Execute("Receiver", view);
        }

        /// <summary>
        /// Records the selected attachment in model.ConvertedRemovingList, removes it from the
        /// model and refreshes the view copy. The selection then moves to the item now at the same
        /// index, or to the previous one when the last item was removed. Deleting index 2 of 3
        /// selects index 1; deleting the only item selects null.
        /// </summary>
        private void DeleteAttachCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //if it's going to be deleted, break directly
            if (model.ConvertedRemovingList.Contains(selectedAttachment))
                return;

            int indexBeToDeleted = model.AttachmentList.IndexOf(selectedAttachment);
            if (indexBeToDeleted == -1)
                return;
            model.ConvertedRemovingList.Add(this.selectedAttachment);

            int indexAfterDelete = indexBeToDeleted;
            if (indexBeToDeleted == model.AttachmentList.Count - 1)
                indexAfterDelete = indexBeToDeleted - 1;

            model.AttachmentList.RemoveAt(indexBeToDeleted);
            AttachmentList = model.AttachmentList.ToList<MailItem>();
            SelectedAttachment = indexAfterDelete == -1 ? null : AttachmentList[indexAfterDelete];
            // Reassigning the size text also refreshes the warning and the Next button.
            MailSizeInfo = string.Format(ResourceLoader.LoadString("MailSizeMessage"), (int)model.MailSize + model.MailSizeUnit);
            
        }

        /// <summary>
        /// Gathers the CID tags of the images still in model.Letter. Every EmbedList item without a
        /// matching tag is removed from EmbedList and added to ConvertedRemovingList, and then the
        /// size text and image width are refreshed.
        /// </summary>
        private void DeleteEmbedCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!dataReadyForOperation)
                return;
            RichTextBox sender_rtb = e.Parameter as RichTextBox;
            FlowDocument document = sender_rtb.Document == null ? model.Letter : sender_rtb.Document;
            IList<string> CIDList = new List<String>();

            foreach (Block block in model.Letter.Blocks)
            {
                if (block is BlockUIContainer)
                {
                    BlockUIContainer blockUIContainer = block as BlockUIContainer;
                    if (blockUIContainer.Child is Image)
                    {
                        Image image = blockUIContainer.Child as Image;
                        CIDList.Add(image.Tag.ToString());
                    }
                }
            }
            
            IList<MailItem> embededItemToBeDeleted = new List<MailItem>();

            foreach (MailItem mailItem in model.EmbedList)
            {
                bool needBeKept = false;

                foreach (string cidStr in CIDList)
                {
                    if (cidStr == mailItem.CID)
                    {
                        // Each tag is used up by one item, so two items with the same CID are both
                        // kept only if two images carry it. The break comes right after the
                        // removal, before the loop moves on.
                        CIDList.Remove(cidStr);
                        needBeKept = true;
                        break;
                    }
                }
                if (needBeKept)
                    continue;

                embededItemToBeDeleted.Add(mailItem);

            }
            // Nothing was removed, so the size and width refresh is skipped.
            if (embededItemToBeDeleted.Count == 0)
                return;

            foreach (MailItem mailItem in embededItemToBeDeleted)
            {
                model.EmbedList.Remove(mailItem);
                model.ConvertedRemovingList.Add(mailItem);
            }

            MailSizeInfo = string.Format(ResourceLoader.LoadString("MailSizeMessage"), (int)model.MailSize + model.MailSizeUnit);

            ImageMaxWidth = GetImageMaxWidth();
        }

        /// <summary>
        /// Measures each embedded image by loading it with IsUseThread set to false. If the widest
        /// is wider than the grid, the RichTextBox width and the FlowDocument PageWidth are fixed
        /// to that width (for example grid 600, image 800 gives 800). Otherwise, including when
        /// there are no images, both are bound to the ScrollViewer's ViewportWidth so they follow
        /// the viewport.
        /// </summary>
        private void RequestNonFrameworkElementBindingCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RichTextBox sender_RichTextBox = (e.Parameter as LetterLayoutParameter).RTB;
            FlowDocument sender_FlowDocument = (e.Parameter as LetterLayoutParameter).FD;
            ScrollViewer sender_ScrollViewer = (e.Parameter as LetterLayoutParameter).SV;
            Grid sender_Grid = (e.Parameter as LetterLayoutParameter).GD;

            double maxWidth = 0;
            foreach (MailItem mailItem in model.EmbedList)
            {
                ImageSource imageSource = new ImageDocument() { IsUseThread = false }.LoadImage(mailItem.LocalPath);
                maxWidth = imageSource.Width > maxWidth ? imageSource.Width : maxWidth;
            }
            if (maxWidth != 0 && maxWidth > sender_Grid.ActualWidth)
            {
                // When the max width of image is wider than the Fileopne window, resize RTB and FD to the width of maxWidth
                sender_RichTextBox.Width = sender_FlowDocument.PageWidth = maxWidth;
            }
            else
            {
                // In other cases, resize RTB and FD to the width of the ScrollViewer
                Binding curDataBinding = null;
                curDataBinding = new Binding();
                curDataBinding.Source = sender_ScrollViewer;
                curDataBinding.Path = new PropertyPath(ScrollViewer.ViewportWidthProperty);
                sender_RichTextBox.SetBinding(FrameworkElement.WidthProperty, curDataBinding);
                sender_FlowDocument.SetBinding(FlowDocument.PageWidthProperty, curDataBinding);
            }
        }

        /// <summary>
        /// The parameter is the whole current recipient text, stored without notification. The
        /// fragment after the last separator, with spaces and commas trimmed, filters the default
        /// view of model.GmailContacts. An empty fragment hides the popup instead.
        /// </summary>
        private void RevealCandidateContactsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string uncompletedAddress = e.Parameter as string;
            to = uncompletedAddress;
            int commaIndex = uncompletedAddress.LastIndexOf(",");
            int semicolonIndex = uncompletedAddress.LastIndexOf(";");
            semicolonIndex = semicolonIndex > commaIndex ? semicolonIndex : commaIndex;
            uncompletedAddress = uncompletedAddress.Substring(semicolonIndex + 1);
            uncompletedAddress = uncompletedAddress.Trim(new char[] {' ', ','});
            if (uncompletedAddress.Length == 0)
            {
                IsToCandidateWindowPopedup = false;
                return;
            }
            
            CollectionView gmailContactList = null;
            
            gmailContactList = CollectionViewSource.GetDefaultView(model.GmailContacts) as CollectionView;
            gmailContactList.Filter = delegate (object str) 
            {
                string st = str as string;
                return st.Substring(0, uncompletedAddress.Length > st.Length ? st.Length : uncompletedAddress.Length)
                         .Contains(uncompletedAddress); 
            };

            //refresh candidate list box and reveal it
            EpistolizingCommand.SetContactsListCommand.Execute(gmailContactList, view);
            // The popup opens only when at least one contact passes the filter.
            IsToCandidateWindowPopedup = gmailContactList.Count == 0 ? false : true;
        }

        #endregion
    }
}
