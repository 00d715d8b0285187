/*
 * Drives the email settings view: the choice of mail service (the system's default client plus the
 * entries read from smtpCfg.xml), account and password, embed or attach mode, and photo size with
 * an estimated mail size. The constructor fills the size lists and the service list, and it binds
 * three routed commands on the view; through these the view asks for bindings and hands over the
 * password. PrepareDataForView loads the saved choices from the registry and applies them,
 * PrepareDataForDataModel copies them into the Model, and RegisterCurrentSetting writes them back.
 * The property setters call one another, so setting one property can raise change notifications
 * for several others.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using System.Xml;
using System.IO;
using Cyrofen.GoldenGate.AppFramework;
using Cyrofen.GoldenGate.PluginCommon;
using Cyrofen.GoldenGate.SharedUI;

namespace Cyrofen.GoldenGate.Share.Email
{
    public class SettingViewModel : ViewModel
    {
        /// <summary>
        /// Saved settings as strings under the keys IsChecked, UserName, Password, MailService,
        /// MailMode and PhotoSize; the registry read and write calls both use this one dictionary.
        /// </summary>
        IDictionary<string, string> registerRecord = new Dictionary<string, string>();
        IDictionary<string, object> dataUIMapper = new Dictionary<string, object>();
        Visibility mailSettingPanelVisibility = Visibility.Collapsed;
        Visibility accountPanelVisibility = Visibility.Collapsed;
        Visibility accountWarningVisibility = Visibility.Hidden;
        Visibility passwordWarningVisibility = Visibility.Hidden;
        Visibility warningMessageVisibility = Visibility.Collapsed;
        Visibility estimatedMailSizeVisibility = Visibility.Hidden;
        IList<MailService> serviceProviderList = new List<MailService>();
        /// <summary>
        /// Always refers to one of the two lists below; IsEmbedChecked and IsAttachChecked swap the
        /// reference, and their Equals checks compare references, because List&lt;T&gt; does not
        /// override Equals.
        /// </summary>
        IList<string> resizedDimensionList = new List<string>();
        //Each array save the same type data please don't mix the data type.
        IList<string> resizedDimensionList_Attach = new List<string>();
        /// <summary>
        /// The embed list has no original-size entry, so embedded photos always get one of the
        /// three resized sizes.
        /// </summary>
        IList<string> resizedDimensionList_Embedded = new List<string>();
        string selectedResizedDimension = string.Empty;
        string account = string.Empty;
        string password = string.Empty;
        string nextButtonText = string.Empty;
        string warningMessage = string.Empty;
        string nextButtonToolTip = string.Empty;
        string estimatedMailSize = string.Empty;

        /// <summary>
        /// Position of the selected size in the list being replaced, used to pick the matching
        /// entry in the list that replaces it.
        /// </summary>
        int PhotoSize_CurrentSelectedIndex;

        Model model;
        UserControl view;
        MailService selectedMailService;
        bool isRememberChecked;
        /// <summary>
        /// Starts in embed mode, matching the constructor's choice of the embed size list.
        /// </summary>
        bool isEmbedChecked = true;
        bool isAttachChecked;
        bool isWarningPopupOpened;

        #region NotifyPropertyChanged Variable
        public Visibility MailSettingPanelVisibility
        {
            get { return mailSettingPanelVisibility; }
            set
            {
                mailSettingPanelVisibility = value;
                OnPropertyChanged("MailSettingPanelVisibility");
            }

        }
        public Visibility AccountPanelVisibility
        {
            get { return accountPanelVisibility; }
            set
            {
                accountPanelVisibility = value;
                // Showing or hiding the account panel also clears any login warning that is
                // showing.
                if (AccountWarningVisibility == Visibility.Visible)
                    AccountWarningVisibility = Visibility.Hidden;
                OnPropertyChanged("AccountPanelVisibility");
            }

        }
        public Visibility AccountWarningVisibility
        {
            get { return accountWarningVisibility; }
            set
            {
                // One value drives the account, password and message warnings together, and the
                // popup opens only for Visible, so these four should be changed through this
                // setter.
                accountWarningVisibility = value;
                PasswordWarningVisibility = value;
                WarningMessageVisibility = value;
                IsWarningPopupOpened = value == Visibility.Visible;
                OnPropertyChanged("AccountWarningVisibility");
            }

        }
        public Visibility PasswordWarningVisibility
        {
            get { return passwordWarningVisibility; }
            set
            {
                passwordWarningVisibility = value;
                OnPropertyChanged("PasswordWarningVisibility");
            }

        }
        public Visibility WarningMessageVisibility
        {
            get { return warningMessageVisibility; }
            set
            {
                warningMessageVisibility = value;
                OnPropertyChanged("WarningMessageVisibility");
            }

        }
        public Visibility EstimatedMailSizeVisibility
        {
            get { return estimatedMailSizeVisibility; }
            set
            {
                estimatedMailSizeVisibility = value;
                OnPropertyChanged("EstimatedMailSizeVisibility");
            }

        }
        public IList<MailService> ServiceProviderList
        {
            get { return serviceProviderList; }
            set
            {
                serviceProviderList = value;
                OnPropertyChanged("ServiceProviderList");
            }

        }
        public IList<string> ResizedDimensionList
        {
            get { return resizedDimensionList; }
            set
            {
                resizedDimensionList = value;
                OnPropertyChanged("ResizedDimensionList");
            }

        }
        public MailService SelectedMailService
        {
            get { return selectedMailService; }
            set
            {
                selectedMailService = value;
                // A null selection leaves the account panel and the button text as they were.
                if (selectedMailService != null)
                {
                    // Only a service whose Protocal is exactly "smtp" (an ordinal, case-sensitive
                    // match) shows the account panel; the default client, set to "mapi", hides it.
                    AccountPanelVisibility = 
                        (string.Equals(selectedMailService.Protocal, "smtp"))
                        ? Visibility.Visible : Visibility.Collapsed;
                    
                    // After a failure the button reads Retry; picking a service restores the usual
                    // label, which depends on whether the workspace is empty.
                    if (nextButtonText == ResourceLoader.LoadString("Retry"))
                        NextButtonText = (model.IsWorkspaceEmpty ? ResourceLoader.LoadString("AddMediaFiles") : ResourceLoader.LoadString("EditMail"));
                }
                OnPropertyChanged("SelectedMailService");
            }
        }
        public string SelectedResizedDimension
        {
            get { return selectedResizedDimension; }
            set
            {
                selectedResizedDimension = value;
                double size = 0; // byte
                int resizedLongSide = 0;
                // The label maps to a long side in pixels: original gives 0, large 800, medium
                // 640, and any other text, small or empty included, gives 480.
                if(ResourceLoader.LoadString("ResizeOriginal").Equals(selectedResizedDimension))
                    resizedLongSide = 0;
                else if(ResourceLoader.LoadString("ResizeLarge").Equals(selectedResizedDimension))
                    resizedLongSide = 800;
                else if (ResourceLoader.LoadString("ResizeMedium").Equals(selectedResizedDimension))
                    resizedLongSide = 640;
                else
                    resizedLongSide = 480;

                // The Model estimates the mail size in bytes for that long side.
                size = model.RoughlyEstimateMailSize(resizedLongSide);
                int sizeCach = (int)size;
                int estimatedLevel = 1;
                string mailSizeUnit = ResourceLoader.LoadString("mailSizeUnit_Byte(s)");
                // Integer division by 1024 moves up one unit per pass while the value is above
                // 1024: 3,500,000 bytes gives 3417 KB, then 3 MB, shown as "3" plus the MB
                // resource string; exactly 1024 stays in bytes because the test is strict.
                while (sizeCach > 1024)
                {
                    sizeCach /= 1024;
                    switch (estimatedLevel++)
                    {
                        case 1:
                            mailSizeUnit = ResourceLoader.LoadString("mailSizeUnit_KB");
                            break;
                        case 2:
                            mailSizeUnit = ResourceLoader.LoadString("mailSizeUnit_MB");
                            break;
                        case 3:
                            mailSizeUnit = ResourceLoader.LoadString("mailSizeUnit_GB");
                            break;
                        default:
                            mailSizeUnit = ResourceLoader.LoadString("mailSizeUnit_TB");
                            break;
                    }
                }
                // A zero estimate gives an empty string, which the EstimatedMailSize setter turns
                // into a hidden label.
                EstimatedMailSize = (size == 0) ? string.Empty : sizeCach.ToString() + " " + mailSizeUnit;
                OnPropertyChanged("SelectedResizedDimension");
            }
        }
        public string Account
        {
            get { return account; }
            set
            {
                account = value;
                // Editing the account clears a login warning that is showing.
                if (AccountWarningVisibility == Visibility.Visible)
                    AccountWarningVisibility = Visibility.Hidden;
                OnPropertyChanged("Account");
            }
        }
        public string NextButtonText
        {
            get { return nextButtonText; }
            set
            {
                nextButtonText = value;
                // The tooltip changes only for the AddMediaFiles and EditMail labels; with any
                // other text, such as Retry, the previous tooltip stays.
                if (nextButtonText == ResourceLoader.LoadString("AddMediaFiles") ) {
                    NextButtonToolTip = ResourceLoader.LoadString("SettingPageNextButtonToolTipAddMediaFiles");
                } else if (nextButtonText == ResourceLoader.LoadString("EditMail")) {
                    NextButtonToolTip = ResourceLoader.LoadString("SettingPageNextButtonToolTipEditMail");
                }
                OnPropertyChanged("NextButtonText");
            }

        }
        public string WarningMessage
        {
            get { return warningMessage; }
            set
            {
                warningMessage = value;
                OnPropertyChanged("WarningMessage");
            }

        }
        public string NextButtonToolTip
        {
            get { return nextButtonToolTip; }
            set
            {
                nextButtonToolTip = value;
                OnPropertyChanged("NextButtonToolTip");
            }

        }
        public string EstimatedMailSize
        {
            get { return estimatedMailSize; }
            set
            {
                estimatedMailSize = value;
                // Visibility depends on the raw value, which is then formatted into the
                // EstimatedMailSize template, so an empty value is formatted too but stays hidden.
                if (string.IsNullOrEmpty(estimatedMailSize))
                {
                    EstimatedMailSizeVisibility = Visibility.Hidden;
                }
                else
                {
                    EstimatedMailSizeVisibility = Visibility.Visible;
                }

                estimatedMailSize = string.Format(ResourceLoader.LoadString("EstimatedMailSize"), estimatedMailSize);
                OnPropertyChanged("EstimatedMailSize");
            }

        }
        public bool IsRememberChecked
        {
            get { return isRememberChecked; }
            set
            {
                isRememberChecked = value;
                OnPropertyChanged("IsRememberChecked");
            }

        }
        public bool IsEmbedChecked
        {
            get { return isEmbedChecked; }
            set
            {
                isEmbedChecked = value;
                if (isEmbedChecked)
                {
                    // Save current selected dimension index before swap.
                    PhotoSize_CurrentSelectedIndex = ResizedDimensionList.IndexOf(SelectedResizedDimension);
                    // When the embed list is already showing, the current selection is kept.
                    if (!resizedDimensionList.Equals(resizedDimensionList_Embedded))
                    {
                        ResizedDimensionList = resizedDimensionList_Embedded;
                        SelectedResizedDimension = (PhotoSize_CurrentSelectedIndex == 0) ? ResourceLoader.LoadString("ResizeLarge") :
                            (PhotoSize_CurrentSelectedIndex == 1) ? ResourceLoader.LoadString("ResizeLarge") :
                            (PhotoSize_CurrentSelectedIndex == 2) ? ResourceLoader.LoadString("ResizeMedium") :
                            (PhotoSize_CurrentSelectedIndex == 3) ? ResourceLoader.LoadString("ResizeSmall") : string.Empty;
                    }
                }
                OnPropertyChanged("IsEmbedChecked");
                // The two boxes stay opposite: each setter sets the other to its negation, and
                // this equality test stops the back-and-forth after one round, for example embed
                // true sets attach false, whose setter finds embed already true and returns.
                if (IsAttachChecked == !isEmbedChecked)
                    return;
                IsAttachChecked = !isEmbedChecked;
            }

        }
        public bool IsAttachChecked
        {
            get { return isAttachChecked; }
            set
            {
                isAttachChecked = value;
                if (isAttachChecked)
                {
                    // Save current selected dimension index before swap.
                    PhotoSize_CurrentSelectedIndex = ResizedDimensionList.IndexOf(SelectedResizedDimension);
                    if (!resizedDimensionList.Equals(resizedDimensionList_Attach))
                    {
                        ResizedDimensionList = resizedDimensionList_Attach;
                        SelectedResizedDimension = (PhotoSize_CurrentSelectedIndex == 0) ? ResourceLoader.LoadString("ResizeLarge") :
                                                   (PhotoSize_CurrentSelectedIndex == 1) ? ResourceLoader.LoadString("ResizeMedium") :
                                                   (PhotoSize_CurrentSelectedIndex == 2) ? ResourceLoader.LoadString("ResizeSmall") : string.Empty;
                    }
                }
                OnPropertyChanged("IsAttachChecked");
                if (IsEmbedChecked == !isAttachChecked)
                    return;
                IsEmbedChecked = !isAttachChecked;
            }

        }
        public bool IsWarningPopupOpened
        {
            get { return isWarningPopupOpened; }
            set
            {
                isWarningPopupOpened = value;
                OnPropertyChanged("IsWarningPopupOpened");
            }

        }
        #endregion

        #region Constructor
        public SettingViewModel(UserControl view, Model model)
        {
            this.model = model;
            this.view = view;
            // Default values for every saved setting; PrepareDataForView passes this dictionary to
            // CreateRegistry and ReadRegistry before it reads the entries.
            registerRecord.Add("IsChecked", "0");
            registerRecord.Add("UserName", "");
            registerRecord.Add("Password", "");
            registerRecord.Add("MailService", ResourceLoader.LoadString("Gmail"));
            registerRecord.Add("MailMode", "Embed");
            registerRecord.Add("PhotoSize", ResourceLoader.LoadString("ResizeMedium"));

            // The index mappings in IsEmbedChecked and IsAttachChecked rely on these insertion
            // orders: Original, Large, Medium, Small for attach, and Large, Medium, Small for
            // embed.
            resizedDimensionList_Attach.Add(ResourceLoader.LoadString("ResizeOriginal"));
            resizedDimensionList_Attach.Add(ResourceLoader.LoadString("ResizeLarge"));
            resizedDimensionList_Attach.Add(ResourceLoader.LoadString("ResizeMedium"));
            resizedDimensionList_Attach.Add(ResourceLoader.LoadString("ResizeSmall"));
            resizedDimensionList_Embedded.Add(ResourceLoader.LoadString("ResizeLarge"));
            resizedDimensionList_Embedded.Add(ResourceLoader.LoadString("ResizeMedium"));
            resizedDimensionList_Embedded.Add(ResourceLoader.LoadString("ResizeSmall"));

            // Starts on the embed list to match isEmbedChecked being true.
            ResizedDimensionList = resizedDimensionList_Embedded;

			// The services must be loaded before PrepareDataForView picks one by its saved name.
			InitailMailServiceCollection();

            // The view raises these routed commands, and the handlers below answer them in this
            // view model.
            CommandBinding cb = null;
            cb = new CommandBinding(SettingCommand.RequestDataBindingCommand);
            cb.Executed += this.RequestDataBindingCommand_Executed;
            this.view.CommandBindings.Add(cb);
            cb = new CommandBinding(SettingCommand.GetPasswordCommand);
            cb.Executed += this.GetPasswordCommand_Executed;
            this.view.CommandBindings.Add(cb);
            cb = new CommandBinding(SettingCommand.VanishLoginErrorWarningCommand);
            cb.Executed += this.VanishLoginErrorWarningCommand_Executed;
            this.view.CommandBindings.Add(cb);
        }
        #endregion

        #region Methods for binding event handle
        /// <summary>
        /// The view sends a BindingParameter; the binding's source is set to this view model
        /// explicitly, not taken from DataContext, and it uses the property path and mode the view
        /// asked for.
        /// </summary>
        void RequestDataBindingCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            BindingParameter bp = e.Parameter as BindingParameter;
            FrameworkElement targetElement = bp.TargetElement;
            Binding binding = new Binding();
            binding.Source = this;
            binding.Path = new PropertyPath(bp.PropertyName);
            binding.Mode = bp.BindingMode;
            targetElement.SetBinding(bp.BindingProperty, binding);
        }
        /// <summary>
        /// The password reaches this view model only through this command, not through a bound
        /// property; storing it also clears a login warning that is showing.
        /// </summary>
        void GetPasswordCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {         
            this.password = (string)e.Parameter;
            if (AccountWarningVisibility == Visibility.Visible)
                AccountWarningVisibility = Visibility.Hidden;
        }
        void VanishLoginErrorWarningCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // For the "Account" parameter, the password box is also emptied through
            // SetPasswordCommand before the warning is hidden.
            if (AccountWarningVisibility == Visibility.Visible)
            {
                if ((e.Parameter as string) == "Account")
                {
                    SettingCommand.SetPasswordCommand.Execute("", null);
                }
                AccountWarningVisibility = Visibility.Hidden;
            }
        }
        #endregion

        #region Implementation of abstract method
        override public void PrepareDataForView()
        {
            string root = "CYROFEN\\Common\\Email";

            // CreateRegistry runs before ReadRegistry with the same default record, under the same
            // root that RegisterCurrentSetting writes to.
            EngineModel.GetInstance().CreateRegistry(root, registerRecord);
            EngineModel.GetInstance().ReadRegistry(root, registerRecord);

            // Only "0" means unticked; any other stored text ticks the box.
            IsRememberChecked = (registerRecord["IsChecked"] == "0") ? false : true;
            Account = registerRecord["UserName"];
            // The stored password is pushed into the view's password box; the password field here
            // is set only by GetPasswordCommand.
            SettingCommand.SetPasswordCommand.Execute(registerRecord["Password"], view);

            // The saved service is matched by name; with no match the first listed service is used.
            foreach (MailService item in serviceProviderList)
            {
                if (item.Name == registerRecord["MailService"])
                {
                    SelectedMailService = item;
                    break;
                }
            }
            if (SelectedMailService == null && serviceProviderList.Count > 0 ) {
                SelectedMailService = serviceProviderList[0];
            }

            // Each setter flips the other, so the last assignment decides. Video only ends in
            // attach mode. Audio only ends in embed mode, because setting attach to false checks
            // embed. Otherwise a stored "Attach" gives attach mode, and "Embed" or any other text
            // gives embed mode.
            IsEmbedChecked = model.IsOnlyVideo ? false : (model.IsOnlyAudio ? false : ((registerRecord["MailMode"]) == "Embed" ? true : false));
            IsAttachChecked = model.IsOnlyVideo ? true : (model.IsOnlyAudio ? false : ((registerRecord["MailMode"]) == "Attach" ? true : false));

            // This runs after the mode is set, so the stored size replaces the selection picked
            // during the list swap; video-only or audio-only content always uses Original. The
            // assignment also refreshes the size estimate.
            SelectedResizedDimension = model.IsOnlyVideo ? ResourceLoader.LoadString("ResizeOriginal") : (model.IsOnlyAudio ? ResourceLoader.LoadString("ResizeOriginal") : registerRecord["PhotoSize"]);

            NextButtonText = (model.IsWorkspaceEmpty ? ResourceLoader.LoadString("AddMediaFiles") : ResourceLoader.LoadString("EditMail"));

            // The mode and size panel is hidden for video-only or audio-only content.
            MailSettingPanelVisibility = model.IsOnlyVideo ? Visibility.Collapsed : (model.IsOnlyAudio ? Visibility.Collapsed : Visibility.Visible);
        }
        override public void PrepareDataForDataModel()
        {
            model.SelectedService = selectedMailService;
            model.Account = Account;
            model.Password = password;
            // Labels are tested with Contains in the order medium, large, small, and the first one
            // found in the selection wins; anything else, such as the original label, gives 0.
            model.BoundedLength = selectedResizedDimension.Contains(ResourceLoader.LoadString("ResizeMedium")) ? 640 :
                                  selectedResizedDimension.Contains(ResourceLoader.LoadString("ResizeLarge")) ? 800 :
                                  selectedResizedDimension.Contains(ResourceLoader.LoadString("ResizeSmall")) ? 480 : 0;
            // Attach mode reaches the Model as IsImageEmbed false.
            model.IsImageEmbed = isEmbedChecked;
        }
        override public void ReleaseDataReference()
        {
            // After this, model and view are null, so setters that reach the Model, such as
            // SelectedMailService and SelectedResizedDimension, can no longer be used.
            serviceProviderList.Clear();
            SettingCommand.ClearDataReferenceCommand.Execute(null, view);
            model = null;
            view = null;
        }
        #endregion

        #region Public methods
        public void RegisterCurrentSetting()
        {
            try
            {
                // Any exception here, including one from a null selected service, is only traced;
                // the registry is then not written.
                registerRecord["MailService"] = selectedMailService.Name;
                registerRecord["MailMode"] = isEmbedChecked ? "Embed" : "Attach";
                registerRecord["PhotoSize"] = selectedResizedDimension;
                registerRecord["IsChecked"] = isRememberChecked ? "1" : "0";
                // Account and password are saved only when remember is ticked; otherwise blanks
                // are stored.
                registerRecord["UserName"] = isRememberChecked ? account : "";
                registerRecord["Password"] = isRememberChecked ? password : "";
                EngineModel.GetInstance().WriteRegistry("CYROFEN\\Common\\Email", registerRecord);
            }
            catch (Exception e)
            {
                TraceEx.WriteLine("Error in RegisterCurrentSetting(): " + e.Message, ResourceLoader.LoadString("ProjectTitle"));
            }
        }
        public void RevealErrorWithUI()
        {
            WarningMessage = model.LastErrorMessage;
            // Time zone and login errors show the inline warning and untick remember, so
            // RegisterCurrentSetting then stores no credentials; all other errors go to a message
            // box.
            if (warningMessage == ResourceLoader.LoadString("IncorrectTimeZone") ||
                warningMessage == ResourceLoader.LoadString("IncorrectLoginInformation"))
            {
                AccountWarningVisibility = Visibility.Visible;
                IsRememberChecked = false;
            }
            else
            {
                model.ShowMessage(WarningMessage, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // The button reads Retry after every error; picking a service in SelectedMailService
            // restores the usual label.
            NextButtonText = ResourceLoader.LoadString("Retry");
        }
        #endregion

        #region Private methods
        private void InitailMailServiceCollection( ) {

            //Insert the Default Mail first
            MailService defaultMail = new MailService();
            defaultMail.Name = EngineModel.GetInstance().GetDefaultMailClientName();
            defaultMail.IconUri = Path.Combine(AppFrameworkSettings.AppBaseFolder, "Content\\Email2\\Default Mail.png");
            defaultMail.Protocal = "mapi";
            defaultMail.InitialFailRecord = false;
            ToolTip tp = new ToolTip();
            tp.Content = ResourceLoader.LoadString("DefaultMailClientToolTip");
            defaultMail.ToolTip = tp;

            // The default client is listed first, and only when its feature is undefined or
            // enabled.
            ePASM_FEATURE_STATUS features = ExternalService.GetInstance().QueryFeatureStatus("SHARE-EMAIL-DEFAULT_CLIENT", false);
            if (features == ePASM_FEATURE_STATUS.FEATURE_NOT_DEFINED || features == ePASM_FEATURE_STATUS.FEATURE_ENABLED)
                serviceProviderList.Add(defaultMail);


            string curFieldName = "";
            String smtpCfgPath = Path.Combine(AppFrameworkSettings.AppBaseFolder, "smtpCfg.xml");
            XmlTextReader reader = new XmlTextReader(smtpCfgPath);
            // With no resolver, the reader does not fetch external resources such as DTDs named in
            // the file.
            reader.XmlResolver = null;
            MailService service = null;

            try
            {
                // Read root
                if (!reader.Read())
                    return;
                if (reader.NodeType != XmlNodeType.Element || reader.Name != "SMTPConfig")
                    return;

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        // Each SMTPServer start tag begins a new MailService; a known field name
                        // becomes the target for the text that follows, and any other element
                        // clears the target.
                        case XmlNodeType.Element:
                            curFieldName = reader.Name;
                            switch (reader.Name)
                            {
                                case "SMTPServer":
                                    service = new MailService();
                                    service.InitialFailRecord = false;
                                    break;
                                case "ServiceIndex":
                                case "Name":
                                case "Protocal":
                                case "Address":
                                case "Port":
                                case "Port2":
                                case "Picture":
                                case "SizeLimit":
                                case "ToolTip":
                                    curFieldName = reader.Name;
                                    break;
                                default:
                                    curFieldName = "";
                                    break;
                            }
                            break;
                        case XmlNodeType.Text:
                            // Text whose target has no case below, including an empty field name,
                            // throws FormatException; it is traced, parsing stops, and services
                            // already added stay in the list.
                            switch (curFieldName)
                            {
                                case "Name":
                                    // Name and ToolTip texts are resource keys looked up through
                                    // ResourceLoader; Picture is a path relative to the
                                    // application folder.
                                    service.Name = ResourceLoader.LoadString(reader.Value);
                                    break;
                                case "Picture":
                                    service.IconUri = Path.Combine(AppFrameworkSettings.AppBaseFolder, reader.Value);
                                    break;
                                case "Protocal":
                                    service.Protocal = reader.Value;
                                    break;
                                case "Address":
                                    service.Host = reader.Value;
                                    break;
                                case "Port":
                                    // Bad numbers throw FormatException from int.Parse and are
                                    // caught below; out-of-range numbers throw OverflowException
                                    // and reach the general handler.
                                    service.Port = int.Parse(reader.Value);
                                    break;
                                case "Port2":
                                    service.Port2 = int.Parse(reader.Value);
                                    break;
                                case "SizeLimit":
                                    service.SizeLimit = long.Parse(reader.Value);
                                    break;
                                case "ToolTip":
                                    tp = new ToolTip();
                                    tp.Content = ResourceLoader.LoadString(reader.Value);
                                    service.ToolTip = tp;
                                    break;
                                default:
                                    throw new FormatException(ResourceLoader.LoadString("FailToParseSmtpcfg"));
                            }
                            break;
                        case XmlNodeType.EndElement:
                            switch (reader.Name)
                            {
                                case "SMTPServer":
                                    // A service is added at its closing tag; the entry whose name
                                    // matches the "Gmail" resource string is also gated by its own
                                    // feature status.
                                    if (service.Name == ResourceLoader.LoadString("Gmail"))
                                    {
                                        features = ExternalService.GetInstance().QueryFeatureStatus("SHARE-EMAIL-GMAIL", false);
                                        if (features == ePASM_FEATURE_STATUS.FEATURE_NOT_DEFINED || features == ePASM_FEATURE_STATUS.FEATURE_ENABLED)
                                            serviceProviderList.Add(service);
                                    }
                                    else
                                        serviceProviderList.Add(service);
                                    break;
                            }
                            break;
                    }
                }
            }
            catch (FormatException e)
            {
                // Every failure is only traced, and services added before it stay in the list.
                TraceEx.WriteLine("Read the file, smtpCfg.xml, with format error:" + e.Message, ResourceLoader.LoadString("ProjectTitle"));
            }
            catch (FileNotFoundException)
            {
                TraceEx.WriteLine("Can't find the file, smtpCfg.xml.", ResourceLoader.LoadString("ProjectTitle"));
            }
            catch (Exception e)
            {
                TraceEx.WriteLine(string.Format(ResourceLoader.LoadString("FailToReadSmtpcfg"), e.Message), ResourceLoader.LoadString("ProjectTitle"));
            }
            finally
            {
                // The reader is closed on every path, including the early returns above.
                reader.Close();
            }
        }

        /// <summary>
        /// Finds the executable that the registry's mailto open command runs and maps it to a
        /// display name. For the lower-cased value "\"c:\\apps\\mailer.exe\" %1", the last
        /// backslash and the last ".exe" frame "mailer", which is then looked up as a resource key.
        /// </summary>
        private string GetDefaultMailClientName() {

            string retString = "";
            string mailKeyFullPath = @"mailto\shell\open\command\";
            try
            {
                RegistryKey mailKey = Registry.ClassesRoot.OpenSubKey(mailKeyFullPath, false);

                if (mailKey == null)
                {
                    throw new Exception("The specified key not found: " + mailKeyFullPath);
                }

                string[] allVal = mailKey.GetValueNames();
                if (allVal.Length == 0)
                {
                    throw new Exception("There is no values in the specified key: " + mailKeyFullPath);
                }

                // It may execute e.g. "\"C:\\Program Files\\Common Files\\Microsoft Shared\\MSINFO\\msinfo32.exe\" /email %1"
                string mailKeyValue = mailKey.GetValue("") as string;
                if (string.IsNullOrEmpty(mailKeyValue))
                {
                    throw new Exception("There is no specified name, (Default), under the subkey: " + mailKeyFullPath);
                }

                mailKeyValue = mailKeyValue.ToLower();
                TraceEx.WriteLine("The string to be parsed: " + mailKeyValue, ResourceLoader.LoadString("ProjectTitle"));
                int startIndex = mailKeyValue.LastIndexOf("\\");
                TraceEx.WriteLine("The splash index: " + startIndex, ResourceLoader.LoadString("ProjectTitle"));
                int endIndex = mailKeyValue.LastIndexOf(".exe");
                TraceEx.WriteLine("The .exe index: " + endIndex, ResourceLoader.LoadString("ProjectTitle"));

                // A backslash after the last ".exe", for example in the arguments, fails here;
                // when neither is found, both indexes are -1, this test passes, and Substring
                // throws instead, which the catch handles the same way.
                if ((startIndex > endIndex))
                {
                    throw new Exception("The format of the value in the specified key is invalid");
                }

                int exeNameLen = endIndex - startIndex - 1;
                retString = mailKeyValue.Substring(startIndex + 1, exeNameLen);
                TraceEx.WriteLine("The parsed client name is " + retString, ResourceLoader.LoadString("ProjectTitle"));

                // Return the name from the table, or throw Exception directly
                string parsingResult = ResourceLoader.LoadString(retString);
                // An empty lookup result counts as an executable with no name in the table.
                if (string.IsNullOrEmpty(parsingResult))
                {
                    throw new Exception("The execution file is not defined in the table.");
                }
                else
                    return parsingResult;
            }
            catch (Exception e)
            {
                TraceEx.WriteLine("Error in GetDefaultMailClientName(): " + e.Message, ResourceLoader.LoadString("ProjectTitle"));
                // Every failure falls back to the DefaultMailClient resource string.
                return ResourceLoader.LoadString("DefaultMailClient");
            }
            finally
            {
                TraceEx.WriteLine("GetDefaultMailClientName() ended", ResourceLoader.LoadString("ProjectTitle"));
            }
        }
        #endregion
    }
}
