// The host's part: the plain application service that the example hands the plug-in, with its
// tray, header, message box, busy cursor, licence (PASM) service and media library.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppFramework;
using Cyrofen.GoldenGate.PluginCommon;

namespace Example
{
    public class AppService : IAppService
    {
        private readonly Window window;
        private readonly WorkspaceController workspace = new WorkspaceController();
        private readonly DockPanel trayView = new DockPanel();
        private readonly Button cancelButton = new Button { Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
        private readonly Button nextButton = new Button { Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };

        public AppService(Window window)
        {
            this.window = window;
            Library = new MediaLibrary(window.Dispatcher);
            MessageBox = new MessageBoxService(window);

            Button addButton = new Button { Content = "Add...", Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
            addButton.Click += AddButton_Click;
            cancelButton.Click += (sender, e) => Click(workspace.TrayHeaderActions[0], sender);
            nextButton.Click += (sender, e) => Click(workspace.TrayHeaderActions[1], sender);
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(addButton);
            buttons.Children.Add(cancelButton);
            buttons.Children.Add(nextButton);
            DockPanel.SetDock(buttons, Dock.Bottom);
            trayView.Children.Add(buttons);
            trayView.Children.Add(new ListBox { ItemsSource = workspace.MediaTrayItemCollection, DisplayMemberPath = "Caption" });
            ShowActions();
            window.Content = trayView;
        }

        public event NavigateEventHandler NavigateStarted;

        public event NavigateEventHandler NavigateCompleted;

        public MediaLibrary Library { get; private set; }

        public string AppServiceName
        {
            get { return "Example"; }
        }

        public IMessageBoxService MessageBox { get; private set; }

        public IWorkspaceController WorkspaceController
        {
            get { return workspace; }
        }

        public IHeaderController HeaderController { get; } = new HeaderController();

        public IBusyCursor BusyCursor { get; } = new BusyCursor();

        public IPASMService PASMService { get; } = new PASMService();

        public IMediaLibrary MediaLibrary
        {
            get { return Library; }
        }

        /// <summary>
        /// A new progress window for each caller, so no caller's handlers reach another's.
        /// </summary>
        public IProgressBar ProgressBar
        {
            get { return new ProgressDialog(window); }
        }

        /// <summary>
        /// Shows the view in the window, or the tray when there is none; the navigation has
        /// completed once what is shown has loaded.
        /// </summary>
        public void Navigate(UserControl view, WorkspaceTrayState trayState)
        {
            NavigateStarted?.Invoke(this, new NavigateEventArgs());
            ShowActions();
            FrameworkElement shown = view ?? (FrameworkElement)trayView;
            window.Content = shown;
            if (shown.IsLoaded)
            {
                NavigateCompleted?.Invoke(this, new NavigateEventArgs());
                return;
            }

            RoutedEventHandler loaded = null;
            loaded = (sender, e) =>
            {
                shown.Loaded -= loaded;
                NavigateCompleted?.Invoke(this, new NavigateEventArgs());
            };
            shown.Loaded += loaded;
        }

        private void ShowActions()
        {
            cancelButton.Content = workspace.TrayHeaderActions[0].Title;
            cancelButton.ToolTip = workspace.TrayHeaderActions[0].Description;
            nextButton.Content = workspace.TrayHeaderActions[1].Title;
            nextButton.ToolTip = workspace.TrayHeaderActions[1].Description;
        }

        private static void Click(IActionItem action, object sender)
        {
            action.ClickHandler?.Invoke(sender, EventArgs.Empty);
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true };
            if (dialog.ShowDialog(window) == true)
            {
                foreach (string file in dialog.FileNames)
                {
                    MediaItem item = Library.Open(file);
                    if (item != null)
                    {
                        workspace.MediaTrayItemCollection.Add(item);
                    }
                }
            }
        }
    }

    public class ActionItem : IActionItem
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public EventHandler ClickHandler { get; set; }
    }

    public class WorkspaceController : IWorkspaceController
    {
        private readonly MediaTrayCollection tray = new MediaTrayCollection();

        public IMediaTrayCollection MediaTrayItemCollection
        {
            get { return tray; }
        }

        public IList<IActionItem> TrayHeaderActions { get; } = new List<IActionItem>
        {
            new ActionItem { Title = "Cancel" },
            new ActionItem { Title = "Next" },
        };

        public MediaFilterMode FilterMode { get; set; }
    }

    public class HeaderController : IHeaderController
    {
        public bool IsMainTitleReadOnly { get; set; }
    }

    public class MessageBoxService : IMessageBoxService
    {
        private readonly Window owner;

        public MessageBoxService(Window owner)
        {
            this.owner = owner;
        }

        public MessageBoxResult Show(string text, string caption, MessageBoxImage image, MessageBoxButton button)
        {
            return owner.Dispatcher.Invoke(() => System.Windows.MessageBox.Show(owner, text, caption, button, image));
        }
    }

    public class BusyCursor : IBusyCursor
    {
        public void Show()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Close()
        {
            Mouse.OverrideCursor = null;
        }
    }

    /// <summary>
    /// The licence service: this host holds no licence, so every feature is disabled.
    /// </summary>
    public class PASMService : IPASMService
    {
        public void FindFeatureStatus(string featureId, out ePASM_FEATURE_STATUS status)
        {
            status = ePASM_FEATURE_STATUS.FEATURE_DISABLED;
        }
    }
}
