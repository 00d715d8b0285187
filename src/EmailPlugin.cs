/*
 * Plugs e-mail sharing into the host: it filters which tray items may be shared, checks size
 * limits, and keeps one StateController alive while the plugin runs. When run for Edit with target
 * items, the current media tray is saved in a queue and replaced by the targets. Close and abort
 * clear the tray and refill it from the queue. The header's main-title read-only flag is saved on
 * execute, forced to true, and put back on close or abort, and OnCleanup ends the project and
 * drops the controller.
 */
namespace Cyrofen.GoldenGate.Share.Email
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using Cyrofen.GoldenGate.PluginCommon;
    using Cyrofen.GoldenGate.PluginCommon.DataSchema;
    using Cyrofen.GoldenGate.SharedUI;

    /// <summary>
    /// Email plugin.
    /// </summary>
    [PluginInfo("Share", "{02EBE46D-CBF1-4b65-A5F2-F3E29DB1E7F3}")]
    public class EmailPlugin : MediaPluginBase
    {
        /// <summary>
        /// Manage engine settings.
        /// </summary>
        private StateController stateController = null;

        /// <summary>
        /// Gets or sets a value indicating whether IsMainTitleReadOnlybeforeplugin.
        /// </summary>
        private bool IsMainTitleReadOnlybeforeplugin;

        /// <summary>
        /// Gets or sets the original items in MediaOrganizer.
        /// </summary>
        private Queue<IMediaBase> originalMediaOrganizerTray = new Queue<IMediaBase>();

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailPlugin"/> class.
        /// </summary>
        public EmailPlugin()
        {
            // Title and description come from localized resources, and the thumbnail is loaded
            // from an image packed inside the Email assembly.
            this._title = ResourceLoader.LoadString("ProjectTitle");
            this._thumbnail = new BitmapImage(new System.Uri(@"/Email;component/Resources/Images/email.png", System.UriKind.RelativeOrAbsolute));
            this._description = ResourceLoader.LoadString("ProjectDescription");
        }

        /// <summary>
        /// This is a callback func,will be called when items number is more than 0.
        /// </summary>
        /// <param name="items">IMediaTrayCollection object</param>
        /// <param name="msg">output string</param>
        /// <returns>return resue mean whether the function has been executed successfully</returns>
        public override bool IsFilterMsg(IMediaTrayCollection items, ref string msg)
        {
            // An empty collection never enters the loop, so it returns false and no message is
            // set.
            foreach (IMediaItem item in items)
            {
                // The first item that is not a photo, video picture or video, or that is a Wkv
                // file, stops the scan; for example, three photos and one Wkv file set the filter
                // message and return true.
                if ((item.MediaType != MediaType.VideoPicture && item.MediaType != MediaType.Photo && item.MediaType != MediaType.Video) || item.FileType == FileType.Wkv)
                {
                    msg = ResourceLoader.LoadString("MsgFilterPhotoandVideo");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Initialize plugin core.
        /// </summary>
        /// <returns>Initialize plugin core.</returns>
        protected override bool InitializeCore()
        {
            base.InitializeCore();
            
            return true;
        }

        #region IEngine Members
        /// <summary>
        /// Abort engine.
        /// </summary>
        public override void Abort()
        {
            MessageBoxResult res = MessageBoxResult.Yes;
            // When the controller reports ExitFromPlugin, no question is asked and res stays Yes,
            // so the base abort runs at once; otherwise the user must confirm.
            if (!stateController.ExitFromPlugin)
            {
                res = AppService.MessageBox.Show(ResourceLoader.LoadString("ConfirmCloseAP"), string.Empty, MessageBoxImage.Question, MessageBoxButton.YesNo);
            }

            // Either Yes or OK lets the abort go on; any other answer keeps the plugin open.
            if (res == MessageBoxResult.Yes || res == MessageBoxResult.OK)
            {
                base.Abort();
            }
        }

        /// <summary>
        /// Abort engine core.
        /// </summary>
        protected override void OnAbortCore()
        {
            if (Purpose == ExecutePurpose.Edit)
            {
                AppService.WorkspaceController.MediaTrayItemCollection.Clear();
                // The queue is first-in first-out, so items come back in their original tray
                // order, and draining it means a second restore adds nothing.
                while (this.originalMediaOrganizerTray.Count != 0)
                {
                    AppService.WorkspaceController.MediaTrayItemCollection.Add(originalMediaOrganizerTray.Dequeue());
                }
            }

            // Puts back the value captured in OnExecuteCore before it forced the title read-only.
            AppService.HeaderController.IsMainTitleReadOnly = this.IsMainTitleReadOnlybeforeplugin;
        }

        /// <summary>
        /// OnExecute.
        /// </summary>
        protected override void OnExecuteCore()
        {
            // Only the first execution of a run swaps the tray, checks limits and starts the
            // project; later calls, while the controller exists, only redo the header flag.
            if (this.stateController == null)
            {
                if (TargetMediaBases.Count != 0 && Purpose == ExecutePurpose.Edit)
                {
                    foreach (IMediaBase item in AppService.WorkspaceController.MediaTrayItemCollection)
                    {
                        this.originalMediaOrganizerTray.Enqueue(item);
                    }

                    AppService.WorkspaceController.MediaTrayItemCollection.Clear();
                    foreach (IMediaBase mb in TargetMediaBases)
                    {
                        AppService.WorkspaceController.MediaTrayItemCollection.Add(mb);
                    }
                }

                // On failure the plugin aborts before a controller is created and before the
                // header flag is touched.
                if (!CheckThreshold())
                {
                    base.Abort();
                    return;
                }

                this.stateController = new StateController(this);
                this.stateController.StartProject();
            }

            // Saved before being forced to true, so that close and abort can restore it.
            IsMainTitleReadOnlybeforeplugin = AppService.HeaderController.IsMainTitleReadOnly;
            AppService.HeaderController.IsMainTitleReadOnly = true;
        }

        /// <summary>
        /// OnClose.
        /// </summary>
        protected override void OnCloseCore()
        {
            if (Purpose == ExecutePurpose.Edit)
            {
                AppService.WorkspaceController.MediaTrayItemCollection.Clear();
                while (this.originalMediaOrganizerTray.Count != 0)
                {
                    AppService.WorkspaceController.MediaTrayItemCollection.Add(originalMediaOrganizerTray.Dequeue());
                }
            }

            AppService.HeaderController.IsMainTitleReadOnly = this.IsMainTitleReadOnlybeforeplugin;
        }

        /// <summary>
        /// OnClean.
        /// </summary>
        protected override void OnCleanup()
        {
            // The null check lets cleanup run more than once, and clearing the field makes the
            // next execution build a new controller.
            if (this.stateController != null)
            {
                this.stateController.CleanProject();
                this.stateController = null;
            }
        }
        #endregion
       /// <summary>
        /// Check if the items count in tray is larger 100 and if page count of target project is larger 100.
        /// </summary>
        /// <returns>Return true if the threshold is not overstep, otherwise false</returns>
        private bool CheckThreshold()
        {
            // Returns false when a limit is crossed or an error occurs. In Launch mode a tray of
            // 101 items fails while 100 passes. In Edit mode the first target must be an media
            // item whose printable service, if any, has at most 100 pages.
            try
            {
                if (Purpose == ExecutePurpose.Launch)
                {
                    if (AppService.WorkspaceController.MediaTrayItemCollection.Count > 100)
                    {
                        throw new InvalidOperationException(ResourceLoader.LoadString("OverTrayItemCountLimitation"));
                    }
                }
              
                if (TargetMediaBases.Count != 0 && Purpose == ExecutePurpose.Edit)
                {
                    // Only the first target is checked; any other targets are not tested here.
                    IMediaItem item = TargetMediaBases[0] as IMediaItem;
                    if (item == null)
                    {
                        throw new InvalidOperationException("The project file is invalid to be used in e-mail.");
                    }

                    // An item without a printable service skips the page limit and passes.
                    IPrintableService ps = item.MediaServiceProvider.GetService(typeof(IPrintableService)) as IPrintableService;
                    if (ps != null && ps.TotalPageCount > 100)
                    {
                        throw new InvalidOperationException(ResourceLoader.LoadString("OverPageCountLimitation"));
                    }
                }

                return true;
            }
            catch (InvalidOperationException operErr)
            {
                // Limit errors are shown to the user, and the false result makes OnExecuteCore
                // abort.
                AppService.MessageBox.Show(operErr.Message, string.Empty, MessageBoxImage.Hand, MessageBoxButton.OK);

                /// aborting the plugin.
                return false;
            }
            catch (SystemException sysErr)
            {
                // Other system errors are only traced under the project title, not shown;
                // exceptions outside SystemException are not caught here.
                TraceEx.WriteLine("Error in CheckThreshold(): " + sysErr.Message, ResourceLoader.LoadString("ProjectTitle"));
                return false;
            }
        }
    }
}
