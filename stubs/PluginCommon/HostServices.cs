// Stand-in for the host SDK's service interfaces (Cyrofen.GoldenGate.PluginCommon) that the
// plug-in reaches through its IAppService; the host (example/) implements them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using AppFramework;

namespace Cyrofen.GoldenGate.PluginCommon
{
    /// <summary>
    /// The host's progress window. Show is modal: it raises Opened once shown and returns after
    /// Close. CancelClick's sender is the Cancel button.
    /// </summary>
    public interface IProgressBar
    {
        event EventHandler CancelClick;

        event EventHandler Opened;

        int Maximum { get; set; }

        string Title { get; set; }

        bool IsIndeterminate { get; set; }

        bool IsCancellingEnabled { get; set; }

        void Show();

        void Close();

        void UpdateProgress(int value, string text);

        /// <summary>
        /// Shows the window and runs the handler on a background worker that reports progress and
        /// supports cancellation; the window closes when the handler completes.
        /// </summary>
        void RunWorkerThread(string title, DoWorkEventHandler work);
    }

    public interface IWorkspaceController
    {
        IMediaTrayCollection MediaTrayItemCollection { get; }

        IList<IActionItem> TrayHeaderActions { get; }

        MediaFilterMode FilterMode { get; set; }
    }

    public interface IHeaderController
    {
        bool IsMainTitleReadOnly { get; set; }
    }

    public interface IMessageBoxService
    {
        MessageBoxResult Show(string text, string caption, MessageBoxImage image, MessageBoxButton button);
    }

    public interface IBusyCursor
    {
        void Show();

        void Close();
    }

    /// <summary>
    /// The host's licence service: the trial or release status of a feature.
    /// </summary>
    public interface IPASMService
    {
        void FindFeatureStatus(string featureId, out ePASM_FEATURE_STATUS status);
    }

    public interface IMediaLibrary
    {
        event MediaChange MediaItemChanged;
    }
}
