// Stand-in for the host's application framework (the global AppFramework namespace and
// Cyrofen.GoldenGate.AppFramework): the application service a plug-in is handed, its tray header
// actions and navigation, and the host's base folder.
using System;
using System.Windows.Controls;
using Cyrofen.GoldenGate.PluginCommon;

namespace AppFramework
{
    public delegate void NavigateEventHandler(object sender, NavigateEventArgs args);

    public class NavigateEventArgs : EventArgs
    {
    }

    public enum MediaFilterMode
    {
        None
    }

    /// <summary>
    /// A button of the tray's header.
    /// </summary>
    public interface IActionItem
    {
        string Title { get; set; }

        string Description { get; set; }

        EventHandler ClickHandler { get; set; }
    }

    public interface IAppService
    {
        string AppServiceName { get; }

        IMessageBoxService MessageBox { get; }

        IWorkspaceController WorkspaceController { get; }

        IHeaderController HeaderController { get; }

        IBusyCursor BusyCursor { get; }

        IPASMService PASMService { get; }

        IMediaLibrary MediaLibrary { get; }

        IProgressBar ProgressBar { get; }

        event NavigateEventHandler NavigateStarted;

        event NavigateEventHandler NavigateCompleted;

        /// <summary>
        /// Shows the view, or the tray when it is null, between NavigateStarted and
        /// NavigateCompleted.
        /// </summary>
        void Navigate(UserControl view, WorkspaceTrayState trayState);
    }
}

namespace Cyrofen.GoldenGate.AppFramework
{
    public static class AppFrameworkSettings
    {
        /// <summary>
        /// The folder the host runs from, with its trailing separator.
        /// </summary>
        public static string AppBaseFolder
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }
    }
}
